/*
 * File system operations: create a directory, delete a file, check whether a file exists, and open
 * a stream.
 */
using System.IO;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
    public interface IFileSystem
    {
        void CreateDirectory(string path);
        void DeleteFile(string path);
        bool FileExists(string path);

        Stream OpenFile(string path, FileMode mode, FileAccess access);
    }
}
