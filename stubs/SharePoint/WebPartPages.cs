// Stand-in for SharePoint's web part pages: the web parts of each page (kept in a file beside the
// page), the zone that shows them, the data form web part (its Xsl shown without XSLT), and the
// few System.Web web part types that Mono lacks. Called members only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint.WebControls;

namespace System.Web.UI.WebControls.WebParts
{
    public abstract class WebPartTransformer
    {
    }

    public class RowToParametersTransformer : WebPartTransformer
    {
        public string[] ProviderFieldNames { get; set; }
    }

    public class WebPartConnection
    {
        public WebPartConnection()
        {
            Transformers = new List<WebPartTransformer>();
        }

        public string ProviderID { get; set; }
        public string ConsumerID { get; set; }
        public IList<WebPartTransformer> Transformers { get; private set; }
    }

    public class WebPartManager : Control
    {
        public WebPartManager()
        {
            Connections = new List<WebPartConnection>();
        }

        public IList<WebPartConnection> Connections { get; private set; }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    public class SPRowToParametersTransformer : RowToParametersTransformer
    {
    }

    /// <summary>
    /// Shows its Xsl without running XSLT: the SharePoint server-control tags in it become the
    /// stand-in controls with their attributes, the markup between them literal text.
    /// </summary>
    public class DataFormWebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        private static readonly Regex ServerTag = new Regex(
            @"<SharePoint:(\w+)((?:\s+[\w:\-]+\s*=\s*(?:""[^""]*""|'[^']*'))*)\s*(?:/>|>(.*?)</SharePoint:\1>)",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex Attribute = new Regex(@"([\w:\-]+)\s*=\s*(?:""([^""]*)""|'([^']*)')");

        [Personalizable(PersonalizationScope.Shared)]
        public string Xsl { get; set; }

        [Personalizable(PersonalizationScope.Shared)]
        public string ListName { get; set; }

        [Personalizable(PersonalizationScope.Shared)]
        public PAGETYPE PageType { get; set; }

        public string ZoneID { get; set; }

        private WebPartManager _webPartManager;

        /// <summary>The connections of the request's page.</summary>
        public WebPartManager WebPartManager
        {
            get
            {
                if (_webPartManager == null)
                {
                    _webPartManager = new WebPartManager();
                    var page = SPContext.Current.Web.GetFile(Context.Request.Path);
                    if (page.Exists)
                        foreach (var connection in new SPLimitedWebPartManager(page.ServerRelativeUrl).Connections)
                            _webPartManager.Connections.Add(connection);
                }
                return _webPartManager;
            }
        }

        public SPContext ItemContext { get { return SPContext.Current; } }

        protected override void CreateChildControls()
        {
            DataBind();
        }

        public override void DataBind()
        {
            Controls.Clear();
            string xsl = Xsl ?? string.Empty;
            int at = 0;
            foreach (Match tag in ServerTag.Matches(xsl))
            {
                Controls.Add(new LiteralControl(xsl.Substring(at, tag.Index - at)));
                Controls.Add(CreateServerControl(tag.Groups[1].Value, tag.Groups[2].Value, tag.Groups[3].Value));
                at = tag.Index + tag.Length;
            }
            Controls.Add(new LiteralControl(xsl.Substring(at)));
        }

        private Control CreateServerControl(string name, string attributes, string content)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match a in Attribute.Matches(attributes))
                values[a.Groups[1].Value] = a.Groups[2].Success ? a.Groups[2].Value : a.Groups[3].Value;
            Func<string, string> get = key => { string v; return values.TryGetValue(key, out v) ? v : null; };
            SPControlMode mode;
            Enum.TryParse(get("ControlMode") ?? "Display", true, out mode);

