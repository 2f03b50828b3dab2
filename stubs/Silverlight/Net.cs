// Stands in for Silverlight's client HTTP stack and for the namespaces that the page names only in
// its usings (a namespace exists only through a type in it); the requests go through .NET's own HttpWebRequest.
namespace System.Net.Browser
{
    public static class WebRequestCreator
    {
        public static IWebRequestCreate ClientHttp { get; } = new ClientHttpWebRequestCreator();

        private class ClientHttpWebRequestCreator : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateHttp(uri);
            }
        }
    }
}

namespace System.Windows.Ink
{
    internal class NamespacePlaceholder
    {
    }
}

namespace System.Windows.Media.Animation
{
    internal class NamespacePlaceholder
    {
    }
}

namespace System.Windows.Resources
{
    internal class NamespacePlaceholder
    {
    }
}
