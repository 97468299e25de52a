// Stand-in for the MyCareNet eAttest service (v2 and v3 share it) and the MyCareNet, message-service, be.cin and SOAP types it speaks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using be.cin.encrypted;
using be.ehealth.businessconnector.webservice.utils;
using be.ehealth.technicalconnector.exception;
using be.ehealth.technicalconnector.service.sts.security;
using be.ehealth.technicalconnector.session;
using be.ehealth.technicalconnector.utils;
using be.fgov.ehealth.messageservices.mycarenet.core.v1;
using be.fgov.ehealth.mycarenet.commons.core.v3;
using be.fgov.ehealth.technicalconnector.signature.domain;
using javax.xml.ws.soap;

namespace be.fgov.ehealth.mycarenet.commons.core.v3
{
    public class BlobType { [XmlText] public byte[] value; public byte[] getValue() => value; }
    public class XadesType { [XmlText] public byte[] value; public byte[] getValue() => value; }
    public class ResponseReturnType { public BlobType detail; public XadesType xadesT; public BlobType getDetail() => detail; public XadesType getXadesT() => xadesT; }
    public class RoutingType { public string patient; public DateTime referenceDate; }

    public class CommonInputType
    {
        public bool isTest; public string inputReference; public string issuer; public string messageVersion;
        [XmlElement("attribute", typeof(be.ehealth.business.mycarenetdomaincommons.domain.Attribute))] public java.util.ArrayList attributes = new java.util.ArrayList();
    }
}

namespace be.fgov.ehealth.mycarenet.commons.protocol.v3
{
    public class SendRequestType { public CommonInputType commonInput; public BlobType detail; }
    public class SendResponseType { [XmlElement("return")] public ResponseReturnType @return; public ResponseReturnType getReturn() => @return; }
}

namespace be.fgov.ehealth.mycarenet.commons.protocol.v4
{
    public class SendRequestType { public CommonInputType commonInput; public RoutingType routing; public BlobType detail; }
    public class SendResponseType { [XmlElement("return")] public ResponseReturnType @return; }
}

namespace be.fgov.ehealth.mycarenet.attest.protocol.v2
{
    [XmlRoot(Namespace = "urn:be:fgov:ehealth:mycarenet:attest:protocol:v2")] public class SendAttestationRequest : commons.protocol.v3.SendRequestType { }
    [XmlRoot(Namespace = "urn:be:fgov:ehealth:mycarenet:attest:protocol:v2")] public class SendAttestationResponse : commons.protocol.v3.SendResponseType { }
    [XmlRoot(Namespace = "urn:be:fgov:ehealth:mycarenet:attest:protocol:v2")] public class CancelAttestationRequest : commons.protocol.v3.SendRequestType { }
    [XmlRoot(Namespace = "urn:be:fgov:ehealth:mycarenet:attest:protocol:v2")] public class CancelAttestationResponse : commons.protocol.v3.SendResponseType { }
}

namespace be.fgov.ehealth.mycarenet.attest.protocol.v3
{
    [XmlRoot(Namespace = "urn:be:fgov:ehealth:mycarenet:attest:protocol:v3")] public class SendAttestationRequest : commons.protocol.v4.SendRequestType { }
    [XmlRoot(Namespace = "urn:be:fgov:ehealth:mycarenet:attest:protocol:v3")] public class SendAttestationResponse : commons.protocol.v4.SendResponseType { }
    [XmlRoot(Namespace = "urn:be:fgov:ehealth:mycarenet:attest:protocol:v3")] public class CancelAttestationRequest : commons.protocol.v4.SendRequestType { }
    [XmlRoot(Namespace = "urn:be:fgov:ehealth:mycarenet:attest:protocol:v3")] public class CancelAttestationResponse : commons.protocol.v4.SendResponseType { }
}

