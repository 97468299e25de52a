// Stand-in for the connector's test-support library: properties loading, supported languages and session start-up.
using System.Collections;
using System.IO;
using be.ehealth.technicalconnector.config;
using be.ehealth.technicalconnector.service;
using be.ehealth.technicalconnector.service.sts.domain;
using be.ehealth.technicalconnector.service.sts.security;
using be.ehealth.technicalconnector.service.sts.security.impl;
using be.ehealth.technicalconnector.session;
using be.ehealth.technicalconnector.utils;
using NUnit.Framework;
using Org.XmlUnit.Builder;
using Org.XmlUnit.Diff;

namespace be.fgov.ehealth.technicalconnector.tests.utils
{
    public sealed class SupportedLanguages
    {
        public static readonly SupportedLanguages NET = new SupportedLanguages(".net");
        private readonly string abbreviation;
        private SupportedLanguages(string abbreviation) { this.abbreviation = abbreviation; }
        public string getAbbreviation() => abbreviation;
    }

    public static class XmlAsserter
    {
        /// <summary>Fails unless both are similar XML, whitespace ignored; an object is compared as the XML it marshals to.</summary>
        public static void assertSimilar(object expected, object actual)
        {
            Diff diff = DiffBuilder.Compare(Input.FromString(xml(expected))).WithTest(Input.FromString(xml(actual)))
                                   .IgnoreWhitespace().IgnoreComments().CheckForSimilar().Build();
            if (diff.HasDifferences()) Assert.Fail(diff.ToString());
        }

        private static string xml(object obj) => obj as string ?? ConnectorXmlUtils.toString(obj);
    }
}

namespace be.fgov.ehealth.technicalconnector.tests.utils.net
{
    public static class TestPropertiesNetLoader
    {
        /// <summary>Reads a key=value properties file; lines starting with # are comments. The files are written for .NET, so the language selects nothing.</summary>
        public static java.util.Properties getProperties(string file, string language)
        {
            java.util.Properties properties = new java.util.Properties();
            foreach (string line in File.ReadAllLines(ConnectorIOUtils.resolve(file)))
            {
                int separator = line.IndexOf('=');
                if (separator > 0 && !line.TrimStart().StartsWith("#")) properties[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
            }
            return properties;
        }
    }
}

namespace be.fgov.ehealth.technicalconnector.tests.session
{
    public static class SessionInitializer
    {
        private const string TEST_PROPERTIES = "be.ehealth.technicalconnector.test.properties";

        /// <summary>
        /// Loads the properties file into the connector's configuration and opens a session whose SAML token the STS
        /// issues for the keystore the file names (test.keystore.*), carrying the SSIN test.INSS.
        /// </summary>
        public static void init(string propertiesPath, string language) => init(propertiesPath, language, true);

        /// <summary>Loads the technical test properties into the configuration and, when asked, opens a session from them.</summary>
        public static void init(bool openSession) => init(TEST_PROPERTIES, utils.SupportedLanguages.NET.getAbbreviation(), openSession);

        private static void init(string propertiesPath, string language, bool openSession)
        {
            java.util.Properties properties = tests.utils.net.TestPropertiesNetLoader.getProperties(propertiesPath, language);
            Configuration config = ConfigFactory.getConfigValidator().getConfig();
            foreach (DictionaryEntry entry in properties) config.setProperty((string)entry.Key, (string)entry.Value);
            if (!openSession) return;
            Credential credential = new KeyStoreCredential(properties.getProperty("test.keystore.location"), properties.getProperty("test.keystore.alias"),
                                                           properties.getProperty("test.keystore.password"));
            java.util.List attributes = new java.util.ArrayList();
            java.util.List designators = new java.util.ArrayList();
            foreach (string name in new[] { "urn:be:fgov:person:ssin", "urn:be:fgov:ehealth:1.0:certificateholder:person:ssin" })
            {
                attributes.add(new SAMLAttribute(name, "urn:be:fgov:identification-namespace", properties.getProperty("test.INSS")));
                designators.add(new SAMLAttributeDesignator(name, "urn:be:fgov:identification-namespace"));
            }
            org.w3c.dom.Element assertion = ServiceFactory.getStsService().getToken(credential, credential, attributes, designators,
                                                                                   "urn:oasis:names:tc:SAML:1.0:cm:holder-of-key", 24);
            Session.getInstance().loadSession(new SessionItem(new SAMLToken(assertion), credential));
        }
    }

    public static class SessionDestroyer
    {
        public static void destroy() => Session.getInstance().unloadSession();
    }
}
