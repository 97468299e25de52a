using be.ehealth.technicalconnector.session;
using be.fgov.ehealth.technicalconnector.tests.session;
using be.fgov.ehealth.technicalconnector.tests.utils;
using be.fgov.ehealth.technicalconnector.tests.utils.net;
using NUnit.Framework;

namespace be.ehealth.technicalconnector.service
{
    /// <summary>
    /// Base of the service integration tests: opens a session from the technical test properties before the
    /// fixture's tests and ends it after them.
    /// </summary>
    public class AbstractServiceIntegrationTest
    {
        private const string TEST_PROPERTIES = "be.ehealth.technicalconnector.test.properties";

        [OneTimeSetUp]
        public void openSession()
        {
            SessionInitializer.init(TEST_PROPERTIES, SupportedLanguages.NET.getAbbreviation());
        }

        [OneTimeTearDown]
        public void closeSession()
        {
            Session.getInstance().unloadSession();
        }

        public static java.util.Properties getSessionProps()
        {
            return TestPropertiesNetLoader.getProperties(TEST_PROPERTIES, SupportedLanguages.NET.getAbbreviation());
        }
    }
}