namespace be.fgov.ehealth.messageservices.mycarenet.core.v1
{
    /// <summary>A kmehr request message (the attest v2 detail).</summary>
    [XmlRoot(Namespace = "urn:be:fgov:ehealth:messageservices:mycarenet:core:v1")]
    public class SendTransactionRequest { [XmlAnyElement("kmehrmessage", Namespace = be.fgov.ehealth.mycarenet.attest.MyCareNetAttest.KMEHR)] public XmlElement kmehrmessage; }

    /// <summary>The business response: the request's input reference, the patient, the attestation (its item text) and the acknowledge.</summary>
    [XmlRoot(Namespace = "urn:be:fgov:ehealth:messageservices:mycarenet:core:v1")]
    public class SendTransactionResponse { public string inputReference; public string patient; public string attestation; public AcknowledgeType acknowledge; }

    public class AcknowledgeType { public bool iscomplete; }
}

namespace be.cin.encrypted
{
    /// <summary>The opened answer: the business response and its XAdES.</summary>
    [XmlRoot(Namespace = "urn:be:cin:encrypted")]
    public class EncryptedKnownContent { public BusinessContent businessContent; public byte[] xades; public BusinessContent getBusinessContent() => businessContent; public byte[] getXades() => xades; }

    public class BusinessContent { [XmlText] public byte[] value; public byte[] getValue() => value; }
}

namespace javax.xml.soap
{
    public class SOAPFault
    {
        private readonly string code, message;
        internal SOAPFault(string code, string message) { this.code = code; this.message = message; }
        public string getFaultCode() => code;
        public string getFaultString() => message;
    }
}

namespace javax.xml.ws.soap
{
    public class SOAPFaultException : Exception
    {
        private readonly javax.xml.soap.SOAPFault fault;
        internal SOAPFaultException(string code, string message) : base(code + ": " + message) { fault = new javax.xml.soap.SOAPFault(code, message); }
        public javax.xml.soap.SOAPFault getFault() => fault;
    }
}

namespace be.fgov.ehealth.technicalconnector.signature.domain
{
    public class SignatureVerificationResult
    {
        private readonly java.util.ArrayList errors = new java.util.ArrayList();
        internal SignatureVerificationResult(bool valid) { if (!valid) errors.add("The XAdES does not verify against the response"); }
        public bool isValid() => errors.isEmpty();
        public java.util.List getErrors() => errors;
    }
}

namespace be.ehealth.businessconnector.webservice.utils
{
    /// <summary>Opens and checks the answers of the MyCareNet services.</summary>
    internal static class SignedResponses
    {
        /// <summary>Opens an answer sealed (CMS) for the credential.</summary>
        internal static byte[] open(byte[] sealedData, Credential credential)
        {
            EnvelopedCms cms = new EnvelopedCms();
            cms.Decode(sealedData);
            cms.Decrypt(cms.RecipientInfos[0], credential.getPrivateKey().key);
            return cms.ContentInfo.Content;
        }

        /// <summary>Checks that the XAdES is a signature over the response.</summary>
        internal static SignatureVerificationResult verify(byte[] response, byte[] xades)
        {
            bool valid = false;
            try
            {
                XmlDocument doc = load(response);
                XmlElement signature = (XmlElement)doc.DocumentElement.AppendChild(doc.ImportNode(load(xades).DocumentElement, true));
                SignedXml signed = new SignedXml(doc);
                signed.LoadXml(signature);
                // With no argument, SignedXml.CheckSignature validates against the key found in
                // the signature's own KeyInfo and checks neither a certificate chain nor any
                // time-stamp. So this check passes any signature that matches its embedded
                // certificate, whereas XAdES-T validation also checks the time-stamp.
                valid = signed.CheckSignature();
            }
            catch (Exception e) when (e is XmlException or CryptographicException or ArgumentException) { }
            return new SignatureVerificationResult(valid);
        }

        internal static XmlDocument load(byte[] xml)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(new MemoryStream(xml));
            return doc;
        }
    }
}

