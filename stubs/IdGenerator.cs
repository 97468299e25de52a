// Stand-in for the connector's id generator: a fresh unique id for each request.
using System;

namespace be.ehealth.technicalconnector.idgenerator
{
    public static class IdGeneratorFactory
    {
        public static IdGenerator getIdGenerator() => new IdGenerator();
    }

    public class IdGenerator
    {
        public string generateId() => "_" + Guid.NewGuid().ToString("N");
    }
}
