/*
 * Integration test that sends one attestation for each ssin test case and checks each layer of the
 * answer. The helper builds the request, the attest service sends it, and the helper turns the
 * reply into a signed, decrypted response. assertResult then checks the signature and that the
 * signed data, decrypted blob and transaction response agree. It also writes the transaction
 * response to a local file and compares it with XML the helper builds from the input reference. A
 * session is loaded before each case and unloaded after it, and any exception, failed assertions
 * included, makes a case return false.
 */
using be.ehealth.businessconnector.attestv2.helper;
using be.ehealth.businessconnector.mycarenet.attestv2.domain;
using be.ehealth.businessconnector.mycarenet.attestv2.session;
using be.ehealth.businessconnector.webservice.utils;
using be.ehealth.technicalconnector.session;
using be.fgov.ehealth.technicalconnector.tests.session;
using be.fgov.ehealth.technicalconnector.tests.utils;
using NUnit.Framework;
using System;
using System.IO;
using be.ehealth.technicalconnector.utils;
using be.fgov.ehealth.mycarenet.attest.protocol.v2;
using be.fgov.ehealth.mycarenet.commons.core.v3;
using be.cin.encrypted;
using be.fgov.ehealth.mycarenet.commons.protocol.v3;
using System.Net.Mime;

namespace be.ehealth.businessconnector.attestv2.session
{
    [TestFixture]
    public class SendAttestDentistIntegrationTest
    {

        AttestIntegrationTestHelper helper = new AttestIntegrationTestHelper();
        /// <summary>
        /// Two cases, each expecting sendAttestationTest to return true for its ssin.
        /// </summary>
        private static object[] testCase = { new TestCaseData("85031212362").Returns(true), new TestCaseData("92081745652").Returns(true) };

        [SetUp]
        public static void setupsession()
        {
            SessionInitializer.init(".\\be.ehealth.businessconnector.eAttest.dentist.properties", SupportedLanguages.NET.getAbbreviation());
        }

        [TearDown]
        public static void teardownSession()
        {
            Session.getInstance().unloadSession();

        }


        [Test]
        [TestCaseSource("testCase")]
        public bool sendAttestationTest(string ssin)
        {
            try
            {
                InputReference inputReference = new InputReference();
                var jobId = "Attest";
                SendAttestBuilderRequest attestBuilderRequest = helper.buildRequest(inputReference, jobId,ssin);

                SendAttestationResponse response = AttestSessionServiceFactory.getAttestService().sendAttestation(
                attestBuilderRequest.getSendAttestationRequest());

                // The helper pairs the reply with the builder that made the request; the result
                // carries the signature check, the decrypted blob and the parsed transaction
                // response that assertResult inspects.
                SignedEncryptedBuilderResponse signedEncryptedBuilderResponse = helper.getBuildSendAttestResponse(response, attestBuilderRequest);

                assertResult(inputReference, signedEncryptedBuilderResponse);
            }
            catch (Exception)
            {
                return false;
            }
            return true;

        }

        

        private void assertResult(InputReference inputReference, SignedEncryptedBuilderResponse builderResponse)
        {
            // A non-empty error list from the signature check fails the case before any content is
            // compared.
            Assert.AreEqual(0, builderResponse.getSignatureVerificationResult().getErrors().size(),
                "SignatureVerificationResult should contain no error");
            // Parsing the signed data as EncryptedKnownContent must give the same structure as the
            // blob the helper decrypted, so the exposed blob matches what was signed.
            XmlAsserter.assertSimilar(ConnectorXmlUtils.toObject(builderResponse.getSignedData(), typeof(EncryptedKnownContent)), builderResponse.getRawDecryptedBlob());
            // One level deeper, the blob's business content parsed as a SendTransactionResponse
            // must match the exposed transaction response.
            XmlAsserter.assertSimilar(ConnectorXmlUtils.toObject(builderResponse.getRawDecryptedBlob().getBusinessContent().getValue(), typeof(be.fgov.ehealth.messageservices.mycarenet.core.v1.SendTransactionResponse)), builderResponse.getSendTransactionResponse());
            Assert.NotNull(builderResponse.getXades(), "Missing xades");
            // Arrays.equals compares the two XAdES arrays element by element, so equal contents
            // pass even when they are separate arrays.
            Assert.True(java.util.Arrays.equals(builderResponse.getRawDecryptedBlob().getXades(), builderResponse.getXades()), "Xades different in blob and exposed xades");


            File.WriteAllText(@"C:\LorreVex\Temp\ehealth_com\Result_Attest.XML",
                ConnectorXmlUtils.toString(builderResponse.getSendTransactionResponse()));
            // The expected response is built from the decrypted reply and the value of the
            // InputReference used for the request, and is compared for XML similarity rather than
            // exact text.
            string expectedResult = helper.buildExpectedSendAttestResponse(builderResponse, inputReference.getInputReference());
            XmlAsserter.assertSimilar(expectedResult, ConnectorXmlUtils.toString(builderResponse.getSendTransactionResponse()));
        }
        private static java.util.HashMap nissProvider = new java.util.HashMap();
        private static java.util.HashMap nissMatchScenario = new java.util.HashMap();
    }
}
