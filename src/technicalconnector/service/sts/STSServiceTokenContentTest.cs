using be.ehealth.technicalconnector.service.sts.domain;
using be.ehealth.technicalconnector.service.sts.security;
using be.ehealth.technicalconnector.service.sts.security.impl;
using be.fgov.ehealth.technicalconnector.tests.utils.net;
using NUnit.Framework;
using System;

namespace be.ehealth.technicalconnector.service.sts
{
    [TestFixture]
    class STSServiceTokenContentTest
    {
        [Test]
        public void tokenCarriesTheHolderCertificateAndOnlyTheAllowedAttributes()
        {
            config.ConfigFactory.getConfigValidator().getConfig().setProperty("KEYSTORE_DIR", ".\\P12\\acc\\");
            java.util.Properties props = TestPropertiesNetLoader.getProperties("be.ehealth.technicalconnector.test.properties", ".net");
            Credential credential = new KeyStoreCredential(props.getProperty("test.keystore.location"), props.getProperty("test.keystore.alias"),
                                                           props.getProperty("test.keystore.password"));
            java.util.List givenAttributes = new java.util.ArrayList();
            givenAttributes.add(new SAMLAttribute("urn:be:fgov:person:ssin", "urn:be:fgov:identification-namespace", props.getProperty("test.INSS")));
            givenAttributes.add(new SAMLAttribute("urn:be:fgov:person:nihii", "urn:be:fgov:identification-namespace", "30012345001"));
            java.util.List allowedAttributes = new java.util.ArrayList();
            allowedAttributes.add(new SAMLAttributeDesignator("urn:be:fgov:person:ssin", "urn:be:fgov:identification-namespace"));

            string token = ServiceFactory.getStsService().getToken(credential, credential, givenAttributes, allowedAttributes,
                                                                    "urn:oasis:names:tc:SAML:1.0:cm:holder-of-key", 1).ToString();

            StringAssert.Contains("<saml:AttributeValue>" + props.getProperty("test.INSS") + "</saml:AttributeValue>", token);
            StringAssert.DoesNotContain("30012345001", token);
            StringAssert.Contains(Convert.ToBase64String(System.Security.Cryptography.X509Certificates.X509CertificateLoader
                                      .LoadPkcs12FromFile("P12/acc/user.p12", props.getProperty("test.keystore.password")).RawData), token);
        }
    }
}
