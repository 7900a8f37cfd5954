/*
 * Exercises DeCompressor round trips in a fresh temporary directory: single byte arrays,
 * byte-array lists, single files and file lists are compressed and read back. Archives written
 * directly with SharpZipLib check folder entries and the refusal of paths that leave the target. A
 * missing source, a compression level of 10 and an escaping entry all surface as false returns
 * rather than exceptions. xUnit creates a new class instance for each test and disposes it
 * afterwards, so every test gets its own directory, which is then deleted recursively.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace ZipDeCompressor.Tests
{
    // One class, so that the tests never change the static CompressionLevel at the same time.
    public class DeCompressorTests : IDisposable
    {
        /// <summary>
        /// The prefix only starts the folder name; the system adds a unique suffix so parallel or
        /// repeated runs don't collide.
        /// </summary>
        private readonly string _directory = Directory.CreateTempSubdirectory("zipdecompressor").FullName;

        public void Dispose() => Directory.Delete(_directory, true);

        private string PathOf(string name) => Path.Combine(_directory, name);

        /// <summary>
        /// Returns the full path so it can be passed straight to CompressToFile or put in a file
        /// list.
        /// </summary>
        private string WriteFile(string name, string content)
        {
            File.WriteAllText(PathOf(name), content);
            return PathOf(name);
        }

        [Fact]
        public void ByteArrayComesBackFromBytesList()
        {
            byte[] bytes = Encoding.UTF8.GetBytes("<root>byte array</root>");

            Assert.True(DeCompressor.CompressToFile(PathOf("bytes.zip"), bytes));

            Assert.True(DeCompressor.DecompressToBytesList(PathOf("bytes.zip"), out List<byte[]> listBytes));
            // Assert.Single fails unless exactly one entry comes back, then the content must match
            // byte for byte.
            Assert.Equal(bytes, Assert.Single(listBytes));
        }

        [Fact]
        public void SmallFileIsRestoredToDirectory()
        {
            string source = WriteFile("a.txt", "hello small");
            string target = Directory.CreateDirectory(PathOf("out")).FullName;

            Assert.True(DeCompressor.CompressToFile(PathOf("one.zip"), source));

            Assert.True(DeCompressor.DecompressToDirectory(PathOf("one.zip"), target, out List<string> names));
            Assert.Equal(Path.Combine(target, "a.txt"), Assert.Single(names));
            Assert.Equal("hello small", File.ReadAllText(Path.Combine(target, "a.txt")));
        }

        [Fact]
        public void BytesListIsWrittenAsNumberedXmlEntries()
        {
            var bytesList = new List<byte[]> { Encoding.UTF8.GetBytes("<first/>"), Encoding.UTF8.GetBytes("<second/>") };

            Assert.True(DeCompressor.CompressToFile(PathOf("list.zip"), bytesList));

            using (var zipFile = new ZipFile(PathOf("list.zip")))
            {
                // Entry names come from the list index, in list order, with an xml extension,
                // whatever the bytes hold.
                Assert.Equal(new[] { "File0.xml", "File1.xml" }, zipFile.Cast<ZipEntry>().Select(entry => entry.Name));
            }
            Assert.True(DeCompressor.DecompressToBytesList(PathOf("list.zip"), out List<byte[]> listBytes));
            // Equal compares the lists element by element, so both the order and the content of
            // each array must survive.
            Assert.Equal(bytesList, listBytes);
        }

        [Fact]
        public void FileListIsRestoredToDirectory()
        {
            // Each step adds a digit plus "line", five characters, so the text is 5000 characters
            // long, far larger than a.txt.
            string large = string.Concat(Enumerable.Range(0, 1000).Select(i => $"{i % 10}line"));
            var files = new List<string> { WriteFile("a.txt", "hello small"), WriteFile("b.txt", large) };
            string target = Directory.CreateDirectory(PathOf("out")).FullName;

            Assert.True(DeCompressor.CompressToFile(PathOf("files.zip"), files));

            Assert.True(DeCompressor.DecompressToDirectory(PathOf("files.zip"), target, out List<string> names));
            // Only each source's file name is kept: names are full paths inside target, in the
            // order the files were given.
            Assert.Equal(new[] { "a.txt", "b.txt" }.Select(name => Path.Combine(target, name)), names);
            Assert.Equal("hello small", File.ReadAllText(names[0]));
            Assert.Equal(large, File.ReadAllText(names[1]));
        }

        [Fact]
        public void FolderEntriesAndSubfoldersAreRestored()
        {
            // Written directly with SharpZipLib so the archive holds an explicit folder entry
            // followed by a file whose subfolder has no entry of its own.
            using (var outputStream = new ZipOutputStream(File.Create(PathOf("folders.zip"))))
            {
                outputStream.PutNextEntry(new ZipEntry("dir/"));
                outputStream.PutNextEntry(new ZipEntry("dir/sub/c.txt"));
                outputStream.Write(Encoding.UTF8.GetBytes("nested"));
            }
            string target = Directory.CreateDirectory(PathOf("out")).FullName;

            Assert.True(DeCompressor.DecompressToDirectory(PathOf("folders.zip"), target, out List<string> names));
            // The folder entry adds nothing to the returned names; the single file must exist, so
            // its parent folders were created.
            Assert.Equal("nested", File.ReadAllText(Assert.Single(names)));
        }

        [Fact]
        public void CompressionLevelIsAppliedAndChecked()
        {
            // Four hundred copies of the same tag give very repetitive data, so level 9 output is
            // clearly smaller than stored output.
            byte[] bytes = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("<item>compressible</item>", 400)));
            try
            {
                // Level 0 stores the data without deflate compression, giving the size baseline.
                DeCompressor.CompressionLevel = 0;
                Assert.True(DeCompressor.CompressToFile(PathOf("stored.zip"), bytes));
                DeCompressor.CompressionLevel = 9;
                Assert.True(DeCompressor.CompressToFile(PathOf("best.zip"), bytes));
                Assert.True(new FileInfo(PathOf("best.zip")).Length < new FileInfo(PathOf("stored.zip")).Length);

                // Ten is outside the accepted range, and the call returns false instead of
                // throwing.
                DeCompressor.CompressionLevel = 10;
                Assert.False(DeCompressor.CompressToFile(PathOf("wrong.zip"), bytes));
            }
            finally
            {
                // Puts the static level back to 6 even when an assertion throws, so later tests
                // don't run with 0, 9 or 10.
                DeCompressor.CompressionLevel = 6;
            }
        }

        [Fact]
        public void MissingSourceFileReturnsFalse()
        {
            Assert.False(DeCompressor.CompressToFile(PathOf("missing.zip"), PathOf("missing.txt")));
            // A real file comes before the missing one, yet the whole call must still report
            // failure.
            Assert.False(DeCompressor.CompressToFile(PathOf("missing.zip"), new List<string> { WriteFile("a.txt", "a"), PathOf("missing.txt") }));
        }

        [Fact]
        public void EntryOutsideTargetDirectoryIsRefused()
        {
            using (var outputStream = new ZipOutputStream(File.Create(PathOf("evil.zip"))))
            {
                // The parent-directory step would place the file in the test directory, beside
                // out, if the name were used as given.
                outputStream.PutNextEntry(new ZipEntry("../x.txt"));
                outputStream.Write(Encoding.UTF8.GetBytes("outside"));
            }
            string target = Directory.CreateDirectory(PathOf("out")).FullName;

            Assert.False(DeCompressor.DecompressToDirectory(PathOf("evil.zip"), target, out _));
            // Failure alone isn't enough: no file may have been written above target.
            Assert.False(File.Exists(PathOf("x.txt")));
        }
    }
}
