/*
 * Builds an API call by adding parameters; Get then returns a response typed to RESPONSE.
 */
namespace Pritatec.Setup.Core.Services.Interfaces
{
    public interface IApiRequest<RESPONSE>
    {
        void AddParameter(string parameter, object value);

        void AddParameter<T>(T value);

        IApiResponse<RESPONSE> Get();
    }
}
