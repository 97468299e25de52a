/*
 * Integration tests for putting, getting, querying the status of and revoking a patient consent.
 * They run once through the token-based helpers and once through the session-service helpers of
 * the base class, plus one XML check of the dummy patient. Each service test creates a new
 * retrospective consent, puts it, exercises one operation and revokes it again, leaving the server
 * without that consent. If an assertion fails before the revoke, the test stops there and the
 * consent stays on the server.
 */
using System.Collections.Generic;

using be.fgov.ehealth.hubservices.core.v2;
using be.fgov.ehealth.standards.kmehr.cd.v1;
using NUnit.Framework;
using org.joda.time;
using java.util;

namespace be.ehealth.businessconnector.wsconsent.service {
    /// <summary>
    /// Inherits SetUp and TearDown, so each test runs in a session loaded from the wsconsent
    /// properties file.
    /// </summary>
    public class WsConsentServiceUserIntegrationTest : AbstractWsConsentServiceIntegrationTest {

        [Test]
        public void testPutPatientConsent() {
            ConsentType consentType = createNewConsentTypeForCurrentPatientAndAuthor();
            // Unlike the session-service put test, this one does not assert that the
            // acknowledgement is complete. It only checks that the acknowledgement exists and
            // holds no errors.
            PutPatientConsentResponse putConsentResponse = putConsentForCurrentPatient(consentType);
            Assert.IsNotNull(putConsentResponse);
            Assert.IsNotNull(putConsentResponse.getAcknowledge());
            Assert.IsNotNull(putConsentResponse.getResponse());
            List errors = putConsentResponse.getAcknowledge().getErrors();
            Assert.IsTrue(errors.isEmpty(), "Errors returned in the acknowledge");
            // Revokes with the same consent object, whose revoke date the helper sets to now. The
            // revoke response is not asserted here.
            revokePatientconsent(consentType);
        }

        [Test]

        public void testGetPatientConsent() {
            ConsentType consentType = createNewConsentTypeForCurrentPatientAndAuthor();
            // The put response is not checked here; only the get that follows is asserted.
            putConsentForCurrentPatient(consentType);

            // The get selects by the eID patient and the RETROSPECTIVE code, not by the consent
            // object that was just put.
            GetPatientConsentResponse response = retrievePatientConsentResponse();

            Assert.IsNotNull(response);
            Assert.IsTrue(response.getAcknowledge().isIscomplete());
            List errors = response.getAcknowledge().getErrors();
            Assert.IsTrue(errors.isEmpty(), "Errors returned in the acknowledge");

            revokePatientconsent(consentType);
        }

        [Test]
        public void testGetPatientConsentStatus() {
            ConsentType consentType = createNewConsentTypeForCurrentPatientAndAuthor();
            putConsentForCurrentPatient(consentType);

            GetPatientConsentStatusResponse response = retrievePatientConsentStatusResponse();

            Assert.IsNotNull(response);
            Assert.IsTrue(response.getAcknowledge().isIscomplete());
            List errors = response.getAcknowledge().getErrors();
            Assert.IsTrue(errors.isEmpty(), "Errors returned in the acknowledge");
            // Right after the put, the status must be GIVEN.
            Assert.IsTrue(response.getConsent().getStatus() == StatusType.GIVEN);

            revokePatientconsent(consentType);
            // After the revoke, the same status query is repeated and must now report REVOKED.
            response = retrievePatientConsentStatusResponse();


            Assert.IsNotNull(response);
            Assert.IsTrue(response.getAcknowledge().isIscomplete());
            errors = response.getAcknowledge().getErrors();
            Assert.IsTrue(errors.isEmpty(), "Errors returned in the acknowledge");
            Assert.IsTrue(response.getConsent().getStatus() == StatusType.REVOKED);

        }

        [Test]
        public void testRevokePatientConsent() {
            ConsentType consentType = createNewConsentTypeForCurrentPatientAndAuthor();
            putConsentForCurrentPatient(consentType);

            // The revoke response must carry an acknowledgement, a response body, the complete
            // flag and no errors. These checks are asserted inline rather than through
            // checkIfSuccesFull.
            RevokePatientConsentResponse revokePatientconsentResponse = revokePatientconsent(consentType);

            Assert.IsNotNull(revokePatientconsentResponse);
            Assert.IsNotNull(revokePatientconsentResponse.getAcknowledge());
            Assert.IsNotNull(revokePatientconsentResponse.getResponse());
            Assert.IsTrue(revokePatientconsentResponse.getAcknowledge().isIscomplete());
            List errors = revokePatientconsentResponse.getAcknowledge().getErrors();
            Assert.IsTrue(errors.isEmpty(), "Errors returned in the acknowledge");
        }

