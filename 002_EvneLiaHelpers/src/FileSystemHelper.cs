/*
 * Thin instance wrapper around Directory.CreateDirectory, which also creates any missing parent
 * folders.
 */
using System.IO;

namespace EvneLia.Helpers
{
    public class FileSystemHelper
    {
        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }
    }
}
