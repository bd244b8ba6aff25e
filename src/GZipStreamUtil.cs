using System;
using System.IO;
using System.IO.Compression;
using System.Text;

/// <summary>
/// Packs a folder into one gzip package file and unpacks it again, synchronously. Inside the gzip
/// stream each file is: path relative to the folder ('/'-separated, length-prefixed UTF-8), byte
/// count (long), then the bytes. Subfolders are included.
/// </summary>
public static class GZipStreamUtil
{
    public static void CompressDirectory(string sourceDir, string packageFile, Action<string> progress)
    {
        string root = Path.GetFullPath(sourceDir);
        string[] files = Directory.GetFiles(root, "*", SearchOption.AllDirectories);
        Array.Sort(files, StringComparer.Ordinal);
        using (var output = new FileStream(packageFile, FileMode.Create, FileAccess.Write))
        using (var gzip = new GZipStream(output, CompressionMode.Compress))
        using (var writer = new BinaryWriter(gzip, Encoding.UTF8))
        {
            foreach (string file in files)
            {
                string relative = Path.GetRelativePath(root, file).Replace(Path.DirectorySeparatorChar, '/');
                byte[] bytes = File.ReadAllBytes(file);
                writer.Write(relative);
                writer.Write((long)bytes.Length);
                writer.Write(bytes);
                if (progress != null)
                {
                    progress(relative);
                }
            }
        }
    }

    /// <summary>
    /// Writes every file of the package under destDir (created if needed), replacing files that
    /// are there. An entry that would land outside destDir is refused.
    /// </summary>
    public static void DecompressToDirectory(string packageFile, string destDir, Action<string> progress)
    {
        string root = Path.GetFullPath(destDir);
        Directory.CreateDirectory(root);
        using (var input = new FileStream(packageFile, FileMode.Open, FileAccess.Read))
        using (var gzip = new GZipStream(input, CompressionMode.Decompress))
        using (var reader = new BinaryReader(gzip, Encoding.UTF8))
        {
            while (true)
            {
                string relative;
                try
                {
                    relative = reader.ReadString();
                }
                catch (EndOfStreamException)
                {
                    break;
                }
                long length = reader.ReadInt64();
                byte[] bytes = reader.ReadBytes(checked((int)length));
                if (bytes.Length != length)
                {
                    throw new InvalidDataException("Package " + packageFile + " ends inside " + relative);
                }
                string target = Path.GetFullPath(Path.Combine(root, relative.Replace('/', Path.DirectorySeparatorChar)));
                if (!target.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                {
                    throw new InvalidDataException("Package entry outside the folder: " + relative);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.WriteAllBytes(target, bytes);
                if (progress != null)
                {
                    progress(relative);
                }
            }
        }
    }
}
