// Stand-in for the eHealth ETK depot: it finds the encryption tokens of its certificates in etk/ (a plain stand-in, no network).
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using be.ehealth.technicalconnector.exception;
using be.ehealth.technicalconnector.service.etee.domain;
using be.ehealth.technicalconnector.utils;

namespace be.ehealth.technicalconnector.utils
{
    /// <summary>A kind of identifier, named as the depot's certificates name it (the part before '=' in their CN).</summary>
    public class IdentifierType
    {
        public static readonly IdentifierType CBE = new IdentifierType("CBE"), SSIN = new IdentifierType("SSIN");
        internal readonly string name;
        private IdentifierType(string name) { this.name = name; }

        /// <summary>Finds the type by its name; the stand-in knows one naming, so subType and source choose nothing.</summary>
        public static IdentifierType lookup(string type, string subType, int source) =>
            type == CBE.name ? CBE : type == SSIN.name ? SSIN : throw new TechnicalConnectorException("Unknown identifier type " + type);
    }
}

namespace be.fgov.ehealth.etee.crypto.encrypt
{
    public class EncryptionToken
    {
        private readonly byte[] encoded;
        internal EncryptionToken(byte[] encoded) { this.encoded = encoded; }
        public byte[] getEncoded() => encoded;
    }
}

namespace be.ehealth.technicalconnector.service.etee.domain
{
    /// <summary>A party's ETK: its certificate, whose DER bytes are the encoded token that messages are sealed for.</summary>
    public class EncryptionToken
    {
        internal readonly X509Certificate2 cert;
        internal EncryptionToken(X509Certificate2 cert) { this.cert = cert; }
        public java.security.cert.X509Certificate getAuthenticationCertificate() => new java.security.cert.X509Certificate(cert);
        public be.fgov.ehealth.etee.crypto.encrypt.EncryptionToken getEtk() => new be.fgov.ehealth.etee.crypto.encrypt.EncryptionToken(cert.RawData);
    }
}

namespace be.ehealth.technicalconnector.service.keydepot
{
    public static class KeyDepotManagerFactory
    {
        private static readonly KeyDepotManager manager = new KeyDepotManager();
        public static KeyDepotManager getKeyDepotManager() => manager;
    }

    /// <summary>
    /// The depot holds one token per certificate in etk/. A certificate's CN is "TYPE=value" or "TYPE=value, application";
    /// a null application matches every token of the identifier, any other (empty too) only an equal one.
    /// </summary>
    public class KeyDepotManager
    {
        private const string FOLDER = "etk";

        public EncryptionToken getETK(IdentifierType type, java.lang.Long value, string application)
        {
            java.util.Set tokens = getETKs(type, value, application);
            if (tokens.size() > 1) throw new TechnicalConnectorException("More than one ETK for " + type.name + "=" + value + ", application " + application);
            return (EncryptionToken)tokens.iterator().next();
        }

        public java.util.Set getETKs(IdentifierType type, java.lang.Long value, string application)
        {
            java.util.HashSet tokens = new java.util.HashSet();
            foreach (string file in Directory.GetFiles(FOLDER, "*.der"))
            {
                X509Certificate2 cert = X509CertificateLoader.LoadCertificateFromFile(file);
                string[] cn = cert.GetNameInfo(X509NameType.SimpleName, false).Split(',', 2, StringSplitOptions.TrimEntries);
                string[] id = cn[0].Split('=', 2);
                if (id.Length == 2 && id[0] == type.name && long.TryParse(id[1], out long number) && number == value.longValue()
                    && (application == null || application == (cn.Length > 1 ? cn[1] : "")))
                    tokens.add(new EncryptionToken(cert));
            }
            if (tokens.size() == 0) throw new TechnicalConnectorException("No ETK for " + type.name + "=" + value + ", application " + application);
            return tokens;
        }
    }
}
