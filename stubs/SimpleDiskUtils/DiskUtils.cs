// Stand-in for the SimpleDiskUtils plug-in: the real free space, in MB, of the drive that holds the data folder.
using System.IO;
using UnityEngine;

namespace SimpleDiskUtils
{
    public static class DiskUtils
    {
        public static int CheckAvailableSpace(bool isExternalStorage = true)
        {
            char sep = Path.DirectorySeparatorChar;
            string path = Path.GetFullPath(Application.persistentDataPath).TrimEnd(sep) + sep;
            DriveInfo best = null;
            string bestRoot = "";
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                string root = drive.RootDirectory.FullName.TrimEnd(sep) + sep;
                if (drive.IsReady && path.StartsWith(root) && root.Length > bestRoot.Length)
                {
                    best = drive;
                    bestRoot = root;
                }
            }
            return best == null ? -1 : (int)(best.AvailableFreeSpace / (1024 * 1024));
        }
    }
}
