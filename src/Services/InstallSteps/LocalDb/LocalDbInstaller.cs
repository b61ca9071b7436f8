/*
 * Installs SQL Server LocalDB as one setup step by running its MSI package silently and reporting
 * progress and outcome through the IInstallProcess it was given. Execute stores the cancellation
 * token in a field for the helpers, then makes sure the installer file exists, downloading it
 * through BancoDeDadosFactory when it is missing. It then runs msiexec and maps the exit code to
 * an error, a notice or plain success. The running Process is kept in a field so that Kill, called
 * from outside, can stop it. Continue lets the caller ask whether the step ended without an error
 * on its domain object.
 */
using Pritatec.Setup.Core.Domain;
using Pritatec.Setup.Core.Domain.BancosDeDados;
using Pritatec.Setup.Core.Domain.Interfaces;
using Pritatec.Setup.Core.Extensions;
using Pritatec.Setup.Core.Utils;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Pritatec.Setup.Core.Services.InstallSteps.LocalDb
{
    public class LocalDbInstaller : IInstallStep
    {
        /// <summary>
        /// Execute sets this field, and the download wait and the installer-run checks read it. It
        /// holds the default token until Execute runs.
        /// </summary>
        private CancellationToken _cancellationToken;
        private readonly IInstallProcess _domain;
        /// <summary>
        /// Created only when the installer file is missing at start; otherwise it stays null.
        /// </summary>
        private IBancoDeDados _localDb;
        private readonly string _localDbInstallerPath;
        private Process _localDbInstallProcess;

        public LocalDbInstaller(IInstallProcess domain, string localDbInstallerPath)
        {
            _domain = domain;
            _localDbInstallerPath = localDbInstallerPath;
        }

        /// <summary>
        /// The caller uses this to decide whether to go on: it is false once an Error has been
        /// reported on _domain.
        /// </summary>
        public bool Continue()
        {
            return !_domain.HasError;
        }

        public void Execute(CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;

            _domain.Information("Iniciando a instalação do LocalDB...", "Essa operação pode demorar um pouco.");

            // Each helper reports its own error on _domain before returning false, so Execute only
            // has to stop. On the cancellation paths no Error is reported.
            if (!VerifyInstallConditions())
            {
                return;
            }

            if (!ExecuteInstallProcess())
            {
                return;
            }

            _domain.Success();
            // Clearing the reference after success turns Kill into a no-op. After a failed or
            // cancelled run the exited Process stays referenced, and Kill skips it because
            // HasExited is true.
            _localDbInstallProcess = null;
        }

        public void Kill()
        {
            // A null field means the installer was never started. HasExited avoids killing a
            // process that already finished.
            if (_localDbInstallProcess != null && !_localDbInstallProcess.HasExited)
            {
                _localDbInstallProcess.Kill();
            }
        }

        private async Task AguardarDownloadDoLocalDb()
        {
            // Polls every 500 ms until the download is flagged as done or failed. Cancelling the
            // token makes Task.Delay throw, which ends the loop with an exception instead of a
            // result.
            while (!_localDb.JaBaixado && !_localDb.DownloadComErro)
            {
                await Task.Delay(500, _cancellationToken);
            }
        }

        /// <summary>
        /// Maps msiexec's exit code to a message. Exit code 0 gives null, meaning plain success.
        /// Codes 3010 and 1641 give a non-error notice that a restart is needed. Every other code
        /// is an error. Codes not listed fall to the default case, which has no text and carries
        /// only the code.
        /// </summary>
        private IExitCodeMessage AnalyzeInstallResult(int exitCode)
        {
            switch (exitCode)
            {
                case 0:
                    return null; //A instalação do LocalDB foi realizado com sucesso

                case 1223:
                    return new ExitCodeMessage(true, exitCode, "O processo de instalação do Local DB foi interrompido.");

                case -2067919934:
                    return new ExitCodeMessage(true, exitCode, "Há alguma reinicialização pendente no sistema. Reinicie a máquina e tente novamente.");

                case -2067723326:
                    return new ExitCodeMessage(true, exitCode, "Há alguma reinicialização pendente no sistema. Reinicie a máquina e tente novamente.");

                case -2067529697:
                    return new ExitCodeMessage(true, exitCode, "Você não possui as permissões necessárias para instalar o Local DB. Contate o administrador do sistema.");

                case -2067922937:
                    return new ExitCodeMessage(true, exitCode, "Você não possui as permissões necessárias para instalar o Local DB. Contate o administrador do sistema.");

                case -2067922943:
                    return new ExitCodeMessage(true, exitCode, "O sistema operacional não contém o Service Pack necessário para instalação do Local DB.");

                case -2067922440:
                    return new ExitCodeMessage(true, exitCode, "Foi detectado uma versão Beta do .NET Framework instalado em seu computador.");

                case -2067922438:
                    return new ExitCodeMessage(true, exitCode, "Foi detectado uma versão Beta do .NET Framework instalado em seu computador.");

                case -2067922430:
                    return new ExitCodeMessage(true, exitCode, "O Local DB não suporta a arquitetura do processador de seu computador.");

                case -2067922429:
                    return new ExitCodeMessage(true, exitCode, "O Local DB não suporta a arquitetura do processador de seu computador.");

                case 216:
                    return new ExitCodeMessage(true, exitCode, "O Local DB não suporta a arquitetura do processador de seu computador.");

                case 3010:
                case 1641:
                    return new ExitCodeMessage(false, exitCode, "Será necessário reiniciar o computador antes de utilizar o Pritatec.");

                default:
                    return new ExitCodeMessage(true, exitCode);
            }
        }

        /// <summary>
        /// Blocks the calling thread until the download ends, because VerifyInstallConditions
        /// checks the file on disk right after this returns.
        /// </summary>
        private void DownloadDoLocalDb()
        {
            BancoDeDadosFactory bancoDeDadosFactory = new BancoDeDadosFactory(new Versoes.VersionController());
            _localDb = bancoDeDadosFactory.CreateLocalDb();
            // Subscribed so that download progress changes are forwarded to _domain through the
            // PropertyChanged handler below.
            _localDb.PropertyChanged += PropertyChanged;

            // If the token is cancelled, the task ends cancelled and Wait throws an
            // AggregateException, which this class does not catch.
            Task.Run(async () =>
            {
                _localDb.ExecutarDownloadDoInstalador();
                await AguardarDownloadDoLocalDb();
            }, _cancellationToken).Wait();
        }

        private bool ExecuteInstallProcess()
        {
            _localDbInstallProcess = new Process(); //executa o passo de passivel possibilidade de erro
            _localDbInstallProcess.StartInfo.FileName = "msiexec.exe";
            // /qn runs with no user interface and /i installs the package at the quoted path.
            // ALLUSERS=1 makes it a per-machine install, and IACCEPTSQLLOCALDBLICENSETERMS=YES
            // accepts the license so the silent install is not blocked by it.
            _localDbInstallProcess.StartInfo.Arguments = $@" /qn /i ""{_localDbInstallerPath}"" ALLUSERS=1 IACCEPTSQLLOCALDBLICENSETERMS=YES";
            _localDbInstallProcess.Start();

            // The token is checked only before and after the wait. WaitForExit itself does not
            // observe it, so stopping an install in progress has to go through Kill.
            if (_cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            _domain.Information("Instalando o LocalDB...", "Essa operação pode demorar um pouco.");
            _localDbInstallProcess.WaitForExit();

            if (_cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            // A process ended by Kill also reaches this line with its exit code if the token was
            // not cancelled. That code then goes through the same mapping.
            IExitCodeMessage installResult = AnalyzeInstallResult(_localDbInstallProcess.ExitCode);

            if (installResult != null)
            {
                if (installResult.IsError)
                {
                    _domain.Error(installResult.MessageWithCode);
                    return false;
                }

                // A non-error result such as a required restart is shown as information, and the
                // step still counts as successful.
                _domain.Information(installResult.MessageWithCode);
                return true;
            }

            return true;
        }

        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // While the download is in progress the detail line shows StatusDoProcessamento. Once
            // JaBaixado is true, the detail is passed as null.
            _domain.Information("Fazendo download do instalador", !_localDb.JaBaixado ? _localDb.StatusDoProcessamento : null);
        }

        private bool VerifyInstallConditions()
        {
            // The download runs only when the file is absent. A file already at the path is used
            // as it is.
            if (!File.Exists(_localDbInstallerPath))
            {
                DownloadDoLocalDb();
            }

            // The second check turns any download outcome that did not produce the file into a
            // reported step error.
            if (!File.Exists(_localDbInstallerPath))
            {
                _domain.Error("Não foi possível localizar o instalador do LocalDB.");
                return false;
            }

            return true;
        }
    }
}
