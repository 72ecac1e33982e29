using System;
using System.IO;
using System.IO.MemoryMappedFiles;
namespace com.lanritro.foundation.drivers.shm
{
    /// <summary>
    /// A file-backed memory map that processes on the same machine share by its path.
    /// </summary>
    public class fMemoryMap : IDisposable
    {
        private readonly MemoryMappedFile myFile;
        private readonly MemoryMappedViewAccessor myView;

        /// <summary>
        /// Maps size bytes of the file at path; create makes the file when it is missing, else
        /// a missing file throws FileNotFoundException.
        /// </summary>
        public fMemoryMap(string path, int size, bool create)
        {
            if (create)
            {
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }
            FileStream file = new FileStream(path, create ? FileMode.OpenOrCreate : FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
            if (file.Length < size)
            {
                file.SetLength(size);
            }
            myFile = MemoryMappedFile.CreateFromFile(file, null, size, MemoryMappedFileAccess.ReadWrite, HandleInheritability.None, false);
            myView = myFile.CreateViewAccessor(0, size);
        }

        public long ReadInt64(int pos)
        {
            return myView.ReadInt64(pos);
        }

        public void Write(int pos, long value)
        {
            myView.Write(pos, value);
        }

        public void ReadArray(int pos, byte[] buffer, int offset, int count)
        {
            myView.ReadArray(pos, buffer, offset, count);
        }

        public void WriteArray(int pos, byte[] buffer, int offset, int count)
        {
            myView.WriteArray(pos, buffer, offset, count);
        }

        public void Dispose()
        {
            myView.Dispose();
            myFile.Dispose();
        }
    }
}
