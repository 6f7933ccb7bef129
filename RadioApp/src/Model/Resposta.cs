using System;
using Newtonsoft.Json;
using Radio.App.Api;

namespace Radio.App.Model
{
    /// <summary>
    /// Envelope of every answer of the station's web service. Codigo follows the HTTP codes in
    /// CODIGOS; Error is filled by the client only and never travels in the JSON.
    /// </summary>
    public class Resposta<T>
    {
        public int Codigo { get; set; }

        public Mensagem Mensagem { get; set; }

        public T Detalhe { get; set; }

        [JsonIgnore]
        public System.Exception Error { get; set; }

        [JsonIgnore]
        public bool EhSucesso
        {
            get { return Codigo == CODIGOS.SUCESSO; }
        }
    }

    /// <summary>
    /// Texto is shown to the user; Interno is the server's technical detail, sent to analytics.
    /// </summary>
    public class Mensagem
    {
        public string Texto { get; set; }

        public string Interno { get; set; }
    }
}
