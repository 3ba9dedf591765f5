/*
 * Checks that a folder exists, waiting at most one second for the answer.
 */
using System.IO;
using System.Threading.Tasks;

namespace LogUILibrary.Helpers
{
    public static class PathHelper
    {
        public static bool TestFolder(string folderPath)
        {
            bool isDirectoryOK = false;
            if (string.IsNullOrWhiteSpace(folderPath))
                return isDirectoryOK;
            try
            {
                // If the check has not finished within 1000 ms, or throws, the result stays false;
                // a later result is written after the method has returned and is lost.
                Task.Factory.StartNew(() => isDirectoryOK = Directory.Exists(folderPath)).Wait(1000);
            }
            catch { }
            return isDirectoryOK;
        }
    }
}
