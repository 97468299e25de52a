// Stand-in for the eHealth SSO sign-in (a plain stand-in): it builds the SAML2 sign-in and hands it to a browser stand-in that prints it.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using be.ehealth.technicalconnector.config;
using be.ehealth.technicalconnector.enumeration;
using be.ehealth.technicalconnector.exception;
using be.ehealth.technicalconnector.session;

namespace be.ehealth.technicalconnector.enumeration
{
    public enum SsoProfile { SAML2_ARTIFACT, SAML2_POST }
}

namespace be.ehealth.technicalconnector.service.sso
{
    public class SingleSignOnService
    {
        private const string SAMLP = "urn:oasis:names:tc:SAML:2.0:protocol";

        /// <summary>
        /// Signs the session's holder in at the identity provider and sends the browser to the relay state, or to the
        /// configured default (sso.default.relaystate) when none is given.
        /// </summary>
        public void signin(SsoProfile profile, string relayState = null)
        {
            SessionItem session = Session.getInstance().getSession();
            if (session == null) throw new TechnicalConnectorException("SSO sign-in needs an open session");
            Configuration config = ConfigFactory.getConfigValidator().getConfig();
            relayState = relayState ?? config.getProperty("sso.default.relaystate");
            string response = samlResponse(session);
            if (profile == SsoProfile.SAML2_ARTIFACT)
            {
                // SAML2 artifact: type 0x0004, endpoint index 0, SHA-1 of the issuer, SHA-1 of the response as message handle.
                byte[] artifact = new byte[44];
                artifact[1] = 4;
                SHA1.HashData(Encoding.UTF8.GetBytes("urn:be:fgov:ehealth:sts")).CopyTo(artifact, 4);
                SHA1.HashData(Encoding.UTF8.GetBytes(response)).CopyTo(artifact, 24);
                Browser.open(config.getProperty("endpoint.idp.saml2.artifact") + "?SAMLart=" + Uri.EscapeDataString(Convert.ToBase64String(artifact))
                             + "&RelayState=" + Uri.EscapeDataString(relayState));
            }
            else
            {
                // SAML2 POST: a page that posts the response to the identity provider as soon as the browser opens it.
                string page = "<html><body onload=\"document.forms[0].submit()\"><form method=\"post\" action=\""
                    + config.getProperty("endpoint.idp.saml2.post") + "\"><input type=\"hidden\" name=\"SAMLResponse\" value=\""
                    + Convert.ToBase64String(Encoding.UTF8.GetBytes(response)) + "\"/><input type=\"hidden\" name=\"RelayState\" value=\""
                    + System.Net.WebUtility.HtmlEncode(relayState) + "\"/></form></body></html>";
                Browser.open("data:text/html;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(page)));
            }
        }

        private static string samlResponse(SessionItem session)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement response = (XmlElement)doc.AppendChild(doc.CreateElement("samlp:Response", SAMLP));
            response.SetAttribute("ID", "_" + Guid.NewGuid().ToString("N"));
            response.SetAttribute("Version", "2.0");
            response.SetAttribute("IssueInstant", XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc));
            response.AppendChild(doc.ImportNode(session.getSAMLToken().getAssertion().element, true));
            return response.OuterXml;
        }
    }

    /// <summary>Stand-in for the desktop browser: it prints the address it is asked to open.</summary>
    internal static class Browser
    {
        internal static void open(string address) => Console.WriteLine("Browser opens " + address);
    }
}
