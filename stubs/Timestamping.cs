// Stand-in for the eHealth time-stamping authority and consultation (v2), their dss/timestamping types and the BouncyCastle TSP bridge.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using be.fgov.ehealth.timestamping.protocol.v2;
using oasis.names.tc.dss._1_0.core.schema;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using Cert = java.security.cert.X509Certificate;
using Key = java.security.PrivateKey;
using static be.fgov.ehealth.timestamping.protocol.v2.TSConsultTSBagRequest;
using static oasis.names.tc.dss._1_0.core.schema.SignRequest;

namespace org.bouncycastle.tsp
{
    public class TimeStampToken
    {
        private readonly Org.BouncyCastle.Tsp.TimeStampToken token;
        internal TimeStampToken(byte[] encoded) { token = new Org.BouncyCastle.Tsp.TimeStampToken(new CmsSignedData(encoded)); }
        public TimeStampTokenInfo getTimeStampInfo() => new TimeStampTokenInfo(token.TimeStampInfo);
    }

    public class TimeStampTokenInfo
    {
        private readonly Org.BouncyCastle.Tsp.TimeStampTokenInfo info;
        internal TimeStampTokenInfo(Org.BouncyCastle.Tsp.TimeStampTokenInfo info) { this.info = info; }
        public java.util.Date getGenTime() => new java.util.Date(new DateTimeOffset(info.GenTime));
        public java.math.BigInteger getSerialNumber() => new java.math.BigInteger(System.Numerics.BigInteger.Parse(info.SerialNumber.ToString()));
    }
}

namespace oasis.names.tc.dss._1_0.core.schema
{
    [XmlRoot(Namespace = DSS)] public class SignRequest
    {
        internal const string DSS = "urn:oasis:names:tc:dss:1.0:core:schema";
        public string requestID; public void setRequestID(string value) => requestID = value;
        public string profile; public void setProfile(string value) => profile = value;
        public InputDocuments inputDocuments; public void setInputDocuments(InputDocuments value) => inputDocuments = value;
    }

    [XmlType(Namespace = DSS)] public class InputDocuments
    {
        [XmlElement("Document", typeof(DocumentType))] public java.util.ArrayList document = new java.util.ArrayList(); public java.util.List getDocument() => document;
    }

    [XmlType(Namespace = DSS)] public class DocumentType { public Base64Data base64Data; public void setBase64Data(Base64Data value) => base64Data = value; }

    [XmlType(Namespace = DSS)] public class Base64Data
    {
        public string mimeType; public void setMimeType(string value) => mimeType = value;
        public byte[] value; public void setValue(byte[] value) => this.value = value;
    }

    [XmlRoot(Namespace = DSS)] public class SignResponse
    {
        public Result result; public Result getResult() => result;
        public SignatureObject signatureObject; public SignatureObject getSignatureObject() => signatureObject;
    }

    [XmlType(Namespace = DSS)] public class Result { public string resultMajor; public string getResultMajor() => resultMajor; }

    [XmlType(Namespace = DSS)] public class SignatureObject { public Timestamp timestamp; public Timestamp getTimestamp() => timestamp; }

    [XmlType(Namespace = DSS)] public class Timestamp { public byte[] rfc3161TimeStampToken; public byte[] getRFC3161TimeStampToken() => rfc3161TimeStampToken; }
}

namespace be.fgov.ehealth.timestamping.protocol.v2
{
    [XmlRoot(Namespace = TSP)] public class TSConsultTSBagRequest
    {
        internal const string TSP = "urn:be:fgov:ehealth:timestamping:protocol:v2";
        public string idHospital; public void setIDHospital(string value) => idHospital = value;
        [XmlElement("TSList", typeof(TimeStampIdentification))] public java.util.ArrayList tsLists = new java.util.ArrayList(); public java.util.List getTSLists() => tsLists;
    }

    [XmlRoot(Namespace = TSP)] public class TSConsultRequest : TSConsultTSBagRequest
    {
        public PeriodType period; public void setPeriod(PeriodType value) => period = value;
    }

    [XmlType(Namespace = TSP)] public class TimeStampIdentification
    {
        public long dateTime; public void setDateTime(long value) => dateTime = value;
        public string sequenceNumber; public void setSequenceNumber(string value) => sequenceNumber = value;
    }

    [XmlType(Namespace = TSP)] public class PeriodType
    {
        public long start; public void setStart(long value) => start = value;
        public long end; public void setEnd(long value) => end = value;
    }

    [XmlRoot(Namespace = TSP)] public class TSConsultTSBagResponse
    {
        [XmlElement("TSBag", typeof(TSBagType))] public java.util.ArrayList tsBags = new java.util.ArrayList(); public java.util.List getTSBags() => tsBags;
    }

