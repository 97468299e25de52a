using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using be.ehealth.businessconnector.wsconsent.builders;
using be.ehealth.technicalconnector.utils;
using be.fgov.ehealth.hubservices.core.v2;
using NUnit.Framework;

namespace be.ehealth.businessconnector.wsconsent.service {
    public class WsConsentHubTest : AbstractWsConsentServiceIntegrationTest {

        [Test]
        public void getReturnsTheConsentOfThePatientOnTheCard() {
            cleanConsents();
            string card = File.ReadAllText("eid/card.pem");
            try {
                RSA key = RSA.Create(2048);
                X509Certificate2 cert = new CertificateRequest("CN=An Janssens (Authentication), SN=Janssens, G=An, SERIALNUMBER=90021500393", key,
                    HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(System.DateTimeOffset.Now, System.DateTimeOffset.Now.AddDays(1));
                File.WriteAllText("eid/card.pem", cert.ExportCertificatePem() + "\n" + key.ExportPkcs8PrivateKeyPem());
                putConsentForCurrentPatient(createNewConsentTypeForCurrentPatientAndAuthor());
                string patient = ConnectorXmlUtils.toString(retrievePatientConsentResponse().getConsent().getPatient());
                StringAssert.Contains(">90021500393<", patient);
                StringAssert.Contains(">Janssens<", patient);
            } finally {
                File.WriteAllText("eid/card.pem", card);
            }
            // The holder of the card put back has no consent given.
            Assert.IsNull(retrievePatientConsentResponse().getConsent());
        }

        [Test]
        public void revokeWithoutConsentIsIncomplete() {
            List cds = new java.util.ArrayList();
            cds.add(be.ehealth.business.kmehrcommons.CDConsentBuilderUtil.createCDConsent("1.0", be.fgov.ehealth.standards.kmehr.cd.v1.CDCONSENTvalues.RETROSPECTIVE));
            ConsentType consent = RequestObjectBuilderFactory.getConsentBuilder().createNewConsent(TestUtils.CreateDummyPatient(), cds, new org.joda.time.DateTime(), getAuthor());
            RevokePatientConsentResponse response = revokePatientconsent(consent);
            Assert.IsFalse(response.getAcknowledge().isIscomplete());
            Assert.AreEqual(1, response.getAcknowledge().getErrors().size());
        }
    }
}