            switch (name.ToLowerInvariant())
            {
                case "formfield":
                    int size;
                    int.TryParse(get("DisplaySize"), out size);
                    return new FormField { ID = get("id"), FieldName = get("FieldName"), ControlMode = mode, DisplaySize = size };
                case "savebutton":
                    return new SaveButton { ID = get("id"), ControlMode = mode, ListId = ItemContext.ListId, ItemId = ItemContext.ItemId, ItemContext = ItemContext, RenderContext = ItemContext, Text = get("Text") };
                case "scriptblock":
                    return new ScriptBlock { Text = content };
                case "appendonlyhistory":
                    return new LiteralControl("<div class=\"ms-appendonly\">" + HttpUtility.HtmlEncode(Convert.ToString(ItemContext.ListItem[get("FieldName")])) + "</div>");
                default:
                    return new LiteralControl(content ?? string.Empty);
            }
        }
    }

    /// <summary>The web parts of one page, kept in the file "{page}.webparts" beside it.</summary>
    public class SPLimitedWebPartManager : IDisposable
    {
        private readonly string _url;
        private readonly List<System.Web.UI.WebControls.WebParts.WebPart> _parts = new List<System.Web.UI.WebControls.WebParts.WebPart>();
        private readonly Dictionary<System.Web.UI.WebControls.WebParts.WebPart, string> _zones = new Dictionary<System.Web.UI.WebControls.WebParts.WebPart, string>();
        private readonly List<WebPartConnection> _connections = new List<WebPartConnection>();

        internal SPLimitedWebPartManager(string serverRelativeUrl)
        {
            _url = serverRelativeUrl;
            string store = StorePath(_url);
            if (File.Exists(store))
            {
                foreach (XElement element in XDocument.Load(store).Root.Elements("WebPart"))
                {
                    var part = (System.Web.UI.WebControls.WebParts.WebPart)Activator.CreateInstance(Type.GetType((string)element.Attribute("Type"), true));
                    part.ID = (string)element.Attribute("ID");
                    foreach (XElement property in element.Elements("Property"))
                        SetProperty(part, (string)property.Attribute("Name"), property.Value);
                    _parts.Add(part);
                    _zones[part] = (string)element.Attribute("Zone");
                }
                foreach (XElement element in XDocument.Load(store).Root.Elements("Connection"))
                    _connections.Add(Connection((string)element.Attribute("Provider"), (string)element.Attribute("Consumer"), ((string)element.Attribute("Fields")).Split(';')));
            }
        }

        public IList<WebPartConnection> Connections { get { return _connections.AsReadOnly(); } }

        private static WebPartConnection Connection(string providerId, string consumerId, string[] providerFieldNames)
        {
            var connection = new WebPartConnection { ProviderID = providerId, ConsumerID = consumerId };
            connection.Transformers.Add(new SPRowToParametersTransformer { ProviderFieldNames = providerFieldNames });
            return connection;
        }

        /// <summary>Connects two parts of the page, the provider's row handed on as the transformer's fields.</summary>
        public WebPartConnection SPConnectWebParts(System.Web.UI.WebControls.WebParts.WebPart provider, ProviderConnectionPoint providerConnectionPoint,
            System.Web.UI.WebControls.WebParts.WebPart consumer, ConsumerConnectionPoint consumerConnectionPoint, WebPartTransformer transformer)
        {
            // The two connection points are ignored and only the part IDs and the transformer's
            // field names are kept, whereas SharePoint connects through the given points.
            var connection = Connection(provider.ID, consumer.ID, ((RowToParametersTransformer)transformer).ProviderFieldNames);
            _connections.Add(connection);
            Save();
            return connection;
        }

        public IList<System.Web.UI.WebControls.WebParts.WebPart> WebParts { get { return _parts.AsReadOnly(); } }

        internal string ZoneOf(System.Web.UI.WebControls.WebParts.WebPart part) { return _zones[part]; }

        internal static string StorePath(string url)
        {
            return SPSite.Current.PhysicalPath(url) + ".webparts";
        }

        internal static void CopyParts(string fromUrl, string toUrl)
        {
            if (File.Exists(StorePath(fromUrl)))
                File.Copy(StorePath(fromUrl), StorePath(toUrl), true);
            else if (File.Exists(StorePath(toUrl)))
                File.Delete(StorePath(toUrl));
        }

        /// <summary>Makes a web part from ".webpart" XML (version 3): the type it names, with its properties.</summary>
        public System.Web.UI.WebControls.WebParts.WebPart ImportWebPart(XmlReader reader, out string errorMessage)
        {
            errorMessage = null;
            try
            {
                // Only the version 3 schema is read. SharePoint's ImportWebPart also accepts
                // version 2 ".dwp" XML, which here fails with an error message because no
                // "webPart" element is found.
                XNamespace ns = "http://schemas.microsoft.com/WebPart/v3";
                XElement webPart = XDocument.Load(reader).Descendants(ns + "webPart").First();
                var type = Type.GetType((string)webPart.Element(ns + "metaData").Element(ns + "type").Attribute("name"), true);
                var part = (System.Web.UI.WebControls.WebParts.WebPart)Activator.CreateInstance(type);
                foreach (XElement property in webPart.Element(ns + "data").Element(ns + "properties").Elements(ns + "property"))
                    SetProperty(part, (string)property.Attribute("name"), property.Value);
                return part;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// zoneIndex is ignored, so a part is placed after the stored parts rather than at the
        /// given position in its zone as SharePoint places it.
        /// </summary>
        public void AddWebPart(System.Web.UI.WebControls.WebParts.WebPart webPart, string zoneId, int zoneIndex)
        {
            if (string.IsNullOrEmpty(webPart.ID))
                webPart.ID = "g_" + Guid.NewGuid().ToString("N");
            _parts.Add(webPart);
            _zones[webPart] = zoneId;
            Save();
        }

        public void DeleteWebPart(System.Web.UI.WebControls.WebParts.WebPart webPart)
        {
            _parts.Remove(webPart);
            _zones.Remove(webPart);
            Save();
        }

        /// <summary>
        /// The argument is ignored and every part and connection of the page is rewritten.
        /// SharePoint saves the changes of the given part.
        /// </summary>
        public void SaveChanges(System.Web.UI.WebControls.WebParts.WebPart webPart)
        {
            Save();
        }

        private void Save()
        {
            var root = new XElement("WebParts");
            foreach (var part in _parts)
            {
                var element = new XElement("WebPart", new XAttribute("Type", part.GetType().AssemblyQualifiedName), new XAttribute("ID", part.ID), new XAttribute("Zone", _zones[part] ?? ""));
                element.Add(new XElement("Property", new XAttribute("Name", "Title"), part.Title));
                foreach (PropertyInfo property in Stored(part.GetType()))
                {
                    object value = property.GetValue(part, null);
                    if (value != null)
                        element.Add(new XElement("Property", new XAttribute("Name", property.Name), Convert.ToString(value)));
                }
                root.Add(element);
            }
            foreach (var connection in _connections.Where(c => _parts.Any(p => p.ID == c.ProviderID) && _parts.Any(p => p.ID == c.ConsumerID)))
                root.Add(new XElement("Connection", new XAttribute("Provider", connection.ProviderID), new XAttribute("Consumer", connection.ConsumerID),
                    new XAttribute("Fields", string.Join(";", ((RowToParametersTransformer)connection.Transformers[0]).ProviderFieldNames))));
            new XDocument(root).Save(StorePath(_url));
        }

        private static IEnumerable<PropertyInfo> Stored(Type type)
        {
            return type.GetProperties().Where(p => p.CanWrite && p.GetCustomAttributes(typeof(PersonalizableAttribute), true).Length > 0);
        }

        private static void SetProperty(System.Web.UI.WebControls.WebParts.WebPart part, string name, string value)
        {
            PropertyInfo property = part.GetType().GetProperty(name);
            if (property == null || !property.CanWrite)
                return;
            TypeConverter converter = TypeDescriptor.GetConverter(property.PropertyType);
            property.SetValue(part, converter.ConvertFromInvariantString(value), null);
        }

        public void Dispose() { }
    }

    /// <summary>
    /// Shows the page's stored web parts of this zone. Each part builds its controls in order when
    /// the zone starts; the parts' contents are rendered without Mono's web part chrome, whose
    /// Direction throws.
    /// </summary>
    public class WebPartZone : Control
    {
        // Mono's Part keeps the children added through its Controls apart from the control tree, so
        // they would miss the page's events, FindControl and rendering; the zone joins the two.
        private static readonly FieldInfo PartControls = typeof(Part).GetField("controls", BindingFlags.NonPublic | BindingFlags.Instance);

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            var manager = new SPLimitedWebPartManager(Context.Request.Path);
            foreach (var part in manager.WebParts.Where(p => manager.ZoneOf(p) == ID).ToList())
            {
                var dataForm = part as DataFormWebPart;
                if (dataForm != null)
                    dataForm.ZoneID = ID;
                PartControls.SetValue(part, ((Control)part).Controls);
                Controls.Add(part);
                part.FindControl("_");
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div class=\"ms-webpart-zone\" id=\"{0}\">", ClientID);
            foreach (var part in Controls.OfType<System.Web.UI.WebControls.WebParts.WebPart>())
            {
                writer.Write("<div class=\"ms-webpartzone-cell\" id=\"{0}\" title=\"{1}\">", part.ClientID, HttpUtility.HtmlAttributeEncode(part.Title));
                foreach (Control child in part.Controls)
                    child.RenderControl(writer);
                writer.Write("</div>");
            }
            writer.Write("</div>");
        }
    }
}

