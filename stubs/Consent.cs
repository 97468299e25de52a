// Stand-in for the consent business connector (request builders, direct and session services) and the eHealth consent hub it calls.
using System.Collections.Generic;
using System.Xml;
using be.ehealth.technicalconnector.beid.domain;
using be.ehealth.technicalconnector.config;
using be.ehealth.technicalconnector.exception;
using be.ehealth.technicalconnector.service.sts.security;
using be.ehealth.technicalconnector.utils;
using be.fgov.ehealth.hubservices.core.v2;
using be.fgov.ehealth.standards.kmehr.cd.v1;
using be.fgov.ehealth.standards.kmehr.id.v1;
using be.fgov.ehealth.standards.kmehr.schema.v1;

namespace be.ehealth.business.kmehrcommons
{
    public static class CDConsentBuilderUtil
    {
        public static CDCONSENT createCDConsent(string version, CDCONSENTvalues value) => new CDCONSENT { SV = version, value = value };
    }
}

namespace be.ehealth.businessconnector.wsconsent.builders
{
    public static class RequestObjectBuilderFactory
    {
        public static RequestObjectBuilder getRequestObjectBuilder() => new RequestObjectBuilder();
        public static AuthorBuilder getAuthorBuilder() => new AuthorBuilder();
        public static PatientInfoBuilder getPatientInfoBuilder() => new PatientInfoBuilder();
        public static ConsentBuilder getConsentBuilder() => new ConsentBuilder();
    }

    public class RequestObjectBuilder
    {
        public PutPatientConsentRequest createPutRequest(AuthorWithPatientAndPersonType author, ConsentType consent) => new PutPatientConsentRequest { author = author, consent = consent };
        public RevokePatientConsentRequest createRevokeRequest(AuthorWithPatientAndPersonType author, ConsentType consent) => new RevokePatientConsentRequest { author = author, consent = consent };
        public GetPatientConsentRequest createGetRequest(AuthorWithPatientAndPersonType author, SelectGetPatientConsentType select) => new GetPatientConsentRequest { author = author, select = select };
        public GetPatientConsentStatusRequest createGetStatusRequest(AuthorWithPatientAndPersonType author, SelectGetPatientConsentType select) => new GetPatientConsentStatusRequest { author = author, select = select };
    }

    public class AuthorBuilder
    {
        /// <summary>
        /// The session's care provider, from the configuration: SSIN test.INSS, NIHII consent.author.nihii,
        /// names consent.author.firstname/familyname and profession consent.author.profession.
        /// </summary>
        public AuthorWithPatientAndPersonType createAuthor()
        {
            Configuration config = ConfigFactory.getConfigValidator().getConfig();
            HcpartyType hcparty = new HcpartyType { firstname = config.getProperty("consent.author.firstname"), familyname = config.getProperty("consent.author.familyname") };
            hcparty.ids.add(new IDHCPARTY { S = IDHCPARTYschemes.ID_HCPARTY, SV = "1.0", value = config.getProperty("consent.author.nihii") });
            hcparty.ids.add(new IDHCPARTY { S = IDHCPARTYschemes.INSS, SV = "1.0", value = config.getProperty("test.INSS") });
            hcparty.cds.add(new CDHCPARTY { SV = "1.0", value = config.getProperty("consent.author.profession") });
            AuthorWithPatientAndPersonType author = new AuthorWithPatientAndPersonType();
            author.hcparties.add(hcparty);
            return author;
        }
    }

    public class PatientInfoBuilder
    {
        /// <summary>The holder of the card in the eID reader, with the national number as INSS.</summary>
        public PatientIdType readFromEidCard()
        {
            Identity identity = technicalconnector.beid.BeIDFactory.getBeIDInfo("wsconsent", true).getIdentity();
            PatientIdType patient = new PatientIdType { firstname = identity.getFirstName(), familyname = identity.getName() };
            patient.ids.add(new IDPATIENT { S = IDPATIENTschemes.INSS, SV = "1.0", value = identity.getNationalNumber() });
            return patient;
        }
    }

    public class ConsentBuilder
    {
        public SelectGetPatientConsentType createSelectGetPatientConsent(PatientIdType patient, java.util.List consentTypes)
        {
            SelectGetPatientConsentType select = new SelectGetPatientConsentType { patient = patient };
            select.cds.addAll(consentTypes);
            return select;
        }

        public ConsentType createNewConsent(PatientIdType patient, java.util.List consentTypes, org.joda.time.DateTime signdate, AuthorWithPatientAndPersonType author)
        {
            ConsentType consent = new ConsentType { patient = patient, signdate = ConsentType.time(signdate), author = author };
            consent.cds.addAll(consentTypes);
            return consent;
        }
    }
}

namespace be.ehealth.businessconnector.wsconsent.service
{
    public static class ServiceFactory
    {
        private static readonly WsConsentService service = new WsConsentService();
        public static WsConsentService getWsConsentService() => service;
    }

    /// <summary>
    /// Calls the consent hub with the caller's SAML token. The hub keeps each patient's consent (by INSS) with its status
    /// for the life of the process; requests and answers cross as XML, so neither side shares objects with the other.
    /// </summary>
    public class WsConsentService
    {
        /// <summary>
        /// The hub runs in process: consents live in this dictionary, one per patient INSS, until
        /// the process ends, and nothing goes over the network to the eHealth consent hub as in the
        /// connector's service. A second put for the same INSS replaces the earlier entry, whether
        /// it was given or revoked.
        /// </summary>
        private readonly Dictionary<string, ConsentWithStatusType> consents = new Dictionary<string, ConsentWithStatusType>();

