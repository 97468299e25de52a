/*
 * Writes kmehr attest requests for one patient into DIR and runs DentistIntegrationTest's send and
 * cancel jobs on them. It then reads the result files in RESULTS to check the input reference, the
 * patient and the attestation text. The dentist fixture is initialised before each test, and both
 * request files are deleted after each test, so no test reads another's request.
 */
using System.IO;
using be.ehealth.businessconnector.attestv2.helper;
using be.ehealth.businessconnector.mycarenet.attestv3.session;
using NUnit.Framework;

namespace be.ehealth.businessconnector
{
    /// <summary>The dentist's attest jobs: v3 through DentistIntegrationTest with request files of its own.</summary>
    [TestFixture]
    public class AttestDentistTest
    {
        /// <summary>
        /// On a case-insensitive file system, which is the Windows default, DIR and RESULTS name
        /// the same folder: they differ only in the case of one letter.
        /// </summary>
        private const string SSIN = "77010108950", DIR = @"C:\GDWin\Temp\eHealth_com\", RESULTS = @"C:\GDWin\Temp\ehealth_com\";
        private readonly DentistIntegrationTest dentist = new DentistIntegrationTest();

        [SetUp]
        public void init() => dentist.init();

        /// <summary>Removes the requests written here, so that DentistIntegrationTest reads the shipped ones again.</summary>
        [TearDown]
        public void removeRequests()
        {
            File.Delete(DIR + "Request_Attest.xml");
            File.Delete(DIR + "Request_Attest_Annule.xml");
        }

        [Test]
        public void sendWritesTheResponseForThePatient()
        {
            write("Request_Attest.xml", "crown 16");
            // The old result is deleted first, so the read below can only pass on a file written
            // by this send; if no file is written, ReadAllText throws and the test fails.
            File.Delete(RESULTS + "Result_Attest.XML");
            // The job id is a 14-digit input reference and the SSIN, joined by a dash. The checks
            // below expect the part before the dash, 20240105101500, and the SSIN after it to come
            // back in the result.
            Assert.IsTrue(dentist.happySendAttestationTest("20240105101500-" + SSIN));
            string result = File.ReadAllText(RESULTS + "Result_Attest.XML");
            StringAssert.Contains("<inputReference>20240105101500</inputReference>", result);
            StringAssert.Contains("<patient>" + SSIN + "</patient>", result);
        }

        [Test]
        public void cancelOfTheAttestationSentWritesTheResponseForThePatient()
        {
            // Each test uses its own reference, from 20240105101500 up to 20240105101503, so no
            // two requests share one.
            write("Request_Attest.xml", "crown 26");
            Assert.IsTrue(dentist.happySendAttestationTest("20240105101501-" + SSIN));
            write("Request_Attest_Annule.xml", "crown 26");
            File.Delete(RESULTS + "Result_Attest_Annule.XML");
            // The cancel gets only a new reference, 20240105101502, not the send's 20240105101501;
            // the attestation it cancels is named by the "crown 26" text in the request file
            // written above.
            Assert.IsTrue(dentist.happyCancelAttestationTest("20240105101502"));
            string result = File.ReadAllText(RESULTS + "Result_Attest_Annule.XML");
            StringAssert.Contains("<patient>" + SSIN + "</patient>", result);
            StringAssert.Contains("<attestation>crown 26</attestation>", result);
        }

        [Test]
        public void cancelOfAnAttestationNeverSentIsRefused()
        {
            write("Request_Attest_Annule.xml", "crown 36, never sent");
            // No send was made with this text, so the cancel job is expected to report false.
            Assert.IsFalse(dentist.happyCancelAttestationTest("20240105101503"));
        }

        /// <summary>Writes a kmehr request for the patient whose first item is the attestation's text.</summary>
        private static void write(string file, string attestation) =>
            File.WriteAllText(DIR + file, string.Format(AttestIntegrationTestHelper.KMEHR, SSIN, attestation));
    }
}
