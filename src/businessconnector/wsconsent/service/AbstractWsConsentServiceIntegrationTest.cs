/*
 * Drives the WsConsent web service from NUnit tests, loading a session from a properties file
 * before each test and unloading it after. Helpers build an author from the author builder and a
 * patient through readFromEidCard. They wrap a consent, or a selection of one retrospective
 * consent code, into put, get, status or revoke requests. Each request and response is printed as
 * marshalled XML. Requests go either to the token-based service with the current session's SAML
 * token or to the session service with the request alone. Assertion helpers check acknowledgements
 * and compare two consents as XML after removing fields that differ between them.
 */
using System;
using System.Collections.Generic;

using be.ehealth.businessconnector.wsconsent.builders;
using be.ehealth.business.kmehrcommons;
using be.ehealth.businessconnector.wsconsent.session;
using be.ehealth.technicalconnector.exception;
using be.ehealth.technicalconnector.session;
using be.ehealth.technicalconnector.utils;
using be.fgov.ehealth.hubservices.core.v2;
using be.fgov.ehealth.standards.kmehr.cd.v1;
using be.fgov.ehealth.standards.kmehr.id.v1;
using be.fgov.ehealth.standards.kmehr.schema.v1;
using NUnit.Framework;
using be.fgov.ehealth.technicalconnector.tests.session;
using be.fgov.ehealth.technicalconnector.tests.utils;
using org.joda.time;
using java.util;
using ikvm.extensions;
using System.Text;
using DateTime = org.joda.time.DateTime;

namespace be.ehealth.businessconnector.wsconsent.service {
    /// <summary>
    /// Base fixture: derived test classes inherit the SetUp and TearDown methods, so every test in
    /// them runs between a session load and a session unload.
    /// </summary>
    public class AbstractWsConsentServiceIntegrationTest {

        /// <summary>
        /// Runs before every test so each one starts from a newly initialised session built from
        /// the wsconsent properties file and the NET language abbreviation.
        /// </summary>
        [SetUp]
        public void init() {
            SessionInitializer.init(".\\be.ehealth.businessconnector.wsconsent.test.properties", SupportedLanguages.NET.getAbbreviation());
        }

        /// <summary>
        /// Runs after every test, including failing ones, and unloads the session that init loaded,
        /// so nothing carries over into the next test.
        /// </summary>
        [TearDown]
        public static void tearDown() {
			Session.getInstance().unloadSession();
        }

        //helper for putting the patient consent. does not revoke a present consent
        //also loads all the other information necessary: the author and the patient
        public PutPatientConsentResponse putConsentForCurrentPatient(ConsentType consentType) {
            // A new author is built on every call and paired with the caller's consent object.
            PutPatientConsentRequest request = RequestObjectBuilderFactory.getRequestObjectBuilder()
                .createPutRequest(getAuthor(), consentType);


            // The marshaller is bound to the request's own class. The resulting XML is only
            // printed and takes no part in the call.
            MarshallerHelper helper = new MarshallerHelper(request.getClass(), request.getClass());
            String logging = helper.toString(request);
            Console.WriteLine("logging jaxb ojbect : " + logging);


            WsConsentService wsConsentService = ServiceFactory.getWsConsentService();
            // The token-based service receives the current session's SAML token explicitly next to
            // the request. The response is returned unchecked, leaving assertions to the caller.
            PutPatientConsentResponse putConsentResponse = wsConsentService.putPatientConsent(Session.getInstance().getSession().getSAMLToken(), request);
            return putConsentResponse;
        }

        //helper for getting the author
        public AuthorWithPatientAndPersonType getAuthor() {
            AuthorWithPatientAndPersonType author = RequestObjectBuilderFactory.getAuthorBuilder().createAuthor();

            return author;
        }

        //helper for getting the patient
        public PatientIdType getPatient() {
            // Every call performs its own readFromEidCard, so each get, status and create helper
            // reads the patient anew instead of reusing an earlier result.
            PatientIdType patient = RequestObjectBuilderFactory.getPatientInfoBuilder().readFromEidCard();

            return patient;
        }

