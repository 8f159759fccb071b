using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Talmevik.Common.Utility
{
    /// <summary>
    /// Queues files and folders; DoZip writes everything queued into one .zip archive.
    /// </summary>
    public class ZipUnzip : IDisposable
    {
        // Entry name in the archive, and the file it is read from (null for a folder entry).
        private readonly List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

        public void RemoveEntries()
        {
            entries.Clear();
        }

        /// <summary>
        /// Queues the file under folderInArchive ("" for the archive's root).
        /// </summary>
        public void AddFile(string path, string folderInArchive)
        {
            entries.Add(new KeyValuePair<string, string>(EntryName(folderInArchive, Path.GetFileName(path)), path));
        }

        /// <summary>
        /// Queues the folder, under its own name, with its whole tree.
        /// </summary>
        public void AddFolder(string path, string folderInArchive)
        {
            string folder = EntryName(folderInArchive, Path.GetFileName(path.TrimEnd('\\', '/')));
            entries.Add(new KeyValuePair<string, string>(folder + "/", null));
            foreach (string dir in Directory.GetDirectories(path, "*", SearchOption.AllDirectories))
            {
                entries.Add(new KeyValuePair<string, string>(EntryName(folder, dir.Substring(path.Length)) + "/", null));
            }
            foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                entries.Add(new KeyValuePair<string, string>(EntryName(folder, file.Substring(path.Length)), file));
            }
        }

        /// <summary>
        /// Writes all queued entries to destinationFolder\fileName, replacing an older file.
        /// </summary>
        public void DoZip(string destinationFolder, string fileName)
        {
            string zipFile = Path.Combine(destinationFolder, fileName);
            if (File.Exists(zipFile))
            {
                File.Delete(zipFile);
            }
            using (ZipArchive archive = ZipFile.Open(zipFile, ZipArchiveMode.Create))
            {
                foreach (KeyValuePair<string, string> entry in entries)
                {
                    if (entry.Value == null)
                    {
                        archive.CreateEntry(entry.Key);
                    }
                    else
                    {
                        archive.CreateEntryFromFile(entry.Value, entry.Key);
                    }
                }
            }
        }

        public void Dispose()
        {
            entries.Clear();
        }

        private static string EntryName(string folder, string name)
        {
            return (folder + "/" + name.TrimStart('\\', '/')).Replace('\\', '/').Trim('/');
        }
    }
}
