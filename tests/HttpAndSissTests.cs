/*
 * Exercises the HTTP helpers, SISS request and response parsing, text encryption, the delegate log
 * helper and the MEF error mapping. HTTP tests run BReq against a local Server whose handler Echo
 * sends back the method, content type, Authorization header and body joined by "|", so each
 * assertion reads what the client really sent. The SISS tests first talk to Siss.Handle through
 * SissRequest.SendData. They then feed literal XML answers straight to SissResponse and
 * SissResponseBianche to cover each kind of outcome. The crypto, logging and error-mapping tests
 * need no server.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Eu.Teltaza.MilleCommons.Beans;
using Eu.Teltaza.MilleCommons.Utility;
using StandIn;
using Xunit;

namespace Mille.Tests
{
    public class HttpAndSissTests
    {
        /// <summary> Echoes method, content type, authorization and body; "/denied" answers 401 </summary>
        private static int Echo(HttpListenerRequest request, string body, out string contentType, out string answer)
        {
            contentType = "text/plain";
            // TrimEnd removes trailing whitespace a client may add after the body, so the expected
            // strings need no line ending.
            answer = request.HttpMethod + "|" + request.ContentType + "|" + request.Headers["Authorization"] + "|" + body.TrimEnd();
            return request.Url.AbsolutePath == "/denied" ? 401 : 200;
        }

        [Fact]
        public void BReq_GetAndPostForms()
        {
            // One BReq instance serves every call, so whatever it keeps between calls is shared by
            // all the checks below.
            var breq = new BReq();
            using (var server = new Server(Server.FreePort(), Echo))
            {
                // more GETs than the two connections a server gets: each one releases its response
                for (int i = 0; i < 3; i++)
                {
                    // Six GETs in all, three with the default timeout and three with an explicit
                    // 5000.
                    Assert.Equal("GET|||", breq.HttpGet(server.Url));
                    Assert.Equal("GET|||", breq.HttpGet(server.Url, 5000));
                }
                // WebApiCall takes host, port and path separately; the port is read back from the
                // server URL.
                Assert.Equal("POST|text/plain||p", breq.WebApiCall("http://127.0.0.1", new Uri(server.Url).Port, "/m", "p", "text/plain"));

                // HttpPost wraps the payload in an XML declaration and a valore element, escaping
                // "<" as "&lt;", and sends it as text/xml. The expected body is this wrapped form.
                string wrapped = "<?xml version=\"1.0\" encoding=\"utf-8\"?><valore>a&lt;b</valore>";
                Assert.Equal("POST|text/xml|Basic eA==|" + wrapped, breq.HttpPost(server.Url, "a<b", auth: "Basic eA=="));
                // HttpPostImproved sends the same wrapped body with a utf-8 charset in the content
                // type; only the start of the echo is checked.
                Assert.StartsWith("POST|text/xml; charset=utf-8||" + wrapped, breq.HttpPostImproved(server.Url, "a<b"));
                // HttpPostWithClient sends the body unchanged and appends a utf-8 charset to the
                // given media type.
                Assert.Equal("POST|application/json; charset=utf-8|Basic eA==|{}", breq.HttpPostWithClient(server.Url, "{}", "application/json", "Basic eA=="));
                // WebApiCallFast is static and posts as text/xml without an Authorization header.
                Assert.Equal("POST|text/xml||<x/>", BReq.WebApiCallFast(server.Url, "<x/>", 5000));

                // A 401 from "/denied" becomes a plain Exception whose message joins a fixed
                // prefix with the status description, the same for all three POST variants.
                Assert.Equal("Utente non autorizzato: Unauthorized", Assert.Throws<Exception>(() => breq.HttpPost(server.Url + "denied", "x")).Message);
                Assert.Equal("Utente non autorizzato: Unauthorized", Assert.Throws<Exception>(() => breq.HttpPostImproved(server.Url + "denied", "x")).Message);
                Assert.Equal("Utente non autorizzato: Unauthorized", Assert.Throws<Exception>(() => breq.HttpPostWithClient(server.Url + "denied", "x")).Message);
            }
            // With nothing listening on a fresh free port the call must throw rather than return
            // an empty answer.
            Assert.ThrowsAny<Exception>(() => BReq.WebApiCallFast("http://127.0.0.1:" + Server.FreePort(), "<x/>", 2000));

            // a cookie without a domain goes to the server called
            using (var server = new Server(Server.FreePort(), (HttpListenerRequest r, string b, out string t, out string a) => { t = "text/plain"; a = r.Headers["Cookie"]; return 200; }, "localhost"))
            {
                // The handler echoes only the Cookie header; each POST variant must attach the
                // domainless cookie to the host named in the URL.
                Assert.Equal("sessione=abc", breq.HttpPost(server.Url, "x", cookie: new Cookie("sessione", "abc")));
                Assert.Equal("sessione=abc", breq.HttpPostImproved(server.Url, "x", cookie: new Cookie("sessione", "abc")));
                Assert.Equal("sessione=abc", breq.HttpPostWithClient(server.Url, "x", cookie: new Cookie("sessione", "abc")));
            }
        }

        [Fact]
        public void SissRequest_SendData_ToTheSissStandIn()
        {
            // SendData receives no address, so the handler is started on the fixed port 8000 and
            // disposed when the block ends.
            using (new Server(8000, Siss.Handle))
            {
                // The request root names the operation. inviaRicetta returns a fresh prescription
                // number, which the cancel and reminder calls below reuse.
                var answer = new SissResponse(SissRequest.SendData("<ICCE.inviaRicetta><codiceFiscaleAssistito>RSSMRA80A01H501U</codiceFiscaleAssistito><progressivoPrescrizione>7</progressivoPrescrizione><prestazione><quantita>1</quantita></prestazione></ICCE.inviaRicetta>"), "ICCE");
                Assert.Equal(sissPrescriptionType.Promemoria, answer.PrescriptionType());
                Assert.Matches("^0300A[0-9]{10}$", answer.numeroRicettaElettronica);
                // Cancel returns GetMessage, which is null on success. A second cancel of the same
                // number gets E013 and an unknown number E010, so the handler remembers cancelled
                // numbers for the life of the block.
                string Cancel(string nre) => new SissResponse(SissRequest.SendData("<ICCE.annullaRicetta><numeroRicettaElettronica>" + nre + "</numeroRicettaElettronica></ICCE.annullaRicetta>"), "ICCE").GetMessage;
                Assert.Null(Cancel(answer.numeroRicettaElettronica));
                Assert.Equal("E013 Ricetta " + answer.numeroRicettaElettronica + " già annullata", Cancel(answer.numeroRicettaElettronica));
                Assert.Equal("E010 Ricetta 0300A9999999999 inesistente", Cancel("0300A9999999999"));
                // The reminder for a number is returned only with the patient code it was issued
                // for; another code yields Errore.
                SissResponse Reminder(string cf) => new SissResponse(SissRequest.SendData("<ICCE.recuperaPromemoria><numeroRicettaElettronica>" + answer.numeroRicettaElettronica + "</numeroRicettaElettronica><codiceFiscaleAssistito>" + cf + "</codiceFiscaleAssistito></ICCE.recuperaPromemoria>"), "ICCE");
                Assert.NotEmpty(Reminder("RSSMRA80A01H501U").promemoriaRE);
                Assert.Equal(sissPrescriptionType.Errore, Reminder("VRDGPP70A01H501X").PrescriptionType());

                // An invalid fiscal code is refused; GetMessage joins the error code and
                // description with a space.
                var refused = new SissResponse(SissRequest.SendData("<ICCE.inviaRicetta><codiceFiscaleAssistito>X</codiceFiscaleAssistito></ICCE.inviaRicetta>"), "ICCE");
                Assert.Equal(sissPrescriptionType.Errore, refused.PrescriptionType());
                Assert.Equal("E001 Codice fiscale assistito non valido", refused.GetMessage);

                // The white-prescription answer carries warnings, and GetMessage holds two lines
                // separated by "\n".
                var white = new SissResponseBianche(SissRequest.SendData("<ICCE.inviaRicettaBianca><codiceFiscaleAssistito>RSSMRA80A01H501U</codiceFiscaleAssistito><prestazione/><prestazione/></ICCE.inviaRicettaBianca>"), "ICCE");
                Assert.Equal(sissPrescriptionType.PromemoriaConWarning, white.PrescriptionType());
                Assert.Equal(2, white.GetMessage.Split('\n').Length);
                Assert.StartsWith("1900B", white.nrbe);
            }
        }

        [Fact]
        public void SissResponse_OnEachKindOfAnswer()
        {
            // A positive answer with esitoServizio OK and a prescription number; warnings is
            // reused below for both the ordinary and the white response.
            const string ok = "<rispostaRicettaPrescrittore><esitoServizio>OK</esitoServizio><identificativoUnivoco>IUP1</identificativoUnivoco><numeroRicettaElettronica>0300A1</numeroRicettaElettronica><codiceAutenticazioneMEF>99</codiceAutenticazioneMEF></rispostaRicettaPrescrittore>";
            const string warnings = "<listaWarning><w><codiceWarning>W1</codiceWarning><descWarning>Quantità assunta</descWarning><nomeCampo>quantita</nomeCampo></w></listaWarning>";
            Assert.Equal(sissPrescriptionType.Promemoria, new SissResponse("<SissResponse>" + ok + "</SissResponse>", "ICCE").PrescriptionType());
            // The "ICCE_2019" variant is parsed as well. A listaWarning list turns Promemoria into
            // PromemoriaConWarning, and each warning reads "description (field)".
            var withWarning = new SissResponse("<SissResponse>" + ok + warnings + "</SissResponse>", "ICCE_2019");
            Assert.Equal(sissPrescriptionType.PromemoriaConWarning, withWarning.PrescriptionType());
            Assert.Equal("Quantità assunta (quantita)", withWarning.GetMessage);

            // With only the unique identifier and no number, the answer becomes Rossa with a fixed
            // message. Adding downgrade reasons makes it RossaDowngrade, again formatted as
            // "description (field)".
            var red = new SissResponse("<SissResponse><rispostaRicettaPrescrittore><identificativoUnivoco>IUP1</identificativoUnivoco></rispostaRicettaPrescrittore></SissResponse>", "ICCE");
            Assert.Equal(sissPrescriptionType.Rossa, red.PrescriptionType());
            Assert.Equal("Verrà stampata una ricetta rossa.", red.GetMessage);
            var downgrade = new SissResponse("<SissResponse><rispostaRicettaPrescrittore><identificativoUnivoco>IUP1</identificativoUnivoco><motivazioniDowngradeRE><m><descrizioneMotivazione>Farmaco non demat</descrizioneMotivazione><nomeCampoDowngradeRE>farmaco</nomeCampoDowngradeRE></m></motivazioniDowngradeRE></rispostaRicettaPrescrittore></SissResponse>", "ICCE");
            Assert.Equal(sissPrescriptionType.RossaDowngrade, downgrade.PrescriptionType());
            Assert.Equal("Farmaco non demat (farmaco)", downgrade.GetMessage);

            // Each exception gives one line: code and description joined by a space, or the field
            // description followed by the field in parentheses. Lines are joined with
            // Environment.NewLine.
            var errors = new SissResponse("<SissResponse><esitoNegativo><listaEccezioni><e><codiceEccezione>E1</codiceEccezione><descEccezione>Errore</descEccezione></e><e><descEccezioneCampo>Campo errato</descEccezioneCampo><nomeCampo>cf</nomeCampo></e></listaEccezioni></esitoNegativo></SissResponse>", "ICCE");
            Assert.Equal(sissPrescriptionType.Errore, errors.PrescriptionType());
            Assert.Equal("E1 Errore" + Environment.NewLine + "Campo errato (cf)", errors.GetMessage);

            // {0} receives the faultstring; a SOAP fault is Errore with "faultcode faultstring" as
            // its message.
            const string fault = "<soap-env:Envelope xmlns:soap-env='http://schemas.xmlsoap.org/soap/envelope/'><soap-env:Body><soap-env:Fault><faultcode>F1</faultcode><faultstring>{0}</faultstring></soap-env:Fault></soap-env:Body></soap-env:Envelope>";
            var soapFault = new SissResponse(string.Format(fault, "Errore"), "ICCE");
            Assert.Equal(sissPrescriptionType.Errore, soapFault.PrescriptionType());
            Assert.Equal("F1 Errore", soapFault.GetMessage);
            // Only containment is required here, so the message may carry more text around this
            // faultstring.
            Assert.Contains("KONX010011", new SissResponse(string.Format(fault, "KONX010011"), "ICCE").GetMessage);

            // Cancel and reminder answers expose their single field directly.
            Assert.Equal("OK", new SissResponse("<SissResponse><rispostaRicettaAnnullata><esitoServizio>OK</esitoServizio></rispostaRicettaAnnullata></SissResponse>", "ICCE").esitoServizio);
            Assert.Equal("P", new SissResponse("<SissResponse><rispostaPromemoria><promemoriaRE>P</promemoriaRE></rispostaPromemoria></SissResponse>", "ICCE").promemoriaRE);

            var white = new SissResponseBianche("<SissResponse><rispostaRicetta><nrbe>1900B1</nrbe><pinNrbe>1234</pinNrbe></rispostaRicetta>" + warnings + "</SissResponse>", "ICCE");
            Assert.Equal(sissPrescriptionType.PromemoriaConWarning, white.PrescriptionType());
            Assert.Equal("1234", white.pinNrbe);
            // A white answer without nrbe, a SOAP fault, or an exception list each count as
            // Errore.
            Assert.Equal(sissPrescriptionType.Errore, new SissResponseBianche("<SissResponse><rispostaRicetta/></SissResponse>", "ICCE").PrescriptionType());
            Assert.Equal(sissPrescriptionType.Errore, new SissResponseBianche(string.Format(fault, "Errore"), "ICCE").PrescriptionType());
            Assert.Equal(sissPrescriptionType.Errore, new SissResponseBianche("<SissResponse><esitoNegativo><listaEccezioni><e><codiceEccezione>E1</codiceEccezione></e></listaEccezioni></esitoNegativo></SissResponse>", "ICCE").PrescriptionType());
        }

        [Fact]
        public void Crypto_EncryptAndDecryptBack()
        {
            string encrypted = Crypto.EncryptText("segreto");
            Assert.NotEqual("segreto", encrypted);
            // Decrypt is given its key explicitly and must restore the text EncryptText produced.
            Assert.Equal("segreto", Crypto.Decrypt(encrypted, "PLACEHOLDER_KEY"));
            // The test expects the encrypted word decrypted and the plain word kept, each followed
            // by a space, with "\n" ending the result.
            Assert.Equal("segreto chiaro \n", Crypto.DecryptText(encrypted + " chiaro"));
        }

        [Fact]
        public void DelegateLogHelper_PassesLevelLoggerAndFileNames()
        {
            var lines = new List<string>();
            var files = new List<string>();
            // The first delegate is the level logger (text, level, name, exception) and the second
            // the file writer (text, file, overwrite). They record "level|name|text" and
            // "file|overwrite|text".
            var helper = new DelegateLogHelper((s, l, n, e) => lines.Add(l + "|" + n + "|" + s), (s, f, o) => files.Add(f + "|" + o + "|" + s));

            // LogError forwards the name it is given. LogDebug without a name must not pass an
            // empty name together with the bare text, which the NotEqual check below relies on.
            helper.LogError("errore", null, "Invio");
            helper.LogDebug("debug");
            helper.LogRequest("<req/>", "InvioPrescritto");
            helper.LogResponse("<res/>", "InvioPrescritto", ".json");
            helper.LogFile("testo", "pds.xml", true);

            Assert.Equal(LogLevel.Error + "|Invio|errore", lines[0]);
            Assert.StartsWith(LogLevel.Debug + "|", lines[1]);
            Assert.NotEqual(LogLevel.Debug + "||debug", lines[1]);
            // LogRequest and LogResponse build "_name_request_" and "_name_response_" plus the
            // extension, .xml by default, with overwrite false. LogFile keeps the name and flag
            // given.
            Assert.Equal(new[] { "_InvioPrescritto_request_.xml|False|<req/>", "_InvioPrescritto_response_.json|False|<res/>", "pds.xml|True|testo" }, files);
        }

        [Theory]
        [InlineData("Policy Falsified: Rejected by policy", MefErrorType.RejectedByPolicy)]
        [InlineData("Password scaduta", MefErrorType.PasswordExpired)]
        [InlineData("Utente scaduto", MefErrorType.Unauthorized)]
        [InlineData("Credenziali invalide", MefErrorType.Unauthorized)]
        [InlineData("Utente disabilitato", MefErrorType.UserDisabled)]
        [InlineData("Utente non valido", MefErrorType.Unauthorized)]
        [InlineData("The request failed with HTTP status 401: Unauthorized", MefErrorType.Unauthorized)]
        [InlineData("The operation has timed out (Timeout)", MefErrorType.ServerUnreachable)]
        [InlineData("altro errore", MefErrorType.RejectedByPolicy)]
        public void MefErrorMessage_MapsEachTextToItsType(string text, MefErrorType expected)
        {
            // ManageExceptionMessage throws MefException for each input. A 401 text maps to
            // Unauthorized, a timeout to ServerUnreachable, and text like "altro errore" to
            // RejectedByPolicy.
            var ex = Assert.Throws<MefException>(() => MefErrorMessage.ManageExceptionMessage(new Exception(text)));
            Assert.Equal(expected, ex.ErrorType);
        }
    }
}
