using Pritatec.Setup.Core.Utils;
using VersionService;
using System;

namespace Pritatec.Setup.Core.Tests
{
    /// <summary>
    /// The version service stand-in, started in the test process on a free port.
    /// </summary>
    public class VersionServiceFixture : IDisposable
    {
        public VersionServiceFixture()
        {
            Server = new VersionServer(TestFiles.FreePort());
            Server.Start();
        }

        public VersionServer Server { get; }

        /// <summary>
        /// Sets the environment as a start on x64 pointed at the stand-in, with a new origin folder
        /// and no version asked for yet.
        /// </summary>
        public void ResetEnvironment()
        {
            PritatecEnvironment.UrlApiControleDeVersao = Server.ApiUrl;
            PritatecEnvironment.OriginDirectory = TestFiles.NewFolder();
            PritatecEnvironment.BitProcess = "x64";
            PritatecEnvironment.LastVersion = null;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
