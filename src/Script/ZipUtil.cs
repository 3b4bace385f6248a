/*
 * Builds zip archives with the DotNetZip library from a mixed list of files and directories, from
 * one directory filtered by extension, or from a whole directory. Each method creates the archive
 * in memory, adds entries, and saves to the output path in one step.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using QuavoTo;
using Ionic.Zip;

namespace QuavoTo
{
    public class ZipUtil
    {
        public static void zip(List<string> pathList, string output)
        {
            // Zip64 is used only when the archive's sizes or counts need it.
            using (var zip = new ZipFile()
            {
                //64bit有効
                UseZip64WhenSaving = Zip64Option.AsNecessary,
            })
            {
                //pathListからパスの種類別で処理
                foreach (var path in pathList)
                {
                    //ファイルなら直接追加
                    if (File.Exists(path))
                    {
                        // Paths that are neither an existing file nor an existing directory are
                        // skipped.
                        zip.AddFile(path);
                    }
                    //ディレクトリならパス指定で再帰的に追加
                    else if (Directory.Exists(path))
                    {
                        // The directory is stored in the archive under its parent path plus its
                        // own name, so the archive keeps the path as given instead of placing the
                        // directory's contents at the root.
                        var subRootDir = Path.GetDirectoryName(path);
                        zip.AddDirectory(path, Path.Combine(subRootDir, Path.GetFileName(path)));
                    }
                }
                zip.Save(output);
            }
        }

        public static void zip(string sourceDirectory, string output, List<string> extFilter, bool excludeFilter = false)
        {
            using (var zip = new ZipFile())
            {
                zip.AddDirectory(sourceDirectory);
                var removeList = new List<ZipEntry>();
                zip.ForEach(entry =>
                {
                    // Include mode keeps only entries whose extension, with its dot as in ".png",
                    // is in extFilter; exclude mode drops those. Matching is case-sensitive, and
                    // directory entries have an empty extension.
                    if (excludeFilter && extFilter.Contains(Path.GetExtension(entry.FileName)) ||
                    !excludeFilter && !extFilter.Contains(Path.GetExtension(entry.FileName)))
                    {
                        removeList.Add(entry);
                    }
                });
                // Removal waits until ForEach has finished, so the entry collection is not changed
                // while it is being enumerated.
                zip.RemoveEntries(removeList);
                zip.Save(output);
            }
        }

        public static void zip(string sourceDirectory, string output)
        {
            using (var zip = new ZipFile())
            {
                zip.AddDirectory(sourceDirectory);
                zip.Save(output);
            }
        }
    }
}