        //helper for retrieving a consent of the current patient and author
        public GetPatientConsentResponse retrievePatientConsentResponse() {
            List cdconsenttypes = new ArrayList();
            // The selection holds a single CD-CONSENT entry with version "1.0" and the
            // RETROSPECTIVE value. The get, status and create helpers all build this same
            // one-entry list, so they address the same consent type.
            cdconsenttypes.add(CDConsentBuilderUtil.createCDConsent("1.0", CDCONSENTvalues.RETROSPECTIVE));
            SelectGetPatientConsentType selectGetPatientConsentType = RequestObjectBuilderFactory.getConsentBuilder().createSelectGetPatientConsent(getPatient(), cdconsenttypes);

            AuthorWithPatientAndPersonType author = getAuthor();

            GetPatientConsentRequest request = RequestObjectBuilderFactory.getRequestObjectBuilder()
                .createGetRequest(author, selectGetPatientConsentType);

            // The request and the response are each marshalled and printed. The helper is
            // re-created for the response because each instance is bound to one class.
            MarshallerHelper helper = new MarshallerHelper(request.getClass(), request.getClass());
            String logging = helper.toString(request);
            Console.WriteLine("logging jaxb ojbect : " + logging);

            WsConsentService wsConsentService = ServiceFactory.getWsConsentService();
            // Returned without checks; tests inspect the acknowledgement and the consent
            // themselves.
            GetPatientConsentResponse response = wsConsentService.getPatientConsent(Session.getInstance().getSession().getSAMLToken(), request);

            helper = new MarshallerHelper(response.getClass(), response.getClass());
            logging = helper.toString(response);
            Console.WriteLine("logging jaxb ojbect : " + logging);


            return response;
        }

        //helper for retrieving consent status for the current patient and author
        public GetPatientConsentStatusResponse retrievePatientConsentStatusResponse() {
            // Same selection as in retrievePatientConsentResponse, but wrapped in a status
            // request. The tests read GIVEN or REVOKED from the consent in its response.
            List cdconsenttypes = new ArrayList();
            cdconsenttypes.add(CDConsentBuilderUtil.createCDConsent("1.0", CDCONSENTvalues.RETROSPECTIVE));
            SelectGetPatientConsentType selectGetPatientConsentType = RequestObjectBuilderFactory.getConsentBuilder().createSelectGetPatientConsent(getPatient(), cdconsenttypes);

            AuthorWithPatientAndPersonType author = getAuthor();

            GetPatientConsentStatusRequest request = RequestObjectBuilderFactory.getRequestObjectBuilder()
                .createGetStatusRequest(author, selectGetPatientConsentType);

            MarshallerHelper helper = new MarshallerHelper(request.getClass(), request.getClass());
            String logging = helper.toString(request);
            Console.WriteLine("logging jaxb ojbect : " + logging);

            WsConsentService wsConsentService = ServiceFactory.getWsConsentService();
            GetPatientConsentStatusResponse response = wsConsentService.getPatientConsentStatus(Session.getInstance().getSession().getSAMLToken(), request);

            helper = new MarshallerHelper(response.getClass(), response.getClass());
            logging = helper.toString(response);
            Console.WriteLine("logging jaxb ojbect : " + logging);
            return response;
        }

        //retrieve a revokePatientConsentResponse
        public RevokePatientConsentResponse revokePatientconsent(ConsentType consentType) {
            // Sets the revoke date on the caller's own object to the current time before the
            // request is built. The passed consent therefore stays changed, and any later put or
            // comparison with it carries that date.
            consentType.setRevokedate(new DateTime());
            AuthorWithPatientAndPersonType author = getAuthor();

            RevokePatientConsentRequest request = RequestObjectBuilderFactory.getRequestObjectBuilder()
                .createRevokeRequest(author, consentType);

            MarshallerHelper helper = new MarshallerHelper(request.getClass(), request.getClass());
            String logging = helper.toString(request);
            Console.WriteLine("logging jaxb ojbect : " + logging);

            WsConsentService wsConsentService = ServiceFactory.getWsConsentService();
            RevokePatientConsentResponse response = wsConsentService.revokePatientConsent(Session.getInstance().getSession().getSAMLToken(), request);

            helper = new MarshallerHelper(response.getClass(), response.getClass());
            logging = helper.toString(response);
            Console.WriteLine("logging jaxb ojbect : " + logging);

            Console.WriteLine("Response: " + response);
            // Prints the acknowledgement's complete flag, then one line per returned error with
            // its URL and description value. An empty error list prints nothing further.
            Console.WriteLine("isComplete =" + response.getAcknowledge().isIscomplete());

            // The error list is an untyped Java list, so each item comes back as object and is
            // cast to ErrorType.
            List errors = response.getAcknowledge().getErrors();
            for (int i = 0; i < errors.size(); i++) {
                ErrorType errorType = (ErrorType)errors.get(i);
                Console.WriteLine("URL : " + errorType.getUrl() + " errorMessage : " + errorType.getDescription().getValue());
            }

            return response;
        }

