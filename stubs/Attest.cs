// Stand-in for the connector's MyCareNet eAttest v2 and v3 API: domain types, request and response builders, session services.
using System;
using System.Threading;
using be.cin.encrypted;
using be.ehealth.business.mycarenetcommons.domain;
using be.ehealth.business.mycarenetdomaincommons.domain;
using be.ehealth.businessconnector.webservice.utils;
using be.ehealth.technicalconnector.session;
using be.ehealth.technicalconnector.utils;
using be.fgov.ehealth.messageservices.mycarenet.core.v1;
using be.fgov.ehealth.mycarenet.attest;
using be.fgov.ehealth.mycarenet.commons.core.v3;
using be.fgov.ehealth.technicalconnector.signature.domain;

namespace be.ehealth.businessconnector.mycarenet.attestv2.domain
{
    using be.fgov.ehealth.mycarenet.attest.protocol.v2;
    using be.fgov.ehealth.mycarenet.commons.protocol.v3;

    /// <summary>A new input reference: the time to the second and a sequence number, so that each request has its own.</summary>
    public class InputReference
    {
        private static int sequence;
        private readonly string reference = DateTime.Now.ToString("yyyyMMddHHmmss") + Interlocked.Increment(ref sequence).ToString("D6");
        public string getInputReference() => reference;
    }

    public class SendAttestBuilderRequest
    {
        private readonly SendAttestationRequest request = new SendAttestationRequest();
        public SendAttestBuilderRequest(InputReference reference, SendTransactionRequest transaction) { fill(request, reference, transaction); }
        public SendAttestationRequest getSendAttestationRequest() => request;

        /// <summary>The request carries the input reference and, as its detail, the kmehr request message.</summary>
        internal static void fill(SendRequestType request, InputReference reference, SendTransactionRequest transaction)
        {
            request.commonInput = new CommonInputType { inputReference = reference.getInputReference() };
            request.detail = new BlobType { value = ConnectorXmlUtils.toByteArray(transaction) };
        }
    }

    public class CancelAttestBuilderRequest
    {
        private readonly SendTransactionRequest transaction;
        private readonly CancelAttestationRequest request = new CancelAttestationRequest();
        public CancelAttestBuilderRequest(InputReference reference, SendTransactionRequest transaction) { this.transaction = transaction; SendAttestBuilderRequest.fill(request, reference, transaction); }
        public SendTransactionRequest getSendTransactionRequest() => transaction;
        public CancelAttestationRequest getCancelAttestationRequest() => request;
    }

    /// <summary>A signed answer: the business response and its XAdES-T, checked.</summary>
    public class SignedBuilderResponse
    {
        private readonly byte[] signedData, xadesT;
        private readonly SignatureVerificationResult result;

        public SignedBuilderResponse(SendResponseType response)
        {
            signedData = response.getReturn().getDetail().getValue();
            xadesT = response.getReturn().getXadesT().getValue();
            result = SignedResponses.verify(signedData, xadesT);
        }

        public SignatureVerificationResult getSignatureVerificationResult() => result;
        public byte[] getSignedData() => signedData;
        public byte[] getXadesT() => xadesT;
        public SendTransactionResponse getSendTransactionResponse() => (SendTransactionResponse)ConnectorXmlUtils.toObject(signedData, typeof(SendTransactionResponse));
    }

    /// <summary>A sealed answer, opened with the session's credential: the blob and its business response, checked against the XAdES.</summary>
    public class SignedEncryptedBuilderResponse
    {
        private readonly byte[] signedData, xades;
        private readonly EncryptedKnownContent blob;
        private readonly SignatureVerificationResult result;

        public SignedEncryptedBuilderResponse(SendResponseType response)
        {
            signedData = SignedResponses.open(response.getReturn().getDetail().getValue(), Session.getInstance().getSession().getEncryptionCredential());
            blob = (EncryptedKnownContent)ConnectorXmlUtils.toObject(signedData, typeof(EncryptedKnownContent));
            xades = response.getReturn().getXadesT().getValue();
            result = SignedResponses.verify(blob.getBusinessContent().getValue(), xades);
        }

        public SignatureVerificationResult getSignatureVerificationResult() => result;
        public byte[] getSignedData() => signedData;
        public EncryptedKnownContent getRawDecryptedBlob() => blob;
        public byte[] getXades() => xades;
        public SendTransactionResponse getSendTransactionResponse() => (SendTransactionResponse)ConnectorXmlUtils.toObject(blob.getBusinessContent().getValue(), typeof(SendTransactionResponse));
    }
}

