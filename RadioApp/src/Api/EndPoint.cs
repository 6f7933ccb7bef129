/*
 * Relative paths of the station's web service, one constant per action, grouped by their first
 * segment: app session and station data, campaigns, the listener's account, postal-code checks and
 * songs. Every value has no leading or trailing slash, so it is appended straight after the base
 * URL.
 */
namespace Radio.App.Api
{
    /// <summary>
    /// Paths of the web service, relative to Request's base URL.
    /// </summary>
    internal static class EndPoint
    {
        /// <summary>
        /// Four session starts sit side by side, and only the path string tells the server which
        /// one to run, so each value must match a server route exactly.
        /// </summary>
        public const string APP_INICIAR_SESSAO = "app/iniciar-sessao";
        public const string APP_INICIAR_SESSAO_ANONIMA = "app/iniciar-sessao-anonima";
        public const string APP_INICIAR_SESSAO_LOGADA = "app/iniciar-sessao-logada";
        public const string APP_INICIAR_SESSAO_FACEBOOK = "app/iniciar-sessao-facebook";
        public const string APP_OBTER_INFO_RADIO = "app/obter-info-radio";
        public const string APP_OBTER_STREAMING_URL = "app/obter-streaming-url";
        public const string APP_TEMATUALIZACAO = "app/tem-atualizacao";
        public const string APP_CONTABILIZAR_AUDICAO = "app/contabilizar-audicao";
        public const string APP_OBTER_AUDICAO = "app/obter-audicao";

        public const string CAMPANHA_OBTER = "campanha/obter";
        public const string CAMPANHA_CONTABILIZAR_VISUALIZACAO = "campanha/contabilizar-visualizacao";

        public const string CONSUMIDOR_OBTER = "consumidor/obter";
        public const string CONSUMIDOR_INCLUIR = "consumidor/incluir";
        public const string CONSUMIDOR_INCLUIR_FACEBOOK = "consumidor/incluir-facebook";
        public const string CONSUMIDOR_ATUALIZAR = "consumidor/atualizar";
        public const string CONSUMIDOR_INICIAR_RESETAR_SENHA = "consumidor/iniciar-resetar-senha";
        public const string CONSUMIDOR_ATIVAR = "consumidor/ativar";

        public const string CEP_VALIDAR = "cep/validar";

        /// <summary>
        /// The song paths pair each write, a request or a rating, with a read that lists them, plus
        /// one lookup of a song's details.
        /// </summary>
        public const string MUSICA_PEDIR = "musica/pedir";
        public const string MUSICA_OBTER_PEDIDOS = "musica/obter-pedidos";
        public const string MUSICA_AVALIAR = "musica/avaliar";
        public const string MUSICA_OBTER_AVALIACOES = "musica/obter-avaliacoes";
        public const string MUSICA_OBTER_DETALHES = "musica/obter-detalhes";
    }
}
