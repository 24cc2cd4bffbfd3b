/*
 * Provides text-to-hex conversion over UTF-8, deflate compression and decompression for byte
 * arrays and streams, and password-protected zip reading and writing. All zip helpers share the
 * MELLENO_PASS field as the archive password. The zip helpers catch every exception and report
 * failure only through their return value: an empty string, null or false.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MelleNo2Klient;

internal static class ZLib
{
    /// <summary>
    /// Hexes the UTF-8 bytes, so "A" becomes "41" and "ż" becomes "C5BC".
    /// </summary>
    public static string StringToHex(string data)
    {
        return BytesToHex(Encoding.UTF8.GetBytes(data));
    }

    public static string HexToString(string data)
    {
        var bytes = HexToBytes(data);
        return Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// Each byte is formatted as two lowercase digits, then the whole string is upper-cased; for
    /// example {10, 255} gives "0aff" and then "0AFF".
    /// </summary>
    public static string BytesToHex(byte[] data)
    {
        var sb = new StringBuilder(data.Length * 2);

        foreach (var @byte in data)
        {
            sb.AppendFormat("{0:x2}", @byte);
        }

        return sb.ToString().ToUpper();
    }

    /// <summary>
    /// Reads two characters per byte in either case. With an odd length, the last Substring call
    /// throws, and a non-hex pair makes Convert.ToByte throw.
    /// </summary>
    public static byte[] HexToBytes(string data)
    {
        int length = data.Length;
        var result = new byte[length / 2];

        for (int i = 0; i < length; i += 2)
        {
            result[i / 2] = Convert.ToByte(data.Substring(i, 2), 16);
        }

        return result;
    }

    [Obsolete("Use DeflateStream locally instead")]
    public static byte[] Compress(byte[] data)
    {
        var output = new System.IO.MemoryStream();
        // Decompress reads this same deflate format back.
        var deflater = new ICSharpCode.SharpZipLib.Zip.Compression.Streams.DeflaterOutputStream(output, new Deflater(Deflater.BEST_COMPRESSION));
        deflater.Write(data, 0, data.Length);
        // Close finishes the deflate stream so that all data reaches output. ToArray still works
        // after the MemoryStream is closed.
        deflater.Close();

        return output.ToArray();
    }

    [Obsolete("Use Decompress(Stream) instead")]
    public static byte[] Decompress(byte[] data)
    {
        var output = new System.IO.MemoryStream();

        var inflater = new ICSharpCode.SharpZipLib.Zip.Compression.Streams.InflaterInputStream(new System.IO.MemoryStream(data));

        int read;
        byte[] buffer = new byte[4096];

        // Reads in 4096-byte chunks until Read returns 0, which means the end of the stream.
        while ((read = inflater.Read(buffer, 0, buffer.Length)) > 0)
        {
            output.Write(buffer, 0, read);
        }

        inflater.Close();

        return output.ToArray();
    }

    public static Stream Decompress(Stream inputStream)
    {
        MemoryStream outputStream = new ();

        // Disposing the inflater also closes inputStream, since SharpZipLib streams own their base
        // stream by default.
        using (InflaterInputStream inflater = new (inputStream))
        {
            inflater.CopyTo(outputStream);
        }

        // Rewinds the stream so the caller reads from the start; without this, a read would return
        // nothing.
        outputStream.Position = 0L;

        return outputStream;
    }

    /// <summary>
    /// Unzip all files in zip package to folder. Package is optionally encrypted with MELLENO_PASS.
    /// </summary>
    public static string UnzipAll(string zipName, string folder)
    {
        // Holds the text of the last extracted file. With several entries, only the last one's
        // content is returned, and an archive with no files returns an empty string.
        string result = string.Empty;
        try
        {
            Directory.CreateDirectory(folder);

            string baseFullPath = Path.GetFullPath(folder);
            // The trailing separator keeps the StartsWith check from matching a sibling folder;
            // for example, "C:\out2\a.txt" must not pass for the base "C:\out".
            if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseFullPath += Path.DirectorySeparatorChar;
            }

            using FileStream fileStreamIn = new (zipName, FileMode.Open, FileAccess.Read);
            using ZipFile zipFile = new (fileStreamIn)
            {
                Password = MELLENO_PASS,
            };

            foreach (ZipEntry entry in zipFile)
            {
                if (!entry.IsDirectory)
                {
                    using Stream zipStream = zipFile.GetInputStream(entry);

                    string filePath = Path.GetFullPath(Path.Combine(folder, entry.Name));
                    // Skips, without any error, any entry whose resolved path falls outside the
                    // target folder.
                    if (!filePath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    string? dirPath = Path.GetDirectoryName(filePath);
                    if (!string.IsNullOrEmpty(dirPath))
                    {
                        Directory.CreateDirectory(dirPath);
                    }

                    // The entry's bytes are written unchanged; only the returned content is
                    // decoded as text.
                    using (MemoryStream memoryStream = new ())
                    {
                        zipStream.CopyTo(memoryStream);
                        File.WriteAllBytes(filePath, memoryStream.ToArray());
                        // Rewinds the buffer so it can be decoded after being written out.
                        memoryStream.Position = 0;
                        using StreamReader streamReader = new (memoryStream);
                        result = streamReader.ReadToEnd();
                    }
                }
            }
        }
        catch (Exception)
        {
            // Any failure returns an empty string, which callers treat as a failed extraction.
            return string.Empty;
        }

        return result;
    }

    /// <summary>
    /// Read content of file fileName from zip package
    /// </summary>
    public static string? Unzip(string zipName, string fileName)
    {
        string result = string.Empty;

        // Extract from zip
        try
        {
            using FileStream fileStreamIn = new (zipName, FileMode.Open, FileAccess.Read);
            using ZipFile zipFile = new (fileStreamIn)
            {
                Password = MELLENO_PASS,
            };

            // A missing entry returns an empty string, which callers cannot tell apart from an
            // empty file; a failure returns null.
            ZipEntry? entry = zipFile.GetEntry(fileName);
            if (entry != null)
            {
                using Stream zipStream = zipFile.GetInputStream(entry);
                using StreamReader streamReader = new (zipStream);
                // StreamReader decodes the entry as UTF-8 unless a byte-order mark says otherwise.
                result = streamReader.ReadToEnd();
                return result;
            }
        }
        catch (Exception)
        {
            return null;
        }
        return result;
    }
    public static bool Unzip(string zipName, string fileName, string outputFileName)
    {
        try
        {
            using FileStream? fileStreamIn = new (zipName, FileMode.Open, FileAccess.Read);
            using ZipFile? zipFile = new (fileStreamIn) { Password = MELLENO_PASS };

            // A missing entry is thrown here so that the catch turns it into false. The output
            // file is created only after the entry is found.
            ZipEntry? entry = zipFile.GetEntry(fileName) ?? throw new MellenoException("No entry!");

            using Stream? zipStream = zipFile.GetInputStream(entry);
            using FileStream? fileStreamOut = new (outputFileName, FileMode.Create);

            zipStream.CopyTo(fileStreamOut);
        }
        catch (Exception)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Creates zip file from all files in the folder.
    /// </summary>
    public static bool ZipFolder(string folderPath, string zipName)
    {
        try
        {
            if (File.Exists(zipName))
            {
                // Removes any previous archive so it is rebuilt from scratch.
                File.Delete(zipName);
            }

            List<string> files = [];
            // Only files at the top level are taken; subfolders and their contents are not added.
            foreach (string file in Directory.GetFiles(folderPath))
            {
                files.Add(file);
            }

            using FileStream? fsOut = new (zipName, FileMode.Create);
            using ZipOutputStream? zipStream = new (fsOut);

            // The password is set before the first entry so every entry is encrypted.
            zipStream.Password = MELLENO_PASS;
            zipStream.SetLevel(Deflater.BEST_COMPRESSION);

            foreach (string file in files)
            {
                FileInfo fi = new FileInfo(file);

                // The entry name is the bare file name, so the archive is flat.
                ZipEntry newEntry = new (fi.Name)
                {
                    DateTime = fi.LastWriteTime,
                    Size = fi.Length,
                };

                zipStream.PutNextEntry(newEntry);

                byte[]? buffer = new byte[4096];
                using (FileStream? fileStream = File.OpenRead(file))
                {
                    StreamUtils.Copy(fileStream, zipStream, buffer);
                }
                zipStream.CloseEntry();
            }
            // Finish writes the archive's closing directory; without it, the zip would not be
            // readable.
            zipStream.Finish();

            return true;
        }
        catch (Exception)
        {
            // A failure after the output file was created leaves that partial file on disk.
            return false;
        }
    }

    /// <summary>
    /// Used as the archive password by UnzipAll, both Unzip overloads and ZipFolder.
    /// </summary>
    private static readonly string MELLENO_PASS = "ZIP_PASSWORD_PLACEHOLDER";
}
