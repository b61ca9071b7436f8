// Replacement for SevenZipSharp's SevenZipCompressor: the callers only set the library path
// through it.
namespace SevenZip
{
    public class SevenZipCompressor : SevenZipBase
    {
    }
}