namespace be.ehealth.businessconnector.mycarenet.attestv2.session
{
    using be.fgov.ehealth.mycarenet.attest.protocol.v2;

    public static class AttestSessionServiceFactory
    {
        private static readonly AttestService service = new AttestService();
        public static AttestService getAttestService() => service;
    }

    /// <summary>The attest v2 service of the session: a send is answered sealed for the sender, a cancel signed only.</summary>
    public class AttestService
    {
        /// <summary>
        /// Unlike the connector's session service, which sends the request to MyCareNet as a SOAP
        /// call under the session's token, this stub builds the answer in process through
        /// MyCareNetAttest.answer.
        /// </summary>
        public SendAttestationResponse sendAttestation(SendAttestationRequest request) =>
            new SendAttestationResponse { @return = MyCareNetAttest.answer(request.commonInput, null, request.detail, false, true) };
        public CancelAttestationResponse cancelAttestation(CancelAttestationRequest request) =>
            new CancelAttestationResponse { @return = MyCareNetAttest.answer(request.commonInput, null, request.detail, true, false) };
    }
}

namespace be.ehealth.business.mycarenetdomaincommons.domain
{
    public class InputReference { internal readonly string reference; public InputReference(string reference) { this.reference = reference; } }
    public class Ssin { internal readonly string value; public Ssin(string value) { this.value = value; } }

    /// <summary>A key and value of the request's common input.</summary>
    public class Attribute
    {
        public string key; public string value;
        public static Builder builder() => new Builder();

        public class Builder
        {
            private readonly Attribute attribute = new Attribute();
            public Builder key(string key) { attribute.key = key; return this; }
            public Builder value(object value) { attribute.value = value.ToString(); return this; }
            public Attribute build() => attribute;
        }
    }
}

namespace be.ehealth.business.mycarenetcommons.domain
{
    using be.fgov.ehealth.mycarenet.attest.protocol.v3;
    using be.ehealth.technicalconnector.service.sts.security;

    /// <summary>A send request and the credential that opens its answer.</summary>
    public class EncryptedRequestHolder
    {
        private readonly SendAttestationRequest request;
        internal readonly Credential credential;
        internal EncryptedRequestHolder(SendAttestationRequest request, Credential credential) { this.request = request; this.credential = credential; }
        public SendAttestationRequest getSendAttestationRequest() => request;
    }

    /// <summary>The business response of an answer and its XAdES-T, checked.</summary>
    public class SignedResponseHolder
    {
        private readonly byte[] businessResponse, xadesT;
        private readonly SignatureVerificationResult result;
        internal SignedResponseHolder(byte[] businessResponse, byte[] xadesT) { this.businessResponse = businessResponse; this.xadesT = xadesT; result = SignedResponses.verify(businessResponse, xadesT); }
        public SignatureVerificationResult getSignatureVerificationResult() => result;
        public byte[] getXadesT() => xadesT;
        public byte[] getBusinessResponse() => businessResponse;
    }

    public class SignedEncryptedResponseHolder : SignedResponseHolder { internal SignedEncryptedResponseHolder(byte[] businessResponse, byte[] xadesT) : base(businessResponse, xadesT) { } }
}

namespace be.ehealth.businessconnector.mycarenet.attestv3.builders
{
    using be.fgov.ehealth.mycarenet.attest.protocol.v3;
    using be.fgov.ehealth.mycarenet.commons.protocol.v4;

    public static class RequestObjectBuilderFactory
    {
        private static readonly RequestObjectBuilder builder = new RequestObjectBuilder();
        public static RequestObjectBuilder getRequestObjectBuilder() => builder;
    }

    public static class ResponseObjectBuilderFactory
    {
        private static readonly ResponseObjectBuilder builder = new ResponseObjectBuilder();
        public static ResponseObjectBuilder getResponseObjectBuilder() => builder;
    }

    /// <summary>
    /// In this stub the kmehr bytes go into the request's detail exactly as given, neither signed
    /// nor encrypted, whereas the connector's builder seals the kmehr message before it is sent.
    /// </summary>
    public class RequestObjectBuilder
    {
        /// <summary>The send request for the patient, held with the session's credential that opens its answer.</summary>
        public EncryptedRequestHolder buildSendAttestationRequest(SendAttestationRequestInput input) => new EncryptedRequestHolder(new SendAttestationRequest
        {
            commonInput = input.common, routing = new RoutingType { patient = input.patient.value, referenceDate = input.date.value }, detail = new BlobType { value = input.kmehr }
        }, Session.getInstance().getSession()?.getEncryptionCredential());

