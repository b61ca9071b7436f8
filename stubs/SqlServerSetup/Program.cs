// Stand-in for the SQL Server 2014 setup program, served by the version service stand-in: it
// installs nothing, and exits 0 when the file given by /ConfigurationFile= exists, else 2 (file
// not found).
using System.IO;
using System.Linq;

namespace SqlServerSetup
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            const string option = "/ConfigurationFile=";
            var configurationFile = args.FirstOrDefault(x => x.StartsWith(option))?.Substring(option.Length).Trim('"');
            return configurationFile != null && File.Exists(configurationFile) ? 0 : 2;
        }
    }
}
