/*
 * Integration tests for the timestamp consultation service. Each test first gets a fresh RFC 3161
 * token from the authority service by signing a small text document, then asks the consultation
 * service about that timestamp. testGetTimeStamp asks for the timestamp bag matching the token's
 * generation time and serial number. testCheckCompleteness sends a one-minute period starting at
 * that time, lists the token in it, and expects status OK. init loads the .net test properties and
 * resets the session before each test, and destroy ends the session afterwards. Every call signs
 * with the timestamping keystore credential named in those properties.
 */
using be.ehealth.technicalconnector.idgenerator;
using be.ehealth.technicalconnector.service.sts.security;
using be.ehealth.technicalconnector.service.sts.security.impl;
using be.fgov.ehealth.technicalconnector.tests.session;
using be.fgov.ehealth.technicalconnector.tests.utils;
using be.fgov.ehealth.technicalconnector.tests.utils.net;
using ikvm.extensions;
using NUnit.Framework;
using org.bouncycastle.tsp;
using System;

namespace be.ehealth.technicalconnector.service.timestamp
{
    [TestFixture]
    class TimeStampingConsultationIntegrationTest
    {
        /// <summary>
        /// Static, but reloaded by init before every test.
        /// </summary>
        private static java.util.Properties config;
        [SetUp]
        public void init()
        {
            config = TestPropertiesNetLoader.getProperties("be.ehealth.technicalconnector.test.properties",
                                                          SupportedLanguages.NET.getAbbreviation());
            // Ends any session left over before starting a new one, so each test begins with a
            // freshly initialized session.
            SessionDestroyer.destroy();
            SessionInitializer.init(true);
        }

        [TearDown]
        public void destroy()
        {
            // Ends the session so the next test or fixture does not inherit it.
            SessionDestroyer.destroy();
        }

        /// <summary>
        /// Builds a DSS SignRequest with a generated id, the timestamping profile and one base64
        /// text document. It sends the request to the authority service and returns the RFC 3161
        /// token bytes from the response's signature object.
        /// </summary>
        public byte[] obtainRFC3161Token()
        {
            // construct the sign request
            String id = IdGeneratorFactory.getIdGenerator().generateId();
            String profile = "urn:ehealth:profiles:timestamping:1.1";
            // The content is fixed; only the generated request id changes between calls.
            byte[] content = "test".getBytes();
            String mimeType = "text/plain";

            oasis.names.tc.dss._1_0.core.schema.SignRequest signRequest = new oasis.names.tc.dss._1_0.core.schema.SignRequest();
            signRequest.setRequestID(id);
            signRequest.setProfile(profile);

            oasis.names.tc.dss._1_0.core.schema.InputDocuments inputDocs = new oasis.names.tc.dss._1_0.core.schema.InputDocuments();
            oasis.names.tc.dss._1_0.core.schema.DocumentType documentType = new oasis.names.tc.dss._1_0.core.schema.DocumentType();
            oasis.names.tc.dss._1_0.core.schema.Base64Data base64Data = new oasis.names.tc.dss._1_0.core.schema.Base64Data();
            base64Data.setMimeType(mimeType);
            base64Data.setValue(content);
            documentType.setBase64Data(base64Data);
            inputDocs.getDocument().add(documentType);

            signRequest.setInputDocuments(inputDocs);

            Credential credential = new KeyStoreCredential(config.getProperty("test.timestamping.location"),
                                   config.getProperty("test.timestamping.alias"),
                                   config.getProperty("test.timestamping.password"));

            // call the WS
            oasis.names.tc.dss._1_0.core.schema.SignResponse signResponse = ServiceFactory.getAuthorityService()
                                                            .signRequest(credential.getCertificate(), credential.getPrivateKey(),
                                                                signRequest);

            Assert.IsNotNull(signResponse);
            // Any major result other than DSS Success fails the test before the token is
            // extracted.
            Assert.AreEqual("urn:oasis:names:tc:dss:1.0:resultmajor:Success", signResponse.getResult().getResultMajor());

            return signResponse.getSignatureObject().getTimestamp().getRFC3161TimeStampToken();
        }

