/*
 * Sends the client's requests through the system proxy, using the current security context's
 * default credentials.
 */
using System.Net;

namespace ProxySetting {
    internal static class ProxySettings {
        internal static void ApplyProxy(WebClient client) {
            client.Proxy = WebRequest.GetSystemWebProxy();
            client.Proxy.Credentials = CredentialCache.DefaultCredentials;
        }
    }
}
