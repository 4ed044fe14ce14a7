// Stand-in for SharePoint: users and groups, the request context, elevation, feature receivers,
// diagnostics and resource strings. Called members only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint
{
    public class SPUserId
    {
        internal SPUserId(string nameId, string nameIdIssuer)
        {
            NameId = nameId;
            NameIdIssuer = nameIdIssuer;
        }

        public string NameId { get; private set; }
        public string NameIdIssuer { get; private set; }
    }

    public class SPUser
    {
        /// <summary>Stand-in setup: a user of the site. A forms login ("i:0#.f|...") is not from Active Directory.</summary>
        public SPUser(int id, string loginName, string email, string name)
        {
            ID = id;
            LoginName = loginName;
            Email = email;
            Name = name;
            string issuer = loginName.StartsWith("i:0#.f|", StringComparison.OrdinalIgnoreCase) ? "urn:office:idp:forms" : "urn:office:idp:activedirectory";
            UserId = new SPUserId(loginName, issuer);
        }

        public int ID { get; private set; }
        public string LoginName { get; private set; }
        public string Email { get; private set; }
        public string Name { get; private set; }
        public bool IsHiddenInUI { get; set; }
        public bool IsDomainGroup { get; set; }
        public SPUserId UserId { get; private set; }
    }

    public class SPUserCollection : IEnumerable
    {
        private readonly List<SPUser> _users = new List<SPUser>();

        /// <summary>
        /// A login that is not in the collection makes First throw InvalidOperationException here,
        /// whereas SharePoint throws SPException.
        /// </summary>
        public SPUser this[string loginName] { get { return _users.First(u => u.LoginName == loginName); } }

        /// <summary>
        /// The notes argument is dropped here, whereas SharePoint stores it with the new user.
        /// </summary>
        public void Add(string loginName, string email, string name, string notes)
        {
            Add(new SPUser(_users.Count == 0 ? 1 : _users.Max(u => u.ID) + 1, loginName, email, name));
        }

        internal void Add(SPUser user) { _users.Add(user); }

        public IEnumerator GetEnumerator() { return _users.GetEnumerator(); }
    }

    public class SPGroup
    {
        private readonly SPWeb _web;
        private readonly List<SPUser> _users = new List<SPUser>();

        internal SPGroup(SPWeb web, int id, string name)
        {
            _web = web;
            ID = id;
            Name = name;
        }

        public int ID { get; private set; }
        public string Name { get; private set; }

        public void AddUser(SPUser user) { _users.Add(user); }

        public bool ContainsCurrentUser
        {
            get
            {
                SPUser current = _web.CurrentUser;
                return current != null && _users.Any(u => u.LoginName == current.LoginName);
            }
        }
    }

    public class SPGroupCollection : IEnumerable
    {
        private readonly SPWeb _web;
        private readonly List<SPGroup> _groups = new List<SPGroup>();

        internal SPGroupCollection(SPWeb web) { _web = web; }

        /// <summary>
        /// A name that is not in the collection makes First throw InvalidOperationException here,
        /// whereas SharePoint throws SPException.
        /// </summary>
        public SPGroup this[string name] { get { return _groups.First(g => g.Name == name); } }

        /// <summary>
        /// The owner and description are ignored here, so the group records neither, whereas
        /// SharePoint sets both on the new group; only the default user, when given, becomes a
        /// member.
        /// </summary>
        public void Add(string name, SPUser owner, SPUser defaultUser, string description)
        {
            var group = new SPGroup(_web, _groups.Count == 0 ? 3 : _groups.Max(g => g.ID) + 1, name);
            if (defaultUser != null)
                group.AddUser(defaultUser);
            _groups.Add(group);
        }

        public SPGroup GetByID(int id)
        {
            var group = _groups.FirstOrDefault(g => g.ID == id);
            if (group == null)
                throw new SPException("Group cannot be found.");
            return group;
        }

        public IEnumerator GetEnumerator() { return _groups.GetEnumerator(); }
    }

    public class SPFormContext
    {
        internal SPFormContext(SPControlMode mode)
        {
            FormMode = mode;
            FieldControlCollection = new ArrayList();
        }

        public SPControlMode FormMode { get; set; }

        /// <summary>The field controls of the form, which SaveButton writes to the item.</summary>
        public ArrayList FieldControlCollection { get; private set; }
    }

    /// <summary>
    /// The context of one request: the list comes from "List" or "SPListId" in the query or from
    /// the page's folder, the item from "ID", the form mode from the page's name.
    /// </summary>
    public class SPContext
    {
        private SPListItem _item;

        private SPContext(SPWeb web, SPList list, int itemId, SPControlMode mode)
        {
            Web = web;
            List = list;
            ItemId = itemId;
            FormContext = new SPFormContext(mode);
        }

        public static SPContext Current
        {
            get
            {
                HttpContext http = HttpContext.Current;
                if (http == null || SPSite.Current == null)
                    return null;
                var context = http.Items["SPContext"] as SPContext;
                if (context == null)
                {
                    SPWeb web = SPSite.Current.RootWeb;
                    HttpRequest request = http.Request;
                    string listId = request.QueryString["List"] ?? request.QueryString["SPListId"];
                    Guid id;
                    SPList list = Guid.TryParse(listId, out id)
                        ? web.Lists.Cast<SPList>().FirstOrDefault(l => l.ID == id)
                        : web.GetList(request.Path);
                    int itemId;
                    int.TryParse(request.QueryString["ID"], out itemId);
                    context = new SPContext(web, list, itemId, ModeOf(request.Path));
                    http.Items["SPContext"] = context;
                }
                return context;
            }
        }

        public static SPContext GetContext(HttpContext context, int itemId, Guid listId, SPWeb web)
        {
            SPContext current = Current;
            if (current != null && current.ListId == listId && current.ItemId == itemId)
                return current;
            return new SPContext(web, web.Lists[listId], itemId, current == null ? SPControlMode.Invalid : current.FormContext.FormMode);
        }

        private static SPControlMode ModeOf(string path)
        {
            string page = System.IO.Path.GetFileName(path).ToLowerInvariant();
            if (page.Contains("newform") || page.Contains("newdocset") || page.Contains("upload"))
                return SPControlMode.New;
            if (page.Contains("editform"))
                return SPControlMode.Edit;
            if (page.Contains("dispform"))
                return SPControlMode.Display;
            return SPControlMode.Invalid;
        }

        public SPWeb Web { get; private set; }
        public SPList List { get; private set; }
        public Guid ListId { get { return List == null ? Guid.Empty : List.ID; } }
        public int ItemId { get; private set; }
        public SPFormContext FormContext { get; private set; }
        public SPRegionalSettings RegionalSettings { get { return Web.RegionalSettings; } }

        /// <summary>The fields of the item's content type.</summary>
        public SPFieldCollection Fields { get { return ListItem == null ? List.Fields : ListItem.ContentType.Fields; } }

        /// <summary>The item named by ID; on a New form without ID, a new item of the query's ContentTypeId.</summary>
        public SPListItem ListItem
        {
            get
            {
                if (_item == null && List != null)
                {
                    if (ItemId > 0)
                        _item = List.GetItemById(ItemId);
                    else
                    {
                        _item = List.AddItem();
                        string ctId = HttpContext.Current == null ? null : HttpContext.Current.Request.QueryString["ContentTypeId"];
                        if (!string.IsNullOrEmpty(ctId) && List.ContentTypes[new SPContentTypeId(ctId)] != null)
                            _item["ContentTypeId"] = ctId;
                    }
                }
                return _item;
            }
        }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            // The delegate runs under the caller's own identity and nothing is elevated, unlike
            // SharePoint, which runs it as the application pool account.
            secureCode();
        }
    }

    public class SPFeatureDefinition
    {
        /// <summary>Stand-in setup: the feature's folder.</summary>
        public SPFeatureDefinition(string rootDirectory) { RootDirectory = rootDirectory; }

        public string RootDirectory { get; private set; }
    }

    public class SPFeatureReceiverProperties
    {
        /// <summary>Stand-in setup: the properties of one activation.</summary>
        public SPFeatureReceiverProperties(SPFeatureDefinition definition) { Definition = definition; }

        public SPFeatureDefinition Definition { get; private set; }
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties) { }
    }
}

