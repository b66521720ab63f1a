/*
 * Runs ClearRedundantFolder.exe on a temporary tree of App_<version> folders plus a Data folder
 * and checks which folders survive.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace TimerBootShutdown.Tests
{
    public class ClearRedundantFolderTests
    {
        private static string MakeTree()
        {
            var root = Programs.NewFolder();
            foreach (var name in new[] { "App_1.0.0", "App_1.1.0", "App_1.2.0", "App_1.3.0", "App_2.0.0", "App_3.0.0", "Data" })
            {
                Directory.CreateDirectory(Path.Combine(root, name));
            }

            // A file inside the oldest folder shows that non-empty folders are deleted as well.
            File.WriteAllText(Path.Combine(root, "App_1.0.0", "old.txt"), "old");
            return root;
        }

        private static string[] Remaining(string root)
        {
            return Directory.GetDirectories(root).Select(Path.GetFileName).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void DeletesOlderVersionFoldersButTheTwoNewestOfThem()
        {
            var root = MakeTree();

            Programs.Run("ClearRedundantFolder.exe", $"\"{root}\" 2.0.0");

            // With 2.0.0 given, the four older versions lose all but their two newest, 1.2.0 and
            // 1.3.0; 2.0.0, the newer 3.0.0 and the non-version Data stay.
            Assert.Equal(new[] { "App_1.2.0", "App_1.3.0", "App_2.0.0", "App_3.0.0", "Data" }, Remaining(root));
        }

        [Fact]
        public void OneArgumentDeletesNothing()
        {
            var root = MakeTree();

            Programs.Run("ClearRedundantFolder.exe", $"\"{root}\"");

            Assert.Equal(7, Remaining(root).Length);
        }
    }
}