        [Test]
        public void testGetTimeStamp()
        {
            // PRECONDITIONS
            String tsclientid = config.getProperty("test.timestamping.tsclientid");
            // The token's generation time in epoch milliseconds and its serial number together
            // identify this timestamp to the consultation service.
            TimeStampToken rtoken = TimestampUtil.getTimestamp(obtainRFC3161Token());
            long time = rtoken.getTimeStampInfo().getGenTime().getTime();

            String serial = rtoken.getTimeStampInfo().getSerialNumber().toString();

            // construct the TS request
            be.fgov.ehealth.timestamping.protocol.v2.TSConsultTSBagRequest tsConsultReq = new be.fgov.ehealth.timestamping.protocol.v2.TSConsultTSBagRequest();
            // The client id from test.timestamping.tsclientid goes into the hospital id field.
            tsConsultReq.setIDHospital(tsclientid);
            be.fgov.ehealth.timestamping.protocol.v2.TimeStampIdentification timeStamp = new be.fgov.ehealth.timestamping.protocol.v2.TimeStampIdentification();
            timeStamp.setDateTime(time);
            timeStamp.setSequenceNumber(serial);

            // Only one identification is sent, and only the first returned bag is checked.
            tsConsultReq.getTSLists().add(timeStamp);
            Credential credential = new KeyStoreCredential(config.getProperty("test.timestamping.location"),
                                                                       config.getProperty("test.timestamping.alias"),
                                                                       config.getProperty("test.timestamping.password"));
            // call the WS
            be.fgov.ehealth.timestamping.protocol.v2.TSConsultTSBagResponse tsConsultResponse = ServiceFactory.getConsultServiceV2()
                                                                    .getTimestamp(credential.getCertificate(), credential.getPrivateKey(),
                                                                        tsConsultReq);

            Assert.IsNotNull(tsConsultResponse);
            Assert.IsNotNull(tsConsultResponse.getTSBags());
            Assert.IsFalse(tsConsultResponse.getTSBags().isEmpty());

            // The first bag's embedded sign response must itself report the DSS Success result.
            Assert.AreEqual("urn:oasis:names:tc:dss:1.0:resultmajor:Success", ((be.fgov.ehealth.timestamping.protocol.v2.TSBagType)tsConsultResponse.getTSBags().get(0)).getSignResponse().getResult().getResultMajor());

            // check the RFC 5126 format
            be.fgov.ehealth.timestamping.protocol.v2.TSBagType tsBag = (be.fgov.ehealth.timestamping.protocol.v2.TSBagType)tsConsultResponse.getTSBags().get(0);
            Assert.IsNotNull(tsBag.getTSBagValue());
            Assert.IsNotNull(tsBag.getSignResponse().getSignatureObject());
        }

        [Test]
		public void testCheckCompleteness()
        {
            // PRECONDITIONS
            String tsclientid = config.getProperty("test.timestamping.tsclientid");
            TimeStampToken rtoken = TimestampUtil.getTimestamp(obtainRFC3161Token());
            long time = rtoken.getTimeStampInfo().getGenTime().getTime();// time should correspond exactly
	            
            // Concatenating with an empty string gives the same string form as the toString call
            // in testGetTimeStamp.
            String serial = rtoken.getTimeStampInfo().getSerialNumber()+ "";

	            // Example: a token generated at t milliseconds gives a period from t to t + 60000,
	            // so the token sits at the very start of the window.
	            org.joda.time.DateTime from = new org.joda.time.DateTime(time);
	            org.joda.time.DateTime to = new org.joda.time.DateTime(time);
	            // Joda DateTime is immutable, so plusMinutes returns a new instance that has to be
	            // reassigned.
	            to = to.plusMinutes(1);

	            // construct the TS request
	            be.fgov.ehealth.timestamping.protocol.v2.TSConsultRequest tsConsultReq = new be.fgov.ehealth.timestamping.protocol.v2.TSConsultRequest();
	            tsConsultReq.setIDHospital(tsclientid);
	            be.fgov.ehealth.timestamping.protocol.v2.PeriodType period = new be.fgov.ehealth.timestamping.protocol.v2.PeriodType();
	            period.setStart(from.getMillis());
	            period.setEnd(to.getMillis());
	            tsConsultReq.setPeriod(period);
	            // Besides falling inside the period, the token is also listed by time and serial
	            // number in the request.
	            be.fgov.ehealth.timestamping.protocol.v2.TimeStampIdentification timeStamp = new be.fgov.ehealth.timestamping.protocol.v2.TimeStampIdentification();
	            timeStamp.setDateTime(time);
	            timeStamp.setSequenceNumber(serial);
	            tsConsultReq.getTSLists().add(timeStamp);

	            Credential credential = new KeyStoreCredential(config.getProperty("test.timestamping.location"),
	            config.getProperty("test.timestamping.alias"),
	            config.getProperty("test.timestamping.password"));

	            // call the WS
	            be.fgov.ehealth.timestamping.protocol.v2.TSConsultResponse tsConsultResponse = ServiceFactory.getConsultServiceV2()
	                    .checkCompleteness(credential.getCertificate(), credential.getPrivateKey(),
	                            tsConsultReq);

	            Assert.IsNotNull(tsConsultResponse);
	            // Only the status string is checked, and it must be exactly "OK".
	            Assert.AreEqual("OK", tsConsultResponse.getStatus());
            }
	}
}
