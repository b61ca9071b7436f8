using System;
using Pritatec.Setup.Core.Domain.Interfaces;
using Pritatec.Setup.Core.Utils.Interfaces;

namespace Pritatec.Setup.Core.Utils
{
	/// <summary>
	/// Classe para Pritatec MultiSat
	/// </summary>
	internal sealed class AppTypeMultiSat : IAppType
	{
		#region PROPRIEDADES
		/// <inheritdoc />
		public string AppColorHex => "#4b2a81";

		/// <inheritdoc />
		public string AppColorOverHex => "#6a4b9d";

		/// <inheritdoc />
		public string AppNameVersao => "Pritatec-MultiSat";

		/// <inheritdoc />
		public string AssemblyVersionFile => "PritatecMultiSat.exe";

		/// <inheritdoc />
		public Func<IConfiguracoesDaInstalacao, IVersaoInstalacao> GetVersaoSelecionada => conf => conf.VersaoDeInstalacaoDoMultiSat;

		/// <inheritdoc />
		public string LogoPath => "..\\Resources\\img_logo_media_multisat.png";

		/// <inheritdoc />
		public string SearchPath => "..\\Resources\\magnifying-glass_blueberry.png";

		/// <inheritdoc />
		public Action<IConfiguracoesDaInstalacao, IVersaoInstalacao> SetVersaoSelecionada => (conf, versao) => conf.VersaoDeInstalacaoDoMultiSat = versao;

		/// <inheritdoc />
		public string SpinningPath => "..\\Resources\\process_ring_blueberry.gif";

		/// <inheritdoc />
		public string StoreFolder => "MultiSat";

		/// <inheritdoc />
		public bool TipoComputador => false;

		/// <inheritdoc />
		public string Title => "Pritatec MultiSat";

		/// <inheritdoc />
		public string VersionFileName => "Pritatec.Loja";

		/// <inheritdoc />
		public string ZipFolderIdentifier => "Pritatec.MultiSat";
		#endregion
	}
}
