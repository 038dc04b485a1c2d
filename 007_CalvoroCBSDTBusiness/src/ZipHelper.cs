/*
 * Packs configuration files and device folders into a zip archive and unpacks such an archive into
 * a folder. Export puts configuration files under a Configurations entry folder and each device's
 * folder tree under Devices, with addDirRemoveSvn keeping only the view subfolders asked for.
 * Import checks every entry name against those prefixes, then extracts entries one by one,
 * refusing any whose path resolves outside the target directory.
 */
using Calvoro.CB.SDT.Business;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Calvoro.CB.SDT.Business
{
    public static class ZipHelper
    {
        public const string DefaultExtension = "zip";
        public const string Filter = "Zip Archives (*.zip)|*.zip";
        private const string Comment = "Calvoro SDT Zip Archive";
        
        /// <summary>
        /// The name check covers all entries before anything is written, so one foreign entry
        /// throws ArgumentException and leaves targetDir untouched; the prefix "Configuration" also
        /// matches the "Configurations" folder that export writes.
        /// </summary>
        public static void ImportCalvoroSDTZipArchive(string filename, string targetDir)
        {
            using (ZipArchive archive = ZipFile.OpenRead(filename))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (!entry.FullName.StartsWith("Configuration") && !entry.FullName.StartsWith("Devices"))
                    {
                        throw new ArgumentException("The selected file was not a valid Calvoro SDT zip archive.");
                    }
                }
                try
                {
                    // Files with the same names already in targetDir are overwritten. Entry names made on
                    // Windows hold backslashes, so they are split on either separator.
                    string fullTarget = Path.GetFullPath(targetDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    // fullTarget ends in exactly one separator, so a sibling folder cannot pass
                    // the StartsWith test: for target C:\data, C:\data\x passes, C:\data2\x does
                    // not, and an entry ..\x resolving to C:\x throws.
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string name = entry.FullName.Replace('\\', '/');
                        string destination = Path.GetFullPath(Path.Combine(fullTarget, name.Replace('/', Path.DirectorySeparatorChar)));
                        // As ExtractToDirectory does, an entry may not lead out of the target directory.
                        if (!destination.StartsWith(fullTarget, StringComparison.Ordinal))
                        {
                            throw new IOException("Extracting the zip entry would place it outside the target directory: " + entry.FullName);
                        }
                        // Names ending in a slash are folder entries, so only the folder is made.
                        if (name.EndsWith("/"))
                        {
                            Directory.CreateDirectory(destination);
                            continue;
                        }
                        // ExtractToFile does not create missing parent folders, so they are made
                        // first.
                        Directory.CreateDirectory(Path.GetDirectoryName(destination));
                        entry.ExtractToFile(destination, true);
                    }
                }
                catch (Exception e)
                {
                    string errorMsg = e.Message;

                    if (e.InnerException != null)
                        errorMsg += " " + e.InnerException.Message;

                    // Bare throw hands the original exception and stack trace to the caller.
                    throw;
                }
            }
        }

        public static void ExportCalvoroSDTZipArvhive(string filename, Configuration configuration, string configurationPath, string devicePath)
        {
            if (File.Exists(filename))
                File.Delete(filename);

            using (var zipFileStream = new FileStream(filename, FileMode.Create))
            {
                // Disposing the archive writes the zip's central directory into the stream, so it
                // must close before the stream, which the nesting ensures.
                using (var archive = new ZipArchive(zipFileStream, ZipArchiveMode.Create, false))
                {
                    var configurationFilename = Path.Combine(configurationPath, configuration.Name + ".xml");

                    using (Stream entryStream = archive.CreateEntry(Path.Combine("Configurations", Path.GetFileName(configurationFilename)), CompressionLevel.Optimal).Open())
                        using (FileStream fileStream = new FileStream(configurationFilename, FileMode.Open, FileAccess.Read))
                            fileStream.CopyTo(entryStream);

                    foreach (var device in configuration.Devices)
                    {
                        var dirPath = Path.Combine(devicePath, device.Name);
                        var entryPath = Path.Combine("Devices", device.Name);
                        addDirRemoveSvn(archive, dirPath, entryPath, device.Views.Select(v => v.Name).ToList());
                    }
                }
            }
        }

        /// <summary>
        /// Same layout as the other export, but the caller picks entries: configurations holds file
        /// names under configurationPath, and each devices key names a folder under devicePath with
        /// its value listing the views to keep.
        /// </summary>
        public static void ExportCalvoroSDTZipArvhiveAdvanced(string filename, string configurationPath, string devicePath, List<string> configurations, Dictionary<string, List<string>> devices)
        {
            if (File.Exists(filename))
                File.Delete(filename);

            using (var zipFileStream = new FileStream(filename, FileMode.Create))
            {
                using (var archive = new ZipArchive(zipFileStream, ZipArchiveMode.Create, false))
                {
                    foreach (var c in configurations)
                    {
                        var configurationFilename = Path.Combine(configurationPath, c);

                        using (Stream entryStream = archive.CreateEntry(Path.Combine("Configurations", Path.GetFileName(configurationFilename)), CompressionLevel.Optimal).Open())
                            using (FileStream fileStream = new FileStream(configurationFilename, FileMode.Open, FileAccess.Read))
                                fileStream.CopyTo(entryStream);
                    }

                    foreach (var device in devices)
                    {
                        var dirPath = Path.Combine(devicePath, device.Key);
                        var entryPath = Path.Combine("Devices", device.Key);
                        addDirRemoveSvn(archive, dirPath, entryPath, device.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Adds every file directly in path, then picks subfolders: names starting with a dot are
        /// skipped, a folder named views in any letter case is always entered, and any other folder
        /// only when its name is in views or an ancestor matched, after which its whole tree is
        /// kept. With views [A], Views/A and all below it are packed, Views/B is not.
        /// </summary>
        private static void addDirRemoveSvn(ZipArchive zip, string path, string offset, ICollection<string> views, bool subfolder = false)
        {
            var directory = new DirectoryInfo(path);
            var directories = directory.GetDirectories();

            foreach (var file in Directory.GetFiles(path))
            {
                zip.CreateEntryFromFile(file, Path.Combine(offset, Path.GetFileName(file)));
            }

            foreach (var dir in directories)
            {
                var name = dir.Name;
                if (name.StartsWith("."))
                    continue;

                if (name.ToLower() == "views")
                    addDirRemoveSvn(zip, Path.Combine(path, name), Path.Combine(offset, name), views);
                // ReSharper disable once RedundantLogicalConditionalExpressionOperand
                else if (views.Contains(name) | subfolder)
                    addDirRemoveSvn(zip, Path.Combine(path, name), Path.Combine(offset, name), views, true);
            }
        }
    }
}
