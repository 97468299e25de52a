// Stand-in for the Java runtime types that the Java-to-.NET bridge exposes, written over .NET types.
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace java.lang
{
    public class Class
    {
        internal readonly Type type;
        private Class(Type type) { this.type = type; }
        public static implicit operator Class(Type type) => new Class(type);
    }

    public class String { }

    public class Integer
    {
        private readonly int value;
        /// <summary>
        /// int.Parse accepts surrounding white space and throws FormatException, where Java's
        /// Integer accepts no white space and throws NumberFormatException.
        /// </summary>
        public Integer(string value) { this.value = int.Parse(value); }
        public override string ToString() => value.ToString();
    }

    public class Long
    {
        private readonly long value;
        public Long(long value) { this.value = value; }
        /// <summary>
        /// As with Integer, long.Parse allows surrounding white space and throws FormatException
        /// instead of NumberFormatException.
        /// </summary>
        public static long parseLong(string value) => long.Parse(value);
        public long longValue() => value;
        public override string ToString() => value.ToString();
    }
}

namespace java.math
{
    public class BigInteger
    {
        private readonly System.Numerics.BigInteger value;
        internal BigInteger(System.Numerics.BigInteger value) { this.value = value; }
        public string toString() => value.ToString();
        public override string ToString() => toString();
    }
}

namespace java.time
{
    public class LocalDateTime
    {
        internal readonly System.DateTime value;
        private LocalDateTime(System.DateTime value) { this.value = value; }
        public static LocalDateTime now() => new LocalDateTime(System.DateTime.Now);
    }
}

namespace java.util
{
    public interface List
    {
        bool add(object element);
        bool addAll(List elements);
        object get(int index);
        int size();
        bool isEmpty();
        void clear();
    }

    public class ArrayList : System.Collections.ArrayList, List
    {
        public bool add(object element) { Add(element); return true; }
        public bool addAll(List elements) { for (int i = 0; i < elements.size(); i++) Add(elements.get(i)); return elements.size() > 0; }
        public object get(int index) => this[index];
        public int size() => Count;
        public bool isEmpty() => Count == 0;
        public void clear() => Clear();
    }

    public interface Iterator
    {
        bool hasNext();
        object next();
    }

    public interface Set
    {
        int size();
        Iterator iterator();
    }

    public class HashSet : System.Collections.Generic.HashSet<object>, Set
    {
        public bool add(object element) => Add(element);
        public int size() => Count;
        public Iterator iterator() => new EnumeratorIterator(GetEnumerator());

        private class EnumeratorIterator : Iterator
        {
            private readonly IEnumerator enumerator;
            private bool more;
            internal EnumeratorIterator(IEnumerator enumerator) { this.enumerator = enumerator; more = enumerator.MoveNext(); }
            public bool hasNext() => more;
            public object next() { object current = enumerator.Current; more = enumerator.MoveNext(); return current; }
        }
    }

    public interface Map { }

    public class HashMap : Hashtable, Map { }

    public class Properties : Hashtable
    {
        /// <summary>
        /// A value that is not a string makes this cast throw, where Java's getProperty returns
        /// null.
        /// </summary>
        public string getProperty(string key) => (string)this[key];
    }

    public class Date
    {
        private readonly long time;
        internal Date(DateTimeOffset value) { time = value.ToUnixTimeMilliseconds(); }
        public long getTime() => time;
    }

    public static class Arrays
    {
        public static bool equals(byte[] a, byte[] b) => a == null ? b == null : b != null && a.AsSpan().SequenceEqual(b);
        /// <summary>
        /// The list can grow, unlike Java's fixed-size Arrays.asList, whose add throws
        /// UnsupportedOperationException.
        /// </summary>
        public static List asList(params object[] elements) { ArrayList list = new ArrayList(); list.AddRange(elements); return list; }
    }
}

namespace java.security
{
    public class Principal
    {
        private readonly string name;
        internal Principal(string name) { this.name = name; }
        public string toString() => name;
        public override string ToString() => name;
    }

    public class PrivateKey
    {
        internal readonly RSA key;
        internal PrivateKey(RSA key) { this.key = key; }
    }

    /// <summary>The key entries of a PKCS#12 file: each alias with its certificate and private key.</summary>
    public class KeyStore
    {
        internal readonly System.Collections.Generic.Dictionary<string, X509Certificate2> entries = new System.Collections.Generic.Dictionary<string, X509Certificate2>();
    }
}

namespace java.security.cert
{
    public class X509Certificate
    {
        internal readonly X509Certificate2 cert;
        internal X509Certificate(X509Certificate2 cert) { this.cert = cert; }
        public java.security.Principal getSubjectDN() => new java.security.Principal(cert.Subject);
    }
}
