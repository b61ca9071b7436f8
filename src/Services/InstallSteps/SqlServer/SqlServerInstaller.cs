/*
 * Execute runs VerifyInstallConditions, ExecuteInstallProcess and UpdateUserPassword in that
 * order, stops at the first one that returns false, and calls Success only after all three
 * succeed. The cancellation token is kept in a field for the download wait and for the checks
 * around the installer run. The running Process is kept so that Kill can stop it from another
 * caller. Installer exit codes are mapped to messages as in the LocalDB step, plus one extra code
 * for an existing instance with the same name.
 */
using Pritatec.Setup.Core.Domain;
using Pritatec.Setup.Core.Domain.BancosDeDados;
using Pritatec.Setup.Core.Domain.Interfaces;
using Pritatec.Setup.Core.Extensions;
using Pritatec.Setup.Core.Utils;
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Pritatec.Setup.Core.Services.InstallSteps.SqlServer
{
    /// <summary>
    /// Installs the SQL Server instance named PRITATEC from a setup executable, downloading it
    /// first when the file is absent, then resets the sa login; each stage stops the step on
    /// failure after reporting through _domain.
    /// </summary>
    public class SqlServerInstaller : IInstallStep
    {
        private CancellationToken _cancellationToken;
        private readonly IInstallProcess _domain;
        /// <summary>
        /// Created only when the setup file has to be downloaded; otherwise it stays null.
        /// </summary>
        private IBancoDeDados _sqlServer;
        private readonly string _sqlServerInstallerPath;
        private Process _sqlServerInstallProcess;

        public SqlServerInstaller(IInstallProcess domain, string sqlServerInstallerPath)
        {
            _domain = domain;
            _sqlServerInstallerPath = sqlServerInstallerPath;
        }

        public bool Continue()
        {
            return !_domain.HasError;
        }

        public void Execute(CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;

            _domain.Information("Iniciando a instalação do SQL Server...", "Essa operação pode demorar um pouco.");

            if (!VerifyInstallConditions())
            {
                return;
            }

            if (!ExecuteInstallProcess())
            {
                return;
            }

            // The sa change connects to the instance the installer has just created, so it can
            // only run after a successful install.
            if (!UpdateUserPassword())
            {
                return;
            }

            _domain.Success();
            // The reference is cleared after success so that Kill no longer touches the finished
            // setup process.
            _sqlServerInstallProcess = null;
        }

        public void Kill()
        {
            if (_sqlServerInstallProcess != null && !_sqlServerInstallProcess.HasExited)
            {
                _sqlServerInstallProcess.Kill();
            }
        }

        private async Task AguardarDownloadDoSqlServer()
        {
            // Polls every 500 ms until the download is flagged as done or failed. A cancelled
            // token makes Task.Delay throw and ends the loop with an exception.
            while (!_sqlServer.JaBaixado && !_sqlServer.DownloadComErro)
            {
                await Task.Delay(500, _cancellationToken);
            }
        }

        /// <summary>
        /// Exit code 0 gives null, meaning plain success. Codes 3010 and 1641 give a non-error
        /// restart notice. Every other code, including unlisted ones, is an error that carries its
        /// numeric code.
        /// </summary>
        private IExitCodeMessage AnalyzeInstallResult(int exitCode)
        {
            switch (exitCode)
            {
                case 0:
                    return null; //A instalação do SQL Server foi realizado com sucesso

                case 1223:
                    return new ExitCodeMessage(true, exitCode, "O processo de instalação do SQL Server 2014 foi interrompido.");

                case -2067919934:
                    return new ExitCodeMessage(true, exitCode, "Há alguma reinicialização pendente no sistema. Reinicie a máquina e tente novamente.");

                case -2067723326:
                    return new ExitCodeMessage(true, exitCode, "Há alguma reinicialização pendente no sistema. Reinicie a máquina e tente novamente.");

                case -2067529697:
                    return new ExitCodeMessage(true, exitCode, "Você não possui as permissões necessárias para instalar o SQL Server 2008. Contate o administrador do sistema.");

                case -2067922937:
                    return new ExitCodeMessage(true, exitCode, "Você não possui as permissões necessárias para instalar o SQL Server 2008. Contate o administrador do sistema.");

                case -2067922943:
                    return new ExitCodeMessage(true, exitCode, "O sistema operacional não contém o Service Pack necessário para instalação do SQL Server 2008.");

                case -2067529717:
                    return new ExitCodeMessage(true, exitCode, "Há outra instância do SQL Server com o nome PRITATEC neste computador.");

                case -2067922440:
                    return new ExitCodeMessage(true, exitCode, "Foi detectado uma versão Beta do .NET Framework instalado em seu computador.");

                case -2067922438:
                    return new ExitCodeMessage(true, exitCode, "Foi detectado uma versão Beta do .NET Framework instalado em seu computador.");

                case -2067922430:
                    return new ExitCodeMessage(true, exitCode, "O SQL Server 2008 não suporta a arquitetura do processador de seu computador.");

                case -2067922429:
                    return new ExitCodeMessage(true, exitCode, "O SQL Server 2008 não suporta a arquitetura do processador de seu computador.");

                case 216:
                    return new ExitCodeMessage(true, exitCode, "O SQL Server 2008 não suporta a arquitetura do processador de seu computador.");

                case 3010:
                case 1641:
                    return new ExitCodeMessage(false, exitCode, "Será necessário reiniciar o computador antes de utilizar o Pritatec.");

                default:
                    return new ExitCodeMessage(true, exitCode);
            }
        }

        private void DownloadDoSqlServer()
        {
            BancoDeDadosFactory bancoDeDadosFactory = new BancoDeDadosFactory(new Versoes.VersionController());
            _sqlServer = bancoDeDadosFactory.CreateSqlServer();
            _sqlServer.PropertyChanged += PropertyChanged;

            // Blocks until the download ends so that VerifyInstallConditions can re-check the
            // file. A cancelled token surfaces here as an AggregateException from Wait.
            Task.Run(async () =>
            {
                _sqlServer.ExecutarDownloadDoInstalador();
                await AguardarDownloadDoSqlServer();
            }, _cancellationToken).Wait();
        }

        private bool ExecuteInstallProcess()
        {
            // ConfigurationFile.INI is read from PritatecEnvironment.CurrentDirectory, which is
            // separate from the directory that holds the setup executable.
            string pathConfigurationFile = Path.Combine(PritatecEnvironment.CurrentDirectory, "ConfigurationFile.INI");
            // /hideconsole hides the setup console window. /SkipRules=RebootRequiredCheck skips
            // the pending-restart rule, and /ConfigurationFile supplies the unattended settings.
            var arguments = $@"/hideconsole /SkipRules=RebootRequiredCheck /ConfigurationFile=""{pathConfigurationFile}""";
            // The setup executable is started directly, not through msiexec as in the LocalDB
            // step.
            _sqlServerInstallProcess = Process.Start(_sqlServerInstallerPath, arguments);

            // The token is checked only before and after WaitForExit, so an install in progress is
            // stopped only through Kill.
            if (_cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            _domain.Information("Instalando o SQL Server 2014...", "Essa operação pode demorar um pouco.");
            _sqlServerInstallProcess.WaitForExit();

            if (_cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            IExitCodeMessage installResult = AnalyzeInstallResult(_sqlServerInstallProcess.ExitCode);

            if (installResult != null)
            {
                if (installResult.IsError)
                {
                    _domain.Error(installResult.MessageWithCode);
                    return false;
                }

                // A restart notice is shown as information, and the step still moves on to the
                // password update.
                _domain.Information(installResult.MessageWithCode);
                return true;
            }

            return true;
        }

        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The detail line carries StatusDoProcessamento while the download runs and is null
            // once JaBaixado is true.
            _domain.Information("Fazendo download do instalador", !_sqlServer.JaBaixado ? _sqlServer.StatusDoProcessamento : null);
        }

        private bool UpdateUserPassword()
        {
            // Connects to the instance named PRITATEC on this machine as sa with the credentials
            // held in pass. The connection's Application Name is set to the entry assembly's name.
            string instance = "(local)\\PRITATEC";
            string user = "sa";
            string pass = "<SA_INSTALL_PASSWORD>";
            string name = Assembly.GetEntryAssembly().GetName().Name;

            return UpdateUserPassword(instance, user, pass, name);
        }

        /// <summary>
        /// Runs one batch that sets sa's default database to master, switches to master, and sets a
        /// new sa password with CHECK_POLICY off so it is not checked against the Windows password
        /// policy. The method returns true whenever the batch completes. A connection or SQL
        /// failure throws SqlException out of Execute instead of returning false.
        /// </summary>
        private bool UpdateUserPassword(string instance, string user, string pass, string name)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("ALTER LOGIN [sa] WITH DEFAULT_DATABASE=[master] " +
                "USE [master] " +
                "ALTER LOGIN [sa] WITH PASSWORD=N'<SA_PASSWORD>' , CHECK_POLICY = OFF ");

            using (SqlConnection conn = new SqlConnection($@"Data Source={instance};User ID={user};Password={pass};Application Name={name}"))
            {
                conn.Open();

                SqlCommand cmd = new SqlCommand(builder.ToString(), conn)
                {
                    CommandTimeout = 600
                };

                cmd.ExecuteNonQuery();
                return true;
            }
        }

        private bool VerifyInstallConditions()
        {
            // The download happens only when no file exists at the path; an existing file is used
            // as it is.
            if (!File.Exists(_sqlServerInstallerPath))
            {
                DownloadDoSqlServer();
            }

            // Any download outcome that did not leave a file at the path becomes a reported step
            // error here.
            if (!File.Exists(_sqlServerInstallerPath))
            {
                _domain.Error("O instalador do SQL Server 2014 não foi encontrado.");
                return false;
            }

            return true;
        }
    }
}
