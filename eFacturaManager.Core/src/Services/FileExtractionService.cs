/*
 * Finds the first entry in a ZIP archive whose full path ends in ".xml" and, when an exclusion
 * text is given, does not contain that text (case-insensitive), then writes it either to a new
 * temporary file or into a given folder. Both methods first check that the archive exists. They
 * read it on a pool thread through Task.Run and throw InvalidOperationException when no entry
 * qualifies. On success each returns the path of the written file.
 */
using eFacturaManager.Abstract.Services;
using System.IO.Compression;

namespace eFacturaManager.Core.Services
{
    public class FileExtractionService : IFileExtractionService
    {
        public async Task<string> ExtractXmlFileToTempAsync(string zipFilePath, string excludeFileNameContains = "")
        {
            if (!File.Exists(zipFilePath))
            {
                throw new FileNotFoundException("ZIP file not found.", zipFilePath);
            }

            // GetTempFileName already creates an empty file at this path, so the extraction below
            // must use overwrite: true. On success the caller owns the file and must delete it.
            string tempFilePath = Path.GetTempFileName();

            // The archive is read on a pool thread. An exception thrown inside reaches the caller
            // through the await, and the empty temporary file is removed first.
            try
            {
                await Task.Run(() =>
                {
                    using (var archive = ZipFile.OpenRead(zipFilePath))
                    {
                        // Entries are checked in archive order. With exclusion "sig" and entries
                        // "a_sig.xml" then "b.xml", "b.xml" is picked; with an empty exclusion
                        // "a_sig.xml" would be taken.
                        var entry = archive.Entries.FirstOrDefault(e => e.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(excludeFileNameContains) || !e.FullName.Contains(excludeFileNameContains, StringComparison.OrdinalIgnoreCase)));
                        if (entry != null)
                        {
                            entry.ExtractToFile(tempFilePath, overwrite: true);
                        }
                        else
                        {
                            throw new InvalidOperationException("No suitable XML file found in the ZIP archive.");
                        }
                    }
                });
            }
            catch
            {
                File.Delete(tempFilePath);
                throw;
            }

            return tempFilePath;
        }

        public async Task<string> ExtractXmlFileToFolderAsync(string zipFilePath, string destinationFolder, string excludeFileNameContains = "")
        {
            if (!File.Exists(zipFilePath))
            {
                throw new FileNotFoundException("ZIP file not found.", zipFilePath);
            }

            if (!Directory.Exists(destinationFolder))
            {
                throw new DirectoryNotFoundException("Destination folder not found: " + destinationFolder);
            }

            // Assigned inside the lambda. If no entry qualifies the lambda throws, so the return
            // below is reached only with a real path.
            string extractedFilePath = string.Empty;

            await Task.Run(() =>
            {
                using (var archive = ZipFile.OpenRead(zipFilePath))
                {
                    var entry = archive.Entries.FirstOrDefault(e => e.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(excludeFileNameContains) || !e.FullName.Contains(excludeFileNameContains, StringComparison.OrdinalIgnoreCase)));
                    if (entry != null)
                    {
                        // entry.Name drops the folder part of FullName, so "docs/inv.xml" becomes
                        // destinationFolder/inv.xml. An existing file with that name is replaced.
                        extractedFilePath = Path.Combine(destinationFolder, entry.Name);
                        entry.ExtractToFile(extractedFilePath, overwrite: true);
                    }
                    else
                    {
                        throw new InvalidOperationException("No suitable XML file found in the ZIP archive.");
                    }
                }
            });

            return extractedFilePath;
        }
    }
}
