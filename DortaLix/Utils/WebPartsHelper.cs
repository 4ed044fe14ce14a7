/*
 * Clears a form page's web parts and adds the ones that make up a custom form. These are an
 * imported data form web part carrying the compressed settings, plus helper parts chosen by form
 * type, doc set status and forced checkout. SaveForm calls RemoveAllWebPart before
 * AddWebPartToPage.
 */
using System.Linq;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using System.IO;
using DortaLix.WebPart;
using DortaLix.Model;
using DortaLix.Enums;

namespace DortaLix.Utils
{
    public static class WebPartsHelper
    {
        #region web part
        /// <summary>
        /// Remove all web parts
        /// </summary>
        public static void RemoveAllWebPart(SPLimitedWebPartManager webPartManager)
        {
            // The count is taken once and index 0 is deleted each time, because every deletion
            // shrinks the collection and shifts the remaining parts down.
            var count = webPartManager.WebParts.Count;
            for (var i = 0; i < count; i++)
            {
                webPartManager.DeleteWebPart(webPartManager.WebParts[0]);
            }
        }

        /// <summary>
        /// Adding webpart to webpage.
        /// </summary>
        /// <param name="manager">manager</param>
        /// <param name="zone">Zone</param>
        /// <param name="zoneIndex">Zone Index</param>
        /// <param name="list">List</param>
        public static void AddWebPartToPage(SPLimitedWebPartManager manager, string zone, int zoneIndex, SPList list, GenerateXSLData xsl, string schemeForm, FormInfo form)
        {
            var errorMessage = string.Empty;

            // Each occurrence of the fixed GUID in the WebPart resource text is replaced by the
            // list ID, formatted with braces and uppercased, before the XML is imported.
            XmlReader reader = XmlReader.Create(new StringReader(DortaLix.Properties.Resources.WebPart.Replace("{04954DF4-9791-4F88-A78B-EA71196B2DD0}", list.ID.ToString("B").ToUpper())));
            // If the import yields any other type, the as cast gives null and the next line throws
            // a NullReferenceException.
            var wp = manager.ImportWebPart(reader, out errorMessage) as EnhancedDataFormWebPart;
            wp.ZoneID = zone;
            wp.Title = "DortaLix";
            wp.ListName = list.ID.ToString("B").ToUpper();
            wp.SchemeForm = schemeForm;

            // The page type follows the form type; any other value leaves the imported default.
            switch (form.Type)
            {
                case TypeForm.Edit:
                    wp.PageType = Microsoft.SharePoint.PAGETYPE.PAGE_EDITFORM;
                    break;
                case TypeForm.New:
                    wp.PageType = Microsoft.SharePoint.PAGETYPE.PAGE_NEWFORM;
                    break;
                case TypeForm.Display:
                    wp.PageType = Microsoft.SharePoint.PAGETYPE.PAGE_DISPLAYFORM;
                    break;
            }
            // All parts go into the same zone at the same index, and each is saved right after it
            // is added.
            manager.AddWebPart(wp, zone, zoneIndex);
            manager.SaveChanges(wp);

            // Doc set forms get the doc set part, and only on New forms. Every non-doc-set form,
            // of any type, gets the redirect part instead.
            if (form.IsDocSet)
            {
                if (form.Type == TypeForm.New)
                {
                    var docSetWp = new DocSetWebPart();
                    docSetWp.Title = "PriradorDocSetHandler";
                    manager.AddWebPart(docSetWp, zone, zoneIndex);
                    manager.SaveChanges(docSetWp);
                }
            }
            else
            {
                var redirectWp = new RedirectWebPart();
                redirectWp.Title = "PriradorSaveHandler";
                manager.AddWebPart(redirectWp, zone, zoneIndex);
                manager.SaveChanges(redirectWp);
            }

            // The checkin part is added only to New forms of document libraries that force
            // checkout.
            if (form.Type == TypeForm.New && list.BaseType == SPBaseType.DocumentLibrary && list.ForceCheckout)
            {
                var checkinWp = new CheckinWebPart();
                checkinWp.Title = "PriradorCheckin";
                manager.AddWebPart(checkinWp, zone, zoneIndex);
                manager.SaveChanges(checkinWp);
            }
        }

        /// <summary>
        /// Looking for a web part.
        /// </summary>
        public static System.Web.UI.WebControls.WebParts.WebPart GetWebPartByTitle(SPLimitedWebPartManager webPartManager, string title)
        {
            // Matches the title exactly, case-sensitive, and returns null when no part has that
            // title.
            return webPartManager.WebParts.OfType<System.Web.UI.WebControls.WebParts.WebPart>().ToList().FirstOrDefault(w => w.Title == title);
        }
        #endregion
    }
}
