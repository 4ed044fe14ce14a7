/*
 * Tests the generated form pages from end to end against the running host. Builder drives a list's
 * form builder page to select a content type's form and save a layout, with optional changes to
 * its settings. Host then opens or posts back the resulting form page under a chosen login, and
 * the assertions check the returned HTML or redirect. A save must come before the page request in
 * every test. Alice and Bob are expected to differ only in Approvers membership: Alice sees what
 * is shown to that group, and Bob does not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xunit;

namespace DortaLix.Tests
{
    /// <summary>The generated form pages, opened and saved on the running host as users would.</summary>
    public class FormPageTests
    {
        /// <summary>
        /// Login claims sent in Host's SPLogin cookie; the assertions expect Alice, not Bob, to
        /// belong to the group whose id is Approvers.
        /// </summary>
        private const string Alice = "i:0#.w|contoso\\alice";
        private const string Bob = "i:0#.w|contoso\\bob";
        /// <summary>
        /// Group id used both in field security rules and in layout permission JSON, so it must
        /// match the id the host gives that group.
        /// </summary>
        private const string Approvers = "4";

        /// <summary>
        /// Builds a security attribute: hide true makes a hide rule and false a read-only rule,
        /// because the two flags are always set opposite. The JSON is percent-encoded so its quotes
        /// cannot end the double-quoted attribute, and the leading space lets the result be
        /// appended right after the element's id.
        /// </summary>
        private static string Security(string fieldId, bool hide, params string[] groups)
        {
            string json = JsonConvert.SerializeObject(new { FieldId = fieldId, SelectedGroup = groups, SelectedUsers = new string[0], ShowAll = false, ShowSelected = true, SecurityTypeHide = hide, SecurityTypeReadOnly = !hide });
            return " security=\"" + Uri.EscapeDataString(json) + "\"";
        }

        private static Builder EditFormOf(string contentType)
        {
            // Constructing the builder reads the list's content type ids from the home page and
            // loads the builder page, so Select can post back at once.
            var builder = new Builder("Requests");
            // "Request" maps to content type index 1 and any other name to index 0, so this
            // depends on the order in which the home page links them.
            builder.Select("ct_Edit_" + builder.ContentTypes[contentType == "Request" ? 1 : 0]);
            return builder;
        }

        /// <summary>
        /// A fresh Host for each call means the request carries only this login's cookie. kind and
        /// item must match the home page link text, e.g. "Edit Laptop", and query is appended to
        /// the link as is.
        /// </summary>
        private static string Open(string login, string kind = "Edit", string item = "Laptop", string query = "")
        {
            return new Host(login).Get(Host.FormLink(kind, item) + query);
        }

        [Fact]
        public void TheLayoutForTheUsersGroupWinsOverTheDefault()
        {
            // The Default layout is saved with Priority 5 first. The group layout is then added
            // from the page's own $settings, with Priority replaced by 1 and Groups by Approvers.
            // The Replace calls match exact serialized text, so a change in JSON formatting would
            // leave the settings unchanged without any error.
            var builder = EditFormOf("Request");
            builder.Save(builder.Row("Title"), null, s => s.Priority = 5);
            builder.Action("newLayoutPostbackId", "Approvers", new Dictionary<string, string>
            {
                { "render", builder.Row("Title") + builder.Row("Amount") },
                { "settings", builder.Field("$settings").Replace("\"Priority\":5", "\"Priority\":1").Replace("\"Groups\":[]", "\"Groups\":[{\"label\":\"Approvers\",\"value\":\"" + Approvers + "\"}]") }
            });

            // Both pages are fetched before the extra layout is deleted, and the deletion comes
            // before the assertions, so it still runs when an assertion fails.
            string alices = Open(Alice), bobs = Open(Bob);
            builder.Action("deleteLayoutPostbackId", "");

            Assert.Contains("AmountField", alices);
            Assert.Contains("TitleField", bobs);
            Assert.DoesNotContain("AmountField", bobs);
        }

        [Fact]
        public void ALayoutForALoginAppliesToThatUserOnly()
        {
            var builder = EditFormOf("Request");
            // The backslash in the login is doubled so the JSON string decodes back to the single
            // backslash in Bob's claim.
            builder.Save(builder.Row("Amount"), null, s => s.Permission.Users = JsonConvert.DeserializeObject("[{\"label\":\"Bob\",\"value\":\"" + Bob.Replace("\\", "\\\\") + "\"}]"));

            Assert.Contains("AmountField$TextField", Open(Bob));
            string alices = Open(Alice);
            // Alice matches no layout, so she is expected to get the error form instead of any
            // field.
            Assert.Contains("dortalix-error", alices);
            Assert.DoesNotContain("AmountField", alices);
        }

        [Fact]
        public void AHiddenFieldIsShownToTheListedGroupOnly()
        {
            var builder = EditFormOf("Request");
            // Only Amount carries a rule, a hide rule for Approvers. Title has none and stays
            // visible to everyone.
            builder.Save(builder.Row("Title") + builder.Row("Amount", Security(builder.FieldId("Amount"), true, Approvers)));

            Assert.Contains("AmountField$TextField", Open(Alice));
            string bobs = Open(Bob);
            Assert.Contains("TitleField$TextField", bobs);
            Assert.DoesNotContain("AmountField", bobs);
        }

        [Fact]
        public void AReadOnlyFieldIsShownAsTextOnAnExistingItemAndLeftOutOfANewOne()
        {
            var builder = EditFormOf("Request");
            string amount = builder.Row("Amount", Security(builder.FieldId("Amount"), false, Approvers));
            // NewForm is sent as the save postback argument. The test later opens the content
            // type's new form page, so that page is expected to get the layout too.
            builder.Save(builder.Row("Title") + amount, new { NewForm = true });

            string edit = Open(Bob);
            Assert.DoesNotContain("AmountField$TextField", edit);
            // Bob gets the existing value as plain text after the label instead of an input; the
            // pattern accepts only digits.
            Assert.Matches("Amount</label></div><div>[0-9]+</div>", edit);
            Assert.Contains("AmountField$TextField", Open(Alice));
            var request = Host.List("Requests").ContentTypes[1];
            // The new form page name is "vf_" plus the first 15 characters of the content type id
            // plus "_NewForm.aspx", the same prefix rule used for the other vf_ pages here.
            string create = new Host(Bob).Get("/Lists/Requests/vf_" + request.Substring(0, 15) + "_NewForm.aspx?ContentTypeId=" + request);
            Assert.Contains("TitleField$TextField", create);
            // On a new item, the read-only field is expected to be left out for Bob rather than
            // shown as empty text.
            Assert.DoesNotContain("AmountField", create);
        }

        [Fact]
        public void AReadOnlyTabShowsItsFieldsAsTextAndAHiddenOneIsLeftOut()
        {
            var builder = EditFormOf("Request");
            // Builds a tab div whose security rule is keyed by the tab id instead of a field id.
            // Here tab1 gets a read-only rule and tab2 a hide rule, both lifted for Approvers.
            Func<string, bool, string> tab = (id, hide) => "<div hide=\"" + id + "\"" + Security(id, hide, Approvers) + "\"=\"\">";
            builder.Save(tab("tab1", false) + builder.Row("Title") + "</div>" + tab("tab2", true) + builder.Row("Amount") + "</div>");

            string bobs = Open(Bob);
            // A field inside the read-only tab becomes text for Bob, just as a read-only field
            // does.
            Assert.Matches("Title</label></div><div>[^<]+</div>", bobs);
            Assert.DoesNotContain("AmountField", bobs);
            string alices = Open(Alice);
            Assert.Contains("TitleField$TextField", alices);
            Assert.Contains("AmountField$TextField", alices);
        }

        /// <summary>
        /// Opens the edit form without a login cookie and finds the text input whose name ends with
        /// "$&lt;field&gt;Field$TextField". The submit control is found by its name suffix and
        /// posted with the value "Save", which is how a named submit input is posted back, together
        /// with every other hidden and text field of the page. First throws if no such input
        /// exists, and a missing button gives an empty name.
        /// </summary>
        private static Host SaveOnEditForm(string field, string value, string button, string query = "")
        {
            var host = new Host();
            host.Get(Host.FormLink("Edit", "Laptop") + query);
            string input = Host.Fields(host.Page).Keys.First(k => k.EndsWith("$" + field + "Field$TextField"));
            string save = Regex.Match(host.Page, @"name=""([^""]+\$" + Regex.Escape(button) + @")""").Groups[1].Value;
            host.PostBack(new Dictionary<string, string> { { input, value }, { save, "Save" } });
            return host;
        }

        [Fact]
        public void SavingTheDesignedFormUpdatesTheItem()
        {
            var builder = EditFormOf("Request");
            builder.Save(builder.Row("Amount"));
            // The button name suffix differs from the one in the redirect test; the test passes
            // the suffix the saved form page is expected to use.
            var host = SaveOnEditForm("Amount", "1500", "savebutton1$diidIOSaveItem");

            // Host does not follow redirects, so the Location header is read directly. Without a
            // RedirectUrl the save is expected to send the user to "/".
            Assert.Equal("/", host.Response.Headers.Location.OriginalString);
            Assert.Contains("value=\"1500\"", Open(Bob));
        }

        [Fact]
        public void SavingWithARedirectUrlGoesThere()
        {
            var builder = EditFormOf("Request");
            // RedirectUrl is stored percent-encoded, and the Location header is expected to carry
            // the decoded path.
            builder.Save(builder.Row("Status"), null, s => s.RedirectUrl = Uri.EscapeDataString("/default.aspx?saved=1"));

            var host = SaveOnEditForm("Status", "Approved", "PriradorSave$diidIOSaveItem");
            Assert.Equal("/default.aspx?saved=1", host.Response.Headers.Location.OriginalString);
            Assert.Contains("value=\"Approved\"", Open(Bob));

            // With IsDlg=1 the save is expected to answer with a script that navigates the parent
            // window and closes the dialog, instead of sending a redirect.
            host = SaveOnEditForm("Status", "Closed", "PriradorSave$diidIOSaveItem", "&IsDlg=1");
            Assert.StartsWith("<script type=\"text/javascript\"> window.parent.location.href=\"/default.aspx?saved=1\";window.frameElement.commonModalDialogClose();</script>", host.Page);
            Assert.Contains("value=\"Closed\"", Open(Bob));
        }

        [Fact]
        public void NoLayoutForTheUserShowsTheErrorForm()
        {
            var builder = EditFormOf("Request");
            // The only layout is limited to Approvers, so Bob matches nothing and is expected to
            // get the error form.
            builder.Save(builder.Row("Title"), null, s => s.Permission.Groups = JsonConvert.DeserializeObject("[{\"label\":\"Approvers\",\"value\":\"" + Approvers + "\"}]"));

            Assert.Contains("dortalix-error", Open(Bob));
            Assert.DoesNotContain("dortalix-error", Open(Alice));
        }

        [Fact]
        public void SavingTheNewFormOfADocumentSetCreatesItAndOpensItsHome()
        {
            var builder = new Builder("Documents");
            // Content type index 1 of Documents, in home page link order, is used as the document
            // set content type.
            string projects = builder.ContentTypes[1];
            builder.Select("ct_New_" + projects);
            builder.Save(builder.Row("FileLeafRef") + builder.Row("Category"));

            var host = new Host();
            // The new document set page follows the same "vf_" plus 15-character prefix naming as
            // the other form pages.
            host.Get("/Docs/Forms/vf_" + projects.Substring(0, 15) + "_newdocset.aspx?ContentTypeId=" + projects);
            var fields = Host.Fields(host.Page);
            // This save button is fired by putting its name in __EVENTTARGET, not by posting a
            // name and value as on the edit forms.
            string button = Regex.Match(host.Page, @"name=""([^""]+\$PriradorBtnSave)""").Groups[1].Value;
            host.PostBack(new Dictionary<string, string>
            {
                { fields.Keys.First(k => k.EndsWith("$FileLeafRefField$TextField")), "Apollo" },
                { fields.Keys.First(k => k.EndsWith("$CategoryField$TextField")), "Space" },
                { "__EVENTTARGET", button }
            });

            // The expected redirect goes to the set's home page with the new item's ID and its
            // folder "Docs/Apollo". The space in "Document Set" may come back encoded or not.
            Assert.Matches(@"^/Docs/Forms/Document(%20| )Set/docsethomepage\.aspx\?ID=\d+&RootFolder=Docs/Apollo$", host.Response.Headers.Location.OriginalString);
            // The display form is designed only after the set exists, so the Category value posted
            // on the new form can be checked there.
            builder.Select("ct_Display_" + projects);
            builder.Save(builder.Row("Category"));
            Assert.Contains("Category</label></div><div>Space</div>", new Host().Get(Host.FormLink("Display", "Apollo")));
        }

        [Fact]
        public void SaveAndCheckInChecksTheFileIn()
        {
            var builder = new Builder("Documents");
            string document = builder.ContentTypes[0];
            builder.Select("ct_New_" + document);
            // AddCheckinBtn adds a second save button that also checks the file in.
            builder.Save(builder.Row("Title"), null, s => s.AddCheckinBtn = true);

            var host = new Host();
            // Item 1 of Documents is opened through its content type's Upload page, which acts as
            // the edit form here.
            host.Get("/Docs/Forms/vf_" + document.Substring(0, 15) + "_Upload.aspx?ID=1");
            Assert.Contains("value=\"Save &amp; Check-In\"", host.Page);
            // The home page is expected to mark the file as checked out before the save, with this
            // exact newline and indentation.
            Assert.Contains("Display Report.txt</a>\n      (checked out)", new Host().Get("/"));
            string checkin = Regex.Match(host.Page, @"name=""([^""]+\$PriradorCheckin\$diidIOSaveItem)""").Groups[1].Value;
            // The Title input and the check-in button are posted together, the button by name and
            // caption, as an ordinary submit would.
            host.PostBack(new Dictionary<string, string> { { Host.Fields(host.Page).Keys.First(k => k.EndsWith("$TitleField$TextField")), "Checked in report" }, { checkin, "Save & Check-In" } });

            Assert.Equal("/", host.Response.Headers.Location.OriginalString);
            // After check-in the home page should no longer show the checked-out mark, and the new
            // title is read back from the same page.
            Assert.DoesNotContain("(checked out)", new Host().Get("/"));
            Assert.Contains("value=\"Checked in report\"", new Host().Get("/Docs/Forms/vf_" + document.Substring(0, 15) + "_Upload.aspx?ID=1"));
        }
    }
}
