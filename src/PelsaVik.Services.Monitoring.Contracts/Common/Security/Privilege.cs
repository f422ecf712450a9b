using System;

namespace PelsaVik.Services.Common.Security
{
    /// <summary>
    ///  A named right to use an API call or program resource; two privileges with the same name are equal.
    /// </summary>
    public sealed class Privilege : IEquatable<Privilege>
    {
        public Privilege(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool Equals(Privilege other)
        {
            // Ordinal and case-insensitive, so "a.b.c" equals "A.B.C".
            return other != null && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Privilege);
        }

        public override int GetHashCode()
        {
            // The hash uses the same comparer as Equals, so HashSet lookups agree with equality.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Name ?? string.Empty);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
