/*
 * Static helpers that pick apart path and file-name strings and wrap a few System.IO calls. The
 * name and extension methods split text with TWordInStr, which merges runs of separators and
 * ignores leading and trailing ones, so no piece is ever empty and an out-of-range piece reads as
 * "#Err".
 */
using StandartHelperLibrary.TextHelper;
using System;
using System.Collections.Generic;

namespace StandartHelperLibrary.FileHelper
{
    public class TFile
    {
        public static string GetCurrentPath()
        {
            return System.IO.Directory.GetCurrentDirectory();
        }

        public static string GetLicensePath()
        {
            // Resolves to a Sandbox folder under the user's local application data folder, and
            // creates it on first use so callers can write into it at once.
            string licenseDir = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)                
               , "Sandbox");
            if (!System.IO.Directory.Exists(licenseDir))
            {                
                System.IO.Directory.CreateDirectory(licenseDir);
            }
            return licenseDir;
        }

        public static string GetExtFromName(string FileName)
        {
            TWordInStr tword = new TWordInStr(FileName, '.', '\t');
            // Splits on dots, with tab as the second separator: "a.tar.gz" gives "gz", while
            // "name", "name." and ".rc" each yield one piece and return empty.
            if (tword.CountWords <= 1) return "";
            return tword.Word(tword.CountWords - 1);
        }

        public static string GetNameFromPath(string Path)
        {
            TWordInStr tword = new TWordInStr(Path, '/', '\\');
            // Takes the last piece after / or \, ignoring a trailing slash, so "dir/sub/" gives
            // "sub"; an empty path gives "#Err".
            return tword.Word(tword.CountWords - 1);
        }

        public static string GetNameWithoutExtFromPath(string Path)
        {
            TWordInStr tword = new TWordInStr(Path, '/', '\\');
            // Keeps the text before the first dot of the last path piece, so "a/b.tar.gz" gives
            // "b".
            TWordInStr nameWords = new TWordInStr(tword.Word(tword.CountWords - 1), '.', '\t');
            return nameWords.Word(0);
        }

        public static string GetPathFromFileName(string Path)
        {
            return System.IO.Path.GetDirectoryName(Path);
        }

        /// <summary>
        /// Drops the last dot-separated piece of the whole path: "a.b.c" gives "a.b", but
        /// "dir.v1/file" gives "dir". A path of one piece (no dot) comes back as it is.
        /// </summary>
        public static string DeleteExtInFileName(string Path)
        {
            TWordInStr tword = new TWordInStr(Path, '.', '\t');
            if (tword.CountWords < 2)
                return Path;
            string  fileName = "";
            for (int i = 0; i < tword.CountWords - 1; i++)
            {
                fileName = fileName + tword.Word(i)+".";
            }
            // The loop leaves a dot after every kept piece, and this drops the last one; empty
            // pieces vanish in the split, so "a..b.c" gives "a.b".
            fileName = fileName.Remove(fileName.Length-1);
            return fileName;
        }

        public static bool IsFile(string Path)
        {
            return System.IO.File.Exists(Path);
        }

        public static void CreateDirectory(string Path)
        {
            System.IO.Directory.CreateDirectory(Path);
        }

        public static void DeleteDirectory(string Path)
        {
            System.IO.Directory.Delete(Path, true);
        }

        public static byte[] ReadFile(string Path)
        {            
            System.IO.FileStream fileStream = new System.IO.FileStream(Path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            // Sizes the buffer to the whole file and fills it with one Read call; FileMode.Open
            // throws if the file does not exist.
            byte[] buffer = new byte[fileStream.Length];
            fileStream.Read(buffer, 0, (int)fileStream.Length);
            fileStream.Dispose();
            fileStream.Close();
            return buffer;
        }
    }
}
