/*
 * Integration tests that request a SAML holder-of-key token from the STS, once with keystore
 * credentials and once with an eID card. Each test builds two given attributes carrying the SSIN
 * and two allowed attribute designators naming those same attributes. It then calls getToken with
 * hours set to 24 and asserts that an element came back. The keystore test reads the SSIN from the
 * test.INSS property, while the eID test reads the national number from the card's identity.
 */
using be.ehealth.technicalconnector.service.sts.domain;
using be.ehealth.technicalconnector.service.sts.security;
using be.ehealth.technicalconnector.service.sts.security.impl;
using be.fgov.ehealth.technicalconnector.tests.utils.net;
using NUnit.Framework;
using System;

namespace be.ehealth.technicalconnector.service.sts
{
    [TestFixture]
    class STSServiceUserIntegrationTest
    {
        [SetUp]
        public static void init()
        {
            // Runs before every test, including the eID test, which uses no keystore.
            be.ehealth.technicalconnector.config.ConfigFactory.getConfigValidator().getConfig().setProperty("KEYSTORE_DIR", ".\\P12\\acc\\");
        }

        [Test]
        public void testGetToken()
        {
            org.w3c.dom.Element samlToken = null;
            // The holder-of-key and signing credentials load the same keystore entry, so one
            // certificate both signs the request and serves as the holder-of-key credential.
            Credential holderOfKeyCredential = new KeyStoreCredential(TestPropertiesNetLoader.getProperties("be.ehealth.technicalconnector.test.properties",".net")
                                                                                            .getProperty("test.keystore.location"),
                                                                  TestPropertiesNetLoader.getProperties("be.ehealth.technicalconnector.test.properties", ".net").getProperty("test.keystore.alias"),
                                                                  TestPropertiesNetLoader.getProperties("be.ehealth.technicalconnector.test.properties", ".net").getProperty("test.keystore.password"));
            Credential signingCredential = new KeyStoreCredential(TestPropertiesNetLoader.getProperties("be.ehealth.technicalconnector.test.properties", ".net").getProperty("test.keystore.location"),
                                                              TestPropertiesNetLoader.getProperties("be.ehealth.technicalconnector.test.properties", ".net").getProperty("test.keystore.alias"),
                                                              TestPropertiesNetLoader.getProperties("be.ehealth.technicalconnector.test.properties", ".net").getProperty("test.keystore.password"));

            java.util.List givenAttributes = new java.util.ArrayList();
            // Both given attributes carry the same test.INSS value, under the person SSIN name and
            // under the certificate-holder SSIN name, in the same namespace.
            givenAttributes.add(new SAMLAttribute("urn:be:fgov:person:ssin",
                                                  "urn:be:fgov:identification-namespace",
                                                  new string[] { TestPropertiesNetLoader.getProperties("be.ehealth.technicalconnector.test.properties", ".net").getProperty("test.INSS") }));
            givenAttributes.add(new SAMLAttribute("urn:be:fgov:ehealth:1.0:certificateholder:person:ssin",
                                                  "urn:be:fgov:identification-namespace",
                                                  new string[] { TestPropertiesNetLoader.getProperties("be.ehealth.technicalconnector.test.properties", ".net").getProperty("test.INSS") }));

            java.util.List allowedAttributes = new java.util.ArrayList();
            // Each designator names one attribute requested in the token, matching a given
            // attribute by name and namespace.
            allowedAttributes.add(new SAMLAttributeDesignator("urn:be:fgov:ehealth:1.0:certificateholder:person:ssin",
                                                              "urn:be:fgov:identification-namespace"));
            allowedAttributes.add(new SAMLAttributeDesignator("urn:be:fgov:person:ssin",
                                                              "urn:be:fgov:identification-namespace"));

            Int32 hours = 24;
            STSService stsService = ServiceFactory.getStsService();
            // The confirmation method is the SAML 1.0 holder-of-key URN, which matches the
            // holder-of-key credential passed first.
            samlToken = stsService.getToken(holderOfKeyCredential, signingCredential, givenAttributes, allowedAttributes, "urn:oasis:names:tc:SAML:1.0:cm:holder-of-key", hours);
            Assert.IsNotNull(samlToken);
            Console.WriteLine(samlToken);
        }

        [Test]
        public void testGetTokenWithEid()
        {
            // Both credentials come from the eID card: the authentication key is the holder-of-key
            // credential and the signature key is the signing credential.
            Credential holderOfKeyCredential = be.ehealth.technicalconnector.service.sts.security.impl.BeIDCredential.getInstance("session",
                                                                                                               "Authentication");
            Credential signingCredential = be.ehealth.technicalconnector.service.sts.security.impl.BeIDCredential.getInstance("hok",
                                                                                                                  "Signature");

            java.util.List givenAttributes = new java.util.ArrayList();
            // The SSIN is read from the card's identity, once for each attribute, so the token is
            // requested for the card holder.
            givenAttributes.add(new SAMLAttribute("urn:be:fgov:person:ssin",
                                                  "urn:be:fgov:identification-namespace",
                                                  new string[] { be.ehealth.technicalconnector.beid.BeIDFactory.getBeIDInfo("test", false).getIdentity().getNationalNumber() }));
            givenAttributes.add(new SAMLAttribute("urn:be:fgov:ehealth:1.0:certificateholder:person:ssin",
                                                  "urn:be:fgov:identification-namespace",
                                                  new string[] { be.ehealth.technicalconnector.beid.BeIDFactory.getBeIDInfo("test", false).getIdentity().getNationalNumber() }));

            java.util.List allowedAttributes = new java.util.ArrayList();
            allowedAttributes.add(new SAMLAttributeDesignator("urn:be:fgov:person:ssin",
                                                              "urn:be:fgov:identification-namespace"));
            allowedAttributes.add(new SAMLAttributeDesignator("urn:be:fgov:ehealth:1.0:certificateholder:person:ssin",
                                                              "urn:be:fgov:identification-namespace"));

            Int32 hours = 24;
            STSService stsService = ServiceFactory.getStsService();

            // This call uses the same confirmation method and hours as the keystore test. Only the
            // credential source and the origin of the SSIN differ.
            org.w3c.dom.Element samlToken = stsService.getToken(holderOfKeyCredential, signingCredential, givenAttributes,
                                                                    allowedAttributes,
                                                                    "urn:oasis:names:tc:SAML:1.0:cm:holder-of-key",
                                                                    hours);
            Assert.IsNotNull(samlToken);
        }
    }
}