        //create a new consent for the current author and patient
        public ConsentType createNewConsentTypeForCurrentPatientAndAuthor() {
            List cdconsents = new ArrayList();
            cdconsents.add(CDConsentBuilderUtil.createCDConsent("1.0", CDCONSENTvalues.RETROSPECTIVE));
            // Combines an eID-read patient, the one RETROSPECTIVE code, the current time and a new
            // author into a consent. The patient and author here are built separately from those
            // the put helper builds.
            ConsentType consentType = RequestObjectBuilderFactory.getConsentBuilder().createNewConsent(getPatient(), cdconsents, new DateTime(), getAuthor());
            return consentType;
        }

        
         //helper for putting the patient consent. does not revoke a present consent
        //also loads all the other information necessary: the author and the patient
        public PutPatientConsentResponse putConsentForCurrentPatientWithSessionService(ConsentType consentType) {
            PutPatientConsentRequest request = RequestObjectBuilderFactory.getRequestObjectBuilder()
                .createPutRequest(getAuthor(), consentType);


            MarshallerHelper helper = new MarshallerHelper(request.getClass(), request.getClass());
            String logging = helper.toString(request);
            Console.WriteLine("logging jaxb ojbect : " + logging);


            // Unlike the token-based helpers, this service is called with the request alone; no
            // SAML token is passed here.
            session.WsConsentService wsConsentService = WsConsentSessionServiceFactory.getWsConsentService();
            PutPatientConsentResponse putConsentResponse = wsConsentService.putPatientConsent(request);
            return putConsentResponse;
        }
        

        //helper for retrieving a consent of the current patient and author
        public GetPatientConsentResponse retrievePatientConsentResponseWithSessionService() {
            List cdconsenttypes = new ArrayList();
            cdconsenttypes.add(CDConsentBuilderUtil.createCDConsent("1.0", CDCONSENTvalues.RETROSPECTIVE));
            SelectGetPatientConsentType selectGetPatientConsentType = RequestObjectBuilderFactory.getConsentBuilder().createSelectGetPatientConsent(getPatient(), cdconsenttypes);
            AuthorWithPatientAndPersonType author = getAuthor();

            GetPatientConsentRequest request = RequestObjectBuilderFactory.getRequestObjectBuilder().createGetRequest(author, selectGetPatientConsentType);

            MarshallerHelper helper = new MarshallerHelper(request.getClass(), request.getClass());
            String logging = helper.toString(request);
            Console.WriteLine("logging jaxb ojbect : " + logging);

            session.WsConsentService wsConsentService = WsConsentSessionServiceFactory.getWsConsentService();
            GetPatientConsentResponse response = wsConsentService.getPatientConsent(request);

            helper = new MarshallerHelper(response.getClass(), response.getClass());
            logging = helper.toString(response);
            Console.WriteLine("logging jaxb ojbect : " + logging);


            return response;
        }

        //helper for retrieving consent status for the current patient and author
        public GetPatientConsentStatusResponse retrievePatientConsentStatusResponseWithSessionService() {
            List cdconsenttypes = new ArrayList();
            cdconsenttypes.add(CDConsentBuilderUtil.createCDConsent("1.0", CDCONSENTvalues.RETROSPECTIVE));
            SelectGetPatientConsentType selectGetPatientConsentType = RequestObjectBuilderFactory.getConsentBuilder().createSelectGetPatientConsent(getPatient(), cdconsenttypes);

            AuthorWithPatientAndPersonType author = getAuthor();

            GetPatientConsentStatusRequest request = RequestObjectBuilderFactory.getRequestObjectBuilder()
                .createGetStatusRequest(author, selectGetPatientConsentType);

            MarshallerHelper helper = new MarshallerHelper(request.getClass(), request.getClass());
            String logging = helper.toString(request);
            Console.WriteLine("logging jaxb ojbect : " + logging);

            session.WsConsentService wsConsentService = WsConsentSessionServiceFactory.getWsConsentService();
            GetPatientConsentStatusResponse response = wsConsentService.getPatientConsentStatus(request);

            helper = new MarshallerHelper(response.getClass(), response.getClass());
            logging = helper.toString(response);
            Console.WriteLine("logging jaxb ojbect : " + logging);
            return response;
        }

