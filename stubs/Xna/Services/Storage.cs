// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Storage (the one device is a folder on this machine).
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// The device is the folder named by LACROSSE_SAVES, by default "Saves" beside the executable.
    /// </summary>
    public class StorageDevice
    {
        internal StorageDevice()
        {
            string folder = Environment.GetEnvironmentVariable("LACROSSE_SAVES");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Saves");
            }
            Folder = Path.GetFullPath(folder);
        }

        internal string Folder { get; private set; }

        public bool IsConnected { get { return true; } }

        /// <summary>
        /// A container is the folder of that name inside the device, made when missing.
        /// </summary>
        public StorageContainer OpenContainer(string titleName)
        {
            string path = Path.Combine(Folder, titleName);
            Directory.CreateDirectory(path);
            return new StorageContainer(path);
        }
    }

    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
