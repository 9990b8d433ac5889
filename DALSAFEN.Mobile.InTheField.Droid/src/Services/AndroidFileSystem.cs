using System.IO;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.InTheField.Droid.Services
{
    class AndroidFileSystem : IFileSystem
    {
        public void CreateDirectory(string path) => Directory.CreateDirectory(path);

        public void DeleteFile(string path) => File.Delete(path);

        public bool FileExists(string path) => File.Exists(path);

        public Stream OpenFile(string path, FileMode mode, FileAccess access) => File.Open(path, mode, access);
    }
}
