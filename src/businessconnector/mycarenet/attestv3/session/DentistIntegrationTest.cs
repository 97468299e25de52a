/*
 * Integration tests send and cancel MyCareNet attestation requests, checking a valid signature on
 * the happy paths and an expected SOAP fault on the unhappy ones. Each request is built from a
 * KMEHR XML file through the request builder factory and sent through the attest service, and the
 * response is handed with its request to the response builder. The happy paths write the XAdES-T
 * and business response to disk and turn any exception into false, which their test wrappers
 * assert on. The environment flag is reread from a properties file for every request, and the
 * dentist fixture supplies the four ids and starts the session before each test.
 */
using be.ehealth.business.mycarenetcommons.domain;
using be.ehealth.businessconnector.mycarenet.attestv3.builders;
using be.ehealth.businessconnector.mycarenet.attestv3.service;
using be.ehealth.technicalconnector.utils;
using be.fgov.ehealth.mycarenet.commons.protocol.v4;
using be.fgov.ehealth.mycarenet.attest.protocol.v3;
using be.fgov.ehealth.technicalconnector.signature.domain;
using be.fgov.ehealth.technicalconnector.tests.session;
using be.fgov.ehealth.technicalconnector.tests.utils;
using be.fgov.ehealth.technicalconnector.tests.utils.net;
using javax.xml.ws;
using javax.xml.ws.soap;
using NUnit.Framework;
using System;
using System.IO;
using System.Text;
using be.ehealth.business.mycarenetdomaincommons.domain;

namespace be.ehealth.businessconnector.mycarenet.attestv3.session
{
    public abstract partial class AbstractIntegrationTest
    {
        /// <summary>
        /// Static, so every instance shares it, and it is replaced on each Load_IsTest call.
        /// </summary>
        private static java.util.Properties props;
        private string emehID;
        private string enxsID;
        private string cmchID;
        private string cnxsID;

        /// <summary>
        /// Set by the send tests from their input string before sendAttestation uses it;
        /// sendAttestation's parameter of the same name shadows it there.
        /// </summary>
        private string MNissPat;

        /// <summary>
        /// The four ids come from the subclass and serve as input references or reference prefixes
        /// in the tests below.
        /// </summary>
        public AbstractIntegrationTest(string emehID, string enxsID, string cmchID, string cnxsID)
        {
            this.emehID = emehID;
            this.enxsID = enxsID;
            this.cmchID = cmchID;
            this.cnxsID = cnxsID;
        }


        [Test]
        public void happySendAttestationWithEncryption()
        {
            // The literal is laid out as 14 characters, a dash and 11 characters, the layout
            // happySendAttestationTest cuts apart.
            Assert.IsTrue(happySendAttestationTest("20230926092315-85031212362"), "send failed");
        }

        [Test]
        public void happyCancelAttestationWithoutEncryption()
        {
            // The cancel's request names the attestation of the send's request, so it is sent first.
            happySendAttestationWithEncryption();
            // If the send returns false, the assertion inside happySendAttestationWithEncryption
            // throws, so the cancel is never sent.
            Assert.IsTrue(happyCancelAttestationTest(cmchID), "cancel failed");
        }

        [Test]
        public void unhappySendAttestationWithEncryption()
        {
            // With the dentist id "10-DEN-ENXS" (11 characters) this is a space, "10-DEN-ENXS000",
            // a dash and 11 more characters, 27 in all.
            unhappySendAttestationTest(" " + enxsID.PadRight(14, '0') + "-72070500152");
        }

        [Test]
        public void unhappyCancelAttestationWithoutEncryption()
        {
            // The id is passed as the reference unchanged, with no padding.
            unhappyCancelAttestationTest(cnxsID);
        }

