/*
 * Integration tests for the KGSS key service that create a new key and then fetch a key back by
 * its identifier. retrieveResponseForTest builds the getNewKey call in several steps: it loads a
 * keystore credential and the keystore's decryption keys from the session properties, gets the
 * system ETK and the KGSS ETK from the key depot, names one allowed reader from properties, and
 * sends the request. testGetKey runs that flow first and takes the returned key identifier. It
 * then adds the current session's SAML assertion and a holder-of-key credential for the getKey
 * call. Both tests need a live session and reachable key depot and KGSS services.
 */
using be.fgov.ehealth.etee.crypto.utils;
using be.ehealth.technicalconnector.service.etee.domain;
using be.ehealth.technicalconnector.service.keydepot;
using be.ehealth.technicalconnector.service.sts.security;
using be.ehealth.technicalconnector.service.sts.security.impl;
using be.ehealth.technicalconnector.session;
using be.ehealth.technicalconnector.utils;
using be.fgov.ehealth.etee.kgss._1_0.protocol;
using NUnit.Framework;
using System;

namespace be.ehealth.technicalconnector.service.kgss
{
    [TestFixture]
    class KGSSServiceIntegrationTest : AbstractServiceIntegrationTest
    {
        #region TESTS
        [Test]
		public void testGetNewKey()
        {
            // run it 
            GetNewKeyResponseContent getNewKeyResponseContent = retrieveResponseForTest();

                // Only presence is asserted; the identifier bytes themselves are not examined.
                Assert.IsNotNull(getNewKeyResponseContent);
                Assert.IsNotNull(getNewKeyResponseContent.getNewKeyIdentifier());
            }

            [Test]
            public void testGetKey()
            {
                // A new key is created inside this test, so getKey asks for an identifier issued
                // in the same run and does not depend on testGetNewKey having run first.
                GetNewKeyResponseContent getNewKeyResponseContent = retrieveResponseForTest();
                byte[] keyIdentifier = getNewKeyResponseContent.getNewKeyIdentifier();

                // prepare the request to run it
                Credential credential = new KeyStoreCredential(AbstractServiceIntegrationTest.getSessionProps().getProperty("test.keystore.location"),
                                                               AbstractServiceIntegrationTest.getSessionProps().getProperty("test.keystore.alias"),
                                                               AbstractServiceIntegrationTest.getSessionProps().getProperty("test.keystore.password"));
                // The holder-of-key credential is built from the same keystore entry as the
                // signing credential, so one alias fills both roles.
                Credential holderOfKeyCredential = new KeyStoreCredential(AbstractServiceIntegrationTest.getSessionProps().getProperty("test.keystore.location"),
                                                                          AbstractServiceIntegrationTest.getSessionProps().getProperty("test.keystore.alias"),
                                                                          AbstractServiceIntegrationTest.getSessionProps().getProperty("test.keystore.password"));

                // Reads the assertion from the current session, so a session holding a SAML token
                // must already be open when this test runs.
                org.w3c.dom.Element samlToken = be.ehealth.technicalconnector.session.Session.getInstance().getSession().getSAMLToken().getAssertion();
                byte[] kgssEtk = getKgssEtk();
                byte[] systemEtk = getSystemEtk();

                // The same password string is passed for both char-array arguments.
                KeyStoreInfo keyStoreInfo = new KeyStoreInfo(AbstractServiceIntegrationTest.getSessionProps().getProperty("test.keystore.location"),
                                                             AbstractServiceIntegrationTest.getSessionProps().getProperty("test.keystore.password").ToCharArray(),
                                                             AbstractServiceIntegrationTest.getSessionProps().getProperty("test.keystore.alias"),
                                                             AbstractServiceIntegrationTest.getSessionProps().getProperty("test.keystore.password").ToCharArray());

                KeyStoreManager keyStoreManagerBean = new KeyStoreManager(keyStoreInfo.getKeystorePath(), keyStoreInfo.getKeystorePassword());
                
                // This map of keystore decryption keys is passed to getKey together with the KGSS
                // ETK.
                java.util.Map decryptionKeys = KeyManager.getDecryptionKeys(keyStoreManagerBean.getKeyStore(), keyStoreInfo.getKeystorePassword());
            
                GetKeyRequestContent getKeyRequestContent = new GetKeyRequestContent();
                // The system ETK goes in the request content; the KGSS ETK is passed separately as
                // the last argument of getKey.
                getKeyRequestContent.setETK(systemEtk);
                getKeyRequestContent.setKeyIdentifier(keyIdentifier);

                // run it 
                KgssService kgssService = ServiceFactory.getKgssService();
                GetKeyResponseContent content = kgssService.getKey(getKeyRequestContent, credential, holderOfKeyCredential,
                                                                    samlToken, decryptionKeys,
                                                                    kgssEtk);

                Assert.IsNotNull(content.getKey());
            }

