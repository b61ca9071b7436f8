/*
 * Migrates and retires an older local install in two optional phases chosen by the installation
 * settings. Execute first kills the legacy processes and checks the installed version. When
 * MigrarOPritatecLegadoParaLocalDb is set, it then verifies that both servers answer, checks the
 * SQL Server version, backs up each listed database and restores it into LocalDB, rewrites the
 * updater config, writes .bak files in the updater's Database folder, and only then drops the
 * originals. When DesinstalarOPritatecLegado is set, it removes the legacy point-of-sale folder,
 * the Windows services and, unless PontoPrincipal, the main product. Diagnostic detail goes to the
 * _sw log, and user-facing messages go through _installProcess.
 */
using Pritatec.Setup.Core.Domain.Interfaces;
using Pritatec.Setup.Core.Extensions;
using Pritatec.Setup.Core.Helper;
using Pritatec.Setup.Core.Services.RegistrosDoWindows;
using Pritatec.Setup.Core.Utils.Interfaces;
using System;
using System.Configuration.Install;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Xml;

namespace Pritatec.Setup.Core.Services.InstallSteps.Pritatec.Legado
{
    /// <summary>
    /// Retires an older local install. Its databases are backed up from the "(local)\PRITATEC"
    /// instance and restored into LocalDB, the updater is repointed, and the old services and
    /// products are removed. Each step returns false to stop the chain and reports through
    /// _installProcess.
    /// </summary>
    public class PritatecLegadoInstallStep : IInstallStep
    {
        #region DECLARAÇÕES
        /// <summary>
        /// This is the LocalDB instance that GetConnectionLocalDb connects to;
        /// AlterarConfigDoUpdaterParaOLocalDb writes its own literal for the same instance.
        /// </summary>
        private const string _localDBHost = "(localdb)\\MSSQLLOCALDB";
        private readonly IConfiguracoesDaInstalacao _configuracoesDaInstalacao;
        private readonly IPritatecUtil _pritatecUtil;
        private readonly IInstallProcess _installProcess;
        private readonly IRegistroDoWindows _registroDoWindows;

        /// <summary>
        /// Order matters, because backup, restore and drop all walk this list in sequence. Each
        /// name must exist on SQL Server unless it is also listed in _bancosDeDadosOpcionais.
        /// </summary>
        private string[] _bancosDeDados = new string[]
        {
            "Pritatec",
            "PritatecPdv",
            "Labeltec",
            "Reportec",
            "Unife",
        };

        /// <summary>
        /// A database listed here may be absent. ValidarSeBancoExiste then returns false without an
        /// error, and the restore loop skips it when no .bak was made.
        /// </summary>
        private string[] _bancosDeDadosOpcionais = new string[]
        {
            "PritatecPdv"
        };
        /// <summary>
        /// Kept in a field so Kill can end the MsiExec process that DesinstalarCasoExista is
        /// waiting on.
        /// </summary>
        private Process _desinstalador;
        private bool _continue = true;
        /// <summary>
        /// Opened by Execute. Log writes nothing while this is null, so messages from calls made
        /// before Execute are dropped.
        /// </summary>
        private StreamWriter _sw;
        #endregion

        #region CONSTRUTORES
        public PritatecLegadoInstallStep(IInstallProcess installProcess, IConfiguracoesDaInstalacao configuracoesDaInstalacao, IPritatecUtil pritatecUtil, IRegistroDoWindows registroDoWindows)
        {
            _installProcess = installProcess;
            _configuracoesDaInstalacao = configuracoesDaInstalacao;
            _pritatecUtil = pritatecUtil;
            _registroDoWindows = registroDoWindows;
        }
        #endregion

        #region MÉTODOS PÚBLICOS
        /// <summary>
        /// Becomes false as soon as any stage reports an error through _installProcess, even an
        /// error the stage itself continued past.
        /// </summary>
        public bool Continue() => _continue && !_installProcess.HasError;

