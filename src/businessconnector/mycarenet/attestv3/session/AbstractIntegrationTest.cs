using javax.xml.ws.soap;
using NUnit.Framework;

namespace be.ehealth.businessconnector.mycarenet.attestv3.session
{
    public abstract partial class AbstractIntegrationTest
    {
        /// <summary>Fails unless the SOAP fault has this fault code and message.</summary>
        protected static void checkSOAPFault(SOAPFaultException ex, string faultCode, string message)
        {
            Assert.AreEqual(faultCode, ex.getFault().getFaultCode(), "SOAP fault code");
            Assert.AreEqual(message, ex.getFault().getFaultString(), "SOAP fault message");
        }
    }
}
