// Stand-in for the version service that the setup asks over HTTP. It answers from versoes.json in
// its own folder: GET api/Versao/?ultimaVersao=True (the highest Id), api/Versao/?nome=N (that
// exact Nome), api/Endereco/?idVersao=N (that version's packages, each with a LinkFTP to this
// server) and arquivos/F (an installer file that the data lists). Anything else is a 404.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace VersionService
{
    public class VersionServer : IDisposable
    {
        private readonly string _folder = AppDomain.CurrentDomain.BaseDirectory;
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _url;

        public VersionServer(int port)
        {
            _url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(_url);
        }

        public string ApiUrl => _url + "api/";

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _listener.GetContextAsync();
                    }
                    catch (Exception) when (!_listener.IsListening)
                    {
                        return;
                    }

                    Answer(context);
                }
            });
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Trim('/');
            var versoes = JArray.Parse(File.ReadAllText(Path.Combine(_folder, "versoes.json")));
            object answer = null;
            byte[] body = null;

            if (path == "api/Versao" && request.QueryString["ultimaVersao"] == "True")
            {
                answer = Versao(versoes.OrderByDescending(x => (int)x["Id"]).FirstOrDefault());
            }
            else if (path == "api/Versao" && request.QueryString["nome"] != null)
            {
                answer = Versao(versoes.FirstOrDefault(x => (string)x["Nome"] == request.QueryString["nome"]));
            }
            else if (path == "api/Endereco" && int.TryParse(request.QueryString["idVersao"], out int idVersao))
            {
                var versao = versoes.FirstOrDefault(x => (int)x["Id"] == idVersao);
                answer = versao?["Pacotes"].Select(pacote => new
                {
                    Id = (int)pacote["Id"],
                    Aplicativo = (string)pacote["Aplicativo"],
                    LinkFTP = _url + "arquivos/" + pacote["Arquivo"],
                    TamanhoArquivo = new FileInfo(Path.Combine(_folder, (string)pacote["Arquivo"])).Length,
                    Versao = Versao(versao)
                }).ToList();
            }
            else if (path.StartsWith("arquivos/") && versoes.SelectMany(x => x["Pacotes"]).Any(x => "arquivos/" + x["Arquivo"] == path))
            {
                body = File.ReadAllBytes(Path.Combine(_folder, path.Substring("arquivos/".Length)));
            }

            if (answer != null)
            {
                context.Response.ContentType = "application/json";
                body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            }

            context.Response.StatusCode = body == null ? 404 : 200;
            if (body != null)
            {
                context.Response.OutputStream.Write(body, 0, body.Length);
            }

            context.Response.Close();
        }

        private static object Versao(JToken versao) => versao == null ? null : new { Id = (int)versao["Id"], Nome = (string)versao["Nome"] };
    }
}
