// Stand-in for the generated XML types of the hub services (core v2) and of kmehr (schema, id, cd v1) that the consent messages use.
using System;
using System.Xml;
using System.Xml.Serialization;
using be.fgov.ehealth.standards.kmehr.cd.v1;
using be.fgov.ehealth.standards.kmehr.id.v1;
using be.fgov.ehealth.standards.kmehr.schema.v1;

namespace be.fgov.ehealth.hubservices.core.v2
{
    internal static class Ns
    {
        internal const string HUB = "http://www.ehealth.fgov.be/hubservices/core/v2", KMEHR = "http://www.ehealth.fgov.be/standards/kmehr/schema/v1",
                              ID = "http://www.ehealth.fgov.be/standards/kmehr/id/v1", CD = "http://www.ehealth.fgov.be/standards/kmehr/cd/v1";
    }

    public enum StatusType { GIVEN, REVOKED }

    [XmlType(Namespace = Ns.HUB)]
    public class PatientIdType
    {
        [XmlElement("id", typeof(IDPATIENT))] public java.util.ArrayList ids = new java.util.ArrayList(); public java.util.List getIds() => ids;
        public string firstname; public void setFirstname(string value) => firstname = value;
        public string familyname; public void setFamilyname(string value) => familyname = value;
        public string name; public void setName(string value) => name = value;
    }

    [XmlType(Namespace = Ns.HUB)]
    public class AuthorWithPatientAndPersonType
    {
        [XmlElement("hcparty", typeof(HcpartyType))] public java.util.ArrayList hcparties = new java.util.ArrayList(); public java.util.List getHcparties() => hcparties;
    }

    [XmlType(Namespace = Ns.HUB)]
    [XmlInclude(typeof(ConsentWithStatusType))]
    public class ConsentType
    {
        public PatientIdType patient; public PatientIdType getPatient() => patient;
        [XmlElement("cd", typeof(CDCONSENT))] public java.util.ArrayList cds = new java.util.ArrayList();
        public DateTime signdate;
        public DateTime revokedate; [XmlIgnore] public bool revokedateSpecified;
        public void setRevokedate(org.joda.time.DateTime value) { revokedateSpecified = value != null; if (value != null) revokedate = time(value); }
        public AuthorWithPatientAndPersonType author; public AuthorWithPatientAndPersonType getAuthor() => author;

        /// <summary>
        /// Dates are held as .NET local DateTime values built from the joda millisecond count,
        /// unlike the connector's generated types, which carry joda DateTime, so the original time
        /// zone is not kept.
        /// </summary>
        internal static DateTime time(org.joda.time.DateTime value) => DateTimeOffset.FromUnixTimeMilliseconds(value.getMillis()).LocalDateTime;
    }

    [XmlType(Namespace = Ns.HUB)]
    public class ConsentWithStatusType : ConsentType
    {
        public StatusType status; public StatusType getStatus() => status;
    }

    [XmlType(Namespace = Ns.HUB)]
    public class SelectGetPatientConsentType
    {
        public PatientIdType patient;
        [XmlElement("cd", typeof(CDCONSENT))] public java.util.ArrayList cds = new java.util.ArrayList();
    }

    /// <summary>A consent request: the author, and the consent or the select of the operation.</summary>
    [XmlType(Namespace = Ns.HUB)]
    public abstract class RequestType
    {
        public AuthorWithPatientAndPersonType author;
    }

    [XmlRoot(Namespace = Ns.HUB)] public class PutPatientConsentRequest : RequestType { public ConsentType consent; }
    [XmlRoot(Namespace = Ns.HUB)] public class RevokePatientConsentRequest : RequestType { public ConsentType consent; }
    [XmlRoot(Namespace = Ns.HUB)] public class GetPatientConsentRequest : RequestType { public SelectGetPatientConsentType select; }
    [XmlRoot(Namespace = Ns.HUB)] public class GetPatientConsentStatusRequest : RequestType { public SelectGetPatientConsentType select; }

    /// <summary>The hub's echo of the request it answers.</summary>
    [XmlType(Namespace = Ns.HUB)]
    public class ResponseType
    {
        [XmlAnyElement] public XmlElement request;
    }

