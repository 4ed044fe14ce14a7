// Stand-in for the maker's licensing helpers: a trace provider that writes a trace line, and a
// product registrar that registers and unregisters the products a Products.xml names. It grants
// no licence.
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace Prirador.Licensing.Helpers
{
    public static class PriradorTraceProvider
    {
        public static void AddMessage(string message)
        {
            Trace.WriteLine(message, "Prirador.Licensing");
        }
    }
}

namespace Prirador.Licensing.Registration
{
    using Prirador.Licensing.Helpers;

    /// <summary>Keeps the names of the registered products for this process.</summary>
    public class ProductRegistrar
    {
        private static readonly HashSet<string> _registered = new HashSet<string>();

        public static ICollection<string> RegisteredProducts
        {
            get { lock (_registered) return new List<string>(_registered); }
        }

        public void RegisterProduct(string productsXml)
        {
            foreach (string name in ProductNames(productsXml))
            {
                lock (_registered) _registered.Add(name);
                PriradorTraceProvider.AddMessage("Product registered: " + name);
            }
        }

        public void UnregisterProduct(string productsXml)
        {
            foreach (string name in ProductNames(productsXml))
            {
                lock (_registered) _registered.Remove(name);
                PriradorTraceProvider.AddMessage("Product unregistered: " + name);
            }
        }

        private static IEnumerable<string> ProductNames(string productsXml)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(productsXml);
            foreach (XmlElement product in doc.SelectNodes("//Product"))
                yield return product.GetAttribute("Name");
        }
    }
}
