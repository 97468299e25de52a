/*
 * Integration tests that start a single sign-on through the SSO service for the SAML2 artifact and
 * SAML2 POST profiles, each with and without a relay state. A test passes whenever signin returns
 * without throwing, since no result is checked.
 */
using be.ehealth.technicalconnector.enumeration;
using be.ehealth.technicalconnector.session;
using NUnit.Framework;

namespace be.ehealth.technicalconnector.service.sso
{
    [TestFixture]
    public class SingleSignOnServiceIntegrationTest : AbstractServiceIntegrationTest
    {
        #region TESTS
        [Test]
		public void withSAML2Artifact()
        {
            ServiceFactory.getSingleSignOnService().signin(SsoProfile.SAML2_ARTIFACT, relayState);
        }

        [Test]
		public void withSAML2ArtifactWithoutRelayState()
        {
            ServiceFactory.getSingleSignOnService().signin(SsoProfile.SAML2_ARTIFACT);
        }

        [Test]
		public void withSAML2POST()
        {
            ServiceFactory.getSingleSignOnService().signin(SsoProfile.SAML2_POST, relayState);
        }

        [Test]
		public void withSAML2POSTWithoutRelayState()
        {
            ServiceFactory.getSingleSignOnService().signin(SsoProfile.SAML2_POST);
        }
        #endregion

        #region FIELDS
        /// <summary>
        /// Shared relay state, passed only to the two signin overloads that accept one.
        /// </summary>
        private static string relayState = "https://wwwintr2.ehealth.fgov.be/testsso";
        #endregion
    }
}
