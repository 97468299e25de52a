using be.ehealth.technicalconnector.enumeration;
using be.ehealth.technicalconnector.exception;
using be.ehealth.technicalconnector.session;
using NUnit.Framework;

namespace be.ehealth.technicalconnector.service.sso
{
    [TestFixture]
    public class SingleSignOnServiceWithoutSessionTest
    {
        [Test]
        public void signinWithoutSessionFails()
        {
            Session.getInstance().unloadSession();
            Assert.Throws<TechnicalConnectorException>(() => ServiceFactory.getSingleSignOnService().signin(SsoProfile.SAML2_POST));
        }
    }
}
