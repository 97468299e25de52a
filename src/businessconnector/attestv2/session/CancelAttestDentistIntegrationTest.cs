/*
 * Integration test that sends an attestation for each ssin test case, reads back the id of what
 * was sent, and then cancels that attestation through the same attest service. Files on a fixed
 * local path link the steps: Load_Envoi reads the request file named after jobId, the cancel
 * request is then written over that file, and assertCancelResult writes the cancel result beside
 * it. A session is loaded from the dentist properties before each case and unloaded after it. Any
 * exception, failed assertions included, ends a case with false instead of the expected true.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using be.ehealth.businessconnector.attestv2.helper;
using be.ehealth.businessconnector.mycarenet.attestv2.domain;
using be.ehealth.businessconnector.mycarenet.attestv2.session;
using be.ehealth.businessconnector.webservice.utils;
using be.ehealth.technicalconnector.session;
using be.ehealth.technicalconnector.utils;
using be.fgov.ehealth.technicalconnector.tests.session;
using be.fgov.ehealth.technicalconnector.tests.utils;
using NUnit.Framework;
using be.fgov.ehealth.mycarenet.attest.protocol.v2;
using be.fgov.ehealth.mycarenet.commons.core.v3;
using be.cin.encrypted;
using be.fgov.ehealth.mycarenet.commons.protocol.v3;
using System.Net.Mime;
using System.Xml;

namespace be.ehealth.businessconnector.attestv2.session
{
    [TestFixture]
    public class CancelAttestDentistIntegrationTest
    {
        private AttestIntegrationTestHelper helper = new AttestIntegrationTestHelper();
        /// <summary>
        /// Each entry feeds one ssin to cancelAttestation, found through the name given in
        /// TestCaseSource, and expects it to return true.
        /// </summary>
        private static object[] testCase = { new TestCaseData("85031212362").Returns(true), new TestCaseData("92081745652").Returns(true) };


        [SetUp]
        public static void setupsession()
        {
            // Runs before each test case, so both cases start from a session loaded from the
            // dentist properties file in the working directory.
            SessionInitializer.init(".\\be.ehealth.businessconnector.eAttest.dentist.properties", SupportedLanguages.NET.getAbbreviation());
        }

        [TearDown]
        public static void teardownSession()
        {
            // Runs after each case, so the next case's setup loads its own session.
            Session.getInstance().unloadSession();
        }

        [Test]
        [TestCaseSource("testCase")]
        public bool cancelAttestation(string ssin)
        {
            try
            {
                InputReference inputReference = new InputReference();
                // The same jobId goes to the helper and into the Request_ file name, while
                // Load_Envoi reads Request_Attest_Annule.xml by a fixed path, so changing this
                // value breaks that link.
                var jobId = "Attest_Annule";
                SendAttestBuilderRequest attestBuilderRequest = helper.buildRequest(inputReference, jobId,ssin);
                SendAttestationResponse response = AttestSessionServiceFactory.getAttestService().sendAttestation(
                attestBuilderRequest.getSendAttestationRequest());
                // This reads the request file that the helper wrote for the send above, so the id is
                // that of the attestation just sent; the write below then replaces it with the cancel.
                var sendId = Load_Envoi();
                CancelAttestBuilderRequest cancelAttestBuilderRequest = helper.buildRequest(new InputReference(), jobId, ssin,sendId);
                // Overwrites the file Load_Envoi has just read with the cancel's transaction
                // request, so a later read finds this request.
                File.WriteAllText(@"C:\LorreVex\Temp\eHealth_com\Request_" + jobId + ".xml",
                    ConnectorXmlUtils.toString(cancelAttestBuilderRequest.getSendTransactionRequest()));

                CancelAttestationResponse cancelAttestResponse = AttestSessionServiceFactory.getAttestService().
                    cancelAttestation(cancelAttestBuilderRequest.getCancelAttestationRequest());

                // Assertion failures thrown in here are caught below like any other exception and
                // become false.
                assertCancelResult(inputReference, cancelAttestResponse, cancelAttestBuilderRequest);
            }
            catch (Exception)
            {
                return false;
            }
            return true;

        }



        private void assertCancelResult(InputReference inputReference, CancelAttestationResponse response,
            CancelAttestBuilderRequest cancelAttestBuilderRequest)
        {
            // The helper unpacks the signed cancel response against the request it answers; the
            // checks below require an error-free signature and that the detail and XAdES-T it
            // exposes equal those in the raw response.
            SignedBuilderResponse signedBuilderResponse = helper.getBuildCancelAttestResponse(response, cancelAttestBuilderRequest.getCancelAttestationRequest());
            Assert.AreEqual(0, signedBuilderResponse.getSignatureVerificationResult().getErrors().size(),
                "SignatureVerificationResult should contain no error");
            Assert.AreEqual(response.getReturn().getDetail().getValue(), signedBuilderResponse.getSignedData());
            Assert.AreEqual(response.getReturn().getXadesT().getValue(), signedBuilderResponse.getXadesT());

            File.WriteAllText(
                @"C:\LorreVex\Temp\eHealth_com\Result_Attest_Annule.xml",
                ConnectorXmlUtils.toString(signedBuilderResponse.getSendTransactionResponse()));


            // The expected XML is built from the signed response and the first InputReference's
            // value, then compared for similarity rather than as exact text.
            string expectedResult = helper.buildExpectedCancelAttestResponse(signedBuilderResponse, inputReference.getInputReference());

            XmlAsserter.assertSimilar(expectedResult, ConnectorXmlUtils.toString(signedBuilderResponse.getSendTransactionResponse()));
        }


        private static string Load_Envoi()
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(@"C:\LorreVex\Temp\eHealth_com\Request_Attest_Annule.xml");
            XmlNamespaceManager nsmg = new XmlNamespaceManager(xDoc.NameTable);
            nsmg.AddNamespace("kmehr", "http://www.ehealth.fgov.be/standards/kmehr/schema/v1");
            // A missing file makes Load throw, and a document without this kmehr path makes
            // SelectSingleNode return null so that InnerText throws; in both cases the calling
            // test returns false.
            string result =  xDoc.SelectSingleNode("//kmehr:folder/kmehr:transaction/kmehr:item/kmehr:content/kmehr:text", nsmg).InnerText;

            return result;
        }
    }
}
