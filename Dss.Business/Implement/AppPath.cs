/*
 * Builds the application's folder layout under the roaming application data folder and the install
 * directory. Most folder properties create their directory on every read, so callers can use a
 * path without checking that it exists. Each run gets its own timestamped folder under Temp. The
 * constructor starts a background pass that deletes every other folder and every loose file in
 * Temp, keeping only the current run's folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cvte.IO;
using Dss.Api.Interface;

namespace Dss.Business.Implement
{
    public class AppPath : IAppPath
    {
        private string _logFolder;
        private string _tempFolder;
        private string _myouCacheFolder;
        private string _productFamilyFolder;
        private string _applicationDataFolder;
        private string _applicationStartupPath;

        public AppPath(string productFamily, string productName)
        {
            // The next line reads ProductFamilyFolder through its getter, which already creates
            // this directory.
            ProductFamilyFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), productFamily);
            ApplicationDataFolder = Path.Combine(ProductFamilyFolder, productName);
            ApplicationStartupPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

            AppConfig = Path.Combine(ApplicationDataFolder, @"AppConfig.ini");
            LogFolder = Path.Combine(ApplicationDataFolder, "Log");
            // Seven fractional-second digits give two runs started within the same second distinct
            // folder names.
            TempFolder = Path.Combine(ApplicationDataFolder, "Temp", DateTime.Now.ToString("yy.MM.dd,HH-mm-ss,fffffff"));
            LanguageFolder = Path.Combine(ApplicationStartupPath, "Resource", "Language");
            MyouCacheFolder = Path.Combine(ApplicationDataFolder, "Myou");

            // 【立即】清理自己相关的临时文件夹
            Task.Run(ClearTempFolder);
        }

        /// <summary>
        /// Unlike the folder properties below, this path and LanguageFolder are never created by
        /// this class.
        /// </summary>
        public string AppConfig { get; }

        public string TempFolder
        {
            get => EnsureDirectoryExist(_tempFolder);
            private set => _tempFolder = value;
        }

        public string LogFolder
        {
            get => EnsureDirectoryExist(_logFolder);
            private set => _logFolder = value;
        }

        public string LanguageFolder { get; }

        public string MyouCacheFolder
        {
            get => EnsureDirectoryExist(_myouCacheFolder);
            private set => _myouCacheFolder = value;
        }

        public string ProductFamilyFolder
        {
            get => EnsureDirectoryExist(_productFamilyFolder);
            private set => _productFamilyFolder = value;
        }

        public string ApplicationDataFolder
        {
            get => EnsureDirectoryExist(_applicationDataFolder);
            private set => _applicationDataFolder = value;
        }

        public string ApplicationStartupPath
        {
            get => EnsureDirectoryExist(_applicationStartupPath);
            private set => _applicationStartupPath = value;
        }

        /// <summary>
        /// The constructor starts this on a thread-pool thread, so construction does not wait for
        /// old temp data. Reading TempFolder first creates the current run's folder, so it exists
        /// and can be excluded.
        /// </summary>
        public void ClearTempFolder()
        {
            try
            {
                // Paths are compared after full-path normalisation and invariant lower-casing, so
                // a difference only in casing or relative form cannot make the current folder look
                // like another one.
                var currentTempFolder = Path.GetFullPath(TempFolder).ToLower(CultureInfo.InvariantCulture);

                // 清理掉非当前的Temp文件夹
                var parentTempFolder = Directory.GetParent(TempFolder).FullName;
                var otherTempFolders = Directory.EnumerateDirectories(parentTempFolder).Where(x => Path.GetFullPath(x).ToLower(CultureInfo.InvariantCulture) != currentTempFolder).ToArray();
                foreach (var directory in otherTempFolders)
                {
                    ClearDirectory(directory);
                }

                // There is no per-file catch here: one loose file that cannot be deleted ends the
                // pass, and the exception is logged below.
                foreach (var file in Directory.GetFiles(parentTempFolder))
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
        }

        /// <summary>
        /// Only IOException from creation is swallowed; other failures, such as access denial,
        /// reach whoever read the property. The path is returned even if creation failed.
        /// </summary>
        private static string EnsureDirectoryExist(string directory)
        {
            if (Directory.Exists(directory))
            {
                return directory;
            }

            try
            {
                Directory.CreateDirectory(directory);
            }
            catch (IOException)
            {
            }

            return directory;
        }

        /// <summary>
        /// Walks the tree with a stack instead of recursion, resetting each file's attributes
        /// before deleting it, because a read-only file would otherwise make the recursive delete
        /// below fail. Files that still cannot be deleted are skipped silently.
        /// </summary>
        private static void ClearDirectory(string directory)
        {
            var stack = new Stack<string>();
            stack.Push(directory);
            while (stack.Any())
            {
                var current = stack.Pop();
                foreach (var file in TryGetFiles(current))
                {
                    try
                    {
                        File.SetAttributes(file, FileAttributes.Normal);
                        File.Delete(file);
                    }
                    catch
                    {
                    }
                }

                foreach (var dir in TryGetSubdirectories(current))
                {
                    stack.Push(dir);
                }
            }

            try
            {
                // Removes the emptied folders; if anything is still locked, the folder stays and
                // no error is reported.
                Directory.Delete(directory, recursive: true);
            }
            catch
            {
                // 有清理不掉的文件夹，不报错
            }
        }

        /// <summary>
        /// Returns an empty list instead of throwing when a folder cannot be listed, so the walk
        /// carries on with the rest of the tree.
        /// </summary>
        private static IEnumerable<string> TryGetFiles(string directory)
        {
            try
            {
                return Directory.GetFiles(directory);
            }
            catch (Exception)
            {
                return new string[0];
            }
        }

        private static IEnumerable<string> TryGetSubdirectories(string directory)
        {
            try
            {
                return Directory.GetDirectories(directory);
            }
            catch (Exception)
            {
                return new string[0];
            }
        }
    }
}
