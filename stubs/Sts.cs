// Stand-in for the connector's credentials and the eHealth STS sign-in service (a plain stand-in: it issues unsigned SAML 1.1 assertions in-process).
using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using be.ehealth.technicalconnector.exception;
using be.ehealth.technicalconnector.service.sts.domain;
using be.ehealth.technicalconnector.service.sts.security;
using be.ehealth.technicalconnector.utils;

namespace be.ehealth.technicalconnector.service.sts.security
{
    public interface Credential
    {
        java.security.cert.X509Certificate getCertificate();
        java.security.PrivateKey getPrivateKey();
    }

    public class SAMLToken
    {
        private readonly org.w3c.dom.Element assertion;
        internal SAMLToken(org.w3c.dom.Element assertion) { this.assertion = assertion; }
        public org.w3c.dom.Element getAssertion() => assertion;
    }
}

namespace be.ehealth.technicalconnector.service.sts.security.impl
{
    public class KeyStoreCredential : Credential
    {
        private readonly X509Certificate2 cert;
        public KeyStoreCredential(string keystorePath, string alias, string password) { cert = entry(keystorePath, alias, password); }
        public java.security.cert.X509Certificate getCertificate() => new java.security.cert.X509Certificate(cert);
        public java.security.PrivateKey getPrivateKey() => new java.security.PrivateKey(cert.GetRSAPrivateKey());

        private static X509Certificate2 entry(string keystorePath, string alias, string password)
        {
            java.security.KeyStore store = new KeyStoreManager(keystorePath, password.ToCharArray()).getKeyStore();
            if (!store.entries.TryGetValue(alias, out X509Certificate2 cert))
                throw new TechnicalConnectorException("No key with alias " + alias + " in keystore " + keystorePath);
            return cert;
        }
    }
}

namespace be.ehealth.technicalconnector.service.sts.domain
{
    public class SAMLAttribute
    {
        internal readonly string name, nameSpace;
        internal readonly string[] values;
        public SAMLAttribute(string name, string nameSpace, params string[] values) { this.name = name; this.nameSpace = nameSpace; this.values = values; }
    }

    public class SAMLAttributeDesignator
    {
        internal readonly string name, nameSpace;
        public SAMLAttributeDesignator(string name, string nameSpace) { this.name = name; this.nameSpace = nameSpace; }
    }
}

namespace be.ehealth.technicalconnector.service.sts
{
    public class STSService
    {
        private const string SAML = "urn:oasis:names:tc:SAML:1.0:assertion";
        private const string DS = "http://www.w3.org/2000/09/xmldsig#";

        /// <summary>
        /// Issues a SAML assertion bound to the holder-of-key certificate, valid for the hours asked, carrying each given
        /// attribute that an allowed designator names.
        /// </summary>
        public org.w3c.dom.Element getToken(Credential holderOfKeyCredential, Credential signingCredential, java.util.List attributes,
                                            java.util.List designators, string confirmationMethod, int hours)
        {
            // The signingCredential argument is ignored in this stub, whereas the connector's STS
            // service uses it to sign the request it sends to the remote STS.
            X509Certificate2 cert = holderOfKeyCredential.getCertificate().cert;
            DateTime now = DateTime.UtcNow;
            XmlDocument doc = new XmlDocument();
            XmlElement assertion = add(doc, doc, "saml:Assertion", SAML);
            assertion.SetAttribute("MajorVersion", "1");
            assertion.SetAttribute("MinorVersion", "1");
            assertion.SetAttribute("AssertionID", "_" + Guid.NewGuid().ToString("N"));
            assertion.SetAttribute("Issuer", "urn:be:fgov:ehealth:sts");
            assertion.SetAttribute("IssueInstant", XmlConvert.ToString(now, XmlDateTimeSerializationMode.Utc));
            XmlElement conditions = add(doc, assertion, "saml:Conditions", SAML);
            conditions.SetAttribute("NotBefore", XmlConvert.ToString(now, XmlDateTimeSerializationMode.Utc));
            conditions.SetAttribute("NotOnOrAfter", XmlConvert.ToString(now.AddHours(hours), XmlDateTimeSerializationMode.Utc));
            XmlElement statement = add(doc, assertion, "saml:AttributeStatement", SAML);
            XmlElement subject = add(doc, statement, "saml:Subject", SAML);
            add(doc, subject, "saml:NameIdentifier", SAML).InnerText = cert.Subject;
            XmlElement confirmation = add(doc, subject, "saml:SubjectConfirmation", SAML);
            add(doc, confirmation, "saml:ConfirmationMethod", SAML).InnerText = confirmationMethod;
            XmlElement keyInfo = add(doc, confirmation, "ds:KeyInfo", DS);
            add(doc, add(doc, keyInfo, "ds:X509Data", DS), "ds:X509Certificate", DS).InnerText = Convert.ToBase64String(cert.RawData);
            for (int i = 0; i < attributes.size(); i++)
            {
                SAMLAttribute attribute = (SAMLAttribute)attributes.get(i);
                if (!allowed(attribute, designators)) continue;
                XmlElement element = add(doc, statement, "saml:Attribute", SAML);
                element.SetAttribute("AttributeName", attribute.name);
                element.SetAttribute("AttributeNamespace", attribute.nameSpace);
                foreach (string value in attribute.values) add(doc, element, "saml:AttributeValue", SAML).InnerText = value;
            }
            return new org.w3c.dom.Element(assertion);
        }

        private static bool allowed(SAMLAttribute attribute, java.util.List designators)
        {
            for (int i = 0; i < designators.size(); i++)
            {
                SAMLAttributeDesignator designator = (SAMLAttributeDesignator)designators.get(i);
                if (designator.name == attribute.name && designator.nameSpace == attribute.nameSpace) return true;
            }
            return false;
        }

        private static XmlElement add(XmlDocument doc, XmlNode parent, string name, string nameSpace) => (XmlElement)parent.AppendChild(doc.CreateElement(name, nameSpace));
    }
}
