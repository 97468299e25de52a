/*
 * Static wsconsent test helpers. One builds a fixed patient with two identifiers. The other
 * marshals any generated object to XML and asserts that it is similar to an XML resource file.
 */
using System;
using be.fgov.ehealth.hubservices.core.v2;
using be.fgov.ehealth.standards.kmehr.id.v1;
using be.ehealth.technicalconnector.utils;
using java.util;
using be.fgov.ehealth.technicalconnector.tests.utils;
using ikvm.extensions;
namespace be.ehealth.businessconnector.wsconsent.service {
    public class TestUtils {

        /// <summary>
        /// The private constructor means the class is used only through its static methods.
        /// </summary>
        private TestUtils() {
        }

        public static PatientIdType CreateDummyPatient() {
            PatientIdType patient = new PatientIdType();
            patient.setName("dummyPatient");
            patient.setFamilyname("dummyFamilyName");
            patient.setFirstname("john");
            be.fgov.ehealth.standards.kmehr.id.v1.ObjectFactory factory = new be.fgov.ehealth.standards.kmehr.id.v1.ObjectFactory();
            // Both ids use version "1.0" and the same value and differ only in scheme.
            IDPATIENT niss = factory.createIDPATIENT();
            niss.setSV("1.0");
            niss.setS(be.fgov.ehealth.standards.kmehr.id.v1.IDPATIENTschemes.INSS);
            niss.setValue("123456789");
            IDPATIENT eidCardNo = factory.createIDPATIENT();
            eidCardNo.setSV("1.0");
            eidCardNo.setS(be.fgov.ehealth.standards.kmehr.id.v1.IDPATIENTschemes.EID_CARDNO);
            eidCardNo.setValue("123456789");
            // The ids list ends up with the INSS id first and the EID card number second.
            patient.getIds().add(niss);
            patient.getIds().add(eidCardNo);
            return patient;
        }
        
        public static void AssertXmlSimular(String fileLocation,Object actual) {
           
            // The expected XML is loaded as a resource from the given path and read into a string
            // before the comparison.
            String consentRequest = ConnectorIOUtils.convertStreamToString(ConnectorIOUtils.getResourceAsStream(fileLocation));
                string logging = ConvertJaxbObjectToString(actual);
            XmlAsserter.assertSimilar(consentRequest, logging);
        }

        private static String ConvertJaxbObjectToString(Object consentRequest) {
         // The marshaller is bound to the object's own class, so its XML is what gets compared.
         MarshallerHelper helper = new MarshallerHelper(consentRequest.getClass(), consentRequest.getClass());
            String logging = helper.toString(consentRequest);
            return logging;
        }
     
    }
}
