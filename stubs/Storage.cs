// Stand-in for Microsoft.Xna.Framework.Storage (XNA 3.1), which MonoGame lacks: the console's one
// storage device is a real folder, under the user's local application data, or the folder that
// the environment variable BOMBERBOING_STORAGE names.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// The storage device: a folder that holds one container folder per title.
    /// </summary>
    public class StorageDevice
    {
        private readonly string root;

        internal StorageDevice(string root)
        {
            this.root = root;
        }

        /// <summary>
        /// The device the selector picks: BOMBERBOING_STORAGE, or local application data.
        /// </summary>
        internal static StorageDevice Default
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("BOMBERBOING_STORAGE");
                if (String.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "BomberBoing");
                return new StorageDevice(folder);
            }
        }

        /// <summary>
        /// Bytes free on the disk that holds the device's folder.
        /// </summary>
        public long FreeSpace
        {
            get
            {
                Directory.CreateDirectory(root);
                return new DriveInfo(Path.GetFullPath(root)).AvailableFreeSpace;
            }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(Path.Combine(root, titleName));
        }
    }

    /// <summary>
    /// A title's folder on the device, created when opened.
    /// </summary>
    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Path = path;
            Directory.CreateDirectory(path);
        }

        public string Path { get; private set; }

        public void Dispose()
        {
        }
    }
}
