/*
 * Writes ZIP archives with SharpZipLib, from in-memory byte arrays or from files on disk, and
 * reads archives back into byte arrays or into a directory. Each public method opens its file,
 * wraps it in a zip stream and does its work inside a try block; an exception there is written to
 * Trace and the method returns false, while errors from opening the file itself reach the caller.
 * Every compress overload reads the shared static CompressionLevel when it starts writing.
 * Directory extraction uses GetFullDirectoryPath to keep every entry inside the target directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace ZipDeCompressor
{
    public static class DeCompressor
    {
        /// <summary>
        /// Stores the whole array as one entry named "File0", with no extension or timestamp; a
        /// null array fails inside the try, so the method returns false.
        /// </summary>
        public static bool CompressToFile(string targetFileName, byte[] bytes)
        {
            using (FileStream fileStream = File.Create(targetFileName))
            {
                using (ZipOutputStream outputStream = new ZipOutputStream(fileStream))
                {
                    try
                    {
                        var entry = new ZipEntry("File0");

                        // The level is set before the first entry so that entry uses it; changing
                        // CompressionLevel afterwards does not affect an archive already being
                        // written.
                        outputStream.SetLevel(CompressionLevel);
                        outputStream.PutNextEntry(entry);

                        outputStream.Write(bytes, 0, bytes.Length);

                        // Ending the using blocks after the return disposes the zip stream, which
                        // finishes the archive on disk.
                        outputStream.CloseEntry();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"Failed to execute ZipDeCompressor.CompressToFile: {ex}");
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// The entry keeps only the file name, with its directory dropped, and takes its timestamp
        /// and size from the source file so the entry header carries them.
        /// </summary>
        public static bool CompressToFile(string targetFileName, string sourceFileName)
        {
            using (FileStream fileStream = File.Create(targetFileName))
            {
                using (ZipOutputStream outputStream = new ZipOutputStream(fileStream))
                {
                    try
                    {
                        outputStream.SetLevel(CompressionLevel);

                        FileInfo fileInfo = new FileInfo(sourceFileName);
                        ZipEntry entry = new ZipEntry(ZipEntry.CleanName(Path.GetFileName(sourceFileName)));
                        entry.DateTime = fileInfo.LastWriteTime;
                        entry.Size = fileInfo.Length;
                        outputStream.PutNextEntry(entry);

                        // StreamUtils.Copy reuses this buffer in 4096-byte chunks until the source
                        // file is fully read, so memory use does not grow with file size.
                        byte[] buffer = new byte[4096];
                        using (FileStream fsInput = File.OpenRead(sourceFileName))
                        {
                            StreamUtils.Copy(fsInput, outputStream, buffer);
                        }

                        outputStream.CloseEntry();

                        return true;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"Failed to execute ZipDeCompressor.CompressToFile: {ex}");
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Entries are numbered by position in the list: three arrays become File0.xml, File1.xml
        /// and File2.xml. An empty list yields an archive with no entries and returns true.
        /// </summary>
        public static bool CompressToFile(string targetFileName, List<byte[]> bytesList)
        {
            using (FileStream fileStream = File.Create(targetFileName))
            {
                using (ZipOutputStream outputStream = new ZipOutputStream(fileStream))
                {
                    try
                    {
                        int index = 0;

                        outputStream.SetLevel(CompressionLevel);
                        foreach (byte[] bytes in bytesList)
                        {
                            ZipEntry entry = new ZipEntry($"File{index++}.xml");

                            outputStream.PutNextEntry(entry);

                            outputStream.Write(bytes, 0, bytes.Length);

                            outputStream.CloseEntry();
                        }
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"Failed to execute ZipDeCompressor.CompressToFile: {ex}");
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Each file becomes one entry, named by its file name alone, in list order, with the same
        /// header data as the single-file overload.
        /// </summary>
        public static bool CompressToFile(string targetFileName, List<string> listFileNames)
        {
            using (FileStream fileStream = File.Create(targetFileName))
            {
                using (ZipOutputStream outputStream = new ZipOutputStream(fileStream))
                {
                    try
                    {
                        outputStream.SetLevel(CompressionLevel);
                        foreach (string fileName in listFileNames)
                        {
                            FileInfo fileInfo = new FileInfo(fileName);
                            ZipEntry entry = new ZipEntry(ZipEntry.CleanName(Path.GetFileName(fileName)));
                            entry.DateTime = fileInfo.LastWriteTime;
                            entry.Size = fileInfo.Length;
                            outputStream.PutNextEntry(entry);

                            // A new buffer is allocated for each file; the copy step is the same
                            // as in the single-file overload.
                            byte[] buffer = new byte[4096];
                            using (FileStream fsInput = File.OpenRead(fileName))
                            {
                                StreamUtils.Copy(fsInput, outputStream, buffer);
                            }

                            outputStream.CloseEntry();
                        }

                        return true;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"Failed to execute ZipDeCompressor.CompressToFile: {ex}");
                        return false;
                    }
                }
            }
        }

        public static bool DecompressToBytesList(string sourceFileName, out List<byte[]> listBytes)
        {
            using (FileStream fileStream = File.OpenRead(sourceFileName))
            {
                using (ZipInputStream inputStream = new ZipInputStream(fileStream))
                {
                    // The list is assigned before the try, so when false is returned it still
                    // holds the entries read before the failure.
                    listBytes = new List<byte[]>();
                    try
                    {
                        ZipEntry entry;
                        while ((entry = inputStream.GetNextEntry()) != null)
                        {
                            // The array length comes from the size recorded in the entry header,
                            // and entries are added in archive order.
                            byte[] data = new byte[entry.Size];
                            inputStream.Read(data, 0, data.Length);
                            listBytes.Add(data);
                        }
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"Failed to execute ZipDeCompressor.DecompressToBytesList: {ex}");
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Returned paths are built as Path.Combine(targetDirectory, entry name), so they are
        /// relative whenever targetDirectory is relative; directory entries are not listed.
        /// </summary>
        public static bool DecompressToDirectory(string sourceFileName, string targetDirectory, out List<string> listFileNames)
        {
            listFileNames = new List<string>();
            using (FileStream fileStream = File.OpenRead(sourceFileName))
            {
                using (ZipInputStream inputStream = new ZipInputStream(fileStream))
                {
                    try
                    {
                        // The base path is computed once and ends with a separator, so a target of
                        // "/tmp/out" does not accept "/tmp/output/a.txt" as inside it.
                        string baseDirectory = GetFullDirectoryPath(targetDirectory);
                        ZipEntry entry;
                        while ((entry = inputStream.GetNextEntry()) != null)
                        {
                            string targetFileName = Path.Combine(targetDirectory, entry.Name);
                            // With an empty target the path is resolved from ".", as
                            // GetFullDirectoryPath does. Example: target "out" in /home/w and
                            // entry "../x.txt" give "/home/w/x.txt", which lacks the prefix
                            // "/home/w/out/".
                            string fullTargetFileName = Path.GetFullPath(string.IsNullOrEmpty(targetDirectory) ? Path.Combine(".", targetFileName) : targetFileName);
                            // The comparison is ordinal, so it is case-sensitive. The exception is
                            // caught below, and files already extracted stay on disk.
                            if (!fullTargetFileName.StartsWith(baseDirectory, StringComparison.Ordinal))
                            {
                                throw new IOException($"Entry '{entry.Name}' is outside the target directory.");
                            }
                            // For a directory entry such as "sub/", the full path ends with a
                            // separator, so GetDirectoryName returns that directory itself and it
                            // gets created.
                            Directory.CreateDirectory(Path.GetDirectoryName(fullTargetFileName));
                            if (entry.IsDirectory)
                            {
                                continue;
                            }
                            listFileNames.Add(targetFileName);

                            byte[] buffer = new byte[4096];
                            // File.Create overwrites any existing file with the same name.
                            using (FileStream targetFileStream = File.Create(targetFileName))
                            {
                                // Reading from the zip stream stops at the end of the current
                                // entry, so each file receives only its own data.
                                StreamUtils.Copy(inputStream, targetFileStream, buffer);
                            }
                        }
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"Failed to execute ZipDeCompressor.DecompressToDirectory: {ex}");
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves an empty or null directory to the current directory and adds a trailing
        /// separator when neither separator is present: "/tmp/out" becomes "/tmp/out/", and
        /// "/tmp/out/" is returned unchanged.
        /// </summary>
        private static string GetFullDirectoryPath(string directory)
        {
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            if (!fullPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
                && !fullPath.EndsWith(Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                fullPath += Path.DirectorySeparatorChar;
            }
            return fullPath;
        }

        /// <summary>
        /// 範囲［１ - ９］、１が最も速く、９が最も圧縮率が高い
        /// 規定値は６
        /// </summary>
        public static int CompressionLevel { get; set; } = 6;
    }
}