namespace Microsoft.Office.DocumentManagement.DocumentSets
{
    using System.Collections;
    using Microsoft.SharePoint;

    /// <summary>A document set: a folder item of a document set content type.</summary>
    public class DocumentSet
    {
        private DocumentSet(SPListItem item)
        {
            Item = item;
        }

        public SPListItem Item { get; private set; }
        public SPContentType ContentType { get { return Item.ContentType; } }

        /// <summary>
        /// provisionDefaultContent is ignored, so no default documents are added as SharePoint
        /// would add them when it is true.
        /// </summary>
        public static DocumentSet Create(SPFolder parentFolder, string name, SPContentTypeId ctid, Hashtable properties, bool provisionDefaultContent)
        {
            if (string.IsNullOrEmpty(name))
                throw new SPException("The document set needs a name.");
            SPList list = parentFolder.ParentList;
            // Names are checked against folders anywhere in the list, and the new item goes to the
            // list itself rather than into parentFolder as in SharePoint.
            if (list.Items.Any(i => i.FileSystemObjectType == SPFileSystemObjectType.Folder && i.Name == name))
                throw new SPException("A document set named " + name + " already exists.");
            SPListItem item = list.AddItem();
            item["ContentTypeId"] = ctid;
            item["FileLeafRef"] = name;
            foreach (DictionaryEntry property in properties)
                item[(string)property.Key] = property.Value;
            item.Update();
            return new DocumentSet(item);
        }
    }
}