        public void Execute(System.Threading.CancellationToken cancellationToken)
        {
            // The log sits in the current working directory and is overwritten on every run.
            var logFilePath = Path.Combine(Environment.CurrentDirectory, "pritatec-legado.log");
            _sw = new StreamWriter(logFilePath, false);

            // Disposing here covers every early return; Success below is reached only when no
            // stage returned false.
            using (_sw)
            {
                if (!FinalizarTodosOsProcessosDoPritatecLegado(cancellationToken))
                {
                    return;
                }

                if (!VersaoDoLegadoInstaladaPossuiCompatibilidade(cancellationToken))
                {
                    return;
                }

                // The order protects the data: both connections are proven first, every database
                // is restored into LocalDB before the updater is repointed, and the originals are
                // dropped only after all earlier stages succeed.
                if (_configuracoesDaInstalacao.MigrarOPritatecLegadoParaLocalDb)
                {
                    if (!TentarConexoesComOsBancosDeDados(cancellationToken))
                    {
                        return;
                    }

                    if (!ValidarVersaoDoSqlServer(cancellationToken))
                    {
                        return;
                    }

                    if (!BackupERestoreDasBasesDeDadosExistentes(cancellationToken))
                    {
                        return;
                    }

                    if (!AlterarConfigDoUpdaterParaOLocalDb(cancellationToken))
                    {
                        return;
                    }

                    if (!GerarArquivosDeExecucaoDoUpdater(cancellationToken))
                    {
                        return;
                    }

                    if (!DropDasBasesDeDadosAntigasNoSqlServer(cancellationToken))
                    {
                        return;
                    }
                }

                // This phase depends only on its own flag, so it runs whether or not migration
                // ran.
                if (_configuracoesDaInstalacao.DesinstalarOPritatecLegado)
                {
                    if (!DesinstalarOPritatecCaixaDoLegadoCasoExista(cancellationToken))
                    {
                        return;
                    }

                    // The services are removed before the main product, and only when the
                    // point-of-sale removal above succeeded.
                    if (!DesinstalarOsServicosWindowsDoPritatecLegado(cancellationToken))
                    {
                        return;
                    }

                    // When PontoPrincipal is true, the Pritatec Windows product is left installed.
                    // Only the point-of-sale product and the services are removed.
                    if (!_configuracoesDaInstalacao.PontoPrincipal && !DesinstalarOPritatecWindowsDoLegadoCasoExista(cancellationToken))
                    {
                        return;
                    }
                }
            }

            _installProcess.Success();
        }

        /// <summary>
        /// Only the MsiExec child is ended; database and file work in progress is not interrupted.
        /// </summary>
        public void Kill()
        {
            if (_desinstalador != null && !_desinstalador.HasExited)
            {
                _desinstalador.Kill();
            }
        }
        #endregion

        #region MÉTODOS PRIVADOS
        /// <summary>
        /// Rewrites &lt;legacy install&gt;\Updater\Info.config. Inside configuration/appSettings,
        /// NomeServidor is set to LocalDB, TipoConexao to 2, and Usuario and Senha to empty; other
        /// keys are left as they are.
        /// </summary>
        private bool AlterarConfigDoUpdaterParaOLocalDb(System.Threading.CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            var path = Path.Combine(Path.Combine(_registroDoWindows.GetPritatecLegadoInstallLocation(), "Updater"), "Info.config");

            if (!File.Exists(path))
            {
                Log(nameof(AlterarConfigDoUpdaterParaOLocalDb), $"Não foi possível localizar o arquivo no caminho: \"{path}\"");
                _installProcess.Error("Não foi possível alterar a configuração do Updater.");
                return false;
            }

            XmlDocument doc = new XmlDocument();

            doc.Load(path);

            // The indexer returns the first child element with that name, or null, so a missing
            // element is reported instead of throwing.
            var rootElem = doc["configuration"];

            if (rootElem == null)
            {
                Log(nameof(AlterarConfigDoUpdaterParaOLocalDb), $"O arquivo informado, não possui a tag \"configuration\"");
                _installProcess.Error("Não foi possível alterar a configuração do Updater.");
                return false;
            }

            var appSettings = rootElem["appSettings"];

            if (appSettings == null)
            {
                Log(nameof(AlterarConfigDoUpdaterParaOLocalDb), $"O arquivo informado, não possui a tag \"appSettings\"");
                _installProcess.Error("Não foi possível alterar a configuração do Updater.");
                return false;
            }

            // Any failure or cancel inside the loop returns before Save, so the file on disk stays
            // untouched.
            foreach (XmlNode addTag in appSettings.GetElementsByTagName("add"))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                // An add element without a key attribute gives null, which matches no case, so
                // that entry is left alone.
                var key = addTag.Attributes["key"]?.InnerText;

                var value = addTag.Attributes["value"];

                if (value == null)
                {
                    Log(nameof(AlterarConfigDoUpdaterParaOLocalDb), $"Uma das tags \"add\" não possui o attributo \"value\".");
                    _installProcess.Error("Não foi possível alterar a configuração do Updater.");
                    return false;
                }

                switch (key)
                {
                    case "NomeServidor":
                        value.InnerText = "(localdb)\\MSSQLLocalDB";
                        break;

                    case "TipoConexao":
                        value.InnerText = "2";
                        break;

                    case "Usuario":
                    case "Senha":
                        value.InnerText = "";
                        break;
                }
            }

