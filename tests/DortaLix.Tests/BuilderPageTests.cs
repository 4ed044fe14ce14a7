/*
 * Each test drives the builder page of the "Requests" list through the running host: it opens the
 * page, posts actions as the designer's script does, and then reads back the page markup, hidden
 * fields and script variables. Content types are picked by index: 0 is the item type with the
 * "First item" row and 1 is the request type that has an Amount field. Some tests fetch the list's
 * form pages through a fresh Host to check what saving or resetting changed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using DortaLix.Utils;
using Newtonsoft.Json;
using Xunit;

namespace DortaLix.Tests
{
    /// <summary>The builder page's actions, posted to the running host as the designer's script posts them.</summary>
    public class BuilderPageTests
    {
        [Fact]
        public void OpeningShowsLicenceNoticeTabAndPageData()
        {
            // A list with no licence gives the expired notice and no designer element, yet still
            // shows a New, Edit and Display ribbon tab for every content type.
            var builder = new Builder("Requests");
            string page = builder.Page;

            Assert.Contains("Your License of DortaLix is expired.", page);
            Assert.Contains("/_layouts/15/images/DortaLix/attention.gif", page);
            Assert.DoesNotContain("id=\"designer\"", page);
            foreach (string ct in builder.ContentTypes)
                foreach (string kind in new[] { "New", "Edit", "Display" })
                    Assert.Contains("id=\"Ribbon.DortaLix.Forms.ct_" + kind + "_" + ct + "\"", page);
            // The layout held in the $selectedForm hidden field must be one of the layouts the
            // page lists.
            Assert.Contains(builder.Field("$selectedForm"), builder.Layouts());
            Assert.Contains("\"InternalName\":\"Title\"", builder.Script("json_fields"));
            Assert.Contains("\"label\":\"Approvers\"", builder.Script("json_siteGroups"));
            Assert.Contains("\"Title\":\"Default\"", builder.Script("json_settings_form"));
            // Script variables hold JSON, so string values keep their quotes, as in "\"Edit\"".
            Assert.Equal("\"Edit\"", builder.Script("formType"));
            Assert.Equal("\"Requests\"", builder.Script("listName"));
        }

        [Fact]
        public void TheRibbonButtonsRunTheirScripts()
        {
            var builder = new Builder("Requests");
            string item = builder.ContentTypes[0];
            // The pattern takes only the opening tag of the button for the first content type's
            // New form, so that its attributes can be read.
            var button = System.Text.RegularExpressions.Regex.Match(builder.Page, "<button[^>]*id=\"Ribbon.DortaLix.Forms.ct_New_" + item + "\"[^>]*>").Value;

            Assert.Equal("window.fluentDropDownSelectedItem = '(Item) New Form';window.changeType('ctypes_formPostbackId','ct_New_" + item + "');", Host.Attr(button, "onclick"));
            Assert.Equal("(Item) New Form", Host.Attr(button, "title"));
        }

        [Fact]
        public void MissingOrBadListIdLoadsNothing()
        {
            // An empty query and a non-GUID SPListId must both load no list. The page must show no
            // ribbon tabs, an empty json_fields and no selected form.
            foreach (string query in new[] { "", "?SPListId=not-a-guid" })
            {
                var host = new Host();
                string page = host.Get("/_layouts/15/DortaLix/Builder.aspx" + query);
                Assert.Contains("Your License of DortaLix is expired.", page);
                Assert.DoesNotContain("Ribbon.DortaLix", page);
                Assert.Contains("window.json_fields = '';", page);
                Assert.Equal("", host.Field("$selectedForm"));
            }
        }

        [Fact]
        public void SelectingAFormLoadsIt()
        {
            var builder = new Builder("Requests");
            string request = builder.ContentTypes[1];
            builder.Select("ct_Display_" + request);

            // Selecting a form chooses its "_Default" layout, which is the only one it has until
            // another layout is saved.
            Assert.Equal("ct_Display_" + request + "_Default", builder.Field("$selectedForm"));
            Assert.Equal("\"Display\"", builder.Script("formType"));
            Assert.Contains("\"InternalName\":\"Amount\"", builder.Script("json_fields"));
            Assert.Equal(new[] { "ct_Display_" + request + "_Default" }, builder.Layouts());
        }

        [Fact]
        public void SavingWritesTheFormPageAndPointsTheContentTypeAtIt()
        {
            var builder = new Builder("Requests");
            string request = builder.ContentTypes[1];
            builder.Select("ct_Edit_" + request);
            // Saving both rows with DisplayForm set points the Edit and Display links at new vf_
            // pages. Their names carry the first 15 characters of the content type id, followed by
            // _EditForm or _DispForm.
            builder.Save(builder.Row("Title") + builder.Row("Amount"), new { DisplayForm = true });

            string edit = Host.FormLink("Edit", "Laptop");
            string display = Host.FormLink("Display", "Laptop");
            Assert.StartsWith("/Lists/Requests/vf_" + request.Substring(0, 15) + "_EditForm.aspx", edit);
            Assert.StartsWith("/Lists/Requests/vf_" + request.Substring(0, 15) + "_DispForm.aspx", display);
            Assert.Contains("{\"rows\":1}", builder.Script("json_form"));
            // The saved edit page is fetched fresh. It shows the Title value "Laptop" and an
            // Amount text box, whose name joins the field ID with the stub's inner TextField.
            // Status is absent because it was not among the saved rows.
            var form = new Host().Get(edit);
            Assert.Contains("value=\"Laptop", form);
            Assert.Contains("AmountField$TextField", form);
            Assert.DoesNotContain("StatusField", form);
            Assert.Contains("Title</label></div><div>Laptop</div>", new Host().Get(display));
        }

        [Fact]
        public void SavingAsANewLayoutThenDeletingIt()
        {
            var builder = new Builder("Requests");
            string request = builder.ContentTypes[1];
            builder.Select("ct_New_" + request);
            builder.Save(builder.Row("Title"));
            // The same name is posted twice on purpose. The layouts list must then hold that name
            // once, so a repeat save does not add a duplicate.
            builder.Action("newLayoutPostbackId", "Managers' \"A\"", new Dictionary<string, string> { { "render", builder.Row("Amount") }, { "jsonForm", "{}" } });
            builder.Action("newLayoutPostbackId", "Managers' \"A\"", new Dictionary<string, string> { { "render", builder.Row("Title") }, { "jsonForm", "{}" } });

            Assert.Equal("ct_New_" + request + "_Managers' \"A\"", builder.Field("$selectedForm"));
            Assert.Equal(new[] { "ct_New_" + request + "_Default", "ct_New_" + request + "_Managers' \"A\"" }, builder.Layouts());
            var button = System.Text.RegularExpressions.Regex.Matches(builder.Page, "<button[^>]*>").Cast<System.Text.RegularExpressions.Match>().Single(b => Host.Attr(b.Value, "title") == "Managers' \"A\"").Value;
            Assert.Equal("window.fluentDropDownSelectedItem = 'Managers\\u0027 \\\"A\\\"';window.changeType('ctypes_formPostbackId','ct_New_" + request + "_Managers\\u0027 \\\"A\\\"');", Host.Attr(button, "onclick"));

            // Deleting the selected layout leaves only Default, which becomes the selection again.
            builder.Action("deleteLayoutPostbackId", "");
            Assert.Equal("ct_New_" + request + "_Default", builder.Field("$selectedForm"));
            Assert.Equal(new[] { "ct_New_" + request + "_Default" }, builder.Layouts());
        }

        [Fact]
        public void ResettingPointsTheFormBackAtTheStandardPage()
        {
            var builder = new Builder("Requests");
            string item = builder.ContentTypes[0];
            builder.Select("ct_Display_" + item);
            // The Display form is first moved to a vf_ page, so the reset has something to undo.
            builder.Save(builder.Row("Title"));
            Assert.Contains("vf_", Host.FormLink("Display", "First item"));

            builder.Action("resetPostbackId", "");
            Assert.StartsWith("/Lists/Requests/DispForm.aspx", Host.FormLink("Display", "First item"));
        }

        [Fact]
        public void ResettingAllPointsEveryFormBack()
        {
            var builder = new Builder("Requests");
            builder.Select("ct_Edit_" + builder.ContentTypes[0]);
            builder.Save(builder.Row("Title"), new { DisplayForm = true });
            Assert.Contains("vf_", Host.FormLink("Edit", "First item"));

            // This action's name has no "Id" suffix. It resets both the Edit and Display links of
            // the item.
            builder.Action("resetAllPostback", "");
            Assert.StartsWith("/Lists/Requests/EditForm.aspx", Host.FormLink("Edit", "First item"));
            Assert.StartsWith("/Lists/Requests/DispForm.aspx", Host.FormLink("Display", "First item"));
        }

        [Fact]
        public void ExportDownloadsWhatImportShows()
        {
            var builder = new Builder("Requests");
            // The Css value is changed so that the imported settings can be told apart from the
            // original ones.
            string settings = builder.Field("$settings").Replace("\"Css\":\"\"", "\"Css\":\".exported{}\"");
            var export = new Host();
            string file = export.Post("/_layouts/15/DortaLix/FormSettingsExportHandler.ashx", new Dictionary<string, string>
            {
                { "Settings", System.Uri.EscapeDataString(settings) },
                { "NameFile", System.Uri.EscapeDataString("Requests \"Edit\"") }
            });

            // The download name drops the double quotes from "Requests \"Edit\"" and appends
            // ".txt". The body is compressed text that StringCompressor can expand.
            Assert.Equal("\"Requests Edit.txt\"", export.Response.Content.Headers.ContentDisposition.FileName);
            Assert.Contains("\"Css\":\".exported{}\"", StringCompressor.DecompressString(file));

            builder.Action("importPostbackId", "", new Dictionary<string, string> { { "importData", file } });
            Assert.Contains("\"Css\":\".exported{}\"", builder.Script("json_settings_form"));
        }

        [Fact]
        public void SearchUserAnswersVisibleDirectoryUsersLessTheGivenLogins()
        {
            var builder = new Builder("Requests");
            // SearchUser is posted as a page method with a JSON body. Its answer wraps a JSON
            // string in "d", which is parsed a second time.
            var request = new StringContent(JsonConvert.SerializeObject(new { filter = "CONTOSO.COM", logins = new[] { "i:0#.w|contoso\\bob" } }), Encoding.UTF8, "application/json");
            var response = new HttpClient().PostAsync(Host.Url + "/_layouts/15/DortaLix/Builder.aspx/SearchUser?SPListId=" + builder.ListId, request).Result;
            dynamic answer = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
            var users = ((IEnumerable<dynamic>)JsonConvert.DeserializeObject((string)answer.d)).Select(u => (string)u.label).ToArray();

            // The filter keeps matching directory users and drops bob's login, so two labels
            // remain in this order.
            Assert.Equal(new[] { "Site Owner", "Alice Smith" }, users);
        }
    }
}
