/*
 * Builds an HTTP GET against a service URL and resource, sends it with the default credentials,
 * and wraps either the raw body or the WebException message in an ApiResponse. Callers add
 * name/value parameters first, one by one or from an object's public properties, and then call
 * Get, which turns them into a query string.
 */
using Pritatec.Setup.Core.Services.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;

namespace Pritatec.Setup.Core.Services
{
    public class ApiRequest<RESPONSE> : IApiRequest<RESPONSE>
    {
        /// <summary>
        /// Kept in insertion order, and duplicates are allowed; each entry becomes one name=value
        /// pair.
        /// </summary>
        private List<Tuple<string, object>> _parameters;
        private string _resource;
        private string _urlService;

        public ApiRequest(string urlService, string resource)
        {
            _parameters = new List<Tuple<string, object>>();
            _urlService = urlService;
            _resource = resource;
        }

        public void AddParameter(string parameter, object value)
        {
            _parameters.Add(new Tuple<string, object>(parameter, value));
        }

        /// <summary>
        /// Adds one parameter per public property of the runtime type, named after the property;
        /// value must not be null, because GetType is called on it.
        /// </summary>
        public void AddParameter<T>(T value)
        {
            foreach (PropertyInfo prop in value.GetType().GetProperties())
            {
                this.AddParameter(prop.Name, prop.GetValue(value));
            }
        }

        public IApiResponse<RESPONSE> Get()
        {
            string response = "";
            string parameters = "";
            IApiResponse<RESPONSE> result = new ApiResponse<RESPONSE>();
            try
            {
                if (this._parameters?.Count > 0)
                {
                    parameters = PrepareParameters();
                }

                // Path.Combine joins the service URL, the resource and the query string as path
                // segments; the query string is empty when no parameters were added.
                WebRequest request = WebRequest.Create(Path.Combine(_urlService, _resource, parameters));
                request.Credentials = CredentialCache.DefaultCredentials;
                request.Method = WebRequestMethods.Http.Get;
                request.ContentType = "application/json";
                HttpWebResponse getResponse = (HttpWebResponse)request.GetResponse();
                Stream newStream = getResponse.GetResponseStream();
                StreamReader sr = new StreamReader(newStream);
                response = sr.ReadToEnd();
                result.SetResponse(response);

                sr.Close();
                newStream.Close();
                getResponse.Close();
            }
            catch (WebException ex)
            {
                // Only WebException becomes an error result; any other exception propagates to the
                // caller.
                result.SetErrorMessage(ex.Message);
            }

            return result;
        }

        private string PrepareParameters()
        {
            // For example (nome, X) and (idVersao, 5) give ?nome=X&idVersao=5, with each value in
            // its string form.
            return "?" + string.Join("&", _parameters.Select(item => string.Format("{0}={1}", item.Item1, item.Item2)));
        }
    }
}
