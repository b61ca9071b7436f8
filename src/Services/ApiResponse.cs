/*
 * Holds the outcome of one API call: either the raw response text or an error message, with
 * HasError true whenever a message is set. The text is parsed as JSON into T only when
 * DeserializeResponse is called.
 */
using Pritatec.Setup.Core.Services.Interfaces;
using Newtonsoft.Json;

namespace Pritatec.Setup.Core.Services
{
    public class ApiResponse<T> : IApiResponse<T>
    {
        private string _errorMessage;
        private string _response;

        public string ErrorMessage { get => _errorMessage; }
        public bool HasError { get => !string.IsNullOrEmpty(_errorMessage); }
        public string Response { get => _response; }

        public T DeserializeResponse()
        {
            return JsonConvert.DeserializeObject<T>(_response);
        }

        public void SetErrorMessage(string message)
        {
            _errorMessage = message;
        }

        public void SetResponse(string response)
        {
            _response = response;
        }
    }
}
