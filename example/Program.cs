/*
 * Compresses the files named after the first argument into the zip at that path, then extracts it
 * into a new folder beside the archive and prints both results and each extracted path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZipDeCompressor;

// Usage: dotnet run --project example -- OUT.zip FILE...
string zipFileName = Path.GetFullPath(args[0]);
List<string> fileNames = args.Skip(1).ToList();
Console.WriteLine($"CompressToFile: {DeCompressor.CompressToFile(zipFileName, fileNames)}");

// The folder takes the archive's name without extension, so /tmp/out.zip extracts into /tmp/out.
string targetDirectory = Path.Combine(Path.GetDirectoryName(zipFileName), Path.GetFileNameWithoutExtension(zipFileName));
Directory.CreateDirectory(targetDirectory);
Console.WriteLine($"DecompressToDirectory: {DeCompressor.DecompressToDirectory(zipFileName, targetDirectory, out List<string> extracted)}");
foreach (string fileName in extracted)
{
    Console.WriteLine(fileName);
}