        //session service:
        [Test]
        public void testPutPatientConsentWithSessionService() {
            ConsentType consentType = createNewConsentTypeForCurrentPatientAndAuthor();

            // Same put as testPutPatientConsent but through the session service, and here the
            // complete flag is asserted as well.
            PutPatientConsentResponse putConsentResponse = putConsentForCurrentPatientWithSessionService(consentType);
            Assert.IsNotNull(putConsentResponse);
            Assert.IsNotNull(putConsentResponse.getAcknowledge());
            Assert.IsNotNull(putConsentResponse.getResponse());
            Assert.IsTrue(putConsentResponse.getAcknowledge().isIscomplete());
            List errors = putConsentResponse.getAcknowledge().getErrors();
            Assert.IsTrue(errors.isEmpty(), "Errors returned in the acknowledge");

            revokePatientconsentWithSessionService(consentType);
        }

        [Test]
        public void testGetPatientConsentWithSessionService() {
            ConsentType consentType = createNewConsentTypeForCurrentPatientAndAuthor();
            // Put and get both go through the session service, so no SAML token is passed
            // explicitly anywhere in this test.
            putConsentForCurrentPatientWithSessionService(consentType);

            GetPatientConsentResponse response = retrievePatientConsentResponseWithSessionService();

            Assert.IsNotNull(response);
            Assert.IsTrue(response.getAcknowledge().isIscomplete());
            List errors = response.getAcknowledge().getErrors();
            Assert.IsTrue(errors.isEmpty(), "Errors returned in the acknowledge");

            revokePatientconsentWithSessionService(consentType);

        }
        [Test]
        public void testGetPatientConsentStatusWithSessionService() {
            ConsentType consentType = createNewConsentTypeForCurrentPatientAndAuthor();
            // Mirrors testGetPatientConsentStatus through the session service, with GIVEN expected
            // after the put and REVOKED after the revoke.
            putConsentForCurrentPatientWithSessionService(consentType);

            GetPatientConsentStatusResponse response = retrievePatientConsentStatusResponseWithSessionService();

            Assert.IsNotNull(response);
            Assert.IsTrue(response.getAcknowledge().isIscomplete());
            List errors = response.getAcknowledge().getErrors();
            Assert.IsTrue(errors.isEmpty(), "Errors returned in the acknowledge");
            Assert.IsTrue(response.getConsent().getStatus() == StatusType.GIVEN);

            // The revoke also stamps the current time on consentType before the second status
            // query.
            revokePatientconsentWithSessionService(consentType);

            response = retrievePatientConsentStatusResponseWithSessionService();

            Assert.IsNotNull(response);
            Assert.IsTrue(response.getAcknowledge().isIscomplete());
            errors = response.getAcknowledge().getErrors();
            Assert.IsTrue(errors.isEmpty(), "Errors returned in the acknowledge");
            Assert.IsTrue(response.getConsent().getStatus() == StatusType.REVOKED);
        }

        [Test]
        public void testRevokePatientConsentWithSessionService() {
            ConsentType consentType = createNewConsentTypeForCurrentPatientAndAuthor();
            putConsentForCurrentPatientWithSessionService(consentType);

            RevokePatientConsentResponse revokePatientconsentResponse = revokePatientconsentWithSessionService(consentType);

            Assert.IsNotNull(revokePatientconsentResponse);
            Assert.IsNotNull(revokePatientconsentResponse.getAcknowledge());
            Assert.IsNotNull(revokePatientconsentResponse.getResponse());
            Assert.IsTrue(revokePatientconsentResponse.getAcknowledge().isIscomplete());
            List errors = revokePatientconsentResponse.getAcknowledge().getErrors();
            Assert.IsTrue(errors.isEmpty(), "Errors returned in the acknowledge");
        }

        [Test]
        public void testDummyPatientIsMarshalledAsItsExample() {
            // Compares the hard-coded dummy patient with the example file at a relative path. No
            // service is called, though SetUp still loads a session first.
            TestUtils.AssertXmlSimular(".\\examples\\wsconsent\\dummy-patient.xml", TestUtils.CreateDummyPatient());
        }
    }
}
