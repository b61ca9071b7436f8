/*
 * Pairs a process exit code with its message, an error flag and a combined text.
 */
namespace Pritatec.Setup.Core.Domain.Interfaces
{
    public interface IExitCodeMessage
    {
        int ExitCode { get; }
        bool IsError { get; }
        string Message { get; }
        string MessageWithCode { get; }
    }
}
