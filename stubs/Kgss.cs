// Stand-in for the eHealth KGSS key service and its connector client (in-process): it makes, stores and hands out keys, sealed with CMS.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Serialization;
using be.ehealth.technicalconnector.exception;
using be.ehealth.technicalconnector.service.sts.security;
using be.ehealth.technicalconnector.utils;
using be.fgov.ehealth.etee.crypto.utils;
using be.fgov.ehealth.etee.kgss._1_0.protocol;

namespace be.fgov.ehealth.etee.kgss._1_0.protocol
{
    [XmlType(Namespace = NS)]
    public class CredentialType
    {
        internal const string NS = "urn:be:fgov:ehealth:etee:kgss:1_0:protocol";
        public string nameSpace; public void setNamespace(string value) => nameSpace = value;
        public string name; public void setName(string value) => name = value;
        [XmlElement("value", typeof(string))] public java.util.ArrayList values = new java.util.ArrayList(); public java.util.List getValues() => values;
    }

    [XmlRoot(Namespace = CredentialType.NS)]
    public class GetNewKeyRequestContent
    {
        public byte[] etk; public void setETK(byte[] value) => etk = value;
        [XmlElement("allowedReader", typeof(CredentialType))] public java.util.ArrayList allowedReaders = new java.util.ArrayList(); public java.util.List getAllowedReaders() => allowedReaders;
    }

    [XmlRoot(Namespace = CredentialType.NS)]
    public class GetNewKeyResponseContent
    {
        public byte[] newKeyIdentifier; public byte[] getNewKeyIdentifier() => newKeyIdentifier;
        public byte[] newKey; public byte[] getNewKey() => newKey;
    }

    [XmlRoot(Namespace = CredentialType.NS)]
    public class GetKeyRequestContent
    {
        public byte[] etk; public void setETK(byte[] value) => etk = value;
        public byte[] keyIdentifier; public void setKeyIdentifier(byte[] value) => keyIdentifier = value;
    }

    [XmlRoot(Namespace = CredentialType.NS)]
    public class GetKeyResponseContent
    {
        public byte[] key; public byte[] getKey() => key;
    }
}

namespace be.ehealth.technicalconnector.service.sts.security
{
    public class KeyStoreInfo
    {
        private readonly string path;
        private readonly char[] password;
        /// <summary>
        /// The alias and privateKeyPassword are dropped, while the connector's KeyStoreInfo keeps
        /// both.
        /// </summary>
        public KeyStoreInfo(string keystorePath, char[] keystorePassword, string alias, char[] privateKeyPassword) { path = keystorePath; password = keystorePassword; }
        public string getKeystorePath() => path;
        public char[] getKeystorePassword() => password;
    }
}

namespace be.fgov.ehealth.etee.crypto.utils
{
    public static class KeyManager
    {
        /// <summary>The keystore's private keys by alias, each as its certificate with the key (KeyStoreManager has opened them already).</summary>
        public static java.util.Map getDecryptionKeys(java.security.KeyStore keyStore, char[] privateKeyPassword)
        {
            // privateKeyPassword is ignored, and the values are certificates rather than the
            // PrivateKey objects that the crypto library's map holds.
            java.util.HashMap keys = new java.util.HashMap();
            foreach (KeyValuePair<string, X509Certificate2> entry in keyStore.entries) keys[entry.Key] = entry.Value;
            return keys;
        }
    }
}

namespace be.ehealth.technicalconnector.service
{
    public static partial class ServiceFactory
    {
        private static readonly kgss.KgssService kgssService = new kgss.KgssService();
        public static kgss.KgssService getKgssService() => kgssService;
    }
}

namespace be.ehealth.technicalconnector.service.kgss
{
    /// <summary>
    /// The client seals each request for the KGSS ETK; the service opens it with its own key (kgss/kgss.p12), answers, and seals the
    /// answer for the request's ETK, which the client opens with the decryption keys passed in. Keys live for the life of the process.
    /// </summary>
    public class KgssService
    {
        private const string SAML = "urn:oasis:names:tc:SAML:1.0:assertion";
        private static readonly java.util.Map kgssKeys = KeyManager.getDecryptionKeys(new KeyStoreManager("kgss/kgss.p12", "kgss".ToCharArray()).getKeyStore(), null);
        private readonly Dictionary<string, (byte[] key, java.util.ArrayList readers)> keys = new Dictionary<string, (byte[], java.util.ArrayList)>();

