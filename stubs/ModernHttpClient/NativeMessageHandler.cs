// Stand-in for modernhttpclient (not served by any registry here): its handler is a plain
// HttpClientHandler, so requests go through .NET's own HTTP stack.
using System.Net.Http;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
    }
}
