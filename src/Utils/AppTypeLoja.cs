/*
 * Supplies the fixed settings for the Loja application type: colours, resource image paths, the
 * folder and file names used to find and read its packages, and a getter/setter pair that reads
 * and writes VersaoDeInstalacaoDoLoja on the installation settings.
 */
using Pritatec.Setup.Core.Domain.Interfaces;
using Pritatec.Setup.Core.Utils.Interfaces;
using System;

namespace Pritatec.Setup.Core.Utils
{
    sealed internal class AppTypeLoja : IAppType
    {
        public string AppColorHex => "#ff7f00";
        public string AppNameVersao => "Pritatec-Loja";
        public string AppColorOverHex => "#c66300";
        public string AssemblyVersionFile => "Pritatec.exe";
        public Func<IConfiguracoesDaInstalacao, IVersaoInstalacao> GetVersaoSelecionada => conf => conf.VersaoDeInstalacaoDoLoja;
        public string LogoPath => "..\\Resources\\img_logo_media_loja.png";
        public string SearchPath => "..\\Resources\\magnifying-glass_pumpkin_orange.png";
        public Action<IConfiguracoesDaInstalacao, IVersaoInstalacao> SetVersaoSelecionada => (conf, versao) => conf.VersaoDeInstalacaoDoLoja = versao;
        public string SpinningPath => "..\\Resources\\process_ring_pumpkin_orange.gif";
        public string StoreFolder => "Loja";
        public bool TipoComputador => true;
        public string Title => "Pritatec Loja";
        public string VersionFileName => "Pritatec.Loja";
        /// <summary>
        /// When passed with AssemblyVersionFile to AssemblyService.GetVersions, this makes the
        /// archive entry read Pritatec.Loja\Pritatec.exe.
        /// </summary>
        public string ZipFolderIdentifier => "Pritatec.Loja";
    }
}
