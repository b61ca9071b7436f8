/*
 * Detects a SQL Server install, and a configured instance named PRITATEC. It first looks at
 * SQLAgent$ service keys in the local registry and, if that finds nothing, at service display
 * names. The results are cached in static fields shared by all instances, but only true is cached.
 * A false result repeats the registry and service lookups on the next call.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;

namespace Pritatec.Setup.Core.Services.BancosDeDados.SqlServer
{
    public class GerenciadorDoSqlServer : IGerenciadorDoBancoDeDados
    {
        private static bool _jaConfigurado;
        private static bool _jaInstalado;

        public bool JaConfigurado()
        {
            if (_jaConfigurado) return _jaConfigurado;

            // Configured means an agent exists for an instance named PRITATEC, e.g. the service
            // key SQLAgent$PRITATEC.
            if (GetRegistryInformation(sqlAgents => sqlAgents.Where(x => x.Contains(@"$PRITATEC")).Any()))
            {
                _jaConfigurado = true;
                return _jaConfigurado;
            }

            // Fallback when the registry gives no match: a service whose display name contains
            // both SQL Server and (PRITATEC).
            _jaConfigurado = ServiceController.GetServices().Where(x => x.DisplayName.Contains("SQL Server")).Where(x => x.DisplayName.Contains(@"(PRITATEC)")).Any();

            return _jaConfigurado;
        }

        public bool JaInstalado()
        {
            if (_jaInstalado) return _jaInstalado;

            if (GetRegistryInformation(sqlAgents => sqlAgents.Any()))
            {
                _jaInstalado = true;
                return _jaInstalado;
            }

            // Any service whose display name contains SQL Server counts as installed.
            _jaInstalado = ServiceController.GetServices().Where(x => x.DisplayName.Contains("SQL Server")).Any();

            return _jaInstalado;
        }

        private bool GetRegistryInformation(Func<IEnumerable<string>, bool> action)
        {
            using (var registryKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            using (var sqlServer = registryKey.OpenSubKey(@"SOFTWARE\MICROSOFT\Microsoft SQL Server"))
            {
                // Service keys are examined only when the Microsoft SQL Server software key
                // exists. Otherwise the predicate is never called and the result is false.
                if (sqlServer != null)
                {
                    using (var services = registryKey.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\"))
                    {
                        if (services != null)
                        {
                            // Example: a subkey named SQLAgent$PRITATEC passes this filter and
                            // satisfies the predicates of both callers.
                            var sqlAgents = services.GetSubKeyNames()?.Where(x => x.Contains("SQLAgent$"));
                            if (action.Invoke(sqlAgents))
                                return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