        public PutPatientConsentResponse putPatientConsent(SAMLToken token, PutPatientConsentRequest request)
        {
            PutPatientConsentResponse response = answer<PutPatientConsentResponse>(token, request);
            request = wire(request);
            ConsentType c = request.consent;
            consents[inss(c.patient)] = new ConsentWithStatusType { patient = c.patient, cds = c.cds, signdate = c.signdate, author = c.author, status = StatusType.GIVEN };
            return wire(response);
        }

        public GetPatientConsentResponse getPatientConsent(SAMLToken token, GetPatientConsentRequest request)
        {
            GetPatientConsentResponse response = answer<GetPatientConsentResponse>(token, request);
            request = wire(request);
            if (consents.TryGetValue(inss(request.select.patient), out ConsentWithStatusType consent) && consent.status == StatusType.GIVEN) response.consent = consent;
            return wire(response);
        }

        public GetPatientConsentStatusResponse getPatientConsentStatus(SAMLToken token, GetPatientConsentStatusRequest request)
        {
            GetPatientConsentStatusResponse response = answer<GetPatientConsentStatusResponse>(token, request);
            request = wire(request);
            consents.TryGetValue(inss(request.select.patient), out response.consent);
            return wire(response);
        }

        /// <summary>Revokes the patient's given consent; without one the acknowledge is incomplete and carries an error.</summary>
        public RevokePatientConsentResponse revokePatientConsent(SAMLToken token, RevokePatientConsentRequest request)
        {
            RevokePatientConsentResponse response = answer<RevokePatientConsentResponse>(token, request);
            request = wire(request);
            string patient = inss(request.consent.patient);
            if (consents.TryGetValue(patient, out ConsentWithStatusType consent) && consent.status == StatusType.GIVEN)
            {
                consent.status = StatusType.REVOKED;
                consent.revokedate = request.consent.revokedate;
                consent.revokedateSpecified = request.consent.revokedateSpecified;
            }
            else
            {
                response.acknowledge.iscomplete = false;
                response.acknowledge.errors.add(new ErrorType { url = "RevokePatientConsentRequest/consent/patient", description = new TextType { value = "No given consent for patient " + patient } });
            }
            return wire(response);
        }

        /// <summary>Receives the request and starts its answer: the request echoed and a complete acknowledge.</summary>
        private static T answer<T>(SAMLToken token, object request) where T : ConsentResponseType, new()
        {
            // The token is only checked for null; its content is never validated or sent anywhere.
            if (token == null) throw new TechnicalConnectorException("The consent hub needs the caller's SAML token");
            XmlDocument echo = new XmlDocument();
            echo.Load(new System.IO.MemoryStream(ConnectorXmlUtils.toByteArray(request)));
            return new T { response = new ResponseType { request = echo.DocumentElement }, acknowledge = new AcknowledgeType { iscomplete = true } };
        }

        private static string inss(PatientIdType patient)
        {
            // The first INSS id of the patient keys the store, so a patient named only by an
            // EID-CARDNO id is rejected.
            for (int i = 0; patient != null && i < patient.ids.size(); i++)
                if (((IDPATIENT)patient.ids.get(i)).S == IDPATIENTschemes.INSS) return ((IDPATIENT)patient.ids.get(i)).value;
            throw new TechnicalConnectorException("The consent request names no patient INSS");
        }

        /// <summary>
        /// The round trip through XML gives the caller and the store separate copies, so later
        /// changes to a request or response object do not reach a stored consent.
        /// </summary>
        private static T wire<T>(T obj) => (T)ConnectorXmlUtils.toObject(ConnectorXmlUtils.toByteArray(obj), obj.GetType());
    }
}

namespace be.ehealth.businessconnector.wsconsent.session
{
    public static class WsConsentSessionServiceFactory
    {
        private static readonly WsConsentService service = new WsConsentService();
        public static WsConsentService getWsConsentService() => service;
    }

    /// <summary>The consent service that calls the hub with the SAML token of the open session.</summary>
    public class WsConsentService
    {
        public PutPatientConsentResponse putPatientConsent(PutPatientConsentRequest request) => hub().putPatientConsent(token(), request);
        public GetPatientConsentResponse getPatientConsent(GetPatientConsentRequest request) => hub().getPatientConsent(token(), request);
        public GetPatientConsentStatusResponse getPatientConsentStatus(GetPatientConsentStatusRequest request) => hub().getPatientConsentStatus(token(), request);
        public RevokePatientConsentResponse revokePatientConsent(RevokePatientConsentRequest request) => hub().revokePatientConsent(token(), request);

        /// <summary>
        /// The session service reuses the single hub of ServiceFactory, so consents stored through
        /// either service are seen by the other.
        /// </summary>
        private static service.WsConsentService hub() => service.ServiceFactory.getWsConsentService();

        private static SAMLToken token()
        {
            technicalconnector.session.SessionItem session = technicalconnector.session.Session.getInstance().getSession();
            if (session == null) throw new TechnicalConnectorException("No session is open");
            return session.getSAMLToken();
        }
    }
}
