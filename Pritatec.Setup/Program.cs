/*
 * Runs the setup from the console. It first fills the shared PritatecEnvironment settings, then
 * prints the setup version, the state of both database installers, the legacy install state and
 * the app versions found under the start folder. The words after the install directory become a
 * ConfiguracoesDaInstalacao. From that configuration, InstallStepFactory builds the steps and
 * fills a shared process collection, where step i is paired with process i. The steps run in
 * order, each status change is echoed through InstallProcessPropertyChanged, and Ctrl+C cancels
 * the token and kills the running step.
 */
using Pritatec.Setup.Core.Domain;
using Pritatec.Setup.Core.Domain.BancosDeDados;
using Pritatec.Setup.Core.Domain.Interfaces;
using Pritatec.Setup.Core.Extensions;
using Pritatec.Setup.Core.Helper;
using Pritatec.Setup.Core.Services;
using Pritatec.Setup.Core.Services.InstallSteps;
using Pritatec.Setup.Core.Services.InstallSteps.Factory;
using Pritatec.Setup.Core.Services.RegistrosDoWindows;
using Pritatec.Setup.Core.Services.Versoes;
using Pritatec.Setup.Core.Utils;
using Pritatec.Setup.Core.Utils.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;

namespace Pritatec.Setup
{
    /// <summary>
    /// Console start standing in for the setup's WPF window: it sets the environment, lists what
    /// the window would show, fills the choices from the command line and runs the install steps.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// These words are matched against the arguments after the directory, and they are also
        /// used to reject a first argument that is an option instead of a directory.
        /// </summary>
        private static readonly string[] _opcoes = { "localdb", "sqlserver", "caixa", "loja", "multisat", "migrar-legado", "desinstalar-legado", "ponto-principal", "ponto-adicional" };
        /// <summary>
        /// Holds the last line printed, so that repeated status events with the same text print
        /// only once.
        /// </summary>
        private static string _ultimaLinha;

