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

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
