// Stand-in for Ensure.That (EnsureThat, not served by NuGet): Ensure.That(value, name) and the checks the
// project calls on it, each throwing the argument exception that names the parameter.
using System;

namespace EnsureThat
{
    public static class Ensure
    {
        public static Param<T> That<T>(T value, string name)
        {
            return new Param<T>(name, value);
        }
    }

    public struct Param<T>
    {
        public readonly string Name;
        public readonly T Value;

        public Param(string name, T value)
        {
            Name = name;
            Value = value;
        }
    }

    public static class EnsureParamExtensions
    {
        public static Param<T> IsNotNull<T>(this Param<T> param) where T : class
        {
            if (param.Value == null)
            {
                throw new ArgumentNullException(param.Name);
            }

            return param;
        }

        public static Param<string> IsNotNullOrEmpty(this Param<string> param)
        {
            if (param.Value == null)
            {
                throw new ArgumentNullException(param.Name);
            }

            if (param.Value.Length == 0)
            {
                throw new ArgumentException("Value can not be empty.", param.Name);
            }

            return param;
        }

        public static Param<string> IsNotNullOrWhiteSpace(this Param<string> param)
        {
            if (param.Value == null)
            {
                throw new ArgumentNullException(param.Name);
            }

            if (string.IsNullOrWhiteSpace(param.Value))
            {
                throw new ArgumentException("Value can not be empty or white space.", param.Name);
            }

            return param;
        }
    }
}