        public CancelAttestationRequest buildCancelAttestationRequest(CancelAttestationRequestInput input) =>
            new CancelAttestationRequest { commonInput = input.common, detail = new BlobType { value = input.kmehr } };
    }

    public class ResponseObjectBuilder
    {
        /// <summary>Opens the sealed answer with the request's credential and checks its business response against the XAdES-T.</summary>
        public SignedEncryptedResponseHolder handleSendAttestionResponse(SendResponseType response, EncryptedRequestHolder request)
        {
            EncryptedKnownContent blob = (EncryptedKnownContent)ConnectorXmlUtils.toObject(SignedResponses.open(response.@return.detail.value, request.credential), typeof(EncryptedKnownContent));
            return new SignedEncryptedResponseHolder(blob.businessContent.value, response.@return.xadesT.value);
        }

        public SignedResponseHolder handleCancelAttestationResponse(SendResponseType response, SendRequestType request) =>
            new SignedResponseHolder(response.@return.detail.value, response.@return.xadesT.value);
    }

    public class SendAttestationRequestInput
    {
        internal readonly CommonInputType common = new CommonInputType();
        internal byte[] kmehr;
        internal Ssin patient;
        internal java.time.LocalDateTime date;
        public static Builder builder() => new Builder();

        public class Builder
        {
            private readonly SendAttestationRequestInput input = new SendAttestationRequestInput();
            public Builder isTest(bool value) { input.common.isTest = value; return this; }
            public Builder inputReference(InputReference value) { input.common.inputReference = value.reference; return this; }
            public Builder kmehrmessage(byte[] value) { input.kmehr = value; return this; }
            public Builder patientSsin(Ssin value) { input.patient = value; return this; }
            public Builder referenceDate(java.time.LocalDateTime value) { input.date = value; return this; }
            public Builder messageVersion(string value) { input.common.messageVersion = value; return this; }
            public Builder issuer(string value) { input.common.issuer = value; return this; }
            public Builder commonInputAttributes(java.util.List value) { input.common.attributes.addAll(value); return this; }
            public SendAttestationRequestInput build() => input;
        }
    }

    public class CancelAttestationRequestInput
    {
        internal readonly CommonInputType common = new CommonInputType();
        internal byte[] kmehr;
        public static Builder builder() => new Builder();

        public class Builder
        {
            private readonly CancelAttestationRequestInput input = new CancelAttestationRequestInput();
            public Builder isTest(bool value) { input.common.isTest = value; return this; }
            public Builder inputReference(InputReference value) { input.common.inputReference = value.reference; return this; }
            public Builder kmehrmessage(byte[] value) { input.kmehr = value; return this; }
            public Builder messageVersion(string value) { input.common.messageVersion = value; return this; }
            public Builder issuer(string value) { input.common.issuer = value; return this; }
            public Builder commonInputAttributes(java.util.List value) { input.common.attributes.addAll(value); return this; }
            public CancelAttestationRequestInput build() => input;
        }
    }
}

namespace be.ehealth.businessconnector.mycarenet.attestv3.service
{
    using be.fgov.ehealth.mycarenet.attest.protocol.v3;
    using be.fgov.ehealth.mycarenet.commons.protocol.v4;

    /// <summary>The attest v3 service of the session: a send is answered sealed for the sender, a cancel signed only.</summary>
    public class AttestService
    {
        /// <summary>
        /// As in v2, this stub answers in process through MyCareNetAttest.answer instead of calling
        /// the MyCareNet web service as the connector does.
        /// </summary>
        public SendAttestationResponse sendAttestation(SendAttestationRequest request) =>
            new SendAttestationResponse { @return = MyCareNetAttest.answer(request.commonInput, request.routing?.patient, request.detail, false, true) };
        public CancelAttestationResponse cancelAttestation(SendRequestType request) =>
            new CancelAttestationResponse { @return = MyCareNetAttest.answer(request.commonInput, request.routing?.patient, request.detail, true, false) };
    }
}

namespace be.ehealth.businessconnector.mycarenet.attestv3.session
{
    using be.ehealth.businessconnector.mycarenet.attestv3.service;

    public static class AttestSessionServiceFactory
    {
        private static readonly AttestService service = new AttestService();
        public static AttestService getAttestService() => service;
    }
}
