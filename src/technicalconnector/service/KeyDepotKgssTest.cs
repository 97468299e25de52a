using be.ehealth.technicalconnector.exception;
using be.ehealth.technicalconnector.service.keydepot;
using be.ehealth.technicalconnector.service.kgss;
using be.ehealth.technicalconnector.service.sts.security;
using be.ehealth.technicalconnector.service.sts.security.impl;
using be.ehealth.technicalconnector.session;
using be.ehealth.technicalconnector.utils;
using be.fgov.ehealth.etee.crypto.utils;
using be.fgov.ehealth.etee.kgss._1_0.protocol;
using NUnit.Framework;

namespace be.ehealth.technicalconnector.service
{
    /// <summary>The rules of the ETK depot and KGSS: a key comes back unchanged, only to an allowed reader of a known key.</summary>
    [TestFixture]
    public class KeyDepotKgssTest : AbstractServiceIntegrationTest
    {
        private static readonly KeyDepotManager depot = KeyDepotManagerFactory.getKeyDepotManager();
        private Credential credential;
        private java.util.Map keys;
        private byte[] kgssEtk, myEtk;

        [SetUp]
        public void setUp()
        {
            credential = new KeyStoreCredential("user.p12", "authentication", "test");
            keys = KeyManager.getDecryptionKeys(new KeyStoreManager("user.p12", "test".ToCharArray()).getKeyStore(), "test".ToCharArray());
            kgssEtk = depot.getETK(IdentifierType.CBE, new java.lang.Long(809394427L), "KGSS").getEtk().getEncoded();
            myEtk = depot.getETK(IdentifierType.lookup("SSIN", null, 48), new java.lang.Long(72070500152L), "").getEtk().getEncoded();
        }

        private GetNewKeyResponseContent newKey(string reader)
        {
            GetNewKeyRequestContent request = new GetNewKeyRequestContent();
            request.setETK(myEtk);
            CredentialType allowed = new CredentialType();
            allowed.setNamespace("urn:be:fgov:identification-namespace");
            allowed.setName("urn:be:fgov:person:ssin");
            allowed.getValues().add(reader);
            request.getAllowedReaders().add(allowed);
            return ServiceFactory.getKgssService().getNewKey(request, credential, keys, kgssEtk);
        }

        private byte[] getKey(byte[] keyIdentifier)
        {
            GetKeyRequestContent request = new GetKeyRequestContent();
            request.setETK(myEtk);
            request.setKeyIdentifier(keyIdentifier);
            return ServiceFactory.getKgssService().getKey(request, credential, credential, Session.getInstance().getSession().getSAMLToken().getAssertion(),
                                                          keys, kgssEtk).getKey();
        }

        [Test]
        public void getKeyReturnsTheNewKey()
        {
            GetNewKeyResponseContent made = newKey("72070500152");
            Assert.AreEqual(made.getNewKey(), getKey(made.getNewKeyIdentifier()));
        }

        [Test]
        public void unknownKeyIdentifierFails() => Assert.Throws<TechnicalConnectorException>(() => getKey(new byte[16]));

        [Test]
        public void callerNotAllowedFails() => Assert.Throws<TechnicalConnectorException>(() => getKey(newKey("85010100123").getNewKeyIdentifier()));

        [Test]
        public void depotWithoutTheIdentifierFails() =>
            Assert.Throws<TechnicalConnectorException>(() => depot.getETKs(IdentifierType.CBE, new java.lang.Long(123456789L), null));
    }
}
