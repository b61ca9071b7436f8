/*
 * Holds a process exit code, whether it counts as an error, and an optional message, and builds a
 * Portuguese label that joins the code and the message.
 */
using Pritatec.Setup.Core.Domain.Interfaces;

namespace Pritatec.Setup.Core.Domain
{
    public class ExitCodeMessage : IExitCodeMessage
    {
        private readonly int _exitCode;
        private readonly bool _isError;
        private readonly string _message;

        public ExitCodeMessage(bool isError, int exitCode, string message = null)
        {
            _isError = isError;
            _exitCode = exitCode;
            _message = message;
        }

        public int ExitCode => _exitCode;
        public bool IsError => _isError;
        public string Message => _message;

        public string MessageWithCode
        {
            get
            {
                // A null or empty message drops the separator: code 5 gives only the code text,
                // while code 5 with message "falha" appends " - falha".
                if (string.IsNullOrEmpty(_message))
                    return string.Format("Código do erro: {0}", _exitCode);

                return string.Format("Código do erro: {0} - {1}", _exitCode, _message);
            }
        }
    }
}