        public bool happySendAttestationTest(string inputReference)
        {
            try
            {
                // Characters 15 to 25 become the SSIN and 0 to 13 the reference, dropping the dash
                // at 14; an input shorter than 26 characters makes Substring throw, which the
                // catch turns into false.
                MNissPat = inputReference.Substring(15, 11);
                inputReference = inputReference.Substring(0, 14);

                // The KMEHR request comes from a fixed absolute path and is sent as UTF-8 bytes.
                byte[] kmehrmessage = Encoding.UTF8.GetBytes(ConnectorIOUtils.getResourceAsString("C:\\GDWin\\Temp\\eHealth_com\\Request_Attest.xml"));

                SignedEncryptedResponseHolder response = sendAttestation(inputReference, MNissPat, kmehrmessage);

                SignatureVerificationResult verificationResult = response.getSignatureVerificationResult();
                // A failed Assert throws, and the catch below turns that into false, so the caller
                // reports "send failed" instead of this message.
                Assert.IsTrue(verificationResult.isValid(), "Errors found in the signature verification");

                string strRT = Encoding.UTF8.GetString(response.getXadesT());
                // WriteAllText replaces any file left by an earlier run.
                System.IO.File.WriteAllText(@"C:\GDWin\Temp\eHealth_com\Result_AttestXades.xml", strRT);


                string strR = Encoding.UTF8.GetString(response.getBusinessResponse());
                System.IO.File.WriteAllText(@"C:\GDWin\Temp\ehealth_com\Result_Attest.XML" ,strR);
            }
            catch (Exception)
            {
                // Service faults, I/O errors and failed assertions all end here as false, and the
                // exception itself is discarded.
                return false;
            }
            return true;
        }

