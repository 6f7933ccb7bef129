/*
 * Wraps HttpClient calls to the radio API and to arbitrary URLs, turning each HTTP reply into a
 * Resposta or a byte array. GetAsync, GetRawAsync and PostAsync each check the token and
 * connectivity, then send the request through a client built on NativeMessageHandler. They hand
 * the response to ProcessResult, ProcessRaw or ProcessResult<T>, which check both again, read the
 * body and send a timing metric. Cancellation, whether seen on the token or thrown as an
 * exception, yields null, so callers must treat null as "no result". Status codes are mapped into
 * CODIGOS values, and only PostAsync retries, once, after an exception.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;

using ModernHttpClient;
using Radio.App;
using Radio.App.Model;
using Radio.App.Exception;
using Radio.App.Plugins.Notification;
using MvvmCross.Platform;
using Radio.App.Plugins.Network;
using Radio.App.Plugins.Analytics;

namespace Radio.App.Api
{
    internal static class Request
    {
		/// <summary>
		/// Root for PostAsync service paths, read from RADIO_API_URL once when the class is first
		/// used. The service is appended by plain concatenation, so the value must end in a slash:
		/// a base ending in '/' plus 'radio' gives base + 'radio'.
		/// </summary>
		private static readonly string BASE_URL = Environment.GetEnvironmentVariable("RADIO_API_URL") ?? "https://api.radio-service.example/";

        /// <summary>
        /// A single shared en-US culture instance, available to the whole assembly.
        /// </summary>
        internal static readonly System.Globalization.CultureInfo DEFAULT_CULTURE = new System.Globalization.CultureInfo ("en-US");

        /// <summary>
        /// Fetches an absolute url and returns its body as Resposta&lt;string&gt;. It returns null
        /// when the token is already cancelled, when there is no internet access, or on a
        /// cancellation exception. Any other exception becomes an ERRO_INTERNO Resposta that
        /// carries it. The token is only checked between steps and is not given to HttpClient.
        /// </summary>
        internal static async Task<Resposta<string>> GetAsync(string url, CancellationToken taskToken)
        {
            // INTERROMPO SE TEMAJO CANCELADA
            if (taskToken.IsCancellationRequested) return null;

            // CHECA CONEXÃO
            var networkService = Mvx.Resolve<INetworkService>();
            if (!networkService.HasInternetAccess()) return null;

            try {
                using (var _client = new HttpClient(new NativeMessageHandler()))
                {
                    // The whole device description goes as JSON in a 'deviceInfo' header.
                    // PostAsync sends only the device id.
                    _client.DefaultRequestHeaders.Add("deviceInfo", Sessao.DeviceInfo.ToJson());

                    // Start time is taken before sending, so the reported timing covers the
                    // request, the wait and the body read.
                    var begin = DateTime.Now;
                    // The response is disposed when this block exits, after ProcessResult has
                    // finished reading its body.
                    using (var result = await _client.GetAsync(url))
                    {      
                        // INTERROMPO SE TEMAJO CANCELADA                  
                        if (taskToken.IsCancellationRequested) return null;
                        return await ProcessResult(url, begin, result, taskToken);
                    } 
                }
            }
            catch (TaskCanceledException) {
                // HttpClient also throws TaskCanceledException on its own timeout, so a timed-out
                // GET returns null as well, not an error Resposta.
                return null;
            }
            catch (OperationCanceledException) {
                return null;
            }
            catch (System.Exception ex) {
                // Any other failure, such as a connection error, is returned rather than thrown.
                // Error holds the exception and no user Mensagem is set.
                return new Resposta<string>(){ 
                    Codigo = CODIGOS.ERRO_INTERNO,
                    Error = ex,                    
                };
            }
        }

        /// <summary>
        /// Downloads url as raw bytes. Every failure path returns null: cancellation, no
        /// connectivity, an exception, an empty body or a non-OK status. The last two are decided
        /// in ProcessRaw.
        /// </summary>
        internal static async Task<byte[]> GetRawAsync(string url, CancellationToken taskToken)
        {
            // INTERROMPO SE TEMAJO CANCELADA
            if (taskToken.IsCancellationRequested) return null;

            // CHECA CONEXÃO
            var networkService = Mvx.Resolve<INetworkService>();
            if (!networkService.HasInternetAccess()) return null;

            // ANALYTICS
            var analytics = Mvx.Resolve<IAnalyticsService>();
            
            try {
                using (var _client = new HttpClient(new NativeMessageHandler()))
                {
                    _client.DefaultRequestHeaders.Add("deviceInfo", Sessao.DeviceInfo.ToJson());

                    var begin = DateTime.Now;
                    using (var result = await _client.GetAsync(url))
                    {                        
                        // INTERROMPO SE TEMAJO CANCELADA
                        if (taskToken.IsCancellationRequested) return null;
                        return await ProcessRaw(url, begin, result, taskToken);
                    } 
                }
            }
            catch (TaskCanceledException) {
                return null;
            }
            catch (OperationCanceledException) {
                return null;
            }
            catch (System.Exception ex) {
                // Exceptions whose message contains 'ReceiveFailure' are not reported. All others
                // go to analytics as non-fatal under 'GET-RAW-' followed by the url.
                if (!ex.Message.Contains("ReceiveFailure"))
                    analytics.SendException("GET-RAW-" + url, ex, false);

                return null;
            }
        }

        /// <summary>
        /// Posts content to BASE_URL + service and deserializes the reply into Resposta&lt;T&gt;.
        /// Cancellation gives null. Missing connectivity gives an ERRO_CLIENTE Resposta with
        /// user-facing text instead of null, unlike the GET methods. The retry flag allows one
        /// second attempt after an exception.
        /// </summary>
        internal static async Task<Resposta<T>> PostAsync<T>(string app, string token, string service, HttpContent content, CancellationToken taskToken, bool retry = true) {

            // INTERROMPO SE TEMAJO CANCELADA
            if (taskToken.IsCancellationRequested) return null;
            
            if (!Mvx.Resolve<INetworkService>().HasInternetAccess())
                return new Resposta<T> { 
                    Codigo = CODIGOS.ERRO_CLIENTE,
                    Mensagem = new Mensagem() { 
                        Texto = "Você parece estar sem conexão internet."
                    }
                };

            // INTERROMPO SE TEMAJO CANCELADA
            if (taskToken.IsCancellationRequested) return null;

            // GUARDO O CONTEÚDO PARA A NOVA TENTATIVA
            var corpo = await content.ReadAsByteArrayAsync();
            // The content type is kept with the bytes so the retry copy carries the same
            // Content-Type header.
            var tipo = content.Headers.ContentType;

            try {
                using (var _client = new HttpClient(new NativeMessageHandler()))
                {
                    // 'app' and 'device' headers are always added. 'token' is added only when
                    // non-empty, so anonymous calls omit it entirely.
                    _client.DefaultRequestHeaders.Add("app", app);
                    _client.DefaultRequestHeaders.Add("device", Sessao.DeviceInfo.DeviceId);
                    
                    if (!String.IsNullOrEmpty(token))
                        _client.DefaultRequestHeaders.Add("token", token);

                    var begin = DateTime.Now;
                    // service is appended as given, with no encoding or validation.
                    using (var result = await _client.PostAsync(BASE_URL + service, content))
                    {
                        // INTERROMPO SE TEMAJO CANCELADA                  
                        if (taskToken.IsCancellationRequested) return null;
                        // Only the service path, not the full URL, is passed on, so timing and
                        // error labels name the service.
                        return await ProcessResult<T>(service, begin, result, taskToken);
                    } 
                }
            }
            catch (TaskCanceledException) {
                return null;
            }
            catch (OperationCanceledException) {
                return null;
            }
            catch (System.Exception ex) {
                // The retry posts a copy of the content's bytes, since the first send may have
                // disposed or consumed the content itself.
                if (retry) {
                    // After a 250 ms wait the method calls itself with retry false, so at most two
                    // attempts are made. If the second also throws, the caller gets its
                    // ERRO_INTERNO Resposta carrying the second exception.
                    await Task.Delay(250);

                    var copia = new ByteArrayContent(corpo);
                    copia.Headers.ContentType = tipo;

                    return await PostAsync<T>(app, token, service, copia, taskToken, false);
                }

                return new Resposta<T>(){ 
                    Codigo = CODIGOS.ERRO_INTERNO,
                    Error = ex,                    
                };
            }
        }        

        /// <summary>
        /// Turns a POST reply into Resposta&lt;T&gt;. The steps run in this order: cancel check,
        /// connectivity check, body read, timing metric, a second cancel check, then a branch on
        /// status. A 200 reply deserializes the JSON body, while 403 and every other status become
        /// ERRO_INTERNO.
        /// </summary>
        private static async Task<Resposta<T>> ProcessResult<T>(string service, DateTime begin, HttpResponseMessage result, CancellationToken taskToken) {
            // INTERROMPO SE TEMAJO CANCELADA
            if (taskToken.IsCancellationRequested) return null;

            // CHECA CONEXÃO
            var networkService = Mvx.Resolve<INetworkService>();
            // Connectivity is checked again after the reply has arrived. Losing it here discards
            // the received response and reports ERRO_CLIENTE.
            if (!networkService.HasInternetAccess())
                return new Resposta<T> { 
                    Codigo = CODIGOS.ERRO_CLIENTE,
                    Mensagem = new Mensagem() { 
                        Texto = "Você parece estar sem conexão internet."
                    }
                };            

            // PROCESSO A RESPOSTA DO SERVIÇO
            var responseContent = await result.Content.ReadAsStringAsync();

            // ENVIO A METRICA
            Mvx.Resolve<IAnalyticsService>()
                .SendTiming(DateTime.Now - begin, "API", service, "REQUEST");

            // INTERROMPO SE TEMAJO CANCELADA
            if (taskToken.IsCancellationRequested) return null;

            // RETORNO O RESULTADO
            if (result.StatusCode == System.Net.HttpStatusCode.OK) {
                // The body is read as a serialized Resposta<T>, so a 200 reply can still carry a
                // failure (EhSucesso false). An empty or "null" body deserializes to null and
                // becomes ERRO_INTERNO with the raw body in the AppException text.
                var r = JsonConvert.DeserializeObject<Resposta<T>>(responseContent);

                // VERIFICO NULLIDADE DO SERVIÇO
                if (r == null) return new Resposta<T>()
                {
                    Codigo = CODIGOS.ERRO_INTERNO,
                    Error = new AppException("[SERVER] SERIALIZE NULL FOR RESPONSE || " + responseContent)
                };                            
                
                // VERIFICO INTERNAL CASO PRECISE
                else if (!r.EhSucesso && r.Mensagem != null && !String.IsNullOrEmpty(r.Mensagem.Interno))
                    r.Error = new AppException("[SERVER] " + r.Mensagem.Interno);

                // A failed server reply keeps its Mensagem for display. When Mensagem.Interno has
                // text, Error also holds it as '[SERVER] ' + Interno.
                return r;

            }
            else if (result.StatusCode == System.Net.HttpStatusCode.Forbidden)
                return new Resposta<T>()
                {
                    Codigo = CODIGOS.ERRO_INTERNO,
                    Mensagem = new Mensagem()
                    {
                        Texto = "Seu acesso internet foi negado. Fale com o administrador da rede (se estiver usando WiFi) ou verifique seu plano de dados e tente de novo.",
                    }
                };

            // Fallback for any status other than 200 and 403, including 5xx. Example: service
            // 'musica/pedir' answering 500 with body 'oops' gives the Error text "[500] Serviço
            // 'musica/pedir' || oops" plus a generic try-later message.
            var response = new Resposta<T>();
            response.Codigo = CODIGOS.ERRO_INTERNO;
            response.Error = new HttpRequestException("[" + (int)result.StatusCode + "] Serviço '" + service + "' || " + responseContent);
            response.Mensagem = new Mensagem() { 
                Texto = "Estamos com dificuldades de comunicação com nossos servidores. Tente novamente mais tarde.",
            };

            return response;
        }

        /// <summary>
        /// String variant used by GetAsync. On 200 it returns SUCESSO with the raw body in Detalhe,
        /// without JSON parsing. Non-200 replies are reported to analytics and return a
        /// Resposta&lt;string&gt; with no fields set here. There is no second cancel check after
        /// the body is read.
        /// </summary>
        private static async Task<Resposta<string>> ProcessResult(string service, DateTime begin, HttpResponseMessage result, CancellationToken taskToken) {
            // INTERROMPO SE TEMAJO CANCELADA
            if (taskToken.IsCancellationRequested) return null;

            // CHECA CONEXÃO
            var networkService = Mvx.Resolve<INetworkService>();
            if (!networkService.HasInternetAccess())
                return new Resposta<string> { 
                    Codigo = CODIGOS.ERRO_CLIENTE,
                    Mensagem = new Mensagem() { 
                        Texto = "Você parece estar sem conexão internet."
                    }
                };            

            // PROCESSO A RESPOSTA DO SERVIÇO
            var responseContent = await result.Content.ReadAsStringAsync();

            // ENVIO A METRICA
            var analytics = Mvx.Resolve<IAnalyticsService>();
            // For GetAsync the variable label is the full URL, since that is what it passes as
            // service.
            analytics.SendTiming(DateTime.Now - begin, "API", service, "REQUEST");

            // RETORNO O RESULTADO
            if (result.StatusCode == System.Net.HttpStatusCode.OK) {
                return new Resposta<string>
                {
                    Codigo = CODIGOS.SUCESSO,                    
                    Detalhe = responseContent
                };
            }

            // Analytics gets the status and body in the same "[code] Serviço '...' || body" shape
            // that ProcessResult<T> uses.
            analytics.SendException("PROCESS-RESULT-" + service, new HttpRequestException("[" + (int)result.StatusCode + "] Serviço '" + service + "' || " + responseContent), false);

            return new Resposta<string>();
        }

        /// <summary>
        /// Byte variant used by GetRawAsync, with timing under category 'RAW'. A 200 reply with an
        /// empty body gives null, so null alone doesn't tell a caller whether the download failed
        /// or was empty.
        /// </summary>
        private static async Task<byte[]> ProcessRaw(string service, DateTime begin, HttpResponseMessage result, CancellationToken taskToken) {
            // INTERROMPO SE TEMAJO CANCELADA
            if (taskToken.IsCancellationRequested) return null;

            // CHECA CONEXÃO
            var networkService = Mvx.Resolve<INetworkService>();
            if (!networkService.HasInternetAccess()) return null;

            // PROCESSO A RESPOSTA DO SERVIÇO
            var bin = await result.Content.ReadAsByteArrayAsync();

            // ENVIO A METRICA
            var analytics = Mvx.Resolve<IAnalyticsService>();
            analytics.SendTiming(DateTime.Now - begin, "RAW", service, "REQUEST");

            // RETORNO O RESULTADO
            if (result.StatusCode == System.Net.HttpStatusCode.OK) 
            {
                if (bin != null && bin.Length > 0) return bin;
                return null;
            }
             
            // For non-200 replies the body is read again, as text, only so it can be included in
            // the analytics report.
            var content = await result.Content.ReadAsStringAsync();
            analytics.SendException("PROCESS-RAW-" + service, new HttpRequestException("[" + (int)result.StatusCode + "] Serviço '" + service + "' || " + content), false);
            
            return null;
        }
    }

    /// <summary>
    /// Codes stored in Resposta.Codigo, using HTTP status numbers as values. In Request,
    /// ERRO_CLIENTE marks missing connectivity, not an HTTP 401 reply.
    /// </summary>
    internal static class CODIGOS
    {
        public const int SUCESSO = 200;
        public const int ERRO_REQUISICAO_INVALIDA = 400;
        public const int ERRO_CLIENTE = 401;
        public const int ERRO_PROIBIDO = 403;
        public const int ERRO_NAO_ENCONTRADO = 404;
        public const int ERRO_INTERNO = 500;
        public const int ERRO_SERVIDOR_INDISPONIVEL = 503;
    }
}
