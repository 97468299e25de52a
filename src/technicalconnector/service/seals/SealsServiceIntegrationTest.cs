/*
 * Integration tests for the seals service that encode a fixed plain text and decode the result
 * back. init sets the keystore directory in the connector config and loads the seals credential
 * from the .net test properties into a static field. invokeEncode sends one item with id "_1" and
 * algorithm code "F" and returns its encoded bytes. testDecode puts those bytes into a decode
 * request and expects the original text back under the same id. Both service calls pass the
 * credential's certificate and private key.
 */
using be.ehealth.technicalconnector.config;
using be.ehealth.technicalconnector.service.sts.security.impl;
using be.fgov.ehealth.seals.core.v1;
using be.fgov.ehealth.seals.protocol.v1;
using be.fgov.ehealth.technicalconnector.tests.utils.net;
using ikvm.extensions;
using NUnit.Framework;
using System;

namespace be.ehealth.technicalconnector.service.seals
{
    [TestFixture]
    public class SealsServiceIntegrationTest
    {
        static KeyStoreCredential credential;
        /// <summary>
        /// testDecode compares the decoded output to this text exactly, so the round trip must
        /// preserve it character for character.
        /// </summary>
        String plainText = "Private text to be encoded";

        [SetUp]
        public static void init()
        {
            // Runs before every test, and it rebuilds the static credential each time after
            // setting the directory.
            ConfigFactory.getConfigValidator().getConfig().setProperty("KEYSTORE_DIR", ".\\P12\\acc\\");
            credential = new KeyStoreCredential(TestPropertiesNetLoader.getProperties("be.ehealth.technicalconnector.test.properties",
                                                                                  ".net")
                                                                   .getProperty("test.seals.location"),
                                            TestPropertiesNetLoader.getProperties("be.ehealth.technicalconnector.test.properties",
                                                                                  ".net")
                                                                   .getProperty("test.seals.alias"),
                                            TestPropertiesNetLoader.getProperties("be.ehealth.technicalconnector.test.properties", ".net")
                                                                   .getProperty("test.seals.password"));
        }

        public byte[] invokeEncode()
        {
            String application = TestPropertiesNetLoader.getProperties("be.ehealth.technicalconnector.test.properties", ".net").getProperty("test.applicationname");
            // The id comes back in the first response item and is checked there; testDecode sends
            // the same id.
            String id = "_1";
            String algorithmCode = "F";

            EncodeRequest encodeRequest = new be.fgov.ehealth.seals.protocol.v1.EncodeRequest();
            encodeRequest.setApplicationName(application);
            java.util.List lst = new java.util.ArrayList();
            OriginalDataType data = new be.fgov.ehealth.seals.core.v1.OriginalDataType();
            data.setId(id);
            data.setInputData(plainText);
            data.setAlgorithmCode(algorithmCode);
            lst.add(data);

            encodeRequest.getOriginalDatas().addAll(lst);

            // call the WS
            SealsService sealsService = ServiceFactory.getSealsService();
            EncodeResponse encodeResponse = sealsService.encode(credential.getCertificate(), credential.getPrivateKey(), encodeRequest);

            Assert.IsNotNull(encodeResponse.getId());

            // Only the first response is read, matching the single item sent.
            ChoiceEncodedDataErrorType encodedData = (ChoiceEncodedDataErrorType)encodeResponse.getResponses().get(0);
            Assert.AreEqual(id, encodedData.getEncodedData().getId());
            Assert.IsNotNull(encodedData.getEncodedData().getValue());
            // A response item holds either encoded data or an error. Checking both catches a
            // per-item failure inside a call that otherwise returned normally.
            Assert.IsNull(encodedData.getError());
            return encodedData.getEncodedData().getValue();
        }

        [Test]
        public void testDecode()
        {
            String application = TestPropertiesNetLoader.getProperties("be.ehealth.technicalconnector.test.properties", ".net").getProperty("test.applicationname");
            String id = "_1";
            // Encodes within the same test, so decode always works on a value produced in this
            // run.
            byte[] value = invokeEncode();

            DecodeRequest decodeRequest = new DecodeRequest();
            decodeRequest.setApplicationName(application);
            java.util.List lst = new java.util.ArrayList();
            EncodedDataType data = new EncodedDataType();
            data.setId(id);
            data.setValue(value);
            lst.add(data);

            decodeRequest.getEncodedDatas().addAll(lst);

            // call the WS
            SealsService sealsService = ServiceFactory.getSealsService();
            DecodeResponse decodeResponse = sealsService.decode(credential.getCertificate(), credential.getPrivateKey(), decodeRequest);

            Assert.IsNotNull(decodeResponse.getId());
            ChoiceDecodedDataErrorType decodedData = (ChoiceDecodedDataErrorType)decodeResponse.getResponses().get(0);
            Assert.AreEqual(id, decodedData.getDecodedData().getId());
            // This is the round-trip check: the decoded output must equal plainText exactly.
            Assert.AreEqual(plainText, decodedData.getDecodedData().getOutputData());
            Assert.IsNull(decodedData.getError());
        }

        [Test]
		public void testEncode()
        {
            // Relies on the assertions inside invokeEncode; the returned bytes are discarded.
            invokeEncode();
        }
    }
}
