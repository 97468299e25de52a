using System.IO;
using System.Xml;
using be.ehealth.businessconnector.mycarenet.attestv2.domain;
using be.ehealth.technicalconnector.utils;
using be.fgov.ehealth.messageservices.mycarenet.core.v1;
using be.fgov.ehealth.mycarenet.attest.protocol.v2;

namespace be.ehealth.businessconnector.attestv2.helper
{
    /// <summary>
    /// Builds the dentist's attest v2 requests, opens their answers and builds the business responses expected for them. It keeps
    /// the input reference and patient of the last request it built.
    /// </summary>
    public class AttestIntegrationTestHelper
    {
        /// <summary>A kmehr request for the patient ({0}) whose first item's text ({1}) names the attestation.</summary>
        internal const string KMEHR = "<kmehrmessage xmlns=\"http://www.ehealth.fgov.be/standards/kmehr/schema/v1\"><folder><patient><id S=\"ID-PATIENT\" SV=\"1.0\">{0}</id>"
                                   + "</patient><transaction><item><content><text L=\"fr\">{1}</text></content></item></transaction></folder></kmehrmessage>";
        private string reference, ssin;

        /// <summary>
        /// The send request: a kmehr message for the patient whose first item names the attestation by the input reference. It is
        /// written to the job's request file, where Load_Envoi then reads the id of the attestation just sent.
        /// </summary>
        public SendAttestBuilderRequest buildRequest(InputReference inputReference, string jobId, string ssin)
        {
            SendTransactionRequest request = transaction(inputReference, ssin, inputReference.getInputReference());
            File.WriteAllText(@"C:\LorreVex\Temp\eHealth_com\Request_" + jobId + ".xml", ConnectorXmlUtils.toString(request));
            return new SendAttestBuilderRequest(inputReference, request);
        }

        /// <summary>The cancel request: a kmehr message for the patient whose first item names the attestation sent as sendId.</summary>
        public CancelAttestBuilderRequest buildRequest(InputReference inputReference, string jobId, string ssin, string sendId) =>
            new CancelAttestBuilderRequest(inputReference, transaction(inputReference, ssin, sendId));

        public SignedEncryptedBuilderResponse getBuildSendAttestResponse(SendAttestationResponse response, SendAttestBuilderRequest request) => new SignedEncryptedBuilderResponse(response);

        public SignedBuilderResponse getBuildCancelAttestResponse(CancelAttestationResponse response, CancelAttestationRequest request) => new SignedBuilderResponse(response);

        /// <summary>The send's answer: its input reference, the patient and the attestation named by that reference, complete.</summary>
        public string buildExpectedSendAttestResponse(SignedEncryptedBuilderResponse response, string inputReference) => expected(inputReference, inputReference);

        /// <summary>The cancel's answer: the cancel's own input reference, the patient and the attestation sent under sentReference, complete.</summary>
        public string buildExpectedCancelAttestResponse(SignedBuilderResponse response, string sentReference) => expected(reference, sentReference);

        private SendTransactionRequest transaction(InputReference inputReference, string ssin, string attestation)
        {
            reference = inputReference.getInputReference();
            this.ssin = ssin;
            XmlDocument kmehr = new XmlDocument();
            kmehr.LoadXml(string.Format(KMEHR, ssin, attestation));
            return new SendTransactionRequest { kmehrmessage = kmehr.DocumentElement };
        }

        private string expected(string inputReference, string attestation) => ConnectorXmlUtils.toString(new SendTransactionResponse
        {
            inputReference = inputReference, patient = ssin, attestation = attestation, acknowledge = new AcknowledgeType { iscomplete = true }
        });
    }
}
