/*
 * Prunes version folders under an install root. The part of each child folder's name after its
 * last '_' is read as a Version. Folders older than the given version are sorted, and all but the
 * newest of them are deleted recursively. Bad arguments throw; a failed deletion is logged and the
 * next folder is tried.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace UpdateService
{
    class DirectoryHelper
    {
        /// <summary>
        /// 清除rootPath路径下版本小于 versionCode 的文件夹
        /// </summary>
        /// <param name="rootPath"></param>
        /// <param name="versionCode"></param>
        public static void ClearUpDir(string rootPath, string versionCode)
        {
            // A null rootPath also fails here, since Directory.Exists returns false for null.
            if (!Directory.Exists(rootPath))
            {
                throw new DirectoryNotFoundException(nameof(rootPath));
            }

            if (string.IsNullOrEmpty(versionCode))
            {
                throw new ArgumentNullException(nameof(versionCode));
            }

            if (!Version.TryParse(versionCode, out var newVersion))
            {
                throw new ArgumentException(nameof(versionCode));
            }

            UpdaterLog.Info($"开始整理目录");

            DirectoryInfo info = new DirectoryInfo(rootPath);
            UpdaterLog.Info($"获取到安装根目录为：{info}");

            DeleteAllOldVersionDir(info,newVersion);
        }

        private static void DeleteAllOldVersionDir(DirectoryInfo newRootDirectory, Version newVersion)
        {
            // Keyed by Version, so of two folders with the same version only the last one
            // enumerated is kept. Folders at or above newVersion, and names that do not parse, are
            // never added.
            SortedDictionary<Version, DirectoryInfo> dirs = new SortedDictionary<Version, DirectoryInfo>();
            foreach (var dir in newRootDirectory.EnumerateDirectories())
            {
                var directoryName = dir.Name;
                var versionStr = directoryName.Remove(0, directoryName.LastIndexOf('_') + 1);
                UpdaterLog.Info($"{directoryName}---{versionStr}");
                if (Version.TryParse(versionStr, out var v))
                {
                    if (v < newVersion)
                    {
                        dirs[v] = dir;
                    }
                }
            }

            var list = dirs.Keys.ToList();
            // Stops one short of the end, sparing the newest older version. With newVersion 1.3
            // and folders app_1.0, app_1.1, app_1.2 and app_1.3, only app_1.0 and app_1.1 are
            // deleted.
            for (int i = 0; i < dirs.Count - 1; i++)
            {
                var deleteDirectory = dirs[list[i]];

                UpdaterLog.Info($"开始删除旧版本:{deleteDirectory.FullName}");
                try
                {
                    Directory.Delete(deleteDirectory.FullName, true);
                    UpdaterLog.Info($"删除旧版本{deleteDirectory.FullName}成功");
                }
                catch (Exception e)
                {
                    UpdaterLog.Error($"删除旧版本{deleteDirectory.FullName}失败",e);
                }
            }
        }
    }
}
