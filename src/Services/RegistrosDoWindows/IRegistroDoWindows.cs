/*
 * Reads legacy install locations and product GUIDs from the Windows registry, returning the GUIDs
 * as nullable values, and can delete one legacy registry entry.
 */
using System;

namespace Pritatec.Setup.Core.Services.RegistrosDoWindows
{
    public interface IRegistroDoWindows
    {
        bool DeletePritatecCaixaLegadoRegistry();

        Guid? GetPritatecCaixaLegadoGuid();

        string GetPritatecCaixaLegadoInstallLocation();

        string GetPritatecLegadoInstallLocation();

        Guid? GetPritatecWindowsLegadoGuid();
    }
}