        private static int Main(string[] args)
        {
            // The install directory must come first. For example, "Pritatec.Setup.exe loja" prints
            // the usage and exits with 2, which is kept apart from the 1 given for a failed
            // install.
            if (args.Length == 0 || _opcoes.Contains(args[0]))
            {
                Console.Error.WriteLine("Uso: Pritatec.Setup.exe <diretório de instalação> [" + string.Join("] [", _opcoes) + "]");
                return 2;
            }

            // Both directories start at the executable's folder, and the app versions listed below
            // are read from folders under OriginDirectory.
            PritatecEnvironment.OriginDirectory = PritatecEnvironment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // This is chosen by the bitness of the operating system, not by the bitness of this
            // process.
            PritatecEnvironment.BitProcess = Environment.Is64BitOperatingSystem ? "x64" : "x86";
            // The URL loaded by ArquivoDevOps wins when it is not null; otherwise the production
            // constant is used.
            PritatecEnvironment.UrlApiControleDeVersao = new ArquivoDevOps().CarregarUrlApiControleDeVersao() ?? Constants.UrlApiControleDeVersaoProducao;

            var assemblyService = new AssemblyService(new AppConfig());
            Console.WriteLine(assemblyService.GetVersaoSetup());

            // These objects are not only for display. As InstallStepFactoryTests notes, the
            // factory fills the installer names that the steps read later, so these calls must
            // come before InstallStepFactory.Create.
            var bancoDeDadosFactory = new BancoDeDadosFactory(new VersionController());
            foreach (var banco in new[] { bancoDeDadosFactory.CreateLocalDb(), bancoDeDadosFactory.CreateSqlServer() })
            {
                Console.WriteLine($"{banco.Descricao}: instalador {(banco.JaBaixado ? "já baixado" : "não baixado")}");
            }

            var registroDoWindows = new RegistroDoWindows();
            Console.WriteLine($"Pritatec legado instalado: {PritatecLegadoHelper.ExisteAlgumaPritatecLegadoInstalado(registroDoWindows)}, compatível: {PritatecLegadoHelper.ExisteAlgumaPritatecLegadoComCompatibilidadeInstalado(registroDoWindows, out _)}");

            // Every argument after the directory counts as a choice. Matching is exact and
            // case-sensitive, unknown words are ignored, and a repeated word has no extra effect.
            var escolhas = args.Skip(1).ToList();
            var configuracoes = new ConfiguracoesDaInstalacao
            {
                DiretorioDeInstalacao = args[0],
                InstalarLocalDb = escolhas.Contains("localdb"),
                InstalarSqlServer = escolhas.Contains("sqlserver"),
                MigrarOPritatecLegadoParaLocalDb = escolhas.Contains("migrar-legado"),
                DesinstalarOPritatecLegado = escolhas.Contains("desinstalar-legado"),
                PontoPrincipal = escolhas.Contains("ponto-principal"),
                PontoAdicional = escolhas.Contains("ponto-adicional")
            };

            // The Caixa versions are always listed, but the most recent one becomes the Caixa's
            // version only when "caixa" was chosen; a null action means list only.
            ListarVersoes(assemblyService, "Pritatec Caixa", "Caixa", "Pritatec.Pdv", Constants.PritatecCaixaExecutavel,
                escolhas.Contains("caixa") ? versao => configuracoes.VersaoDeInstalacaoDoCaixa = versao : (Action<IVersaoInstalacao>)null);
            foreach (IAppType appType in new IAppType[] { new AppTypeLoja(), new AppTypeMultiSat() })
            {
                // The choice word must equal the lowercased StoreFolder. Each lambda captures its
                // own appType, because a foreach variable is fresh on every iteration.
                ListarVersoes(assemblyService, appType.Title, appType.StoreFolder, appType.ZipFolderIdentifier, appType.AssemblyVersionFile,
                    escolhas.Contains(appType.StoreFolder.ToLower()) ? versao => appType.SetVersaoSelecionada(configuracoes, versao) : (Action<IVersaoInstalacao>)null);
            }

            var installProcesses = new ObservableCollection<IInstallProcess>();
            // The handler is handed to the factory so that changes on the processes it adds to
            // installProcesses reach the console.
            var installSteps = new InstallStepFactory(configuracoes, new PritatecUtil(), registroDoWindows, installProcesses, InstallProcessPropertyChanged).Create();

            using (var cancellationTokenSource = new CancellationTokenSource())
            {
                // The step is declared outside the loop so the Ctrl+C handler can kill whichever
                // step is running; before the first step it is null.
                IInstallStep installStep = null;
                Console.CancelKeyPress += (sender, e) =>
                {
                    // Setting Cancel keeps the process alive, so the loop can stop and the exit
                    // code below still gets computed.
                    e.Cancel = true;
                    cancellationTokenSource.Cancel();
                    installStep?.Kill();
                };

                // The loop uses an index because a step's process is read at the same position in
                // installProcesses.
                for (int i = 0; i < installSteps.Count; i++)
                {
                    installStep = installSteps[i];
                    try
                    {
                        installStep.Execute(cancellationTokenSource.Token);
                    }
                    catch (Exception ex)
                    {
                        // A thrown exception marks that step's process with the innermost message,
                        // and no later step runs.
                        installProcesses[i].Error(ex.GetBaseException().Message);
                        break;
                    }

                    // A step can also stop the run without an error by returning false from
                    // Continue.
                    if (!installStep.Continue())
                    {
                        break;
                    }
                }
            }

            // Steps that were never reached leave their processes unfinished, so a break also
            // gives 1. For example, if step 2 of 3 throws, process 3 is not Finished and the
            // result is 1. When nothing was chosen the collection is empty, All is true and the
            // result is 0.
            return installProcesses.All(x => x.Finished && !x.HasError) ? 0 : 1;
        }

        /// <summary>
        /// Builds "Name: Result Status" with trailing spaces trimmed. It prints only for
        /// StatusDescription changes, and only when the line differs from the last one printed.
        /// </summary>
        private static void InstallProcessPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var installProcess = (IInstallProcess)sender;
            var linha = $"{installProcess.Name}: {installProcess.ResultDescription} {installProcess.StatusDescription}".TrimEnd();
            if (e.PropertyName == nameof(IInstallProcess.StatusDescription) && linha != _ultimaLinha)
            {
                Console.WriteLine(_ultimaLinha = linha);
            }
        }

        /// <summary>
        /// Lists the versions found under the start's folder, marks the highest as the most recent
        /// and, when the app was asked for, selects it.
        /// </summary>
        private static void ListarVersoes(AssemblyService assemblyService, string titulo, string pasta, string zipFolderIdentifier, string assemblyVersionFile, Action<IVersaoInstalacao> selecionar)
        {
            var versoes = assemblyService.GetVersions(Path.Combine(PritatecEnvironment.OriginDirectory, pasta), zipFolderIdentifier, assemblyVersionFile);
            // The highest AssemblyVersion wins. If no versions are found, the result is null, and
            // nothing is marked or selected.
            var maisRecente = versoes.OrderByDescending(x => x.AssemblyVersion).FirstOrDefault();
            if (maisRecente != null)
            {
                maisRecente.MaisRecente = true;
                selecionar?.Invoke(maisRecente);
            }

            Console.WriteLine($"{titulo}: {(versoes.Count == 0 ? "nenhuma versão encontrada" : string.Join(", ", versoes.Select(x => x.DescricaoDetalhada)))}");
        }
    }
}
