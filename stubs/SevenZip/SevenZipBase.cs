// Replacement for SevenZipSharp, which NuGet does not serve here. SevenZipSharp drives the native
// 7za.dll; this hands the 7z work on to SharpCompress instead, so there is no library to load.
namespace SevenZip
{
    public abstract class SevenZipBase
    {
        /// <summary>
        /// SharpCompress reads 7z in managed code, so the path of 7za.dll is not needed.
        /// </summary>
        public static void SetLibraryPath(string libraryPath)
        {
        }
    }
}
