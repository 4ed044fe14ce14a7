// Stand-in for SharePoint (Microsoft.SharePoint.dll): an in-memory farm of one site collection with
// one web. List files (form pages) are real files under the site's folder. Called members only;
// the members marked "stand-in setup" are how a host seeds the site, not SharePoint's API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

namespace Microsoft.SharePoint
{
    public enum SPBaseType { GenericList = 0, DocumentLibrary = 1 }

    public enum SPListTemplateType { GenericList = 100, DocumentLibrary = 101 }

    public enum SPFileSystemObjectType { File = 0, Folder = 1 }

    public enum SPFieldType { Integer = 1, Text = 2, Note = 3, DateTime = 4, Number = 9, Boolean = 8, Choice = 6, User = 20, File = 18, Computed = 12 }

    public enum PAGETYPE { PAGE_DISPLAYFORM = 4, PAGE_EDITFORM = 6, PAGE_NEWFORM = 8 }

    public class SPSite : IDisposable
    {
        private static SPSite _current;
        private readonly SPWeb _rootWeb;

        /// <summary>Stand-in setup: creates the farm's one site collection, its files under rootDirectory.</summary>
        public static SPSite Create(string url, string rootDirectory, SPUser owner)
        {
            _current = new SPSite(Guid.NewGuid(), url, rootDirectory, owner);
            return _current;
        }

        private SPSite(Guid id, string url, string rootDirectory, SPUser owner)
        {
            ID = id;
            Url = url.TrimEnd('/');
            RootDirectory = rootDirectory;
            _rootWeb = new SPWeb(this, owner);
        }

        public SPSite(Guid id)
        {
            if (_current == null || _current.ID != id)
                throw new FileNotFoundException("No site collection " + id);
            ID = id;
            Url = _current.Url;
            RootDirectory = _current.RootDirectory;
            _rootWeb = _current._rootWeb;
        }

        internal static SPSite Current { get { return _current; } }

        public Guid ID { get; private set; }
        public string Url { get; private set; }
        public SPWeb RootWeb { get { return _rootWeb; } }

        /// <summary>Stand-in setup: the folder that holds the site's files.</summary>
        public string RootDirectory { get; private set; }

        public SPWeb OpenWeb() { return _rootWeb; }

        /// <summary>The web with this id: the site collection has only its root web.</summary>
        public SPWeb OpenWeb(Guid gWebId)
        {
            if (gWebId != _rootWeb.ID)
                throw new FileNotFoundException("No web " + gWebId);
            return _rootWeb;
        }

        /// <summary>
        /// Empty here, whereas SharePoint releases the site's unmanaged resources on Dispose.
        /// </summary>
        public void Dispose() { }

        internal string PhysicalPath(string serverRelativeUrl)
        {
            string path = serverRelativeUrl.Split('?')[0];
            if (path.StartsWith(Url, StringComparison.OrdinalIgnoreCase))
                path = path.Substring(Url.Length);
            return Path.Combine(RootDirectory, path.TrimStart('/').Replace('\\', '/'));
        }
    }

    public class SPWeb : IDisposable
    {
        private readonly SPSite _site;
        private readonly SPUser _owner;

        internal SPWeb(SPSite site, SPUser owner)
        {
            _site = site;
            _owner = owner;
            Lists = new SPListCollection(this);
            SiteUsers = new SPUserCollection();
            SiteGroups = new SPGroupCollection(this);
            SiteUsers.Add(owner);
            MasterUrl = "/_layouts/15/application.master";
            LocaleId = 1033;
        }

        public SPSite Site { get { return _site; } }
        public Guid ID { get; } = Guid.NewGuid();
        public string Url { get { return _site.Url; } }
        public string MasterUrl { get; set; }
        /// <summary>
        /// No update in this stub checks this flag, whereas SharePoint refuses some updates made
        /// during a GET request while it is false.
        /// </summary>
        public bool AllowUnsafeUpdates { get; set; }
        /// <summary>Stand-in setup: the regional locale of the web.</summary>
        public uint LocaleId { get; set; }

        public SPListCollection Lists { get; private set; }
        public SPUserCollection SiteUsers { get; private set; }
        public SPGroupCollection SiteGroups { get; private set; }

        public SPRegionalSettings RegionalSettings { get { return new SPRegionalSettings(LocaleId); } }

        /// <summary>
        /// The signed-in user: the login that the request names (query "login" or cookie "SPLogin"),
        /// otherwise the site owner.
        /// </summary>
        public SPUser CurrentUser
        {
            get
            {
                string login = SignedInLogin();
                if (string.IsNullOrEmpty(login))
                    return _owner;
                return SiteUsers.Cast<SPUser>().FirstOrDefault(u => string.Equals(u.LoginName, login, StringComparison.OrdinalIgnoreCase));
            }
        }

        internal static string SignedInLogin()
        {
            HttpContext http = HttpContext.Current;
            if (http == null)
                return null;
            string login = http.Request.QueryString["login"];
            if (string.IsNullOrEmpty(login) && http.Request.Cookies["SPLogin"] != null)
                login = HttpUtility.UrlDecode(http.Request.Cookies["SPLogin"].Value);
            return login;
        }

        public SPFile GetFile(string url)
        {
            return new SPFile(this, ToServerRelative(url));
        }

        public SPList GetList(string url)
        {
            string path = ToServerRelative(url).TrimEnd('/');
            return Lists.Cast<SPList>().FirstOrDefault(l => path.Equals(l.RootFolder.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(l.RootFolder.ServerRelativeUrl + "/", StringComparison.OrdinalIgnoreCase));
        }

        public WebPartPages.SPLimitedWebPartManager GetLimitedWebPartManager(string url, System.Web.UI.WebControls.WebParts.PersonalizationScope scope)
        {
            return GetFile(url).GetLimitedWebPartManager(scope);
        }

        internal string ToServerRelative(string url)
        {
            if (url.StartsWith(Url, StringComparison.OrdinalIgnoreCase))
                url = url.Substring(Url.Length);
            return "/" + url.TrimStart('/');
        }

        /// <summary>
        /// Empty here because MasterUrl and the other web properties are only held in memory,
        /// whereas SharePoint saves them to the database on Update.
        /// </summary>
        public void Update() { }

        public void Dispose() { }
    }

    public class SPRegionalSettings
    {
        internal SPRegionalSettings(uint localeId) { LocaleId = localeId; }

        public uint LocaleId { get; private set; }
    }

    public class SPListCollection : IEnumerable
    {
        private readonly SPWeb _web;
        private readonly List<SPList> _lists = new List<SPList>();

        internal SPListCollection(SPWeb web) { _web = web; }

        public SPList this[Guid id] { get { return GetList(id, true); } }

        /// <summary>
        /// fetchMetadata is ignored here.
        /// </summary>
        public SPList GetList(Guid id, bool fetchMetadata)
        {
            var list = _lists.FirstOrDefault(l => l.ID == id);
            if (list == null)
                throw new SPException("List does not exist.");
            return list;
        }

        /// <summary>Adds a list whose folder is Lists/{url} (a document library's is {url}).</summary>
        public Guid Add(string title, string url, SPListTemplateType template)
        {
            var list = new SPList(_web, Guid.NewGuid(), title, (template == SPListTemplateType.DocumentLibrary ? "" : "Lists/") + url, template);
            _lists.Add(list);
            return list.ID;
        }

        public IEnumerator GetEnumerator() { return _lists.GetEnumerator(); }
    }

    public class SPException : Exception
    {
        public SPException(string message) : base(message) { }
    }
}
