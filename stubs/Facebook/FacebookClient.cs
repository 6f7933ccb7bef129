// Stand-in for the Facebook SDK's Graph client (not served by any registry here): it answers "me"
// and posts to "me/feed" for the stand-in accounts of facebook-contas.json, and fails as Facebook
// does for an unknown token, an account that did not grant publishing, or an empty post.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Facebook
{
    public class FacebookApiException : System.Exception
    {
        public FacebookApiException(string message) : base(message)
        {
        }
    }

    public class FacebookOAuthException : FacebookApiException
    {
        public FacebookOAuthException(string message) : base(message)
        {
        }
    }

    public class FacebookClient
    {
        private static List<Conta> _contas;
        private readonly string _token;

        public FacebookClient(string accessToken)
        {
            _token = accessToken;
        }

        /// <summary>
        /// What was posted, as "id da conta: mensagem".
        /// </summary>
        public static List<string> Publicacoes { get; } = new List<string>();

        public Task<object> GetTaskAsync(string path, object parameters)
        {
            var conta = ContaDoToken();
            if (path != "me")
                throw new FacebookApiException("(GraphMethodException - #100) Unsupported get request.");

            return Task.FromResult<object>(new Dictionary<string, object>
            {
                { "id", conta.id },
                { "name", conta.name },
                { "email", conta.email },
                { "gender", conta.gender },
                { "birthday", conta.birthday },
            });
        }

        public Task<object> PostTaskAsync(string path, object parameters)
        {
            var conta = ContaDoToken();
            if (path != "me/feed")
                throw new FacebookApiException("(GraphMethodException - #100) Unsupported post request.");
            if (!conta.publicar)
                throw new FacebookOAuthException("(OAuthException - #200) (#200) The user hasn't authorized the application to perform this action");

            // Only a message property is read, so a post with just a link fails here, though the
            // Graph API accepts a link alone.
            var mensagem = parameters?.GetType().GetProperty("message")?.GetValue(parameters) as string;
            if (string.IsNullOrEmpty(mensagem))
                throw new FacebookApiException("(OAuthException - #100) (#100) Missing message or attachment");

            lock (Publicacoes)
                Publicacoes.Add(conta.id + ": " + mensagem);
            return Task.FromResult<object>(new Dictionary<string, object> { { "id", conta.id + "_" + Publicacoes.Count } });
        }

        private Conta ContaDoToken()
        {
            _contas = _contas ?? JsonSerializer.Deserialize<List<Conta>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "facebook-contas.json")));
            return _contas.FirstOrDefault(c => c.token == _token && !string.IsNullOrEmpty(_token))
                ?? throw new FacebookOAuthException("(OAuthException - #190) Invalid OAuth access token.");
        }

        private sealed class Conta
        {
            public string token { get; set; }
            public string id { get; set; }
            public string name { get; set; }
            public string email { get; set; }
            public string gender { get; set; }
            public string birthday { get; set; }
            public bool publicar { get; set; }
        }
    }
}
