/*
 * Groups a file's path, name, bytes, CRC32 number, FileInfo, watcher change type and association
 * number; path and name start empty, not null.
 */
using System.IO;

namespace Nexus
{
    public class FileToUpload
    {
        public string Path { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
        public byte[] FileData { get; set; }
        public int CreatedCRC32 { get; set; }
        public FileInfo FInfo { get; set; }
        public System.IO.WatcherChangeTypes ChangeType { get; set; }
        public int AssociationType { get; set; }

    }
}
