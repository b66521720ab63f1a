/*
 * Removes outdated version folders from an install root. After checking the path and target
 * version, it parses the name suffix of each direct subfolder as a version, collects those below
 * the target in ascending order, and deletes all but the two newest of them. Folders at or above
 * the target, or whose suffix isn't a version, are never touched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cvte.IO;

namespace ClearRedundantFolder
{
    internal class DirectoryHelper
    {
        public static void ClearUpDir(string rootPath, string versionCode)
        {
            if (!Directory.Exists(rootPath))
            {
                throw new DirectoryNotFoundException("rootPath");
            }

            if (string.IsNullOrEmpty(versionCode))
            {
                throw new ArgumentNullException("versionCode");
            }

            if (!Version.TryParse(versionCode, out var newVersion))
            {
                throw new ArgumentException("versionCode");
            }

            Log.Info("开始整理目录");
            DirectoryInfo rootDirectory = new DirectoryInfo(rootPath);
            Log.Info($"获取到安装根目录为：{rootDirectory}");
            DeleteAllOldVersionDir(rootDirectory, newVersion);
        }

        private static void DeleteAllOldVersionDir(DirectoryInfo newRootDirectory, Version newVersion)
        {
            var versionDirDictionary =
                new SortedDictionary<Version, DirectoryInfo>();
            DirectoryInfo[] subDirectories = newRootDirectory.EnumerateDirectories().ToArray();
            foreach (var subDirectory in subDirectories)
            {
                string oriName = subDirectory.Name;
                // Keeps the text after the last underscore, so "App_1.2.3" gives "1.2.3"; with no
                // underscore LastIndexOf returns -1, the removal count is 0, and the whole name is
                // tried as a version.
                string versionStr = oriName.Remove(0, oriName.LastIndexOf('_') + 1);
                Log.Info(oriName + "---" + versionStr);
                if (Version.TryParse(versionStr, out Version temp))
                {
                    if (temp < newVersion)
                    {
                        // Sorted by version ascending; two folders with the same parsed version
                        // leave only the later-enumerated one here.
                        versionDirDictionary[temp] = subDirectory;
                    }
                }
            }

            var keys = versionDirDictionary.Keys.ToList();
            // Deletes the lowest Count-2 entries, so the two newest older versions survive: with 5
            // entries indices 0–2 go, and with 2 or fewer nothing is deleted.
            for (int i = 0; i < versionDirDictionary.Count - 2; i++)
            {
                var delDirectory = versionDirDictionary[keys[i]];
                Log.Info("开始删除旧版本:" + delDirectory.FullName);
                try
                {
                    Directory.Delete(delDirectory.FullName, true);
                    Log.Info("删除旧版本" + delDirectory.FullName + "成功");
                }
                catch (Exception ex)
                {
                    Log.Error("删除旧版本" + delDirectory.FullName + "失败", ex);
                }
            }
        }
    }
}