namespace Microsoft.SharePoint.Administration
{
    public enum TraceSeverity { None = 0, Verbose = 100, Medium = 50, Monitorable = 15, Unexpected = 10, High = 20 }

    public enum EventSeverity { None = 0, Information = 80, Warning = 50, Error = 40 }

    public class SPDiagnosticsCategory
    {
        public SPDiagnosticsCategory(string name, TraceSeverity traceSeverity, EventSeverity eventSeverity)
        {
            Name = name;
            TraceSeverity = traceSeverity;
            EventSeverity = eventSeverity;
        }

        public string Name { get; private set; }
        public TraceSeverity TraceSeverity { get; private set; }
        public EventSeverity EventSeverity { get; private set; }
    }

    /// <summary>Writes trace lines to System.Diagnostics.Trace; the host's Global.asax sends them to its log file.</summary>
    public class SPDiagnosticsService
    {
        private static readonly SPDiagnosticsService _local = new SPDiagnosticsService();

        public static SPDiagnosticsService Local { get { return _local; } }

        public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity severity, string output, params object[] data)
        {
            string text = data == null || data.Length == 0 ? output : string.Format(output, data);
            Trace.WriteLine(string.Format("{0:u} {1} {2} {3}: {4}", DateTime.UtcNow, id, category.Name, severity, text));
            Trace.Flush();
        }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    /// <summary>Resolves "$Resources:core,Key;" tokens from a small core table per language.</summary>
    public static class SPUtility
    {
        private static readonly Regex Token = new Regex(@"\$Resources:(\w+),(\w+);");

        public static string GetLocalizedString(string source, string defaultResourceFile, uint language)
        {
            if (string.IsNullOrEmpty(source))
                return source;
            return Token.Replace(source, m =>
            {
                string file = m.Groups[1].Value;
                string key = m.Groups[2].Value;
                string value = CoreResources.Get(file, key, language);
                return value ?? m.Value;
            });
        }
    }
}
