using System;
using System.Net;
using System.Text;
using System.Web.Services.Protocols;

namespace Eu.Teltaza.MilleCommons.Utility
{
    /// <summary>
    /// Base dei proxy dei servizi MEF: invia Username e Password in HTTP Basic già alla prima richiesta
    /// </summary>
    public class BasicAuthSoapHttpClientProtocol : SoapHttpClientProtocol
    {
        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Every request carries the Authorization header, so credentials go out before any 401
        /// challenge. With an empty Username no header is added.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri uri)
        {
            var request = base.GetWebRequest(uri);
            if (!string.IsNullOrEmpty(Username))
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Username + ":" + Password));
            return request;
        }

        /// <summary>
        /// Una risposta 401 diventa l'eccezione con il testo di .NET Framework ("...HTTP status 401: Unauthorized."),
        /// che Mono lascia senza stato e descrizione
        /// </summary>
        protected override WebResponse GetWebResponse(WebRequest request)
        {
            var response = base.GetWebResponse(request);
            // The ProtocolError WebException keeps the response, and its message contains
            // "unauthorized", which is what ManageExceptionMessage matches after lower-casing.
            if (response is HttpWebResponse http && http.StatusCode == HttpStatusCode.Unauthorized)
                throw new WebException("The request failed with HTTP status 401: " + http.StatusDescription + ".", null, WebExceptionStatus.ProtocolError, response);
            return response;
        }
    }
}
