// Stand-in for the org.* library types (W3C DOM, Joda-Time) that the Java-to-.NET bridge exposes.
using System;
using System.Xml;

namespace org.w3c.dom
{
    public class Element
    {
        internal readonly XmlElement element;
        internal Element(XmlElement element) { this.element = element; }
        public override string ToString() => element.OuterXml;
    }
}

namespace org.joda.time
{
    public class DateTime
    {
        private readonly long millis;
        public DateTime() : this(DateTimeOffset.Now.ToUnixTimeMilliseconds()) { }
        public DateTime(long millis) { this.millis = millis; }
        public DateTime plusMinutes(int minutes) => new DateTime(millis + minutes * 60000L);
        public long getMillis() => millis;
    }
}