            doc.Save(path);

            return true;
        }

        /// <summary>
        /// All backups are taken before any restore begins, so a failed backup leaves LocalDB as it
        /// was. For example, Labeltec is backed up to &lt;legacy
        /// install&gt;\Database\Legado\Labeltec.bak, restored with its data files beside it, and
        /// the .bak is then moved into Legado\Backups.
        /// </summary>
        private bool BackupERestoreDasBasesDeDadosExistentes(System.Threading.CancellationToken cancellationToken)
        {
            _installProcess.Information("Iniciando o backup do banco de dados.");

            var caminhoDoBackupLegado = Path.Combine(_registroDoWindows.GetPritatecLegadoInstallLocation(), "Database", "Legado");

            if (!Directory.Exists(caminhoDoBackupLegado))
            {
                Directory.CreateDirectory(caminhoDoBackupLegado);
            }

            foreach (var banco in _bancosDeDados)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                if (!ValidarSeBancoExisteNoSqlServer(banco))
                {
                    // ValidarSeBancoExiste returns false both for an absent optional database and
                    // on failure; HasError tells these apart, so only the first case continues.
                    if (_installProcess.HasError)
                    {
                        return false;
                    }

                    continue;
                }

                var caminhoDoBackup = Path.Combine(caminhoDoBackupLegado, $"{banco}.bak");

                if (!GerarBackup(banco, caminhoDoBackup))
                {
                    return false;
                }
            }

            foreach (var banco in _bancosDeDados)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                var caminhoDoBackup = Path.Combine(caminhoDoBackupLegado, $"{banco}.bak");

                // A missing .bak is accepted only for optional databases, which the loop above
                // skipped when they were absent on SQL Server.
                if (!File.Exists(caminhoDoBackup))
                {
                    if (_bancosDeDadosOpcionais.Contains(banco))
                    {
                        continue;
                    }

                    _installProcess.Error($"Não foi possível localizar o backup do banco de dados \"{banco}\"");

                    return false;
                }

                if (!GerarRestoreNoLocalDB(banco, caminhoDoBackup, caminhoDoBackupLegado))
                {
                    return false;
                }

                if (!MovimentarArquivosDeBackupParaPastaCorreta(banco, caminhoDoBackup, caminhoDoBackupLegado))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// action yields the product GUID, or null when the product is not installed, which counts
        /// as success. Otherwise MsiExec runs quietly without a restart, and the call blocks until
        /// it exits; the result is true whatever the exit code. The GUID is formatted inside
        /// literal braces, e.g. /uninstall {0f8fad5b-d9cb-469f-a165-70867728950e} /quiet
        /// /norestart.
        /// </summary>
        private bool DesinstalarCasoExista(System.Threading.CancellationToken cancellationToken, Func<Guid?> action, string nome)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            _installProcess.Information($"Analisando se há \"{nome}\" instalado.");

