/*
 * Holds a relative properties-file path and dotted key strings for referral nurse, doctor and
 * pharmacist identifiers and for an offline patient's identifiers and names. All of them are
 * public static fields that callers read directly.
 */
namespace be.ehealth.businessconnector.therlink.util {
    public class TestConstants {

        /// <summary>
        /// The path is relative and uses a Windows separator, so it resolves against the process
        /// working directory.
        /// </summary>
        public static string THERLINK_TEST_PROPERTIES = ".\\be.ehealth.businessconnector.therlink.test.properties";

        public static string PROP_REFERRAL_NURSE_NISS = "test.therlink.referral.nurse.niss";
        public static string PROP_REFERRAL_DOCTOR_NISS = "test.therlink.referral.doctor.niss";
        public static string PROP_REFERRAL_PHARMACIST_NISS = "test.therlink.referral.pharmacist.niss";

        public static string PROP_PATIENT_OFFL_NISS = "test.therlink.patientOffline.niss";
        public static string PROP_PATIENT_OFFL_SIS = "test.therlink.patientOffline.sis";
        public static string PROP_PATIENT_OFFL_EID = "test.therlink.patientOffline.eid";
        public static string PROP_PATIENT_OFFL_FIRSTN = "test.therlink.patientOffline.firstname";
        public static string PROP_PATIENT_OFFL_LASTN = "test.therlink.patientOffline.lastname";
    }
}
