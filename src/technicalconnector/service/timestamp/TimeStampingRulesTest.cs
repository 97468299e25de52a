using System;
using System.Linq;
using System.Security.Cryptography;
using be.ehealth.technicalconnector.config;
using be.ehealth.technicalconnector.service.sts.security;
using be.ehealth.technicalconnector.service.sts.security.impl;
using be.fgov.ehealth.technicalconnector.tests.session;
using be.fgov.ehealth.timestamping.protocol.v2;
using NUnit.Framework;
using oasis.names.tc.dss._1_0.core.schema;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Tsp;

namespace be.ehealth.technicalconnector.service.timestamp
{
    [TestFixture]
    public class TimeStampingRulesTest
    {
        private Credential credential;

        [OneTimeSetUp]
        public void init()
        {
            SessionInitializer.init(false);
            Configuration config = ConfigFactory.getConfigValidator().getConfig();
            credential = new KeyStoreCredential(config.getProperty("test.timestamping.location"), config.getProperty("test.timestamping.alias"),
                                                config.getProperty("test.timestamping.password"));
        }

        [Test]
        public void stampCoversTheDocumentSent()
        {
            byte[] document = RandomNumberGenerator.GetBytes(64);
            TimeStampToken token = stamp(document);
            token.Validate(token.GetCertificates().EnumerateMatches(token.SignerID).First());
            Assert.AreEqual(TspAlgorithms.Sha256, token.TimeStampInfo.MessageImprintAlgOid);
            CollectionAssert.AreEqual(SHA256.HashData(document), token.TimeStampInfo.GetMessageImprintDigest());
        }

        [Test]
        public void serialNeverIssuedGivesNoBag()
        {
            TSConsultTSBagRequest request = new TSConsultTSBagRequest();
            request.getTSLists().add(identify(stamp(new byte[] { 1 }), 1));
            Assert.IsTrue(ServiceFactory.getConsultServiceV2().getTimestamp(credential.getCertificate(), credential.getPrivateKey(), request).getTSBags().isEmpty());
        }

        [Test]
        public void periodMissingTheStampIsNotOk()
        {
            TimeStampIdentification id = identify(stamp(new byte[] { 2 }), 0);
            TSConsultRequest request = new TSConsultRequest();
            request.getTSLists().add(id);
            PeriodType period = new PeriodType();
            period.setStart(id.dateTime - 60000);
            period.setEnd(id.dateTime - 1);
            request.setPeriod(period);
            Assert.AreNotEqual("OK", ServiceFactory.getConsultServiceV2().checkCompleteness(credential.getCertificate(), credential.getPrivateKey(), request).getStatus());
        }

        private TimeStampToken stamp(byte[] document)
        {
            Base64Data data = new Base64Data();
            data.setValue(document);
            DocumentType documentType = new DocumentType();
            documentType.setBase64Data(data);
            SignRequest request = new SignRequest();
            request.setInputDocuments(new InputDocuments());
            request.inputDocuments.getDocument().add(documentType);
            SignResponse response = ServiceFactory.getAuthorityService().signRequest(credential.getCertificate(), credential.getPrivateKey(), request);
            return new TimeStampToken(new CmsSignedData(response.getSignatureObject().getTimestamp().getRFC3161TimeStampToken()));
        }

        private static TimeStampIdentification identify(TimeStampToken token, int serialOffset)
        {
            TimeStampIdentification id = new TimeStampIdentification();
            id.setDateTime(new DateTimeOffset(token.TimeStampInfo.GenTime).ToUnixTimeMilliseconds());
            id.setSequenceNumber(token.TimeStampInfo.SerialNumber.Add(Org.BouncyCastle.Math.BigInteger.ValueOf(serialOffset)).ToString());
            return id;
        }
    }
}
