/*
 * Compresses a directory tree into a package archive. Compress collects the matching files. For
 * each one, AddFileToZip opens or creates the archive, replaces any part with the same name and
 * copies the file in through CopyStream; the progress callback then gets the file name and the
 * running percentage. Part names come from MakeRelativePath, the file's directory relative to its
 * drive root.
 */
using Ixroro.Web;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;

namespace Ixroro.Tools
{
    static public class Backup
    {
        public delegate void Progress(String fileName, Single percent);

        const long BUFFER_SIZE = 4096;

        static private void AddFileToZip(String zipFilename, String fileToAdd)
        {
            // The package is opened and closed once per file, so parts already in an existing
            // archive are kept.
            using (Package zip = System.IO.Packaging.Package.Open(zipFilename, FileMode.OpenOrCreate))
            {
                // Spaces become underscores only in the part name; the file is still read from its
                // original path.
                string destFilename = fileToAdd.Replace(' ', '_');
                Uri uri = PackUriHelper.CreatePartUri(new Uri(MakeRelativePath(Path.GetPathRoot(destFilename), Path.GetDirectoryName(destFilename)) +  Path.GetFileName(destFilename), UriKind.Relative));
                // Adding a file whose part name already exists replaces the earlier content.
                if (zip.PartExists(uri))
                {
                    zip.DeletePart(uri);
                }
                PackagePart part = zip.CreatePart(uri, MimeTypes.GetMimeType(Path.GetExtension(destFilename)), CompressionOption.Normal);
                using (FileStream fileStream = new FileStream(fileToAdd, FileMode.Open, FileAccess.Read))
                {
                    using (Stream dest = part.GetStream())
                    {
                        CopyStream(fileStream, dest);
                    }
                }
            }
        }

        static private void CopyStream(FileStream inputStream, Stream outputStream)
        {
            // The buffer holds at most 4096 bytes and is never larger than the file; an empty file
            // gives a zero-length buffer, so the first Read returns 0 and nothing is written.
            long bufferSize = inputStream.Length < BUFFER_SIZE ? inputStream.Length : BUFFER_SIZE;
            byte[] buffer = new byte[bufferSize];
            int bytesRead = 0;
            while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
            {
                outputStream.Write(buffer, 0, bytesRead);
            }
        }

        static private String MakeRelativePath(String fromPath, String toPath)
        {
            if (String.IsNullOrEmpty(fromPath))
            {
                throw new ArgumentNullException("fromPath");
            }
            if (String.IsNullOrEmpty(toPath))
            {
                throw new ArgumentNullException("toPath");
            }
            // Resolving fromPath against toPath gives the root as a URI, e.g. C:\ from
            // C:\data\logs; the relative URI from there is data/logs, returned as \data\logs\ with
            // platform separators.
            Uri tPfrom = new Uri(new Uri(toPath), fromPath);
            Uri tPto = new Uri(toPath);
            string strRelC = Uri.UnescapeDataString(tPfrom.MakeRelativeUri(tPto).ToString());
            return String.Format("{0}{1}{2}", System.IO.Path.DirectorySeparatorChar, strRelC.Replace('/', System.IO.Path.DirectorySeparatorChar), System.IO.Path.DirectorySeparatorChar);
        }

        static public void Compress(DirectoryInfo dirSource, DirectoryInfo dirDest, String archiveName, Progress progress, params string[] filePatterns)
        {
            if (filePatterns == null)
            {
                filePatterns = new string[] { "*.*" };
            }
            if (filePatterns.Length == 0)
            {
                filePatterns = new string[] { "*.*" };
            }
            String archiveDir = dirDest.FullName + "\\" + archiveName;
            List<FileInfo> filesInfo = new List<FileInfo>();
            foreach (var pattern in filePatterns)
            {
                // A file matching several patterns is listed once per match, so its part is
                // rewritten and it counts again toward progress.
                filesInfo.AddRange(dirSource.GetFiles(pattern, SearchOption.AllDirectories));
            }
            Single percent = 0;
            // With no files the step is infinite but the loop never runs; otherwise percent ends
            // near 100, subject to float rounding.
            Single step = 100f / filesInfo.Count;
            foreach (FileInfo fi in filesInfo)
            {
                AddFileToZip(archiveDir, fi.FullName);
                percent += step;
                progress(fi.Name, percent);
            }
        }
    }
}