            var guid = action.Invoke();

            if (!guid.HasValue)
            {
                return true;
            }

            _desinstalador = new Process();
            _desinstalador.StartInfo.FileName = "MsiExec.exe ";
            _desinstalador.StartInfo.Arguments = string.Format("/uninstall {{{0}}} /quiet /norestart", guid);
            _desinstalador.Start();
            _installProcess.Information($"Desinstalando o \"{nome}\"", "Isto pode demorar um pouco...");
            _desinstalador.WaitForExit();
            _installProcess.Information($"O \"{nome}\" foi desinstalado");

            return true;
        }

        /// <summary>
        /// No registry location, or no "Frente de Caixa" folder under it, counts as nothing to
        /// remove and returns true. The folder and the desktop shortcut are deleted only after the
        /// registry entry is removed. A false from that removal, or any exception, falls through to
        /// the error below.
        /// </summary>
        private bool DesinstalarOPritatecCaixaDoLegadoCasoExista(System.Threading.CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            try
            {
                _installProcess.Information($"Desinstalando o \"Frente de Caixa\"");

                var installLocation = _registroDoWindows.GetPritatecCaixaLegadoInstallLocation();

                if (string.IsNullOrWhiteSpace(installLocation))
                {
                    return true;
                }

                var caminhoDoCaixa = Path.Combine(installLocation, "Frente de Caixa");

                if (!Directory.Exists(caminhoDoCaixa))
                {
                    return true;
                }

                if (_registroDoWindows.DeletePritatecCaixaLegadoRegistry())
                {
                    if (Directory.Exists(caminhoDoCaixa))
                    {
                        Directory.Delete(caminhoDoCaixa, true);
                    }

                    var caminhoDoAtalhoDaAreaDeTrabalho = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Pritatec - Frente de Caixa.lnk");

                    if (File.Exists(caminhoDoAtalhoDaAreaDeTrabalho))
                    {
                        File.Delete(caminhoDoAtalhoDaAreaDeTrabalho);
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                Log(nameof(DesinstalarOPritatecCaixaDoLegadoCasoExista), ex);
            }

            _installProcess.Error($"Não foi possível desinstalar o Pritatec - Frente de Caixa");

            return false;
        }

        private bool DesinstalarOPritatecWindowsDoLegadoCasoExista(System.Threading.CancellationToken cancellationToken)
        {
            return DesinstalarCasoExista(cancellationToken, () =>
            {
                return _registroDoWindows.GetPritatecWindowsLegadoGuid();
            }, "Pritatec Windows");
        }

        /// <summary>
        /// A blank install location returns false without reporting an error. Each service is
        /// uninstalled with its own log under Administrativo\Logs, e.g.
        /// Uninstall-PritatecApiService.log.
        /// </summary>
        private bool DesinstalarOsServicosWindowsDoPritatecLegado(System.Threading.CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            var installLocation = _registroDoWindows.GetPritatecLegadoInstallLocation();

            if (string.IsNullOrWhiteSpace(installLocation))
            {
                return false;
            }

            var diretorioDeLog = Path.Combine(installLocation, "Administrativo", "Logs");

            var services = new[]
            {
                "PritatecApiService",
                "PritatecConnectionService",
                "PritatecMultilojaService",
                "PritatecProcessadorService",
                "PritatecRemotingService"
            };

            foreach (var service in services)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                try
                {
                    _installProcess.Information("Desinstalando os serviços do Pritatec Windows", $"Serviço: \"{service}\"");

                    var caminhoDoLogDeUninstall = Path.Combine(diretorioDeLog, $"Uninstall-{service}.log");

                    var ins = new ServiceInstaller
                    {
                        Context = new InstallContext(caminhoDoLogDeUninstall, null),
                        ServiceName = service
                    };

                    ins.Uninstall(null);
                }
                catch (Exception ex)
                {
                    // A failing service is reported, but the loop moves on to the next one and
                    // still returns true; the failure then surfaces through HasError and Continue.
                    Log(nameof(DesinstalarOsServicosWindowsDoPritatecLegado), ex);
                    _installProcess.Error($"Não foi possível desinstalar o serviço: \"{service}\"");
                }
            }

            return true;
        }

        /// <summary>
        /// Runs after the restores and uses the same existence check as the backup loop, so an
        /// optional database absent on SQL Server is skipped.
        /// </summary>
        private bool DropDasBasesDeDadosAntigasNoSqlServer(System.Threading.CancellationToken cancellationToken)
        {
            _installProcess.Information($"Iniciando o backup do banco de dados.");


            foreach (var banco in _bancosDeDados)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                if (!ValidarSeBancoExisteNoSqlServer(banco))
                {
                    if (_installProcess.HasError)
                    {
                        return false;
                    }

                    continue;
                }

                if (!DropDatabase(banco))
                {
                    return false;
                }
            }

            return true;
        }

        private bool DropDatabase(string banco)
        {
            try
            {
                // The connection switches to master first because SQL Server cannot drop a
                // database that the same connection is using.
                var scriptDeDrop = $"USE [master]; DROP DATABASE [{banco}];";

                _installProcess.Information($"Removendo o banco de dados \"{banco}\"");

                using (var conn = GetConnectionSqlServer())
                {
                    conn.Open();

                    var cmd = new SqlCommand(scriptDeDrop, conn);

                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception ex)
            {
                Log(nameof(DropDatabase), ex);

                _installProcess.Error($"Não foi possível realizar o backup do banco \"{banco}\"");

                return false;
            }
        }

        /// <summary>
        /// Every running instance of each name is killed.
        /// </summary>
        private bool FinalizarTodosOsProcessosDoPritatecLegado(System.Threading.CancellationToken cancellationToken)
        {
            _installProcess.Information("Finalizando todos os processos do Pritatec.");

            var listaDeProcessos = new[]
            {
                "Pritatec",
                "PritatecAPI",
                "PritatecConnection",
                "PritatecMultiloja",
                "PritatecProcessador",
                "PritatecRemotingService",
                "PritatecPdv",
                "PritatecPdvSync"
            };

            foreach (var processo in listaDeProcessos)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                // Names are matched without the .exe extension. Kill does not wait for the process
                // to exit, and an exception from it is not caught here.
                foreach (var instancia in Process.GetProcessesByName(processo))
                {
                    instancia.Kill();
                }
            }

            _installProcess.Information("Todos os processos do Pritatec foram finalizados.");

            return true;
        }

        /// <summary>
        /// For each database present in LocalDB, this writes &lt;legacy
        /// install&gt;\Updater\Database\&lt;name&gt;.bak containing a single line break; files that
        /// already exist are kept as they are. The Database folder must already exist.
        /// </summary>
        private bool GerarArquivosDeExecucaoDoUpdater(System.Threading.CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            var path = Path.Combine(_registroDoWindows.GetPritatecLegadoInstallLocation(), "Updater", "Database");

            if (!Directory.Exists(path))
            {
                _installProcess.Error($"Não foi possível localizar a pasta Database do Updater.");
                return false;
            }

            foreach (var banco in _bancosDeDados)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                // A non-optional database missing from LocalDB reports an error here, and HasError
                // then ends this stage.
                if (!ValidarSeBancoExisteNoLocalDb(banco))
                {
                    if (_installProcess.HasError)
                    {
                        return false;
                    }

                    continue;
                }

                var file = Path.Combine(path, $"{banco}.bak");

                if (!File.Exists(file))
                {
                    using (var sw = new StreamWriter(file, false))
                    {
                        sw.WriteLine();
                    }
                }
            }

            return true;
        }

        private bool GerarBackup(string banco, string caminhoDoBackup)
        {
            try
            {
                // Any old file is deleted first because BACKUP DATABASE appends to an existing
                // backup file by default, which would leave several backup sets in one file.
                if (File.Exists(caminhoDoBackup))
                {
                    File.Delete(caminhoDoBackup);
                }

                // A database name cannot be a parameter in these identifier positions, so it is
                // interpolated inside brackets, while the path, being a value, is passed as a
                // parameter. The SQL Server instance resolves that path on its own machine, here
                // the local one.
                var scriptDeBackup = $"USE [{banco}]; BACKUP DATABASE [{banco}] TO DISK = @caminhoDoBackup;";

                _installProcess.Information($"Realizando backup do banco de dados \"{banco}\"", "Isto pode demorar alguns segundos...");

                using (var conn = GetConnectionSqlServer())
                {
                    conn.Open();

                    // The timeout is 300 seconds instead of the default 30, so backing up a large
                    // database does not time out.
                    var cmd = new SqlCommand(scriptDeBackup, conn)
                    {
                        CommandTimeout = 300
                    };

                    cmd.Parameters.AddWithValue("@caminhoDoBackup", caminhoDoBackup);

                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception ex)
            {
                Log(nameof(GerarBackup), ex);

                _installProcess.Error($"Não foi possível realizar o backup do banco \"{banco}\"");

                return false;
            }
        }

        private bool GerarRestoreNoLocalDB(string banco, string caminhoDoBackup, string caminhoOndeArmazenarOsArquivosDoBanco)
        {
            try
            {
                // An existing LocalDB database with the same name is dropped first so the restore
                // does not fail. MOVE expects logical files named "<name>" and "<name>_Log"; for
                // example, Pritatec is restored to Legado\Pritatec.mdf and
                // Legado\Pritatec_Log.ldf. A backup with other logical names makes RESTORE fail,
                // and the catch handles it.
                var scriptDeRestore = @$"
                    USE [master];

                    IF EXISTS(SELECT TOP 1 1 FROM sys.sysdatabases WHERE name = @banco)
                    BEGIN
                        DROP DATABASE [{banco}];
                    END;

                    RESTORE DATABASE [{banco}] FROM DISK = @caminhoDoBackup WITH
                    MOVE '{banco}' TO @caminhoDoMdf,
                    MOVE '{banco}_Log' TO @caminhoDoLdf;
                ";

                _installProcess.Information($"Realizando restore do banco de dados \"{banco}\"", "Isto pode demorar alguns segundos...");

                using (var conn = GetConnectionLocalDb())
                {
                    conn.Open();

                    var cmd = new SqlCommand(scriptDeRestore, conn)
                    {
                        CommandTimeout = 300
                    };

                    cmd.Parameters.AddWithValue("@banco", banco);
                    cmd.Parameters.AddWithValue("@caminhoDoBackup", caminhoDoBackup);
                    cmd.Parameters.AddWithValue("@caminhoDoMdf", Path.Combine(caminhoOndeArmazenarOsArquivosDoBanco, banco + ".mdf"));
                    cmd.Parameters.AddWithValue("@caminhoDoLdf", Path.Combine(caminhoOndeArmazenarOsArquivosDoBanco, banco + "_Log.ldf"));

                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception ex)
            {
                Log(nameof(GerarRestoreNoLocalDB), ex);
                _installProcess.Error($"Não foi possível realizar o restore do banco \"{banco}\"");
                return false;
            }
        }

        /// <summary>
        /// Authenticates to LocalDB with the current Windows account.
        /// </summary>
        private SqlConnection GetConnectionLocalDb() => new SqlConnection($"Data Source={_localDBHost}; Integrated Security=SSPI; Application Name=Instalador do Pritatec;");

        /// <summary>
        /// Uses a SQL login on the named instance PRITATEC of the local machine; each SQL Server
        /// call gets a fresh connection from here.
        /// </summary>
        private SqlConnection GetConnectionSqlServer() => new SqlConnection("Data Source=(local)\\PRITATEC; User Id=sa; Password=<sa-password>; Application Name=Instalador do Pritatec;");

        /// <summary>
        /// The inner exception's message is used when there is one; a null exception leads to
        /// nothing being logged.
        /// </summary>
        private void Log(string nome, Exception ex)
        {
            Log(nome, ex?.InnerException?.Message ?? ex?.Message);
        }

        /// <summary>
        /// Lines read "[name] &lt;long time&gt; - message"; blank messages are skipped.
        /// </summary>
        private void Log(string nome, string? mensagem)
        {
            if (_sw != null && !string.IsNullOrWhiteSpace(mensagem))
            {
                _sw.WriteLine($"[{nome}] {DateTime.Now.ToLongTimeString()} - {mensagem}");
            }
        }

        /// <summary>
        /// This keeps the backup under Backups with a timestamp. For example, Pritatec.bak taken at
        /// 14:05 on the current day becomes Pritatec_&lt;yyyy-MM-dd&gt;_14-05.bak. Two runs within
        /// the same minute collide, and File.Move then throws.
        /// </summary>
        private bool MovimentarArquivosDeBackupParaPastaCorreta(string banco, string caminhoDoBackup, string caminhoOndeArmazenarOsArquivosDoBanco)
        {
            try
            {
                var diretorioDeBackup = Path.Combine(caminhoOndeArmazenarOsArquivosDoBanco, "Backups");

                if (!Directory.Exists(diretorioDeBackup))
                {
                    _installProcess.Information($"Criando a pasta para armazenar os backups.");

                    Directory.CreateDirectory(diretorioDeBackup);
                }

                var caminhoDoArquivoBackupNovo = Path.Combine(diretorioDeBackup, $"{banco}_{DateTime.Now:yyyy-MM-dd}_{DateTime.Now:HH-mm}.bak");

                File.Move(caminhoDoBackup, caminhoDoArquivoBackupNovo);

                return true;
            }
            catch (Exception ex)
            {
                Log(nameof(MovimentarArquivosDeBackupParaPastaCorreta), ex);

                // Unlike the other stages, this one shows the raw exception message to the user.
                _installProcess.Error(ex.Message);
            }

            return false;
        }

        /// <summary>
        /// SQL Server is tried first, then LocalDB; both must answer before any migration work
        /// starts.
        /// </summary>
        private bool TentarConexoesComOsBancosDeDados(System.Threading.CancellationToken cancellationToken)
        {
            if (!TentarConexoesComOsBancosDeDados(cancellationToken, GetConnectionSqlServer, "SQL Server"))
            {
                return false;
            }

            if (!TentarConexoesComOsBancosDeDados(cancellationToken, GetConnectionLocalDb, "LocalDB"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Makes up to maximoDeTentativas attempts (5 by default), each running SELECT 1. After
        /// each failure it waits 2 seconds; WaitOne returns true if cancellation arrives during the
        /// wait, which ends the loop at once without an error. With five failures it waits five
        /// times, about 10 seconds plus the connection timeouts, before reporting the error.
        /// </summary>
        private bool TentarConexoesComOsBancosDeDados(System.Threading.CancellationToken cancellationToken, Func<SqlConnection> getConnection, string nome, int maximoDeTentativas = 5)
        {
            for (int tentativa = 1; tentativa <= maximoDeTentativas; tentativa++)
            {
                try
                {
                    _installProcess.Information($"Tentativa de conexão com {nome}", $"Tentativa {tentativa} de {maximoDeTentativas}");

                    using (var conn = getConnection())
                    {
                        conn.Open();

                        var cmd = new SqlCommand("SELECT 1;", conn);

                        cmd.ExecuteNonQuery();
                    }

                    _installProcess.Information($"Conexão com o {nome}, realizada com sucesso");

                    return true;
                }
                catch (Exception ex)
                {
                    Log(nameof(TentarConexoesComOsBancosDeDados), ex);

                    if (cancellationToken.WaitHandle.WaitOne(2000))
                    {
                        return false;
                    }
                }
            }

            _installProcess.Error("Não foi possível se conectar com o " + nome);

            return false;
        }

        /// <summary>
        /// The using block disposes the connection that was passed in, so each call needs a new
        /// connection. Any exception is logged and reported as an error, since the database may
        /// still exist.
        /// </summary>
        private bool ValidarSeBancoExiste(string banco, string tipoDeBanco, SqlConnection conn)
        {
            try
            {
                _installProcess.Information($"Localizando o banco de dados \"{banco}\"");

                using (conn)
                {
                    conn.Open();

                    var cmd = new SqlCommand(@"
                        use [master];

                        select count(*)
                        from sys.sysdatabases
                        where name = @banco;
                    ", conn);

                    cmd.Parameters.AddWithValue("@banco", banco);

                    var result = cmd.ExecuteScalar();

                    // COUNT(*) comes back as an int whose text parses here; a null result is
                    // reported as an error.
                    if (!int.TryParse(result?.ToString(), out int resultado))
                    {
                        _installProcess.Error($"Não foi possível identificar se o banco de dados \"{banco}\" existe.");
                        return false;
                    }

                    if (resultado > 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log(nameof(ValidarSeBancoExisteNoSqlServer), ex);

                _installProcess.Error($"Não foi possível identificar se o banco de dados \"{banco}\" existe.");
                return false;
            }

            // Reached when the count is zero. An optional database returns false with no error;
            // any other database also sets HasError.
            if (!_bancosDeDadosOpcionais.Contains(banco))
            {
                _installProcess.Error($"O banco de dados \"{banco}\" não existe no {tipoDeBanco}.");
            }

            return false;
        }

        private bool ValidarSeBancoExisteNoLocalDb(string banco)
        {
            return ValidarSeBancoExiste(banco, "LocalDB", GetConnectionLocalDb());
        }

        private bool ValidarSeBancoExisteNoSqlServer(string banco)
        {
            return ValidarSeBancoExiste(banco, "SQL Server", GetConnectionSqlServer());
        }

        /// <summary>
        /// Accepts ProductVersion values that start with 8.0, 9.0, 10.0, 10.5, 11.0 or 12.0. For
        /// example, "11.0.7001.0" yields bit 1, which comes back as a bool whose text "True"
        /// parses; "13.0.1601.5" yields 0 and reports the error. A failed parse returns false
        /// without an error, and exceptions from opening the connection are not caught.
        /// </summary>
        private bool ValidarVersaoDoSqlServer(System.Threading.CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            _installProcess.Information($"Validando a versão do SQL Server");

            using (var conn = GetConnectionSqlServer())
            {
                conn.Open();

                var cmd = new SqlCommand(@"
                SELECT CASE
                    WHEN CONVERT(sysname, SERVERPROPERTY('ProductVersion')) LIKE '8.0%' THEN CAST(1 AS bit)
                    WHEN CONVERT(sysname, SERVERPROPERTY('ProductVersion')) LIKE '9.0%' THEN CAST(1 AS bit)
                    WHEN CONVERT(sysname, SERVERPROPERTY('ProductVersion')) LIKE '10.0%' THEN CAST(1 AS bit)
                    WHEN CONVERT(sysname, SERVERPROPERTY('ProductVersion')) LIKE '10.5%' THEN CAST(1 AS bit)
                    WHEN CONVERT(sysname, SERVERPROPERTY('ProductVersion')) LIKE '11.0%' THEN CAST(1 AS bit)
                    WHEN CONVERT(sysname, SERVERPROPERTY('ProductVersion')) LIKE '12.0%' THEN CAST(1 AS bit)
                    ELSE CAST(0 AS bit)
                END AS [version]
            ", conn);

                if (!bool.TryParse(cmd.ExecuteScalar().ToString(), out bool isVersaoValida))
                {
                    return false;
                }

                if (!isVersaoValida)
                {
                    _installProcess.Error("A versão do SQL Server não é compatível para inativação. Contate o suporte");
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// The helper decides compatibility from the registry; on failure, the version it returns
        /// through out is shown to the user.
        /// </summary>
        private bool VersaoDoLegadoInstaladaPossuiCompatibilidade(System.Threading.CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            if (!PritatecLegadoHelper.ExisteAlgumaPritatecLegadoComCompatibilidadeInstalado(_registroDoWindows, out Version version))
            {
                _installProcess.Error($"O Pritatec Windows instalado está na versão \"{version}\". Atualize-o para a versão mais recente.");
                return false;
            }

            return true;
        }
        #endregion
    }
}
