/*
 * Holds a raw response string or an error message from an API call; DeserializeResponse turns the
 * raw text into T.
 */
namespace Pritatec.Setup.Core.Services.Interfaces
{
    public interface IApiResponse<T>
    {
        string ErrorMessage { get; }
        bool HasError { get; }
        string Response { get; }

        T DeserializeResponse();

        void SetErrorMessage(string message);

        void SetResponse(string response);
    }
}
