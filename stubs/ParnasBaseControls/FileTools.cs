// Stand-in for the ParnasBaseControls library: opening and creating files without exceptions.
using System;
using System.Diagnostics;
using System.IO;

namespace ParnasBaseControls;

public static class FileTools
{
    /// <summary>
    /// Opens <paramref name="path"/> in <paramref name="mode"/>; null when it cannot be opened
    /// (for example FileMode.Open on a missing file). Modes that may create the file create its
    /// folder first. Open is read-only, Append write-only, the others read/write.
    /// </summary>
    public static FileStream OpenFileStream(string path, FileMode mode)
    {
        if (string.IsNullOrWhiteSpace(path))
            return null;
        try
        {
            if (mode != FileMode.Open && mode != FileMode.Truncate)
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!string.IsNullOrEmpty(folder))
                    Directory.CreateDirectory(folder);
            }
            FileAccess access = mode switch
            {
                FileMode.Open => FileAccess.Read,
                FileMode.Append => FileAccess.Write,
                _ => FileAccess.ReadWrite,
            };
            return new FileStream(path, mode, access, FileShare.Read);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException
                                  || e is ArgumentException || e is NotSupportedException)
        {
            Debug.WriteLine($"FileTools: cannot open {path}: {e.Message}");
            return null;
        }
    }

    /// <summary>Creates the file, and its folder, when it does not exist; an existing file is left as is.</summary>
    public static void CheckExistsFile(string path)
    {
        if (File.Exists(path))
            return;
        string folder = Path.GetDirectoryName(Path.GetFullPath(path));
        if (!string.IsNullOrEmpty(folder))
            Directory.CreateDirectory(folder);
        using (new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite)) { }
    }
}
