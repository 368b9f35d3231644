/*
 * Wraps outbound HTTP calls as blocking methods that return the whole response body as a string.
 * GET uses HttpWebRequest, and POST uses either HttpWebRequest or a per-call HttpClient. The GET
 * methods and the two HttpClient posts send the UserAgent field and the cookie container created
 * in the constructor, so cookies set by one response go out on later calls through the same
 * instance. HttpPost and the HttpClient posts wrap the body in a one-element XML document when the
 * content type resolves to text/xml. Those three methods also reset the process-wide TLS protocol
 * list on every call, while the static WebApiCallFast uses no instance state.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Xml;
using System.Threading.Tasks;
using Eu.Teltaza.MilleCommons.Beans;

namespace Eu.Teltaza.MilleCommons.Utility
{
	public class BReq
	{
		public bool SSLCertificateValidation { get; set; }

		/// <summary>
		/// A call with only a URL binds here rather than to the overload below, because C# prefers
		/// the candidate that needs no default arguments, so it gets a 15-second timeout and no
		/// proxy. Error statuses surface as WebException from GetResponse.
		/// </summary>
		public string HttpGet(string url)
		{
			System.Net.HttpWebRequest wreq = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
			wreq.Proxy = null;
			wreq.Timeout = 15000;
			// Attaching the instance jar lets cookies returned here be sent on later calls from
			// this instance.
			wreq.CookieContainer = cookieJar;
			wreq.UserAgent = UserAgent;
			wreq.KeepAlive = false;
			wreq.Method = "GET";

			using (System.Net.HttpWebResponse wres = (System.Net.HttpWebResponse)wreq.GetResponse())
			using (System.IO.StreamReader reader = new System.IO.StreamReader(wres.GetResponseStream()))
			{
				return reader.ReadToEnd();
			}
		}

		/// <summary>
		/// Reached only with two or more arguments; a null proxy means a direct connection, and
		/// timeout is in milliseconds.
		/// </summary>
		public string HttpGet(string url, int timeout = 60000, WebProxy proxy = null)
		{
			HttpWebRequest wreq = (HttpWebRequest)WebRequest.Create(url);
			wreq.Proxy = proxy;
			wreq.Timeout = timeout;
			wreq.CookieContainer = cookieJar;
			wreq.UserAgent = UserAgent;
			wreq.KeepAlive = false;
			wreq.Method = "GET";

			using (HttpWebResponse wres = (HttpWebResponse)wreq.GetResponse())
			using (System.IO.StreamReader reader = new System.IO.StreamReader(wres.GetResponseStream()))
			{
				return reader.ReadToEnd();
			}
		}

		/// <summary>
		/// Builds a new handler and client for each call and blocks until the body is read. It
		/// returns the body only for status 200; any other status, including other 2xx codes,
		/// throws an Exception carrying the reason phrase. A cancelled send is reported as a
		/// TimeoutException, and other async failures are unwrapped from AggregateException.
		/// </summary>
		public string HttpPostImproved(string url, string post, string contentType = "", String auth = "", Cookie cookie = null, int timeout = 60000, WebProxy proxy = null)
		{
			// This assignment is process-wide and stays in effect for every later connection in
			// the process, not only this call.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls;

			using (var handler = new HttpClientHandler())
			{
				handler.UseProxy = proxy != null;
				if (proxy != null)
					handler.Proxy = proxy;

				handler.UseCookies = true;
				// A supplied cookie goes into a fresh container holding only that cookie, so the
				// instance jar is neither sent nor updated on this call.
				if (cookie != null)
				{
					handler.CookieContainer = new CookieContainer();
					handler.CookieContainer.Add(new Uri(url), cookie);
				}
				else if (cookieJar != null)
				{
					handler.CookieContainer = cookieJar;
				}

				handler.MaxConnectionsPerServer = 10;
				// The limit is counted in kilobytes, so responses with more than 64 KB of headers
				// fail.
				handler.MaxResponseHeadersLength = 64;
				using (var client = new HttpClient(handler))
				{
					client.Timeout = TimeSpan.FromMilliseconds(timeout);
					client.DefaultRequestHeaders.Add("User-Agent", UserAgent);
					client.DefaultRequestHeaders.Connection.Add("close");

					// A null or empty content type selects text/xml, and only then is the body
					// wrapped. For the post "a<b", the content becomes a utf-8 XML declaration
					// followed by <valore>a&lt;b</valore>, since InnerText escapes markup.
					string content_type = string.IsNullOrEmpty(contentType) ? "text/xml" : contentType;
					string content = post;
					if (content_type == "text/xml")
					{
						XmlDocument xmlDoc = new XmlDocument();
						XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", System.Text.Encoding.UTF8.WebName, null);
						xmlDoc.AppendChild(xmldecl);
						XmlElement root = xmlDoc.CreateElement("", "valore", "");
						root.InnerText = post;
						xmlDoc.AppendChild(root);
						content = xmlDoc.InnerXml;
					}

					var request_message = new HttpRequestMessage(HttpMethod.Post, url);
					if (!String.IsNullOrEmpty(auth))
						request_message.Headers.Add("Authorization", auth);
					request_message.Content = new StringContent(content + Environment.NewLine, System.Text.Encoding.UTF8, content_type);

					try
					{
						using (var cts = new System.Threading.CancellationTokenSource(timeout))
						{
						  // The token cancels the send once the timeout elapses; reading Result
						  // rethrows any fault wrapped in an AggregateException.
						  var result = client.SendAsync(request_message, cts.Token);
						  result.Wait(timeout);
						  using (var response_message = result.Result)
						  {
							// The Exception thrown here is not an AggregateException, so it passes
							// both catch clauses unchanged.
							if (response_message.StatusCode != HttpStatusCode.OK)
							{
								throw new Exception(DecodeHttpClientMessage(response_message));
							}

							var response_content = response_message.Content.ReadAsStringAsync();
							response_content.Wait();
							return response_content.Result;
						  }
						}
					}
					catch (AggregateException e) when (e.InnerException is TaskCanceledException)
					{
					  // Cancellation by either the token or HttpClient.Timeout arrives as a
					  // TaskCanceledException inside the AggregateException.
					  throw new TimeoutException($"Timeout dopo {timeout}ms durante la richiesta HTTP a {url}");
					}
					catch (AggregateException e)
					{
						// Every branch rethrows the inner exception; only an AggregateException
						// without one is rethrown itself.
						var webEx = e.InnerException as WebException;
						if (webEx != null)
							throw webEx;

						var socketEx = e.InnerException as System.Net.Sockets.SocketException;
						if (socketEx != null)
							throw socketEx;

						throw e.InnerException ?? e;
					}
				}
			}
		}

		/// <summary>
		/// Sends no user agent and no instance cookies, only the cookie passed in. An empty
		/// contentType becomes text/xml, but a null one is left null, so its body is not wrapped.
		/// </summary>
		public string HttpPost(string url, string post, string contentType = "", String auth = "", Cookie cookie = null, int timeout = 60000, WebProxy proxy = null)
		{
			HttpWebRequest wreq = (HttpWebRequest)WebRequest.Create(url);
			wreq.Proxy = proxy;
			wreq.Timeout = timeout; // Always use non-default timeout.
			wreq.Method = "POST";
			wreq.ContentType = contentType == "" ? "text/xml" : contentType;
			wreq.KeepAlive = false;
			// Without Expect: 100-continue, the body goes out with the headers instead of waiting
			// for an interim response.
			wreq.ServicePoint.Expect100Continue = false;

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls; // dovrebbe essere sempre forzato

            if (!String.IsNullOrEmpty(auth))
			{
				wreq.Headers.Add("Authorization", auth);
			}
			if (cookie != null)
			{
				// A new request has no container, so this builds one holding only the supplied
				// cookie.
				if (wreq.CookieContainer == null)
				{
					wreq.CookieContainer = new CookieContainer();
				}

				wreq.CookieContainer.Add(new Uri(url), cookie);
			}

			if (wreq.ContentType == "text/xml")
			{
                XmlDocument xmlDoc = new XmlDocument();
                XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", System.Text.Encoding.UTF8.WebName, null);
                xmlDoc.AppendChild(xmldecl);
                XmlElement root = xmlDoc.CreateElement("", "valore", "");
                root.InnerText = post;
                xmlDoc.AppendChild(root);
                post = xmlDoc.InnerXml;
			}

			using (var streamWriter = new System.IO.StreamWriter(wreq.GetRequestStream()))
			{
				streamWriter.WriteLine(post);
			}
			// GetRawResponse hands back error responses instead of throwing, so this check can
			// build the message from the status description.
			using (var wres = GetRawResponse(wreq))
			{
				if (!wres.StatusCode.Equals(HttpStatusCode.OK))
				{
					throw new Exception(DecodeMessage(wres));
				}

				System.IO.StreamReader reader = new System.IO.StreamReader(wres.GetResponseStream());
				return reader.ReadToEnd();
			}
		}

		public string HttpPostWithClient(string url, string post, string contentType = "", String auth = "", Cookie cookie = null, int timeout = 60000, WebProxy proxy = null)
		{
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls;

			using (var handler = new HttpClientHandler())
			{
				if (proxy != null)
				{
					handler.Proxy = proxy;
					handler.UseProxy = true;
				}
				else
					handler.UseProxy = false;

				handler.UseCookies = true;
				if (cookie != null)
				{
					handler.CookieContainer = new CookieContainer();
					handler.CookieContainer.Add(new Uri(url), cookie);
				}
				else if (cookieJar != null)
				{
					handler.CookieContainer = cookieJar;
				}

				using (var client = new HttpClient(handler))
				{
					client.Timeout = TimeSpan.FromMilliseconds(timeout);
					client.DefaultRequestHeaders.Add("User-Agent", UserAgent);

					string content_type = contentType == "" ? "text/xml" : contentType;
					string content = post;
					if (content_type == "text/xml")
					{
						XmlDocument xmlDoc = new XmlDocument();
						XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", System.Text.Encoding.UTF8.WebName, null);
						xmlDoc.AppendChild(xmldecl);
						XmlElement root = xmlDoc.CreateElement("", "valore", "");
						root.InnerText = post;
						xmlDoc.AppendChild(root);
						content = xmlDoc.InnerXml;
					}

					var request_message = new HttpRequestMessage(HttpMethod.Post, url);
					if (!String.IsNullOrEmpty(auth))
					{
						request_message.Headers.Add("Authorization", auth);
					}
					request_message.Content = new StringContent(content + Environment.NewLine, System.Text.Encoding.UTF8, content_type);

					try
					{
						var result = client.SendAsync(request_message);
						result.Wait();
						var response_message = result.Result;
						if (response_message.StatusCode != HttpStatusCode.OK)
						{
							throw new Exception(DecodeHttpClientMessage(response_message));
						}

						var response_content = response_message.Content.ReadAsStringAsync();
						response_content.Wait();
						return response_content.Result;
					}
					catch (AggregateException e)
					{
						if (e.InnerException != null)
						{
							throw e.InnerException;
						}
						else
						{
							throw;
						}
					}
				}

			}
		}

		/// <summary>
		/// For a 401 with reason phrase "Unauthorized", the result is "Utente non autorizzato:
		/// Unauthorized"; a missing reason phrase falls back to the status code name.
		/// </summary>
		private string DecodeHttpClientMessage(HttpResponseMessage response)
		{ // Restituisce le informazioni sul messaggio di risposta, gestendo i casi standard
			string result = response.ReasonPhrase ?? response.StatusCode.ToString();
			if (response.StatusCode == HttpStatusCode.Unauthorized) result = "Utente non autorizzato: " + result;
			return result;
		}

		private string DecodeMessage(HttpWebResponse response)
		{ // Restituisce le informazioni sul messaggio di risposta, gestendo i casi standard
			string result = response.StatusDescription;
			if (response.StatusCode == HttpStatusCode.Unauthorized) result = "Utente non autorizzato: " + result;
			return result;
		}

		/// <summary>
		/// Failures that carry no HTTP response, such as connection errors, are rethrown. A
		/// returned response belongs to the caller, who must dispose it.
		/// </summary>
		private HttpWebResponse GetRawResponse(HttpWebRequest request)
		{
			try
			{   // Return response even if the status is != 200 OK.
				return (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e)
			{
				if (e.Response is HttpWebResponse)
				{
					return e.Response as HttpWebResponse;
				}
				throw;
			}
		}

		#region Chiamate REST per dematerializzazione facilities

		/// <summary>
		/// Static POST with no proxy, cookies or user agent, sending the text as given under
		/// text/xml without the valore wrapping. Timeouts and error statuses reach the caller as
		/// WebException. Any other exception whose inner exception is a SocketException is replaced
		/// by that socket exception.
		/// </summary>
		public static string WebApiCallFast(string Url, string TextToSend, int Timeout)
		{
			HttpWebRequest wreq = (HttpWebRequest)WebRequest.Create(Url);
			wreq.Proxy = null;
			wreq.Timeout = Timeout;
			wreq.Method = "POST";
			wreq.KeepAlive = false;
			wreq.ContentType = "text/xml";

			using (var streamWriter = new System.IO.StreamWriter(wreq.GetRequestStream()))
			{
				streamWriter.WriteLine(TextToSend);
			}

			HttpWebResponse wres = null;
			try
			{
				wres = (HttpWebResponse)wreq.GetResponse();
				if (wres != null)
				{
					using (var reader = new System.IO.StreamReader(wres.GetResponseStream()))
					{
						return reader.ReadToEnd();
					}
				}
			}
			catch (System.TimeoutException te) { throw te; }
			catch (WebException we) { throw we; }
			catch (Exception e) {
				if (e.InnerException != null && e.InnerException is System.Net.Sockets.SocketException)
				{
					throw e.InnerException;
				}
				else
				{
					throw e;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Appends ":port" only when port is positive, then the method path: base "B", port 8080
		/// and method "/m" give "B:8080/m". The cookie is registered against url_base, the timeout
		/// is fixed at 15 seconds, and error statuses throw WebException.
		/// </summary>
		public string WebApiCall(string url_base, int port, string method, string post, string contentType = "", string auth = "", Cookie cookie = null)
		{
			string url = url_base;
			if (port > 0) url = url + ":" + port.ToString();
			url += method;
			HttpWebRequest wreq = (HttpWebRequest)WebRequest.Create(url);
			wreq.Proxy = null;
			wreq.Timeout = 15000;
			wreq.Method = "POST";
			wreq.ContentType = contentType == "" ? "text/xml" : contentType;
			wreq.KeepAlive = false;
			wreq.ServicePoint.Expect100Continue = false;
			if (!String.IsNullOrEmpty(auth))
			{
				wreq.Headers.Add("Authorization", auth);
			}
			if (cookie != null)
			{
				if (wreq.CookieContainer == null)
				{
					wreq.CookieContainer = new CookieContainer();
				}

				wreq.CookieContainer.Add(new Uri(url_base), cookie);
			}
			using (var streamWriter = new System.IO.StreamWriter(wreq.GetRequestStream()))
			{
				streamWriter.WriteLine(post);
			}

			using (HttpWebResponse wres = (HttpWebResponse)wreq.GetResponse())
			using (System.IO.StreamReader reader = new System.IO.StreamReader(wres.GetResponseStream()))
			{
				return reader.ReadToEnd();
			}
		}
		#endregion

		public string UserAgent = "Mozilla/5.0 (Windows; Windows NT 6.1) AppleWebKit/534.23 (KHTML, like Gecko) Chrome/11.0.686.3 Safari/534.23";

		/// <summary>
		/// One container per instance, created in the constructor and reused across calls, so
		/// cookies persist for the instance's lifetime.
		/// </summary>
		private CookieContainer cookieJar;

		public BReq()
		{
			cookieJar = new CookieContainer();
		}

		~BReq()
		{
			// destructor member
		}

		/// <summary>
		/// Overwrites debug.html in the current working directory with the given text.
		/// </summary>
		public void DebugHtml(string html)
		{

			System.IO.StreamWriter sw = new System.IO.StreamWriter("debug.html");
			sw.Write(html);
			sw.Close();
		}
	}

}
