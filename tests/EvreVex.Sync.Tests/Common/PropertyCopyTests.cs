/*
 * Checks the CopyTo and CopyToNew extensions, which copy public properties from a source onto a
 * target only where both have a property of the same name and type.
 */
using System;
using EvreVex.Sync.Common;
using Xunit;

namespace EvreVex.Sync.Tests.Common
{
    public class PropertyCopyTests
    {
        private class Source
        {
            public Guid StorageId { get; set; }
            public string Jwt { get; set; }
            public int Size { get; set; }
            public string SourceOnly { get; set; }
        }

        private class Target
        {
            public Guid StorageId { get; set; }
            public string Jwt { get; set; }
            public long Size { get; set; }
            public string Error { get; set; }
            public string ReadOnly => "fixed";
        }

        private readonly Source _source = new Source { StorageId = Guid.NewGuid(), Jwt = "token", Size = 7, SourceOnly = "x" };

        [Fact]
        public void CopyTo_copies_same_name_and_type_and_leaves_the_rest()
        {
            // Trace: StorageId and Jwt match in name and type and are copied. Size is int on
            // Source and long on Target, so Target keeps its 3. Error has no source property and
            // keeps "kept", and SourceOnly has nowhere to go.
            var target = _source.CopyTo(new Target { Size = 3, Error = "kept" });

            Assert.Equal(_source.StorageId, target.StorageId);
            Assert.Equal("token", target.Jwt);
            Assert.Equal(3, target.Size);
            Assert.Equal("kept", target.Error);
        }

        [Fact]
        public void CopyToNew_fills_a_new_object()
        {
            // CopyToNew builds a fresh Target, so the skipped Size stays at its default 0 and
            // Error stays null.
            var target = _source.CopyToNew<Target>();

            Assert.Equal(_source.StorageId, target.StorageId);
            Assert.Equal(0, target.Size);
            Assert.Null(target.Error);
        }
    }
}
