/*
 * Packs byte arrays or files into zip archives with SharpZipLib's ZipOutputStream, and unpacks
 * archives back into byte arrays or files with ZipInputStream. Each compress overload creates the
 * target file and adds one entry per input with PutNextEntry, Write or Copy, and CloseEntry. It
 * then closes the stream and reports success as a bool. The decompress methods walk entries with
 * GetNextEntry until it returns null, and hand results back through out lists.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;

namespace ZipDeCompressor
{
    /// <summary>
    /// 压缩解压缩类
    /// </summary>
    public static class DeCompressor
    {
        //压缩过程
        static int _compressionLevel = 6;
        /// <summary>
        /// Because the class is static, every caller shares this one value, which starts at 6.
        /// </summary>
        public static int CompressionLevel { get { return _compressionLevel; } set { _compressionLevel = value; } }

        /// <summary>
        /// 将byte流压缩成zip文件
        /// </summary>
        /// <param name="targetFileName"></param>
        /// <param name="bytes"></param>
        public static bool CompressToFile(string targetFileName, byte[] bytes)
        {
            bool bret = false;
            // File.Create runs before the try, so a bad target path throws to the caller instead
            // of returning false.
            ZipOutputStream outZipStream = new ZipOutputStream(File.Create(targetFileName));
            try
            {
                // The single entry is always named File0, with no extension, whatever the bytes
                // contain.
                ZipEntry entry = new ZipEntry("File0");
                outZipStream.PutNextEntry(entry);
                outZipStream.Write(bytes, 0, bytes.Length);
                outZipStream.CloseEntry();
                bret = true;
            }
            catch (Exception ex)
            {
                bret = false;
                outZipStream.CloseEntry();
            }
            // With IsStreamOwner set, Close also closes the FileStream opened by File.Create.
            outZipStream.IsStreamOwner = true;
            outZipStream.Close();
            return bret;
        }

        /// <summary>
        /// 将单个文件压缩为一个Zip文件
        /// </summary>
        /// <param name="targetFileName"></param>
        /// <param name="sourceFileName"></param>
        public static bool CompressToFile(string targetFileName, string sourceFileName)
        {
            bool bret = false;
            ZipOutputStream outZipStream = new ZipOutputStream(File.Create(targetFileName));
            try
            {
                FileInfo info = new FileInfo(sourceFileName);
                //产生的压缩文件中，对于同一目录下的不同文件名压缩文件的时候，用不同的目录名字效果比同一个目录的，不同文件名要好,所以取短文件名
                ZipEntry entry = new ZipEntry(ZipEntry.CleanName(Path.GetFileName(sourceFileName)));
                // The source's last write time and length go into the entry header before
                // PutNextEntry writes that header.
                entry.DateTime = info.LastWriteTime;
                entry.Size = info.Length;
                outZipStream.PutNextEntry(entry);
                byte[] buffer = new byte[4096];
                using (FileStream strmFile = File.OpenRead(sourceFileName))
                {
                    // StreamUtils.Copy moves the file through the 4096-byte buffer until the
                    // source is exhausted, so the whole file is never held in memory.
                    ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(strmFile, outZipStream, buffer);
                }
                outZipStream.CloseEntry();
                bret = true;
                outZipStream.Close();
                return bret;
            }
            catch (Exception ex)
            {
                bret = false;
                // Finish writes the central directory for the entries completed so far, and then
                // Close releases the file.
                outZipStream.Finish();
                outZipStream.Close();
                return bret;
            }
        }

        /// <summary>
        /// 将byte流压缩成zip文件
        /// </summary>
        /// <param name="targetFileName"></param>
        /// <param name="bytesList"></param>
        public static bool CompressToFile(string targetFileName, List<byte[]> bytesList)
        {
            bool bret = false;
            ZipOutputStream outZipStream = new ZipOutputStream(File.Create(targetFileName));
            // Starting at -1 lets the pre-increment name the first entry File0.xml, then
            // File1.xml, File2.xml and so on.
            int index = -1;
            foreach (byte[] bytes in bytesList)
            {
                try
                {
                    ZipEntry entry = new ZipEntry(string.Format("File{0}.xml", ++index));
                    outZipStream.PutNextEntry(entry);
                    outZipStream.Write(bytes, 0, bytes.Length);
                    outZipStream.CloseEntry();
                    // bret becomes true only after at least one array is written, so an empty
                    // bytesList produces an archive with no entries and returns false.
                    bret = true;
                }
                catch (Exception ex)
                {
                    // The first array that fails stops the loop and returns false, and the arrays
                    // before it stay in the archive.
                    bret = false;
                    outZipStream.CloseEntry();
                    outZipStream.Close();
                    return bret;
                }
            }
            outZipStream.IsStreamOwner = true;
            outZipStream.Close();
            return bret;
        }

        /// <summary>
        /// 将多个文件压缩为一个Zip文件
        /// </summary>
        /// <param name="targetFileName"></param>
        /// <param name="listFileNames"></param>
        public static bool CompressToFile(string targetFileName, List<string> listFileNames)
        {
            // Unlike the byte-list overload, this one returns true for an empty listFileNames.
            ZipOutputStream outZipStream = new ZipOutputStream(File.Create(targetFileName));
            foreach (string fileName in listFileNames)
            {
                try
                {
                    FileInfo info = new FileInfo(fileName);
                    //产生的压缩文件中，对于同一目录下的不同文件名压缩文件的时候，用不同的目录名字效果比同一个目录的，不同文件名要好,所以取短文件名
                    ZipEntry entry = new ZipEntry(ZipEntry.CleanName(Path.GetFileName(fileName)));
                    entry.DateTime = info.LastWriteTime;
                    entry.Size = info.Length;
                    outZipStream.PutNextEntry(entry);
                    byte[] buffer = new byte[4096];
                    using (FileStream strmFile = File.OpenRead(fileName))
                    {
                        ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(strmFile, outZipStream, buffer);
                    }
                    outZipStream.CloseEntry();
                }
                catch (Exception ex)
                {
                    // A file that cannot be read ends the loop at once, and the archive keeps only
                    // the files before it.
                    outZipStream.Finish();
                    outZipStream.Close();
                    return false;
                }
            }
            outZipStream.IsStreamOwner = true;
            outZipStream.Close();
            return true;
        }

        //解压到文件夹

        /// <summary>
        /// 解压Zip文件到byte列表
        /// </summary>
        /// <param name="sourceFileName"></param>
        /// <param name="listBytes"></param>
        public static bool DecompressToBytesList(string sourceFileName, out List<byte[]> listBytes)
        {
            bool bret = false;
            ZipInputStream inpZipStream = new ZipInputStream(File.OpenRead(sourceFileName));
            listBytes = new List<byte[]>();
            // Entries are read in archive order, so listBytes[i] belongs to the i-th entry, and an
            // archive with no entries returns false.
            ZipEntry entry = inpZipStream.GetNextEntry();
            while (entry != null)
            {
                // The buffer length comes from the Size recorded in the entry header.
                byte[] buffer = new byte[entry.Size];
                inpZipStream.Read(buffer, 0, buffer.Length);
                listBytes.Add(buffer);
                bret = true;
                entry = inpZipStream.GetNextEntry();
            }
            return bret;
        }

        /// <summary>
        /// 解压Zip文件到指定的文件夹
        /// </summary>
        /// <param name="sourceFileName"></param>
        /// <param name="targetDirectory"></param>
        /// <param name="listFileNames"></param>
        public static bool DecompressToDirectory(string sourceFileName, string targetDirectory, out List<string> listFileNames)
        {
            bool bret = false;
            ZipInputStream inpZipStream = new ZipInputStream(File.OpenRead(sourceFileName));
            listFileNames = new List<string>();
            try
            {
                // A null or empty targetDirectory resolves to the current directory, and the full
                // path gives a fixed base for checking each entry.
                string baseDirectory = Path.GetFullPath(string.IsNullOrEmpty(targetDirectory) ? "." : targetDirectory);
                // The trailing separator stops a sibling folder such as C:\out2 from passing the
                // prefix test against the base C:\out.
                string basePrefix = baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDirectory : baseDirectory + Path.DirectorySeparatorChar;
                ZipEntry entry = inpZipStream.GetNextEntry();
                while (entry != null)
                {
                    string fileName = Path.Combine(targetDirectory, entry.Name);
                    string fullPath = Path.GetFullPath(Path.Combine(baseDirectory, entry.Name));
                    // An entry whose name resolves outside the base, for example through ..
                    // segments, raises an IOException, and the catch below turns that into a false
                    // return.
                    if (!fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("Zip entry lies outside the target directory: " + entry.Name);
                    }
                    // Parent folders are created even for directory entries, which are then
                    // skipped without writing a file.
                    Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                    if (entry.IsDirectory)
                    {
                        entry = inpZipStream.GetNextEntry();
                        continue;
                    }
                    // The name reported to the caller is built from targetDirectory as given, not
                    // from the resolved fullPath.
                    listFileNames.Add(fileName);
                    byte[] buffer = new byte[4096];
                    using (FileStream strmFile = File.Create(fileName))
                    {
                        // Copy reads the zip stream only to the end of the current entry, which
                        // leaves it ready for the next GetNextEntry.
                        ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(inpZipStream, strmFile, buffer);
                    }
                    bret = true;
                    entry = inpZipStream.GetNextEntry();
                }
            }
            catch
            {
                // On any failure the method returns false, but listFileNames keeps the names added
                // so far, and files already written stay on disk.
                bret = false;
                inpZipStream.Close();
            }
            return bret;
        }
    }
}
