// Stand-ins for XNA Framework 3.1's storage: a device is a folder under Root ("SavedGames" in the
// working folder) and a container a folder in it. A test may point Root elsewhere or unplug it.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public static string Root = "SavedGames";
        public static bool Unplugged;

        internal StorageDevice() { }

        public bool IsConnected { get { return !Unplugged; } }

        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(Directory.CreateDirectory(System.IO.Path.Combine(Root, titleName)).FullName);
        }
    }

    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string path) { Path = path; }

        public string Path { get; private set; }

        public void Dispose() { }
    }
}
