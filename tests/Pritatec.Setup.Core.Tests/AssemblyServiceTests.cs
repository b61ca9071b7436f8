/*
 * Fills a store folder with three packages. It checks that GetVersions keeps only the package
 * whose Pritatec.Loja folder holds a Pritatec.exe with a readable version. It also checks that the
 * version is stored in fileHashesConfig.xml under the package's MD5, and that later calls take it
 * from there.
 */
using Pritatec.Setup.Core.Services;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Pritatec.Setup.Core.Tests
{
    public class AssemblyServiceTests
    {
        [Fact]
        public void GetVersionsReadsTheVersionInsideThePackageAndKeepsItsMd5()
        {
            var source = TestFiles.NewFolder();
            var store = TestFiles.NewFolder();
            TestFiles.WriteAssembly(Path.Combine(source, "Pritatec.Loja", "Pritatec.exe"), new Version(3, 4, 5, 6));
            File.WriteAllText(Path.Combine(source, "leiame.txt"), "sem executável");
            // Only loja.7z holds a versioned exe. The other two packages are dropped: outro.7z has
            // only leiame.txt, and vazio.7z has an empty Pritatec.exe.
            var package = TestFiles.Write7z(Path.Combine(store, "loja.7z"), source, "Pritatec.Loja");
            TestFiles.Write7z(Path.Combine(store, "outro.7z"), source, "leiame.txt");
            var vazio = TestFiles.NewFolder();
            Directory.CreateDirectory(Path.Combine(vazio, "Pritatec.Loja"));
            File.WriteAllBytes(Path.Combine(vazio, "Pritatec.Loja", "Pritatec.exe"), new byte[0]);
            TestFiles.Write7z(Path.Combine(store, "vazio.7z"), vazio, "Pritatec.Loja");

            var versions = new AssemblyService(new AppConfig()).GetVersions(store, "Pritatec.Loja", "Pritatec.exe");

            var versao = Assert.Single(versions);
            Assert.Equal("3.4.5.6", versao.Versao);
            Assert.Equal(package, versao.CaminhoDoArquivo);

            // This is the lowercase hex MD5 of the whole package file, which AppConfig uses as the
            // key.
            var md5 = string.Concat(System.Security.Cryptography.MD5.Create().ComputeHash(File.ReadAllBytes(package)).Select(b => b.ToString("x2")));
            Assert.Equal("3.4.5.6", new AppConfig().GetFileVersion(md5));
            Assert.Contains(md5, File.ReadAllText("fileHashesConfig.xml"));

            // The second call takes the version from fileHashesConfig.xml, not from the archive.
            new AppConfig().SetFileVersion(md5, "9.9.9.9");
            Assert.Equal("9.9.9.9", new AssemblyService(new AppConfig()).GetVersions(store, "Pritatec.Loja", "Pritatec.exe").Single().Versao);
        }
    }
}
