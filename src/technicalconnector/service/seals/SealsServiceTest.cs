using be.ehealth.technicalconnector.service.sts.security.impl;
using be.fgov.ehealth.seals.core.v1;
using be.fgov.ehealth.seals.protocol.v1;
using NUnit.Framework;
using System.Text;

namespace be.ehealth.technicalconnector.service.seals
{
    /// <summary>Seals rules beyond the fixture: the sealed bytes hide the text; unknown codes and other applications are refused.</summary>
    public class SealsServiceTest
    {
        private readonly KeyStoreCredential credential = new KeyStoreCredential(".\\P12\\acc\\user.p12", "authentication", "test");

        [Test]
        public void anotherTextComesBackUnchanged()
        {
            string text = "Dossier 42: allergie à la pénicilline";
            byte[] sealedValue = encode("SEALS_TEST", text, "F").getEncodedData().getValue();
            StringAssert.DoesNotContain(text, Encoding.UTF8.GetString(sealedValue));
            Assert.AreEqual(text, decode("SEALS_TEST", sealedValue).getDecodedData().getOutputData());
        }

        [Test]
        public void unknownAlgorithmCodeGivesAnErrorItem()
        {
            ChoiceEncodedDataErrorType item = encode("SEALS_TEST", "text", "Z");
            Assert.IsNotNull(item.getError());
            Assert.IsNull(item.getEncodedData());
        }

        [Test]
        public void dataSealedForOneApplicationDoesNotDecodeForAnother()
        {
            byte[] sealedValue = encode("SEALS_TEST", "text", "F").getEncodedData().getValue();
            encode("OTHER_APPLICATION", "text", "F");
            ChoiceDecodedDataErrorType item = decode("OTHER_APPLICATION", sealedValue);
            Assert.IsNotNull(item.getError());
            Assert.IsNull(item.getDecodedData());
        }

        private ChoiceEncodedDataErrorType encode(string application, string text, string algorithmCode)
        {
            EncodeRequest request = new EncodeRequest();
            request.setApplicationName(application);
            OriginalDataType data = new OriginalDataType();
            data.setId("_1");
            data.setInputData(text);
            data.setAlgorithmCode(algorithmCode);
            request.getOriginalDatas().add(data);
            return (ChoiceEncodedDataErrorType)ServiceFactory.getSealsService().encode(credential.getCertificate(), credential.getPrivateKey(), request).getResponses().get(0);
        }

        private ChoiceDecodedDataErrorType decode(string application, byte[] value)
        {
            DecodeRequest request = new DecodeRequest();
            request.setApplicationName(application);
            EncodedDataType data = new EncodedDataType();
            data.setId("_1");
            data.setValue(value);
            request.getEncodedDatas().add(data);
            return (ChoiceDecodedDataErrorType)ServiceFactory.getSealsService().decode(credential.getCertificate(), credential.getPrivateKey(), request).getResponses().get(0);
        }
    }
}