        public bool happyCancelAttestationTest(string inputReference)
        {
            try
            {
                byte[] kmehrmessage = Encoding.UTF8.GetBytes(ConnectorIOUtils.getResourceAsString("C:\\GDWin\\Temp\\eHealth_com\\Request_Attest_Annule.xml"));

                // Unlike the send, the cancel takes no patient SSIN, so MNissPat is not used here.
                SignedResponseHolder response = cancelAttestation(inputReference, kmehrmessage);

                SignatureVerificationResult verificationResult = response.getSignatureVerificationResult();
                Assert.IsTrue(verificationResult.isValid(), "Errors found in the signature verification");
                string strRT = Encoding.UTF8.GetString(response.getXadesT());
                System.IO.File.WriteAllText(@"C:\GDWin\Temp\eHealth_com\Result_AttestXades_Annule.xml", strRT);

                string strR = Encoding.UTF8.GetString(response.getBusinessResponse());
                System.IO.File.WriteAllText(@"C:\GDWin\Temp\ehealth_com\Result_Attest_Annule.XML", strR);

            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private void unhappySendAttestationTest(string inputReference)
        {
            byte[] kmehrmessage = Encoding.UTF8.GetBytes(ConnectorIOUtils.getResourceAsString(".\\examples\\mycarenet\\attestv3\\requests\\ns-request-detail.xml"));
            try
            {
                // Unlike the happy path, this skips the first character of the input: the
                // reference is read from offsets 1–14 and the SSIN from offset 16, so the caller
                // pads the 11-character id to a 14-character reference and adds an SSIN.
                MNissPat = inputReference.Substring(16, 11);
                inputReference = inputReference.Substring(1, 14);

                sendAttestation(inputReference, MNissPat, kmehrmessage);
                // The exception from Assert.Fail is not a SOAPFaultException, so it passes the
                // catch and fails the test; so does an out-of-range Substring above.
                Assert.Fail("soap fault expected");

            }
            catch (SOAPFaultException ex)
            {
                checkSOAPFault(ex, "EMPTY_BLOB", "Blob is empty.");
            }
        }

        private void unhappyCancelAttestationTest(string inputReference)
        {
            byte[] kmehrmessage = Encoding.UTF8.GetBytes(ConnectorIOUtils.getResourceAsString(
                    ".\\examples\\mycarenet\\attestv3\\requests\\ns-cancel-request-detail.xml"));
            try
            {
                // Only a SOAPFaultException is caught; a normal response reaches Assert.Fail and
                // fails the test.
                cancelAttestation(inputReference, kmehrmessage);
                Assert.Fail("soap fault expected");

            }
            catch (SOAPFaultException ex)
            {
                checkSOAPFault(ex, "INVALID_DETAIL_REQUEST", "Detail XML structure is not valid against schema.");
            }
        }

        private SignedEncryptedResponseHolder sendAttestation(string inputReference, string MNissPat, byte[] kmehrmessage)
        {
            // The properties file is read again on every request, so a change to it applies to the
            // next call.
            bool isTest = Load_IsTest();

            // The send is built as an encrypted holder; the reference date is the current local
            // time and the attempt number is fixed at 1.
            EncryptedRequestHolder holder = RequestObjectBuilderFactory.getRequestObjectBuilder().buildSendAttestationRequest(SendAttestationRequestInput.builder()
                    .isTest(isTest)
                    .inputReference(new InputReference(inputReference))
                    .kmehrmessage(kmehrmessage)
                    .patientSsin(new Ssin(MNissPat))
                    .referenceDate(java.time.LocalDateTime.now())
                    .messageVersion("3.0")
                    .issuer("some issuer")
                    .commonInputAttributes(java.util.Arrays.asList(new object[] {
              Attribute.builder()
                      .key("urn:be:cin:nippin:purpose")
                      .value("some purpose")
                      .build(),
              Attribute.builder()
                      .key("urn:be:cin:nippin:attemptNbr")
                      .value(new java.lang.Integer("1"))
                      .build()
            }))
                    .build());

            SendAttestationResponse responseObject = AttestSessionServiceFactory.getAttestService().sendAttestation(holder.getSendAttestationRequest());
            // The holder goes back with the response, so the response builder has the request that
            // produced it.
            return ResponseObjectBuilderFactory.getResponseObjectBuilder().handleSendAttestionResponse(
                responseObject, holder);
        }

        private SignedResponseHolder cancelAttestation(string inputReference, byte[] kmehrmessage)
        {
            bool isTest = Load_IsTest();


            // The cancel is built as a plain request, with no patient SSIN or reference date,
            // unlike the send.
            CancelAttestationRequest sendRequest = RequestObjectBuilderFactory.getRequestObjectBuilder().buildCancelAttestationRequest(CancelAttestationRequestInput.builder()
                    .isTest(isTest)
                    .inputReference(new InputReference(inputReference))
                    .kmehrmessage(kmehrmessage)
                    .messageVersion("3.0")
                    .issuer("some issuer")
                    .commonInputAttributes(java.util.Arrays.asList(new object[] {
              Attribute.builder()
                      .key("urn:be:cin:nippin:purpose")
                      .value("some purpose")
                      .build(),
              Attribute.builder()
                      .key("urn:be:cin:nippin:attemptNbr")
                      .value(new java.lang.Integer("1"))
                      .build()
            }))
                    .build());

            CancelAttestationResponse responseObject = AttestSessionServiceFactory.getAttestService().cancelAttestation(sendRequest);
            // The request is passed along with the response, as the holder is for the send.
            return ResponseObjectBuilderFactory.getResponseObjectBuilder().handleCancelAttestationResponse(
                responseObject, sendRequest);
        }
        private static bool Load_IsTest()
        {
            // Defaults to the test environment; only the branch below switches it off.
            bool isTest = true;
            props = TestPropertiesNetLoader.getProperties("C:\\SauveGD\\Connect4\\be.ehealth.businessconnector.eAttest.dentist.properties", ".net");

            String env = props.getProperty("session.environment");

            // C# string equality is ordinal and case-sensitive, so only exactly "prd" selects
            // production; a missing property gives null, which compares unequal and keeps test
            // mode.
            if (env == "prd")
            {
                isTest = false;
            }

            return isTest;
        }
    }

    [TestFixture]
    public class DentistIntegrationTest : AbstractIntegrationTest
    {
        /// <summary>
        /// Ids for the dentist case; the tests use enxsID, cmchID and cnxsID.
        /// </summary>
        public DentistIntegrationTest() : base("09-DEN-EMEH", "10-DEN-ENXS", "11-DEN-CMCH", "12-DEN-CNXS")
        {
        }
        [SetUp]
        public void init()
        {
            // Runs before each test; this properties path is relative to the working directory,
            // while Load_IsTest reads an absolute path.
            SessionInitializer.init(".\\be.ehealth.businessconnector.eAttest.dentist.properties", SupportedLanguages.NET.getAbbreviation());
        }
    }
}
