// Stand-in for the extension methods that the Java-to-.NET bridge adds to .NET strings and objects.
using System.Text;

namespace ikvm.extensions
{
    public static class ExtensionMethods
    {
        public static byte[] getBytes(this string text) => Encoding.UTF8.GetBytes(text);
        public static java.lang.Class getClass(this object obj) => obj.GetType();
    }
}