namespace be.fgov.ehealth.mycarenet.attest
{
    /// <summary>The MyCareNet attest service: the attestations sent (item text to patient) and its own signing key, for the life of the process.</summary>
    internal static class MyCareNetAttest
    {
        internal const string KMEHR = "http://www.ehealth.fgov.be/standards/kmehr/schema/v1";
        private static readonly Dictionary<string, string> attestations = new Dictionary<string, string>();
        private static readonly RSA key = RSA.Create(2048);
        private static readonly X509Certificate2 certificate = new CertificateRequest("CN=MyCareNet attest, O=MyCareNet, C=BE", key, HashAlgorithmName.SHA256,
            RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddYears(30));

        /// <summary>
        /// Serves a send or a cancel for the session's sender: checks the kmehr detail, stores the attestation under the text of its
        /// first item (a cancel removes it), and answers the business response with its XAdES, sealed for the sender when asked.
        /// The patient is the one given, else the kmehr's; a cancel names the patient stored.
        /// </summary>
        internal static ResponseReturnType answer(CommonInputType input, string patient, BlobType detail, bool cancel, bool seal)
        {
            Credential sender = Session.getInstance().getSession()?.getEncryptionCredential() ?? throw new TechnicalConnectorException("MyCareNet attest needs an open session");
            if (detail?.value == null || detail.value.Length == 0) throw new SOAPFaultException("EMPTY_BLOB", "Blob is empty.");
            XmlDocument doc = new XmlDocument();
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("k", KMEHR);
            try { doc.Load(new MemoryStream(detail.value)); } catch (XmlException) { }
            string text = doc.SelectSingleNode("//k:kmehrmessage/k:folder/k:transaction/k:item/k:content/k:text", ns)?.InnerText.Trim();
            patient ??= doc.SelectSingleNode("//k:kmehrmessage/k:folder/k:patient/k:id", ns)?.InnerText.Trim();
            if (string.IsNullOrEmpty(text) || patient == null && !cancel) throw new SOAPFaultException("INVALID_DETAIL_REQUEST", "Detail XML structure is not valid against schema.");
            lock (attestations)
            {
                if (!cancel) attestations[text] = patient;
                else if (!attestations.Remove(text, out patient)) throw new TechnicalConnectorException("No attestation \"" + text + "\" was sent, or it is already cancelled");
            }
            byte[] business = ConnectorXmlUtils.toByteArray(new SendTransactionResponse
            {
                inputReference = input?.inputReference, patient = patient, attestation = text, acknowledge = new AcknowledgeType { iscomplete = true }
            });
            byte[] xades = sign(business);
            if (!seal) return new ResponseReturnType { detail = new BlobType { value = business }, xadesT = new XadesType { value = xades } };
            EnvelopedCms cms = new EnvelopedCms(new ContentInfo(ConnectorXmlUtils.toByteArray(
                new EncryptedKnownContent { businessContent = new BusinessContent { value = business }, xades = xades })));
            cms.Encrypt(new CmsRecipient(sender.getCertificate().cert));
            return new ResponseReturnType { detail = new BlobType { value = cms.Encode() }, xadesT = new XadesType { value = xades } };
        }

        /// <summary>An enveloped XML signature of the whole response, returned detached.</summary>
        private static byte[] sign(byte[] response)
        {
            // The signature made here is a plain enveloped XML-DSig with only a reference and the
            // certificate, and has no XAdES qualifying properties or signature time-stamp. This
            // differs from the field name xadesT, since a XAdES-T signature, by that standard,
            // carries a signature time-stamp.
            SignedXml signed = new SignedXml(SignedResponses.load(response)) { SigningKey = key };
            Reference reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signed.AddReference(reference);
            signed.KeyInfo.AddClause(new KeyInfoX509Data(certificate));
            signed.ComputeSignature();
            return Encoding.UTF8.GetBytes(signed.GetXml().OuterXml);
        }
    }
}
