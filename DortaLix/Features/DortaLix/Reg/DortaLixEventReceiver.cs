using Microsoft.SharePoint;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using Prirador.Licensing.Registration;

namespace DortaLix.Features.DortaLix.Reg
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("c5542876-9594-456d-956c-923a48d0b5b5")]
    public class DortaLixEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Registers the product from Products.xml in the feature folder; XmlResolver is null so
        /// external entities in the file are not resolved.
        /// </summary>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            string path = System.IO.Path.Combine(properties.Definition.RootDirectory, "Products\\Products.xml");
            XmlDocument xmd = new XmlDocument();
            xmd.XmlResolver = null;
            xmd.Load(path);
            ProductRegistrar svc = new ProductRegistrar();
            svc.RegisterProduct(xmd.OuterXml);

        }


        /// <summary>
        /// Unregisters using the same Products.xml that registration used.
        /// </summary>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {

            string path = System.IO.Path.Combine(properties.Definition.RootDirectory, "Products\\Products.xml");
            XmlDocument xmd = new XmlDocument();
            xmd.XmlResolver = null;
            xmd.Load(path);
            ProductRegistrar svc = new ProductRegistrar();
            svc.UnregisterProduct(xmd.OuterXml);

        }
    }
}
