// Stand-in for the technical connector's core: configuration, session, exception, service factory and XML/IO utilities.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using be.ehealth.technicalconnector.exception;
using be.ehealth.technicalconnector.service.sts.security;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;

namespace be.ehealth.technicalconnector.exception
{
    public class TechnicalConnectorException : Exception
    {
        public TechnicalConnectorException(string message) : base(message) { }
    }
}

namespace be.ehealth.technicalconnector.config
{
    public static class ConfigFactory
    {
        private static readonly ConfigValidator validator = new ConfigValidator();
        public static ConfigValidator getConfigValidator() => validator;
    }

    public class ConfigValidator
    {
        /// <summary>
        /// In this stub the configuration starts empty and holds only what setProperty puts in,
        /// whereas the connector loads its configuration from its properties files.
        /// </summary>
        private readonly Configuration config = new Configuration();
        public Configuration getConfig() => config;
    }

    /// <summary>The connector's settings for the life of the process; a session's properties file is loaded into it.</summary>
    public class Configuration
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();
        public void setProperty(string key, string value) => properties[key] = value;
        public string getProperty(string key) => properties.TryGetValue(key, out string value) ? value : null;
    }
}

namespace be.ehealth.technicalconnector.session
{
    /// <summary>Holds the one session of the process: the SAML token and the credential it was opened with.</summary>
    public class Session
    {
        private static readonly Session instance = new Session();
        private SessionItem session;
        public static Session getInstance() => instance;
        public SessionItem getSession() => session;
        public void unloadSession() => session = null;
        internal void loadSession(SessionItem item) => session = item;
    }

    public class SessionItem
    {
        private readonly SAMLToken token;
        private readonly Credential credential;
        internal SessionItem(SAMLToken token, Credential credential) { this.token = token; this.credential = credential; }
        public SAMLToken getSAMLToken() => token;
        public Credential getEncryptionCredential() => credential;
    }
}

namespace be.ehealth.technicalconnector.service
{
    public static partial class ServiceFactory
    {
        private static readonly sts.STSService stsService = new sts.STSService();
        private static readonly sso.SingleSignOnService ssoService = new sso.SingleSignOnService();
        public static sts.STSService getStsService() => stsService;
        public static sso.SingleSignOnService getSingleSignOnService() => ssoService;
    }
}

namespace be.ehealth.technicalconnector.utils
{
    public static class ConnectorIOUtils
    {
        /// <summary>A Windows path is opened as given when that file exists, else with its backslashes turned into slashes.</summary>
        internal static string resolve(string path) => File.Exists(path) || Directory.Exists(path) ? path : path.Replace('\\', '/');
        /// <summary>
        /// This stub reads files only, using resolve's backslash fallback, whereas the connector's
        /// version can also find a location as a classpath resource.
        /// </summary>
        public static string getResourceAsString(string location) => File.ReadAllText(resolve(location));
        public static Stream getResourceAsStream(string location) => File.OpenRead(resolve(location));
        public static string convertStreamToString(Stream stream) { using (StreamReader reader = new StreamReader(stream)) return reader.ReadToEnd(); }
    }

    public static class ConnectorXmlUtils
    {
        public static string toString(object obj) => Encoding.UTF8.GetString(toByteArray(obj));

        public static byte[] toByteArray(object obj)
        {
            if (obj is XmlNode node) return Encoding.UTF8.GetBytes(node.OuterXml);
            MemoryStream stream = new MemoryStream();
            new XmlSerializer(obj.GetType()).Serialize(stream, obj);
            return stream.ToArray();
        }

        public static object toObject(byte[] data, Type type) => new XmlSerializer(type).Deserialize(new MemoryStream(data));
    }

    public class MarshallerHelper
    {
        private readonly XmlSerializer marshaller;
        public MarshallerHelper(java.lang.Class unmarshallClass, java.lang.Class marshallClass) { marshaller = new XmlSerializer(marshallClass.type); }

        public string toString(object data)
        {
            StringWriter writer = new StringWriter();
            marshaller.Serialize(writer, data);
            return writer.ToString();
        }
    }

    public class KeyStoreManager
    {
        private readonly java.security.KeyStore keyStore = new java.security.KeyStore();

        /// <summary>Reads a PKCS#12 file; a location without a folder is looked up in the KEYSTORE_DIR setting.</summary>
        public KeyStoreManager(string location, char[] password)
        {
            if (location.IndexOfAny(new[] { '/', '\\' }) < 0)
                location = config.ConfigFactory.getConfigValidator().getConfig().getProperty("KEYSTORE_DIR") + location;
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            using (Stream stream = File.OpenRead(ConnectorIOUtils.resolve(location))) store.Load(stream, password);
            foreach (string alias in store.Aliases)
            {
                if (!store.IsKeyEntry(alias)) continue;
                X509Certificate2 cert = X509CertificateLoader.LoadCertificate(store.GetCertificate(alias).Certificate.GetEncoded());
                keyStore.entries[alias] = cert.CopyWithPrivateKey(RSA.Create(DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)store.GetKey(alias).Key)));
            }
        }

        public java.security.KeyStore getKeyStore() => keyStore;
    }
}