    [XmlType(Namespace = TSP)] public class TSBagType
    {
        public SignResponse signResponse; public SignResponse getSignResponse() => signResponse;
        public byte[] tsBagValue; public byte[] getTSBagValue() => tsBagValue;
    }

    [XmlRoot(Namespace = TSP)] public class TSConsultResponse { public string status; public string getStatus() => status; }
}

namespace be.ehealth.technicalconnector.service
{
    public static partial class ServiceFactory
    {
        private static timestamp.AuthorityService authorityService;
        public static timestamp.AuthorityService getAuthorityService() => authorityService ??= new timestamp.AuthorityService();
        public static timestamp.ConsultServiceV2 getConsultServiceV2() => new timestamp.ConsultServiceV2();
    }
}

namespace be.ehealth.technicalconnector.service.timestamp
{
    public static class TimestampUtil
    {
        public static org.bouncycastle.tsp.TimeStampToken getTimestamp(byte[] token) => new org.bouncycastle.tsp.TimeStampToken(token);
    }

    /// <summary>Stamps the SHA-256 digest of the first document (RFC 3161) and archives the token by serial with its time.</summary>
    public class AuthorityService
    {
        internal static readonly Dictionary<string, (long time, byte[] token)> archive = new();
        private readonly TimeStampTokenGenerator generator;
        private static long lastSerial;

        public AuthorityService()
        {
            using RSA key = RSA.Create(2048);
            CertificateRequest request = new CertificateRequest("CN=Time-stamping authority", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.8") }, true));
            Org.BouncyCastle.X509.X509Certificate cert = DotNetUtilities.FromX509Certificate(request.CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddYears(30)));
            generator = new TimeStampTokenGenerator(DotNetUtilities.GetRsaKeyPair(key).Private, cert, TspAlgorithms.Sha256, "1.2.3.4.1");
            generator.SetCertificates(CollectionUtilities.CreateStore(new[] { cert }));
        }

        /// <summary>
        /// The certificate and private key are ignored in this stub, and only the first input
        /// document is stamped, signed by a self-signed authority key created in the constructor.
        /// The eHealth connector's authority service instead sends the request to the remote
        /// time-stamping service and uses those credentials to sign the call.
        /// </summary>
        public SignResponse signRequest(Cert certificate, Key privateKey, SignRequest request)
        {
            byte[] document = ((DocumentType)request.inputDocuments.getDocument().get(0)).base64Data.value;
            TimeStampRequestGenerator requestGenerator = new TimeStampRequestGenerator();
            requestGenerator.SetCertReq(true);
            TimeStampRequest stampRequest = requestGenerator.Generate(TspAlgorithms.Sha256, SHA256.HashData(document));
            byte[] token = generator.Generate(stampRequest, Org.BouncyCastle.Math.BigInteger.ValueOf(++lastSerial), DateTime.UtcNow).GetEncoded();
            archive[lastSerial.ToString()] = (TimestampUtil.getTimestamp(token).getTimeStampInfo().getGenTime().getTime(), token);
            return response(token);
        }

        internal static SignResponse response(byte[] token) =>
            new SignResponse { result = new Result { resultMajor = "urn:oasis:names:tc:dss:1.0:resultmajor:Success" }, signatureObject = new SignatureObject { timestamp = new Timestamp { rfc3161TimeStampToken = token } } };
    }

    /// <summary>Finds the authority's archived stamps by time and serial.</summary>
    public class ConsultServiceV2
    {
        /// <summary>
        /// The certificate and private key are ignored in this stub. Only stamps made by
        /// AuthorityService in the same process are found, and only when both the serial and the
        /// generation time in milliseconds match exactly. The eHealth consultation service instead
        /// queries the remote time-stamping archive.
        /// </summary>
        public TSConsultTSBagResponse getTimestamp(Cert certificate, Key privateKey, TSConsultTSBagRequest request)
        {
            TSConsultTSBagResponse response = new TSConsultTSBagResponse();
            foreach (TimeStampIdentification id in request.tsLists)
                if (find(id, long.MinValue, long.MaxValue) is byte[] token) response.tsBags.add(new TSBagType { signResponse = AuthorityService.response(token), tsBagValue = token });
            return response;
        }

        /// <summary>OK when every listed stamp is archived at a time inside the period, else INCOMPLETE.</summary>
        public TSConsultResponse checkCompleteness(Cert certificate, Key privateKey, TSConsultRequest request)
        {
            bool complete = true;
            foreach (TimeStampIdentification id in request.tsLists) complete &= find(id, request.period.start, request.period.end) != null;
            return new TSConsultResponse { status = complete ? "OK" : "INCOMPLETE" };
        }

        private static byte[] find(TimeStampIdentification id, long start, long end) =>
            AuthorityService.archive.TryGetValue(id.sequenceNumber, out var stamp) && stamp.time == id.dateTime && stamp.time >= start && stamp.time <= end ? stamp.token : null;
    }
}
