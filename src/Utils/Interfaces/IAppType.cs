/*
 * Describes one installable app, for internal code only: its colours, image paths, folders, title
 * and version file details.
 */
using Pritatec.Setup.Core.Domain.Interfaces;
using System;

namespace Pritatec.Setup.Core.Utils.Interfaces
{
    internal interface IAppType
    {
        string AppColorHex { get; }

        string AppColorOverHex { get; }

        string AppNameVersao { get; }

        string AssemblyVersionFile { get; }

        /// <summary>
        /// Together with SetVersaoSelecionada, this lets shared code read and write one app's
        /// version choice in IConfiguracoesDaInstalacao without naming the property.
        /// </summary>
        Func<IConfiguracoesDaInstalacao, IVersaoInstalacao> GetVersaoSelecionada { get; }

        string LogoPath { get; }

        string SearchPath { get; }

        Action<IConfiguracoesDaInstalacao, IVersaoInstalacao> SetVersaoSelecionada { get; }

        string SpinningPath { get; }

        string StoreFolder { get; }

        bool TipoComputador { get; }

        string Title { get; }

        string VersionFileName { get; }

        string ZipFolderIdentifier { get; }
    }
}
