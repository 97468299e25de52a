/*
 * Integration tests that look up encryption tokens through one shared KeyDepotManager. One test
 * fetches the token for an identifier type, value and provider read from the .net test properties.
 * One fetches every token for a fixed CBE number with a null provider and prints each
 * authentication certificate subject. One fetches that CBE's token under the "KGSS" provider. Each
 * test only checks that the depot answered.
 */
using be.ehealth.technicalconnector.service.etee.domain;
using be.ehealth.technicalconnector.session;
using be.ehealth.technicalconnector.utils;
using be.fgov.ehealth.technicalconnector.tests.utils.net;
using NUnit.Framework;
using System;

namespace be.ehealth.technicalconnector.service.keydepot
{
    [TestFixture]
    public class KeyDepotManagerIntegrationTest : AbstractServiceIntegrationTest
    {
        #region FIELDS
        /// <summary>
        /// Built once when the type is initialized and reused by every test.
        /// </summary>
        private static KeyDepotManager manager = KeyDepotManagerFactory.getKeyDepotManager();
        #endregion

        #region TESTS
        [Test]
		public void getETK()
        {
            // Each of the three reads reloads the same properties resource. The value must parse
            // as a long, or parseLong throws before the depot is called.
            String provider = TestPropertiesNetLoader.getProperties("be.ehealth.technicalconnector.test.properties", ".net").getProperty("test.myEtk.app");
            String type = TestPropertiesNetLoader.getProperties("be.ehealth.technicalconnector.test.properties", ".net").getProperty("test.myEtk.type");
            String value = TestPropertiesNetLoader.getProperties("be.ehealth.technicalconnector.test.properties", ".net").getProperty("test.myEtk.value");
            EncryptionToken encryptionToken = manager.getETK(IdentifierType.lookup(type, null, 48),
                                                                        new java.lang.Long(java.lang.Long.parseLong(value)), provider);

            Assert.IsNotNull(encryptionToken);
        }

        [Test]
        public void multipleEtk()
        {
            java.util.Set encryptionTokens = manager.getETKs(IdentifierType.CBE, new java.lang.Long(809394427L), null);
            Assert.IsNotNull(encryptionTokens);
            // More than one token is required, so a set holding a single token fails the test just
            // as an empty one would.
            Assert.IsTrue(encryptionTokens.size() > 1);

            java.util.Iterator it = encryptionTokens.iterator();
            while (it.hasNext())
            {
                EncryptionToken element = (EncryptionToken)it.next();
                Console.WriteLine(element.getAuthenticationCertificate().getSubjectDN().toString());
            }
        }

        [Test]
		public void obtainEtkOfKgss()
        {
            EncryptionToken token = manager.getETK(IdentifierType.CBE, new java.lang.Long(809394427L), "KGSS");
            Assert.IsNotNull(token);
        }
        #endregion
    }
}