        //retrieve a revokePatientConsentResponse
        public RevokePatientConsentResponse revokePatientconsentWithSessionService(ConsentType consentType) {
            consentType.setRevokedate(new DateTime());
            AuthorWithPatientAndPersonType author = getAuthor();

            RevokePatientConsentRequest request = RequestObjectBuilderFactory.getRequestObjectBuilder()
                .createRevokeRequest(author, consentType);
            MarshallerHelper helper = new MarshallerHelper(request.getClass(), request.getClass());
            String logging = helper.toString(request);
            Console.WriteLine("logging jaxb ojbect : " + logging);

           session.WsConsentService wsConsentService = WsConsentSessionServiceFactory.getWsConsentService();
            // Same revoke flow as revokePatientconsent, including stamping the revoke date on the
            // caller's object, but sent through the session service.
            RevokePatientConsentResponse response = wsConsentService.revokePatientConsent(request);

            helper = new MarshallerHelper(response.getClass(), response.getClass());
            logging = helper.toString(response);
            Console.WriteLine("logging jaxb ojbect : " + logging);

            Console.WriteLine("Response: " + response);

            Console.WriteLine("isComplete =" + response.getAcknowledge().isIscomplete());

            List errors = response.getAcknowledge().getErrors();
            for (int i = 0; i < errors.size(); i++) {
                ErrorType errorType = (ErrorType)errors.get(i);
                Console.WriteLine("URL : " + errorType.getUrl() + " errorMessage : " + errorType.getDescription().getValue());
            }

            return response;
        }

        //use junits for checking the result of several services
        public void checkIfSuccesFull(RevokePatientConsentResponse revokePatientconsentResponse) {
            // Passes only when the response and its acknowledgement exist, the acknowledgement is
            // complete and the error list is empty. The first assert that fails stops the test.
            Assert.IsNotNull(revokePatientconsentResponse);
            Assert.IsNotNull(revokePatientconsentResponse.getAcknowledge());
            Assert.IsTrue(revokePatientconsentResponse.getAcknowledge().isIscomplete());
            Assert.IsTrue(revokePatientconsentResponse.getAcknowledge().getErrors().size() == 0);
            Console.WriteLine("checkIfSuccesFull : revokePatientResponse indicates success");
        }

        public void checkIfEqual(ConsentType expected, ConsentType actual) {
            // Both consents are stripped in place, so after the call the caller's objects have
            // lost their patient names and the INSS ids of their author parties.
            stripConsentType(expected);
            stripConsentType(actual);
            // Each consent is serialised to bytes and decoded as UTF-8, so the two XML strings can
            // go through assertSimilar.
            String expectedUTF8 = Encoding.UTF8.GetString(ConnectorXmlUtils.toByteArray(expected));
            String actualUTF8 = Encoding.UTF8.GetString(ConnectorXmlUtils.toByteArray(actual));
            XmlAsserter.assertSimilar(expectedUTF8, actualUTF8);
        }

        //patient fname/lname bug, authorhcparty inss
        private void stripConsentType(ConsentType content) {
            // Clearing the first and family names keeps them out of the comparison.
            content.getPatient().setFirstname(null);
            content.getPatient().setFamilyname(null);
            for (int i = 0; i < content.getAuthor().getHcparties().size(); i++) {
                HcpartyType hcPartyType = (HcpartyType)content.getAuthor().getHcparties().get(i);
                // Ids to keep are collected in a new list and written back with clear and addAll,
                // which avoids index shifts from removing items inside the loop. For example, ids
                // [INSS id, other id] become [other id]. A party whose only id is INSS ends with
                // an empty list.
                List idsWithNoINSS = new ArrayList();
                for (int k = 0; k < hcPartyType.getIds().size(); k++) {
                    IDHCPARTY idHCPARTY = (IDHCPARTY)hcPartyType.getIds().get(k);
                    if (idHCPARTY.getS() != IDHCPARTYschemes.INSS) {
                        idsWithNoINSS.add(idHCPARTY);
                    }
                }
                hcPartyType.getIds().clear();
                hcPartyType.getIds().addAll(idsWithNoINSS);
            }
        }

        /// <summary>
        /// Same four checks as checkIfSuccesFull, applied to a put response.
        /// </summary>
        public void checkIfSuccessFull(PutPatientConsentResponse putConsentResponse) {
            Assert.IsNotNull(putConsentResponse);
            Assert.IsNotNull(putConsentResponse.getAcknowledge());
            Assert.IsTrue(putConsentResponse.getAcknowledge().isIscomplete());
            Assert.IsTrue(putConsentResponse.getAcknowledge().getErrors().size() == 0);
            Console.WriteLine("checkIfSuccessFull : putConsentResponse was successFull");
        }

        public void cleanConsents() {
            //in case there is still a consent on the server : revoke it
            GetPatientConsentResponse existingContent = retrievePatientConsentResponse();
            // Revokes only when the get response carries a consent. revokePatientconsent then
            // stamps the current revoke date on that retrieved consent before sending it back.
            if (existingContent.getConsent() != null) {
                Console.WriteLine("cleanConsents : revoking existing consent");
                revokePatientconsent(existingContent.getConsent());
            }
        }
    }
}
