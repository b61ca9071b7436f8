/*
 * Runs Pritatec.Setup.exe under mono from the test output folder, then checks its exit code and
 * the first line it writes to standard output.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Xunit;

namespace Pritatec.Setup.Core.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartPrintsTheSetupVersionOrItsUsage()
        {
            // An empty argument list must end the exe with exit code 2.
            Assert.Equal(2, Start("").ExitCode);

            var start = Start(TestFiles.NewFolder());

            Assert.Equal(0, start.ExitCode);
            Assert.Equal("Pritatec Setup " + AssemblyName.GetAssemblyName("Pritatec.Setup.exe").Version.ToString(3), start.StandardOutput.ReadLine());
        }

        private static Process Start(string arguments)
        {
            var process = Process.Start(new ProcessStartInfo("mono", "Pritatec.Setup.exe " + arguments)
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            process.WaitForExit();
            return process;
        }
    }
}