    [XmlType(Namespace = Ns.HUB)]
    public class AcknowledgeType
    {
        public bool iscomplete; public bool isIscomplete() => iscomplete;
        [XmlElement("error", typeof(ErrorType))] public java.util.ArrayList errors = new java.util.ArrayList(); public java.util.List getErrors() => errors;
    }

    [XmlType(Namespace = Ns.HUB)]
    public abstract class ConsentResponseType
    {
        public ResponseType response; public ResponseType getResponse() => response;
        public AcknowledgeType acknowledge; public AcknowledgeType getAcknowledge() => acknowledge;
    }

    [XmlRoot(Namespace = Ns.HUB)] public class PutPatientConsentResponse : ConsentResponseType { }
    [XmlRoot(Namespace = Ns.HUB)] public class RevokePatientConsentResponse : ConsentResponseType { }
    [XmlRoot(Namespace = Ns.HUB)] public class GetPatientConsentResponse : ConsentResponseType { public ConsentType consent; public ConsentType getConsent() => consent; }
    [XmlRoot(Namespace = Ns.HUB)] public class GetPatientConsentStatusResponse : ConsentResponseType { public ConsentWithStatusType consent; public ConsentWithStatusType getConsent() => consent; }
}

namespace be.fgov.ehealth.standards.kmehr.schema.v1
{
    [XmlType(Namespace = hubservices.core.v2.Ns.KMEHR)]
    public class HcpartyType
    {
        [XmlElement("id", typeof(IDHCPARTY))] public java.util.ArrayList ids = new java.util.ArrayList(); public java.util.List getIds() => ids;
        [XmlElement("cd", typeof(CDHCPARTY))] public java.util.ArrayList cds = new java.util.ArrayList();
        public string firstname;
        public string familyname;
    }

    [XmlType(Namespace = hubservices.core.v2.Ns.KMEHR)]
    public class TextType
    {
        [XmlText] public string value; public string getValue() => value;
    }

    [XmlType(Namespace = hubservices.core.v2.Ns.KMEHR)]
    public class ErrorType
    {
        public TextType description; public TextType getDescription() => description;
        public string url; public string getUrl() => url;
    }
}

namespace be.fgov.ehealth.standards.kmehr.id.v1
{
    public enum IDHCPARTYschemes { INSS, [XmlEnum("ID-HCPARTY")] ID_HCPARTY }
    /// <summary>
    /// This stub defines only two ID-PATIENT schemes, where kmehr defines more, so any other scheme
    /// cannot be represented here.
    /// </summary>
    public enum IDPATIENTschemes { INSS, [XmlEnum("EID-CARDNO")] EID_CARDNO }

    [XmlType(Namespace = hubservices.core.v2.Ns.ID)]
    public class IDHCPARTY
    {
        [XmlAttribute] public IDHCPARTYschemes S; public IDHCPARTYschemes getS() => S;
        [XmlAttribute] public string SV;
        [XmlText] public string value;
    }

    [XmlType(Namespace = hubservices.core.v2.Ns.ID)]
    public class IDPATIENT
    {
        [XmlAttribute] public IDPATIENTschemes S; public void setS(IDPATIENTschemes value) => S = value;
        [XmlAttribute] public string SV; public void setSV(string value) => SV = value;
        [XmlText] public string value; public void setValue(string value) => this.value = value;
    }

    public class ObjectFactory
    {
        public IDPATIENT createIDPATIENT() => new IDPATIENT();
    }
}

namespace be.fgov.ehealth.standards.kmehr.cd.v1
{
    public enum CDCONSENTvalues { [XmlEnum("retrospective")] RETROSPECTIVE }

    [XmlType(Namespace = hubservices.core.v2.Ns.CD)]
    public class CDCONSENT
    {
        [XmlAttribute] public string S = "CD-CONSENT";
        [XmlAttribute] public string SV;
        [XmlText] public CDCONSENTvalues value;
    }

    [XmlType(Namespace = hubservices.core.v2.Ns.CD)]
    public class CDHCPARTY
    {
        [XmlAttribute] public string S = "CD-HCPARTY";
        [XmlAttribute] public string SV;
        [XmlText] public string value;
    }
}
