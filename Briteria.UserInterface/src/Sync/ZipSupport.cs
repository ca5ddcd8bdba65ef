using Java.Util.Zip;
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

namespace Briteria.UserInterface.Sync
{
    /// <summary>
    /// The two Compress overloads fail differently: the directory overload throws, while the list
    /// overload logs and returns false.
    /// </summary>
    public class ZipSupport
    {
        /// <summary>
        /// Compress a directory in a zipfile
        /// </summary>
        public static void Compress(string from, string to, HashSet<string> excludeFolders)
        {
            // if an old zip file exists, delete it
            if (File.Exists(to))
            {
                File.Delete(to);
            }
            // write the new zip to the file system
            using (FileStream outputFileStream = new FileStream(to, FileMode.Create, FileAccess.Write))
            {
                using (ZipOutputStream zipStream = new ZipOutputStream(outputFileStream))
                {
                    CompressDirectory(from, zipStream, excludeFolders);
                    // Finish writes the zip's central directory. It runs before the streams are
                    // disposed so the archive is complete.
                    zipStream.Finish();
                }
            }
        }

        /// <summary>
        /// Recurses depth first. parent is the entry path prefix, e.g. "logs/old", which gives
        /// entries like "logs/old/a.txt". Excluded folders match by name at any depth, so excluding
        /// "tmp" skips every folder called tmp. A missing root throws ArgumentException.
        /// </summary>
        static void CompressDirectory(string dir2zip, ZipOutputStream zipStream, HashSet<string> foldersToExclude, string parent = "")
        {
            if (!Directory.Exists(dir2zip))
                throw new ArgumentException("Directory given does not exists. [" + dir2zip + "]");

            DirectoryInfo folderDir = new DirectoryInfo(dir2zip);

            // process all files directly under that folder
            foreach (FileInfo fileName in folderDir.GetFiles())
            {

                // Entry names are built with '/' whatever the platform separator is.
                string relativePath = string.IsNullOrEmpty(parent) ? fileName.Name : parent + "/" + fileName.Name;
                AddFileToArchive(zipStream, relativePath, fileName.FullName);
            }

            // process all files in all sub folders
            foreach (DirectoryInfo directory in folderDir.GetDirectories().Where(directory => !foldersToExclude.Contains(directory.Name)))
            {
                string nested = string.IsNullOrEmpty(parent) ? directory.Name : parent + "/" + directory.Name;
                CompressDirectory(directory.FullName, zipStream, foldersToExclude, nested);
            }
        }

        /// <summary>
        /// Zips a copy named "&lt;path&gt;.&lt;ticks&gt;.temp" written next to the original, and
        /// loads the whole copy into memory. The copy lands in the folder being zipped, but
        /// GetFiles has already returned its array, so the copy is never added. finally deletes the
        /// copy even when copying or writing fails.
        /// </summary>
        static void AddFileToArchive(ZipOutputStream zipStream, string relativePath, string fullPath)
        {
            // make a temporary file
            string tempName = string.Format("{0}.{1}.temp", fullPath, DateTime.UtcNow.Ticks);
            try
            {
                // make a copy of the file
                File.Copy(fullPath, tempName);

                // add an entry to the zip output stream
                zipStream.PutNextEntry(new ZipEntry(relativePath));

                // send it all to the compressed zip stream
                byte[] buffer = File.ReadAllBytes(tempName);
                zipStream.Write(buffer, 0, buffer.Length);

                // close the entry
                zipStream.CloseEntry();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Problem compressing " + ex.Message);
                // Rethrows after printing, so the caller still sees the original exception.
                throw;
            }
            finally
            {
                // delete the old temp file if it exists
                if (File.Exists(tempName))
                    File.Delete(tempName);
            }
        }
   
        /// <summary>
        /// Compress a list of files in a zipfile
        /// </summary>
        public static bool Compress(List<string> from, string to)
        {
            // Any failure, including a missing input file, is logged and reported as false.
            // Whatever was written to 'to' stays on disk.
            try
            {
                // if an old zip file exists, delete it

                if (File.Exists(to))
                {
                    File.Delete(to);
                }

                // write the new zip to the file system
                using (FileStream outputFileStream = new FileStream(to, FileMode.Create, FileAccess.Write))
                {
                    using (ZipOutputStream zipStream = new ZipOutputStream(outputFileStream))
                    {
                        CompressFileList(from, zipStream);
                        zipStream.Finish();
                    }
                }
            }
            catch (Exception exc)
            {
                Briteria.Logger.Logger.Default.Log(exc);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Every file goes to the archive root under its bare name. Two inputs with the same name
        /// in different folders make a duplicate entry, which Java's ZipOutputStream rejects with a
        /// ZipException.
        /// </summary>
        static void CompressFileList(List<string> files, ZipOutputStream zipStream, string parent = "")
        {

            foreach (var file in files)
            {
                // One missing file aborts the whole list.
                if (!File.Exists(file))
                    throw new ArgumentException("Directory given does not exists. [" + file + "]");

                FileInfo fileInfo = new FileInfo(file);

                string relativePath = string.IsNullOrEmpty(parent) ? fileInfo.Name : parent + "/" + fileInfo.Name;
                AddFileToArchive(zipStream, relativePath, fileInfo.FullName);
            }
        }

    }
}
