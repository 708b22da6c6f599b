using System.IO;
using RalleVan.Common;
using Xunit;

namespace RalleVan.Tests
{
    /// <summary>
    /// Page 2 keeps its pairs in the sync job: UpdateFromFolderPairs stores root + remainder as
    /// GetProperPath(.., false, false) with a trailing '/', Init splits a stored entry back into the
    /// root and remainder of each side, and OnRemovePair must rebuild the stored form to find it.
    /// </summary>
    public class FolderPairTests
    {
        static string Stored(string root, string remainder)
        {
            string entry = PathHelper.GetProperPath(root + remainder, false, false);
            return entry.EndsWith("/") ? entry : entry + "/";
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ASavedPairComesBackAsTheSameRootAndRemainder(bool local)
        {
            string native = Path.Combine(Path.GetTempPath(), "Pictures");
            string root = local ? native : PathHelper.ToLongFilePath(native);
            string remainder = (local ? Path.DirectorySeparatorChar.ToString() : "/") + "Holiday";
            string stored = Stored(root, remainder);

            Assert.StartsWith("//?/", stored);
            Assert.StartsWith(root, PathHelper.GetProperPath(stored, local, true));
            string readBack = PathHelper.GetRemainder(root, stored, local);
            Assert.Equal(remainder, readBack);
            Assert.Equal(stored, Stored(PathHelper.GetProperPath(root, local, true), readBack));
            Assert.Equal("Holiday", PathHelper.GetFolderName(stored));
        }
    }
}
