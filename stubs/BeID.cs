// Stand-in for the eID card reader (a plain stand-in for the device): it reads the simulated card in eid/card.pem.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using be.ehealth.technicalconnector.beid.domain;
using be.ehealth.technicalconnector.exception;
using be.ehealth.technicalconnector.service.sts.security;

namespace be.ehealth.technicalconnector.beid
{
    public static class BeIDFactory
    {
        /// <summary>
        /// The connector reads the card through a card reader, but this stub reads eid/card.pem
        /// instead. It ignores scope and useCache and takes the identity from the Authentication
        /// certificate's subject, so only the national number, first name and name are filled.
        /// </summary>
        public static BeIDInfo getBeIDInfo(string scope, bool useCache) => new BeIDInfo(new Identity(EidCard.read("Authentication").SubjectName));
    }

    /// <summary>The inserted card: a certificate and its key for each of the card's two keys, the holder named in each subject.</summary>
    internal static class EidCard
    {
        private const string CARD = "eid/card.pem";

        internal static X509Certificate2 read(string keyName)
        {
            if (!File.Exists(CARD)) throw new TechnicalConnectorException("No eID card in the reader");
            List<string> blocks = new List<string>();
            string text = File.ReadAllText(CARD);
            for (ReadOnlySpan<char> rest = text; PemEncoding.TryFind(rest, out PemFields fields); rest = rest[fields.Location.End..])
                blocks.Add(rest[fields.Location].ToString());
            for (int i = 0; i + 1 < blocks.Count; i += 2)
            {
                X509Certificate2 cert = X509Certificate2.CreateFromPem(blocks[i], blocks[i + 1]);
                if (cert.GetNameInfo(X509NameType.SimpleName, false).EndsWith("(" + keyName + ")")) return cert;
            }
            throw new TechnicalConnectorException("The eID card has no " + keyName + " key");
        }
    }
}

namespace be.ehealth.technicalconnector.beid.domain
{
    public class BeIDInfo
    {
        private readonly Identity identity;
        internal BeIDInfo(Identity identity) { this.identity = identity; }
        public Identity getIdentity() => identity;
    }

    public class Identity
    {
        private readonly string nationalNumber, firstName, name;

        internal Identity(X500DistinguishedName subject)
        {
            foreach (X500RelativeDistinguishedName rdn in subject.EnumerateRelativeDistinguishedNames())
            {
                string value = rdn.GetSingleElementValue();
                switch (rdn.GetSingleElementType().Value)
                {
                    case "2.5.4.5": nationalNumber = value; break;
                    case "2.5.4.42": firstName = value; break;
                    case "2.5.4.4": name = value; break;
                }
            }
        }

        public string getNationalNumber() => nationalNumber;
        public string getFirstName() => firstName;
        public string getName() => name;
    }
}

namespace be.ehealth.technicalconnector.service.sts.security.impl
{
    public class BeIDCredential : Credential
    {
        private readonly X509Certificate2 cert;
        private BeIDCredential(X509Certificate2 cert) { this.cert = cert; }

        /// <summary>The card's key of that name ("Authentication" or "Signature").</summary>
        public static BeIDCredential getInstance(string scope, string keyName) => new BeIDCredential(beid.EidCard.read(keyName));

        public java.security.cert.X509Certificate getCertificate() => new java.security.cert.X509Certificate(cert);
        public java.security.PrivateKey getPrivateKey() => new java.security.PrivateKey(cert.GetRSAPrivateKey());
    }
}
