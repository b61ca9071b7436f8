// Replacement for SevenZipSharp's SevenZipArchiveException: thrown for an archive that can't be
// read or an entry it doesn't hold.
using System;

namespace SevenZip
{
    public class SevenZipArchiveException : Exception
    {
        public SevenZipArchiveException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