        public GetNewKeyResponseContent getNewKey(GetNewKeyRequestContent request, Credential credential, java.util.Map decryptionKeys, byte[] kgssEtk)
        {
            // The request is sealed for kgssEtk and at once opened with the kgss/kgss.p12 keys, so
            // kgssEtk must be that keystore's certificate, or the call fails with a
            // TechnicalConnectorException; credential is not used.
            GetNewKeyRequestContent received = (GetNewKeyRequestContent)open(seal(request, kgssEtk), kgssKeys, typeof(GetNewKeyRequestContent));
            GetNewKeyResponseContent answer = new GetNewKeyResponseContent { newKeyIdentifier = RandomNumberGenerator.GetBytes(16), newKey = RandomNumberGenerator.GetBytes(16) };
            keys[Convert.ToBase64String(answer.newKeyIdentifier)] = (answer.newKey, received.allowedReaders);
            return (GetNewKeyResponseContent)open(seal(answer, received.etk), decryptionKeys, typeof(GetNewKeyResponseContent));
        }

        /// <summary>Hands the key out only to a caller whose SAML assertion carries an allowed reader's attribute with one of its values.</summary>
        public GetKeyResponseContent getKey(GetKeyRequestContent request, Credential credential, Credential holderOfKeyCredential, org.w3c.dom.Element samlToken,
                                            java.util.Map decryptionKeys, byte[] kgssEtk)
        {
            // credential and holderOfKeyCredential are unused; only the SAML assertion decides
            // access.
            GetKeyRequestContent received = (GetKeyRequestContent)open(seal(request, kgssEtk), kgssKeys, typeof(GetKeyRequestContent));
            if (!keys.TryGetValue(Convert.ToBase64String(received.keyIdentifier), out (byte[] key, java.util.ArrayList readers) entry))
                throw new TechnicalConnectorException("Unknown KGSS key identifier");
            if (!allowed(samlToken.element, entry.readers)) throw new TechnicalConnectorException("The caller is not an allowed reader of the KGSS key");
            return (GetKeyResponseContent)open(seal(new GetKeyResponseContent { key = entry.key }, received.etk), decryptionKeys, typeof(GetKeyResponseContent));
        }

        private static bool allowed(XmlElement assertion, java.util.ArrayList readers)
        {
            foreach (XmlElement attribute in assertion.GetElementsByTagName("Attribute", SAML))
                foreach (CredentialType reader in readers)
                    if (attribute.GetAttribute("AttributeNamespace") == reader.nameSpace && attribute.GetAttribute("AttributeName") == reader.name)
                        foreach (XmlElement value in attribute.GetElementsByTagName("AttributeValue", SAML))
                            if (reader.values.Contains(value.InnerText)) return true;
            return false;
        }

        /// <summary>
        /// Messages are only encrypted for the recipient with CMS and are never signed by the
        /// sender, unlike eHealth end-to-end sealing, which also signs them.
        /// </summary>
        private static byte[] seal(object content, byte[] etk)
        {
            try
            {
                EnvelopedCms cms = new EnvelopedCms(new ContentInfo(ConnectorXmlUtils.toByteArray(content)));
                cms.Encrypt(new CmsRecipient(X509CertificateLoader.LoadCertificate(etk)));
                return cms.Encode();
            }
            catch (CryptographicException e) { throw new TechnicalConnectorException("Cannot seal for the ETK: " + e.Message); }
        }

        private static object open(byte[] sealedData, java.util.Map decryptionKeys, Type type)
        {
            X509Certificate2Collection certs = new X509Certificate2Collection();
            foreach (X509Certificate2 cert in ((Hashtable)decryptionKeys).Values) certs.Add(cert);
            EnvelopedCms cms = new EnvelopedCms();
            try { cms.Decode(sealedData); cms.Decrypt(certs); }
            catch (CryptographicException e) { throw new TechnicalConnectorException("Cannot open the sealed message: " + e.Message); }
            return ConnectorXmlUtils.toObject(cms.ContentInfo.Content, type);
        }
    }
}