            /// <summary>
            /// Looks up the token under the fixed CBE number and the "KGSS" provider and returns
            /// the encoded bytes of its ETK.
            /// </summary>
            private byte[] getKgssEtk()
            {
                KeyDepotManager keyDepotManager = KeyDepotManagerFactory.getKeyDepotManager();
                EncryptionToken kgssToken = keyDepotManager.getETK(IdentifierType.CBE, new java.lang.Long(809394427L), "KGSS");
                return kgssToken.getEtk().getEncoded();
            }

            /// <summary>
            /// Reads the test.myEtk.* keys from the session properties; the key depot test reads
            /// the same keys from the .net properties file.
            /// </summary>
            private byte[] getSystemEtk()
            {
                String provider = AbstractServiceIntegrationTest.getSessionProps().getProperty("test.myEtk.app");
                String type = AbstractServiceIntegrationTest.getSessionProps().getProperty("test.myEtk.type");
                String value = AbstractServiceIntegrationTest.getSessionProps().getProperty("test.myEtk.value");

                KeyDepotManager keyDepotManager = KeyDepotManagerFactory.getKeyDepotManager();
                EncryptionToken systemToken = keyDepotManager.getETK(IdentifierType.lookup(type, null, 48),
                                                                     new java.lang.Long(java.lang.Long.parseLong(value)),
                                                                     provider);
                return systemToken.getEtk().getEncoded();
            }

            /// <summary>
            /// Shared by both tests. Each call asks the KGSS for a brand-new key, so no state
            /// carries over between tests.
            /// </summary>
            private GetNewKeyResponseContent retrieveResponseForTest()
            {
                Credential credential = new KeyStoreCredential(AbstractServiceIntegrationTest.getSessionProps().getProperty("test.keystore.location"),
                                                               AbstractServiceIntegrationTest.getSessionProps().getProperty("test.keystore.alias"),
                                                               AbstractServiceIntegrationTest.getSessionProps().getProperty("test.keystore.password"));

                byte[] kgssEtk = getKgssEtk();
                byte[] systemEtk = getSystemEtk();

                KeyStoreInfo keyStoreInfo = new KeyStoreInfo(AbstractServiceIntegrationTest.getSessionProps().getProperty("test.keystore.location"),
                                                             AbstractServiceIntegrationTest.getSessionProps().getProperty("test.keystore.password").ToCharArray(),
                                                             AbstractServiceIntegrationTest.getSessionProps().getProperty("test.keystore.alias"),
                                                             AbstractServiceIntegrationTest.getSessionProps().getProperty("test.keystore.password").ToCharArray());
                KeyStoreManager keyStoreManagerBean = new KeyStoreManager(keyStoreInfo.getKeystorePath(), keyStoreInfo.getKeystorePassword());
                java.util.Map decryptionKeys = KeyManager.getDecryptionKeys(keyStoreManagerBean.getKeyStore(), keyStoreInfo.getKeystorePassword());

                GetNewKeyRequestContent getNewKeyRequestContent = new GetNewKeyRequestContent();
                // The system ETK set here is the only ETK in the request content; the KGSS ETK is
                // passed as the last argument of getNewKey.
                getNewKeyRequestContent.setETK(systemEtk);

                // Builds the single allowed-reader entry from test.kgss.ns, test.kgss.name and one
                // value from test.kgss.value.
                CredentialType credentialType = new CredentialType();
                credentialType.setNamespace(AbstractServiceIntegrationTest.getSessionProps().getProperty("test.kgss.ns"));
                credentialType.setName(AbstractServiceIntegrationTest.getSessionProps().getProperty("test.kgss.name"));
                credentialType.getValues().add(AbstractServiceIntegrationTest.getSessionProps().getProperty("test.kgss.value"));

                getNewKeyRequestContent.getAllowedReaders().add(credentialType);

                KgssService kgssService = ServiceFactory.getKgssService();
                // Unlike getKey, this call takes no SAML token and no holder-of-key credential.
                GetNewKeyResponseContent getNewKeyResponseContent = kgssService.getNewKey(getNewKeyRequestContent, credential,
                                                                                           decryptionKeys, kgssEtk);
                return getNewKeyResponseContent;
            }
            #endregion
        }
}
