// Stand-in for the eHealth seals service and its v1 types: it seals each item with an AES-GCM key per application, kept in memory.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using be.ehealth.technicalconnector.idgenerator;
using be.fgov.ehealth.seals.core.v1;
using be.fgov.ehealth.seals.protocol.v1;

namespace be.fgov.ehealth.seals.core.v1
{
    [XmlType(Namespace = "urn:be:fgov:ehealth:seals:core:v1")]
    public class OriginalDataType
    {
        public string id; public void setId(string value) => id = value;
        public string inputData; public void setInputData(string value) => inputData = value;
        public string algorithmCode; public void setAlgorithmCode(string value) => algorithmCode = value;
    }

    [XmlType(Namespace = "urn:be:fgov:ehealth:seals:core:v1")]
    public class EncodedDataType
    {
        public string id; public string getId() => id; public void setId(string value) => id = value;
        public byte[] value; public byte[] getValue() => value; public void setValue(byte[] value) => this.value = value;
    }

    [XmlType(Namespace = "urn:be:fgov:ehealth:seals:core:v1")]
    public class DecodedDataType
    {
        public string id; public string getId() => id;
        public string outputData; public string getOutputData() => outputData;
    }

    [XmlType(Namespace = "urn:be:fgov:ehealth:seals:core:v1")]
    public class ErrorType
    {
        public string id;
        public string message;
    }

    [XmlType(Namespace = "urn:be:fgov:ehealth:seals:core:v1")]
    public class ChoiceEncodedDataErrorType
    {
        public EncodedDataType encodedData; public EncodedDataType getEncodedData() => encodedData;
        public ErrorType error; public ErrorType getError() => error;
    }

    [XmlType(Namespace = "urn:be:fgov:ehealth:seals:core:v1")]
    public class ChoiceDecodedDataErrorType
    {
        public DecodedDataType decodedData; public DecodedDataType getDecodedData() => decodedData;
        public ErrorType error; public ErrorType getError() => error;
    }
}

namespace be.fgov.ehealth.seals.protocol.v1
{
    [XmlRoot(Namespace = "urn:be:fgov:ehealth:seals:protocol:v1")]
    public class EncodeRequest
    {
        public string applicationName; public void setApplicationName(string value) => applicationName = value;
        [XmlElement("originalData", typeof(OriginalDataType))] public java.util.ArrayList originalDatas = new java.util.ArrayList(); public java.util.List getOriginalDatas() => originalDatas;
    }

    [XmlRoot(Namespace = "urn:be:fgov:ehealth:seals:protocol:v1")]
    public class EncodeResponse
    {
        public string id; public string getId() => id;
        [XmlElement("response", typeof(ChoiceEncodedDataErrorType))] public java.util.ArrayList responses = new java.util.ArrayList(); public java.util.List getResponses() => responses;
    }

    [XmlRoot(Namespace = "urn:be:fgov:ehealth:seals:protocol:v1")]
    public class DecodeRequest
    {
        public string applicationName; public void setApplicationName(string value) => applicationName = value;
        [XmlElement("encodedData", typeof(EncodedDataType))] public java.util.ArrayList encodedDatas = new java.util.ArrayList(); public java.util.List getEncodedDatas() => encodedDatas;
    }

    [XmlRoot(Namespace = "urn:be:fgov:ehealth:seals:protocol:v1")]
    public class DecodeResponse
    {
        public string id; public string getId() => id;
        [XmlElement("response", typeof(ChoiceDecodedDataErrorType))] public java.util.ArrayList responses = new java.util.ArrayList(); public java.util.List getResponses() => responses;
    }
}

namespace be.ehealth.technicalconnector.service.seals
{
    /// <summary>
    /// Seals each item with AES-256-GCM (nonce, ciphertext, tag) under a key of the application, made on first use.
    /// "F" is the one algorithm code it knows; data sealed for one application does not open under another.
    /// </summary>
    public class SealsService
    {
        private readonly Dictionary<string, byte[]> keys = new Dictionary<string, byte[]>();

        public EncodeResponse encode(java.security.cert.X509Certificate certificate, java.security.PrivateKey privateKey, EncodeRequest request)
        {
            // The certificate and privateKey arguments are ignored in this stub, whereas the
            // connector's seals service uses them to sign the request it sends to the remote
            // service. Here the keys live only in this instance's memory, so sealed data does not
            // open after a restart.
            EncodeResponse response = new EncodeResponse { id = IdGeneratorFactory.getIdGenerator().generateId() };
            foreach (OriginalDataType data in request.originalDatas)
            {
                ChoiceEncodedDataErrorType item = new ChoiceEncodedDataErrorType();
                if (data.algorithmCode != "F") item.error = new ErrorType { id = data.id, message = "Unknown algorithm code " + data.algorithmCode };
                else
                {
                    if (!keys.TryGetValue(request.applicationName, out byte[] key)) keys[request.applicationName] = key = RandomNumberGenerator.GetBytes(32);
                    byte[] plain = Encoding.UTF8.GetBytes(data.inputData), sealedValue = RandomNumberGenerator.GetBytes(12 + plain.Length + 16);
                    using (AesGcm aes = new AesGcm(key, 16))
                        aes.Encrypt(sealedValue.AsSpan(0, 12), plain, sealedValue.AsSpan(12, plain.Length), sealedValue.AsSpan(12 + plain.Length));
                    item.encodedData = new EncodedDataType { id = data.id, value = sealedValue };
                }
                response.responses.add(item);
            }
            return response;
        }

        public DecodeResponse decode(java.security.cert.X509Certificate certificate, java.security.PrivateKey privateKey, DecodeRequest request)
        {
            DecodeResponse response = new DecodeResponse { id = IdGeneratorFactory.getIdGenerator().generateId() };
            foreach (EncodedDataType data in request.encodedDatas)
            {
                ChoiceDecodedDataErrorType item = new ChoiceDecodedDataErrorType();
                try
                {
                    byte[] plain = new byte[data.value.Length - 28];
                    using (AesGcm aes = new AesGcm(keys.GetValueOrDefault(request.applicationName), 16))
                        aes.Decrypt(data.value.AsSpan(0, 12), data.value.AsSpan(12, plain.Length), data.value.AsSpan(12 + plain.Length), plain);
                    item.decodedData = new DecodedDataType { id = data.id, outputData = Encoding.UTF8.GetString(plain) };
                }
                catch (SystemException)
                {
                    item.error = new ErrorType { id = data.id, message = "Not sealed for application " + request.applicationName };
                }
                response.responses.add(item);
            }
            return response;
        }
    }
}

namespace be.ehealth.technicalconnector.service
{
    public static partial class ServiceFactory
    {
        private static readonly seals.SealsService sealsService = new seals.SealsService();
        public static seals.SealsService getSealsService() => sealsService;
    }
}
