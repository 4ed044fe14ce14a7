/*
 * Acts as a simple browser against the host at Url and blocks on every request. Host keeps the
 * last page, the URL of the last Get and the last response, so PostBack can resend the page's own
 * hidden and text inputs with some values changed. Its static helpers scrape the home page for
 * list ids, content type ids and form links. Builder extends it for a list's form builder page: it
 * posts __EVENTTARGET/__EVENTARGUMENT actions and builds designer markup from the fields JSON that
 * the page embeds. Everything is read with regular expressions over exact markup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;

namespace DortaLix.Tests
{
    /// <summary>
    /// A browser on the running host (test.sh starts it): pages, their hidden fields, postbacks.
    /// </summary>
    public class Host
    {
        /// <summary>
        /// The DORTALIX_HOST environment variable overrides the default local address.
        /// </summary>
        public static readonly string Url = Environment.GetEnvironmentVariable("DORTALIX_HOST") ?? "http://127.0.0.1:18080";
        private readonly HttpClient _client;
        public string Page { get; private set; }
        public string PageUrl { get; private set; }
        public HttpResponseMessage Response { get; private set; }

        /// <summary>
        /// The login travels URL-encoded in the SPLogin cookie because the claim contains a pipe
        /// and a backslash. With no login, no cookie is sent. Redirects are not followed, so tests
        /// can read the status and Location of a save response.
        /// </summary>
        public Host(string login = null)
        {
            var cookies = new CookieContainer();
            if (login != null)
                cookies.Add(new Uri(Url), new Cookie("SPLogin", HttpUtility.UrlEncode(login)));
            _client = new HttpClient(new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = false });
        }

        public string Get(string url)
        {
            // Only Get records PageUrl, so a PostBack after a Post still goes to the URL of the
            // last Get.
            PageUrl = url;
            Response = _client.GetAsync(Url + url).Result;
            return Page = Response.Content.ReadAsStringAsync().Result;
        }

        public string Post(string url, IDictionary<string, string> fields)
        {
            // The fields go as an ordinary urlencoded form body. Page and Response are replaced,
            // but PageUrl is not.
            Response = _client.PostAsync(Url + url, new FormUrlEncodedContent(fields)).Result;
            return Page = Response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Posts the current page's form back with its fields, the given ones changed.</summary>
        public string PostBack(IDictionary<string, string> changes)
        {
            // Starts from every hidden and text input of the current page. Each change then
            // overwrites an existing value or adds a new name, such as a button or __EVENTTARGET.
            var fields = Fields(Page);
            foreach (var change in changes)
                fields[change.Key] = change.Value;
            return Post(PageUrl, fields);
        }

        /// <summary>
        /// Gathers only named inputs of type hidden or text. Submit buttons, checkboxes, selects
        /// and textareas are left out, so callers add a button themselves. When a name repeats, the
        /// last input wins, and an input without a value becomes "".
        /// </summary>
        public static Dictionary<string, string> Fields(string page)
        {
            var fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(page, @"<input\b[^>]*>"))
            {
                string type = Attr(input.Value, "type");
                string name = Attr(input.Value, "name");
                if (name != null && (type == "hidden" || type == "text"))
                    fields[name] = Attr(input.Value, "value") ?? "";
            }
            return fields;
        }

        public static string Attr(string tag, string name)
        {
            // The attribute must be double-quoted and preceded by whitespace. The name goes into
            // the pattern unescaped, and a found value is HTML-decoded, e.g. "&amp;" becomes "&".
            var match = Regex.Match(tag, @"\s" + name + @"=""([^""]*)""");
            return match.Success ? HttpUtility.HtmlDecode(match.Groups[1].Value) : null;
        }

        public string Field(string nameEnd)
        {
            // Matches on the end of the name because server controls carry generated prefixes.
            // First throws when nothing matches.
            return Fields(Page).First(f => f.Key.EndsWith(nameEnd)).Value;
        }

        /// <summary>The seeded lists: title, id and content type ids, as the home page links them.</summary>
        public static (Guid Id, string[] ContentTypes) List(string title)
        {
            string home = new Host().Get("/");
            // Cuts the home page from the list's heading to the first "</ul>" after it. A missing
            // heading makes IndexOf return -1, and Substring then throws.
            string part = home.Substring(home.IndexOf("<h2>" + title + "</h2>"));
            part = part.Substring(0, part.IndexOf("</ul>"));
            var id = Guid.Parse(Regex.Match(part, "SPListId=([0-9a-f-]+)").Groups[1].Value);
            // Content type ids are returned in the order the home page links them, and tests index
            // into this array.
            return (id, Regex.Matches(part, "ContentTypeId=(0x[0-9A-F]+)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray());
        }

        /// <summary>The form page URL of an item as the home page links it (the content type's form URL).</summary>
        public static string FormLink(string kind, string itemName)
        {
            string home = new Host().Get("/");
            // Matches link text "<kind> <item>", e.g. "Edit Laptop". A missing link yields "", so
            // callers would then request just the path they append.
            return HttpUtility.HtmlDecode(Regex.Match(home, @"<a href=""([^""]+)"">" + kind + " " + Regex.Escape(itemName) + "</a>").Groups[1].Value);
        }
    }

    /// <summary>The form builder page of one list, driven as its script drives it.</summary>
    public class Builder : Host
    {
        private readonly string _url;

        public Builder(string listTitle, string login = null) : base(login)
        {
            // The list is looked up first because the builder URL needs its id. The builder page
            // is then loaded, so Page holds its fields for the first postback.
            var list = List(listTitle);
            ListId = list.Id;
            ContentTypes = list.ContentTypes;
            _url = "/_layouts/15/DortaLix/Builder.aspx?SPListId=" + ListId;
            Get(_url);
        }

        public Guid ListId { get; private set; }
        public string[] ContentTypes { get; private set; }

        public string Action(string target, string argument, IDictionary<string, string> fields = null)
        {
            var changes = new Dictionary<string, string> { { "__EVENTTARGET", target }, { "__EVENTARGUMENT", argument } };
            foreach (var field in fields ?? new Dictionary<string, string>())
                changes["ctl00$PlaceHolderMain$" + field.Key] = field.Value;
            return PostBack(changes);
        }

        public string Select(string formId)
        {
            return Action("ctypes_formPostbackId", formId);
        }

        /// <summary>Saves the Default layout: new settings changed by the caller, the designer's JSON and render markup.</summary>
        public string Save(string render, object saveArg = null, Action<dynamic> settings = null)
        {
            // Starts from the default FormSettings JSON as a dynamic object, so the callback can
            // change any property, even nested ones such as Permission.Users. The designer JSON is
            // always the fixed "{\"rows\":1}".
            dynamic current = JsonConvert.DeserializeObject(new DortaLix.Model.FormSettings().GetJson());
            settings?.Invoke(current);
            return Action("savePostbackId", JsonConvert.SerializeObject(saveArg ?? new { }), new Dictionary<string, string>
            {
                { "settings", JsonConvert.SerializeObject(current) },
                { "jsonForm", "{\"rows\":1}" },
                { "render", render }
            });
        }

        public string Script(string name)
        {
            // Reads "window.<name> = ...;" from the page. "." does not cross lines and the match
            // is greedy, so the value runs to the last ";" on that line.
            return Regex.Match(Page, "window." + name + @" = (.*);").Groups[1].Value;
        }

        /// <summary>The id of a field, from the page's fields JSON.</summary>
        public string FieldId(string internalName)
        {
            // First throws when no field has this internal name.
            return ((IEnumerable<dynamic>)JsonConvert.DeserializeObject(Script("json_fields"))).First(f => (string)f.InternalName == internalName).Id;
        }

        /// <summary>A designer row: a label for the field and its field tag.</summary>
        public string Row(string internalName, string attributes = "")
        {
            string id = FieldId(internalName);
            // A row has the same shape as the designer's: the field's label, then a field tag
            // whose attributes, such as a security rule, follow the id unchanged.
            return "<div class=\"row\"><div><label for=\"" + id + "\">" + internalName + "</label></div><div><field id=\"" + id + "\"" + attributes + "></field></div></div>";
        }

        public string[] Layouts()
        {
            // Layout names come from ribbon element ids of the form
            // "Ribbon.DortaLix.Layouts.<name>" and are HTML-decoded.
            return Regex.Matches(Page, @"id=""Ribbon\.DortaLix\.Layouts\.([^""]+)""").Cast<Match>().Select(m => HttpUtility.HtmlDecode(m.Groups[1].Value)).ToArray();
        }
    }
}
