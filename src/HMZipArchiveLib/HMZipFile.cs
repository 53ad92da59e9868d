/*
 * Opens a zip archive for update when constructed and keeps it open until Close disposes it.
 */
using System.IO.Compression;

namespace HMZipArchiveLib
{
    public class HMZipFile
    {
        readonly ZipArchive archive;

        public HMZipFile(string path)
        {
            archive = ZipFile.Open(path, ZipArchiveMode.Update);
        }

        public void Close()
        {
            archive.Dispose();
        }
    }
}
