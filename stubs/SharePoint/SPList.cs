// Stand-in for SharePoint: lists, content types, fields, items, folders and files of the in-memory
// site. Called members only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPList
    {
        private readonly List<SPListItem> _items = new List<SPListItem>();
        private int _lastId;

        internal SPList(SPWeb web, Guid id, string title, string url, SPListTemplateType template)
        {
            ParentWeb = web;
            ID = id;
            Title = title;
            BaseTemplate = template;
            BaseType = template == SPListTemplateType.DocumentLibrary ? SPBaseType.DocumentLibrary : SPBaseType.GenericList;
            RootFolder = new SPFolder(this, url);
            Fields = new SPFieldCollection();
            ContentTypes = new SPContentTypeCollection();
            string forms = RootFolder.ServerRelativeUrl + (BaseType == SPBaseType.DocumentLibrary ? "/Forms/" : "/");
            DefaultDisplayFormUrl = forms + "DispForm.aspx";
            DefaultEditFormUrl = forms + "EditForm.aspx";
            DefaultNewFormUrl = forms + (BaseType == SPBaseType.DocumentLibrary ? "Upload.aspx" : "NewForm.aspx");
            if (BaseType == SPBaseType.DocumentLibrary)
                Fields.Add("FileLeafRef", "Name", SPFieldType.File, true);
            Fields.Add("Title", "Title", SPFieldType.Text, BaseType != SPBaseType.DocumentLibrary);
        }

        public Guid ID { get; private set; }
        public string Title { get; set; }
        public SPWeb ParentWeb { get; private set; }
        public SPFolder RootFolder { get; private set; }
        public SPListTemplateType BaseTemplate { get; private set; }
        public SPBaseType BaseType { get; private set; }
        public bool ForceCheckout { get; set; }
        public SPFieldCollection Fields { get; private set; }
        public SPContentTypeCollection ContentTypes { get; private set; }
        public string DefaultDisplayFormUrl { get; set; }
        public string DefaultEditFormUrl { get; set; }
        public string DefaultNewFormUrl { get; set; }

        public IList<SPListItem> Items { get { return _items.AsReadOnly(); } }

        public SPListItem GetItemById(int id)
        {
            var item = _items.FirstOrDefault(i => i.ID == id);
            if (item == null)
                throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            return item;
        }

        /// <summary>A new item of the list's first content type, saved by Update.</summary>
        public SPListItem AddItem()
        {
            return new SPListItem(this, ContentTypes[0]);
        }

        internal void Save(SPListItem item)
        {
            if (item.ID == 0)
            {
                item.ID = ++_lastId;
                _items.Add(item);
            }
        }

        /// <summary>
        /// Empty here because property changes already live on the in-memory list, whereas
        /// SharePoint writes the list's properties to the content database only when Update is
        /// called.
        /// </summary>
        public void Update() { }
    }

    public class SPFolder
    {
        private readonly SPList _list;

        internal SPFolder(SPList list, string url)
        {
            _list = list;
            Url = url;
        }

        /// <summary>Site-relative, e.g. "Lists/Tasks".</summary>
        public string Url { get; private set; }
        public string ServerRelativeUrl { get { return "/" + Url; } }
        public SPList ParentList { get { return _list; } }
    }

    public struct SPContentTypeId
    {
        private readonly string _id;

        public SPContentTypeId(string id)
        {
            _id = id;
        }

        public override string ToString() { return _id; }
        public override bool Equals(object obj) { return obj is SPContentTypeId && this == (SPContentTypeId)obj; }
        public override int GetHashCode() { return (_id ?? "").ToUpperInvariant().GetHashCode(); }
        public static bool operator ==(SPContentTypeId a, SPContentTypeId b) { return string.Equals(a._id, b._id, StringComparison.OrdinalIgnoreCase); }
        public static bool operator !=(SPContentTypeId a, SPContentTypeId b) { return !(a == b); }
    }

    public class SPContentType
    {
        private readonly List<SPField> _fields = new List<SPField>();

        public SPContentType(SPContentTypeId contentTypeId, SPContentTypeCollection contentTypes, string name)
        {
            Id = contentTypeId;
            Name = name;
        }

        public SPContentTypeId Id { get; private set; }
        public string Name { get; set; }
        public SPContentType Parent { get; set; }
        public bool Sealed { get; set; }
        public string EditFormUrl { get; set; }
        public string NewFormUrl { get; set; }
        public string DisplayFormUrl { get; set; }

        public SPFieldCollection Fields { get { return new SPFieldCollection(_fields); } }

        /// <summary>Stand-in setup: the list fields this content type shows (its field links).</summary>
        public void AddField(SPField field) { _fields.Add(field); }

        /// <summary>
        /// Empty here as well, whereas SharePoint saves the content type's changes to the database
        /// on Update.
        /// </summary>
        public void Update() { }
    }

    public class SPContentTypeCollection : IEnumerable
    {
        private readonly List<SPContentType> _types = new List<SPContentType>();

        public int Count { get { return _types.Count; } }

        public SPContentType this[int index] { get { return _types[index]; } }

        public SPContentType this[SPContentTypeId id] { get { return _types.FirstOrDefault(t => t.Id == id); } }

        public SPContentType Add(SPContentType contentType)
        {
            _types.Add(contentType);
            return contentType;
        }

        public IEnumerator GetEnumerator() { return _types.GetEnumerator(); }
    }

    public class SPField
    {
        internal SPField(string internalName, string title, SPFieldType type, bool required)
        {
            Id = Guid.NewGuid();
            InternalName = internalName;
            Title = title;
            Type = type;
            Required = required;
        }

        public Guid Id { get; private set; }
        public string InternalName { get; private set; }
        public string Title { get; set; }
        public SPFieldType Type { get; private set; }
        public string TypeAsString { get { return Type.ToString(); } }
        public bool Required { get; set; }
        public bool Hidden { get; set; }
        public bool ReadOnlyField { get; set; }
        public string DefaultValue { get; set; }
        public bool? ShowInEditForm { get; set; }
        public bool? ShowInNewForm { get; set; }
        public bool? ShowInDisplayForm { get; set; }
        public bool CanBeDisplayedInEditForm { get { return !Hidden && !ReadOnlyField; } }
    }

    public class SPFieldMultiLineText : SPField
    {
        internal SPFieldMultiLineText(string internalName, string title, bool required)
            : base(internalName, title, SPFieldType.Note, required)
        {
        }

        public bool AppendOnly { get; set; }
    }

    public class SPFieldCollection : IEnumerable
    {
        private readonly List<SPField> _fields;

        public SPFieldCollection() : this(new List<SPField>()) { }

        internal SPFieldCollection(List<SPField> fields) { _fields = fields; }

        /// <summary>
        /// An id that is not in the collection makes First throw InvalidOperationException here,
        /// whereas SharePoint throws ArgumentException.
        /// </summary>
        public SPField this[Guid id] { get { return _fields.First(f => f.Id == id); } }

        /// <summary>Adds a field; its internal name is the display name without spaces.</summary>
        public string Add(string displayName, SPFieldType type, bool required)
        {
            return Add(displayName.Replace(" ", ""), displayName, type, required).InternalName;
        }

        internal SPField Add(string internalName, string displayName, SPFieldType type, bool required)
        {
            SPField field = type == SPFieldType.Note
                ? new SPFieldMultiLineText(internalName, displayName, required)
                : new SPField(internalName, displayName, type, required);
            _fields.Add(field);
            return field;
        }

        public SPField GetFieldByInternalName(string internalName)
        {
            var field = _fields.FirstOrDefault(f => f.InternalName == internalName);
            if (field == null)
                throw new ArgumentException("Field " + internalName + " does not exist.");
            return field;
        }

        public IEnumerator GetEnumerator() { return _fields.GetEnumerator(); }
    }

    public class SPListItem
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal SPListItem(SPList list, SPContentType contentType)
        {
            ParentList = list;
            ContentType = contentType;
            foreach (SPField field in list.Fields)
            {
                if (field.DefaultValue != null)
                    _values[field.InternalName] = field.DefaultValue;
            }
        }

        public int ID { get; internal set; }
        public SPList ParentList { get; private set; }
        public SPContentType ContentType { get; private set; }
        public SPContentTypeId ContentTypeId { get { return ContentType.Id; } }
        /// <summary>Items of folder content types (0x0120…), such as document sets, are folders.</summary>
        public SPFileSystemObjectType FileSystemObjectType
        {
            get { return ContentTypeId.ToString().StartsWith("0x0120", StringComparison.OrdinalIgnoreCase) ? SPFileSystemObjectType.Folder : SPFileSystemObjectType.File; }
        }
        public string Name { get { return Convert.ToString(this["FileLeafRef"] ?? this["Title"]); } }

        /// <summary>A library item's file; null for list items and folders.</summary>
        public SPFile File
        {
            get
            {
                if (ParentList.BaseType != SPBaseType.DocumentLibrary || FileSystemObjectType != SPFileSystemObjectType.File)
                    return null;
                return new SPFile(ParentList.ParentWeb, ParentList.RootFolder.ServerRelativeUrl + "/" + Name, this);
            }
        }

        /// <summary>Stand-in setup: the user who has the file checked out, or null.</summary>
        public string CheckedOutTo { get; set; }

        public object this[string internalName]
        {
            get
            {
                object value;
                if (internalName == "ContentTypeId")
                    return ContentTypeId;
                return _values.TryGetValue(internalName, out value) ? value : null;
            }
            set
            {
                if (internalName == "ContentTypeId")
                    ContentType = ParentList.ContentTypes[new SPContentTypeId(Convert.ToString(value))];
                else
                    _values[internalName] = value;
            }
        }

        public object this[Guid fieldId]
        {
            get { return this[ParentList.Fields[fieldId].InternalName]; }
            set { this[ParentList.Fields[fieldId].InternalName] = value; }
        }

        /// <summary>
        /// Only a new item (ID 0) is numbered and added to the list; later calls do nothing here,
        /// because values set through the indexers are already held in the item, whereas SharePoint
        /// writes them to the database only on Update.
        /// </summary>
        public void Update()
        {
            ParentList.Save(this);
        }
    }

    public enum SPCheckOutType { Online = 0, Offline = 1, None = 2 }

    /// <summary>A file of the site: a real file under the site's folder.</summary>
    public class SPFile
    {
        private readonly SPWeb _web;
        private readonly SPListItem _item;

        internal SPFile(SPWeb web, string serverRelativeUrl, SPListItem item = null)
        {
            _web = web;
            ServerRelativeUrl = serverRelativeUrl;
            _item = item;
        }

        public string ServerRelativeUrl { get; private set; }
        public string Name { get { return Path.GetFileName(ServerRelativeUrl); } }
        public bool Exists { get { return System.IO.File.Exists(PhysicalPath); } }

        public SPCheckOutType CheckOutType
        {
            get { return _item != null && _item.CheckedOutTo != null ? SPCheckOutType.Online : SPCheckOutType.None; }
        }

        internal string PhysicalPath { get { return _web.Site.PhysicalPath(ServerRelativeUrl); } }

        /// <summary>Copies the page and its web parts to another URL of the site.</summary>
        public void CopyTo(string newUrl, bool overwrite)
        {
            var target = _web.GetFile(newUrl);
            if (target.Exists && !overwrite)
                throw new SPException("A file with the name " + newUrl + " already exists.");
            Directory.CreateDirectory(Path.GetDirectoryName(target.PhysicalPath));
            System.IO.File.Copy(PhysicalPath, target.PhysicalPath, overwrite);
            WebPartPages.SPLimitedWebPartManager.CopyParts(ServerRelativeUrl, target.ServerRelativeUrl);
        }

        public void CheckIn(string checkInComment)
        {
            if (_item == null || _item.CheckedOutTo == null)
                throw new SPException("The file " + ServerRelativeUrl + " is not checked out.");
            _item.CheckedOutTo = null;
        }

        public WebPartPages.SPLimitedWebPartManager GetLimitedWebPartManager(System.Web.UI.WebControls.WebParts.PersonalizationScope scope)
        {
            if (!Exists)
                throw new FileNotFoundException("The file " + ServerRelativeUrl + " does not exist.");
            return new WebPartPages.SPLimitedWebPartManager(ServerRelativeUrl);
        }
    }
}
