/*
 * Runs form generation, layout saving, form resets and the form web part in this process against
 * an in-memory SharePoint object model whose files live under a temp folder. xUnit builds a new
 * instance for each test, so the constructor gives every test a document library with an
 * append-only Notes field and three content types, plus a current HttpContext. Generate feeds
 * designer markup and FormSettings to FormHelper.GenerateFormXsl. Other tests write empty form
 * pages under the site's root directory, add EnhancedDataFormWebPart to them and call FormInfo or
 * FormHelper. Tests that need another request URL replace HttpContext.Current themselves.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using DortaLix.Enums;
using DortaLix.Features.DortaLix.Reg;
using DortaLix.Model;
using DortaLix.Utils;
using EasyRibbon.Libraries;
using DortaLix.WebPart;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Prirador.Licensing.Registration;
using Xunit;

namespace DortaLix.Tests
{
    /// <summary>The form rules, run in this process on a site of the SharePoint stand-in.</summary>
    public class RulesTests
    {
        /// <summary>
        /// The repository root is found once, for loading the feature definition from its folder.
        /// </summary>
        private static readonly string Repository = FindRepository();
        private readonly SPList _list;

        public RulesTests()
        {
            // All instances share this fixed temp folder as their root.
            string root = Path.Combine(Path.GetTempPath(), "dortalix-tests");
            Directory.CreateDirectory(root);
            SPWeb web = SPSite.Create("", root, new SPUser(1, "i:0#.w|contoso\\owner", "owner@contoso.com", "Owner")).RootWeb;
            _list = web.Lists[web.Lists.Add("Library", "Library", SPListTemplateType.DocumentLibrary)];
            _list.Fields.Add("Notes", SPFieldType.Note, false);
            ((SPFieldMultiLineText)_list.Fields.GetFieldByInternalName("Notes")).AppendOnly = true;
            // Each content type gets Title so forms for any of them can render it. Tests use them
            // by index 0 to 2 in this order.
            foreach (var ct in new[] { "0x010100AA11BB22CC33DD44EE55FF6677", "0x0120D52000AA11BB22CC33DD44EE55FF66", "0x0120D520A80800AA11BB22CC33DD44EE55" })
                _list.ContentTypes.Add(new SPContentType(new SPContentTypeId(ct), _list.ContentTypes, ct)).AddField(_list.Fields.GetFieldByInternalName("Title"));
            // Mono reads the trace settings from web.config when a request is current: read them first.
            System.Diagnostics.Trace.Listeners.Clear();
            // A request for default.aspx is set after the listeners are cleared, so code that
            // reads HttpContext.Current finds one.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/default.aspx", ""), new HttpResponse(TextWriter.Null));
        }

        /// <summary>
        /// Walks up from the test binaries until a folder holds DortaLix.slnx. The trailing "/" is
        /// trimmed so GetDirectoryName moves up one level each time.
        /// </summary>
        private static string FindRepository()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "DortaLix.slnx")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        private string Id(string field)
        {
            // Field ids are GUIDs, and their string form is what designer field tags carry.
            return _list.Fields.GetFieldByInternalName(field).Id.ToString();
        }

        private GenerateXSLData Generate(TypeForm type, string render, Action<FormSettings> change = null)
        {
            // Only RenderForm is set before the callback runs, so any other setting a test needs
            // comes from change.
            var settings = new FormSettings { RenderForm = render };
            change?.Invoke(settings);
            return FormHelper.GenerateFormXsl(type, _list.Fields, settings);
        }

        [Fact]
        public void FeatureActivationRegistersTheProductAndDeactivationUnregistersIt()
        {
            // Activation runs here without a current request.
            HttpContext.Current = null;
            var properties = new SPFeatureReceiverProperties(new SPFeatureDefinition(Path.Combine(Repository, "DortaLix", "Features", "DortaLix")));
            new DortaLixEventReceiver().FeatureActivated(properties);
            Assert.Contains("DortaLix", ProductRegistrar.RegisteredProducts);
            new DortaLixEventReceiver().FeatureDeactivating(properties);
            Assert.DoesNotContain("DortaLix", ProductRegistrar.RegisteredProducts);
        }

        [Fact]
        public void AStandardButtonIsLocalizedForItsLanguage()
        {
            // Language 1031 selects the localized title and the "1031" image folder. The id is
            // expected to be "Button" plus three digits.
            var button = ControlLibrary.StandardButtons.Calendar_Calendar.Settings_ListPermissions("openPermissions();", 1031);

            Assert.Matches("^Button[0-9]{3}$", button.Id);
            Assert.Equal("Listenberechtigungen", button.Title);
            Assert.Equal("Listenberechtigungen", button.ToolTip.Title);
            Assert.Equal("$Resources:core,cui_STT_ButListPermissions;", button.ToolTip.Description);
            Assert.Equal("/_layouts/15/1031/images/formatmap16x16.png", button.Image.Url16);
            Assert.Equal("/_layouts/15/1031/images/formatmap32x32.png", button.Image.Url32);
            // X and Y are the cell of the button image in the sprite.
            Assert.Equal(new[] { 13, 0 }, new[] { button.Image.X, button.Image.Y });
            Assert.Equal("openPermissions();", button.CommandJavaScript);
        }

        [Fact]
        public void AButtonWithoutLanguageIsEnglish()
        {
            // With no language given, the English texts and the 1033 image folder are expected.
            var button = ControlLibrary.StandardButtons.ListForm_Edit.Commit_Cancel("cancel();");

            Assert.Equal("Cancel", button.Title);
            Assert.Equal("Cancel the changes and return to the list.", button.ToolTip.Description);
            Assert.Equal("/_layouts/15/1033/images/formatmap32x32.png", button.Image.Url32);
        }

        [Fact]
        public void TheStandardImageIsTheSpriteCell()
        {
            var image = ImageLibrary.GetStandardImage(11, 7);

            Assert.Equal(new[] { 11, 7 }, new[] { image.X, image.Y });
            Assert.EndsWith("/images/formatmap16x16.png", image.Url16);
            Assert.EndsWith("/images/formatmap32x32.png", image.Url32);
        }

        [Fact]
        public void FieldTagsBecomeFormFieldsOfTheFormsMode()
        {
            // The size attribute of the field tag is expected to come out as DisplaySize.
            string render = "<div><field id=\"" + Id("Title") + "\" size=\"6\"></field></div>";
            var edit = Generate(TypeForm.Edit, render);
            var create = Generate(TypeForm.New, render);

            Assert.Contains("<SharePoint:FormField runat=\"server\" id=\"TitleField\" ControlMode=\"Edit\" FieldName=\"Title\" DisplaySize=\"6\" __designer:bind=\"{ddwrt:DataBind('u'", edit.XSL);
            // The mode decides both ControlMode and the DataBind operation: 'u' on the edit form,
            // 'i' on the new form.
            Assert.Contains("ControlMode=\"New\" FieldName=\"Title\" DisplaySize=\"6\" __designer:bind=\"{ddwrt:DataBind('i'", create.XSL);
            Assert.Contains("<SharePoint:SaveButton", edit.XSL);
            Assert.DoesNotContain("<field", edit.XSL);
            // FormFields pairs the row field "@Title" with the internal name "Title". With no
            // security attributes, PermissionJSON is an empty array.
            Assert.Equal("@Title,Title", edit.FormFields);
            Assert.Equal("[]", edit.PermissionJSON);
        }

        [Fact]
        public void SecurityAttributesAreGatheredFromFieldsAndOtherElements()
        {
            string rule = "{\"FieldId\":\"" + Id("Title") + "\",\"ShowAll\":false}";
            string tab = "{\"FieldId\":\"tab1\", showall:true}";
            // One rule sits on a field tag and one on a plain div keyed "tab1"; both are
            // percent-encoded as the designer writes them.
            string render = "<field id=\"" + Id("Title") + "\" security=\"" + Uri.EscapeDataString(rule) + "\"></field><div security=\"" + Uri.EscapeDataString(tab) + "\"\"=\"\">tab</div>";
            var data = Generate(TypeForm.Edit, render);

            // The rules are gathered in document order, and the second keeps its unquoted key.
            // Only the space after its comma is expected to be gone.
            Assert.Equal("[" + rule + "," + "{\"FieldId\":\"tab1\",showall:true}" + "]", data.PermissionJSON);
            // The security attribute is stripped from the div, leaving "<div >".
            Assert.Contains("<div >tab</div>", data.XSL);
        }

        [Fact]
        public void UnknownFieldsAreDroppedAndIdsThatAreNoGuidsFail()
        {
            // A GUID that matches no list field is dropped, leaving empty XSL and an empty field
            // list. An id that is not a GUID is expected to throw instead.
            var data = Generate(TypeForm.Display, "<field id=\"" + Guid.NewGuid() + "\"></field>");
            Assert.Equal("", data.XSL);
            Assert.Equal("", data.FormFields);
            Assert.Throws<FormatException>(() => Generate(TypeForm.Display, "<field id=\"Title\"></field>"));
        }

        [Fact]
        public void LineSpacingAndTheHiddenRibbonBecomeStyles()
        {
            string render = "<field id=\"" + Id("Title") + "\"></field>";
            var styled = Generate(TypeForm.Edit, render, s => { s.LineSpacing = "25"; s.HideRibbon = true; s.Css = ".mine{}"; });
            // An empty LineSpacing adds no margin rule, and HideRibbon left false adds no ribbon
            // style.
            var plain = Generate(TypeForm.Edit, render, s => s.LineSpacing = "");

            Assert.Contains("margin-bottom: 25px;", styled.XSL);
            Assert.Contains("#s4-ribbonrow {display: none;}", styled.XSL);
            Assert.Contains(".mine{}", styled.XSL);
            Assert.DoesNotContain("margin-bottom", plain.XSL);
            Assert.DoesNotContain("#s4-ribbonrow", plain.XSL);
        }

        [Fact]
        public void AppendOnlyNotesShowTheirHistoryOnEditAndDisplayOnly()
        {
            string render = "<field id=\"" + Id("Notes") + "\"></field>";

            // Only the edit and display forms show the history of an append-only note, since a new
            // item has none.
            Assert.Contains("<SharePoint:AppendOnlyHistory runat=\"server\" FieldName=\"Notes\"", Generate(TypeForm.Edit, render).XSL);
            Assert.Contains("<SharePoint:AppendOnlyHistory", Generate(TypeForm.Display, render).XSL);
            Assert.DoesNotContain("AppendOnlyHistory", Generate(TypeForm.New, render).XSL);
        }

        [Fact]
        public void SavedDataOfTheOldSingleFormFormatBecomesOneLayout()
        {
            // The old format has one JSONForm and one settings object with lower-case keys. It is
            // expected to become a single layout named "Default" that keeps every value.
            var forms = new SaveDataForms("{\"JSONForm\":\"{}\",\"Settings\":{\"js\":\"go();\",\"css\":\".a{}\",\"hide_ribbon\":true,\"lineSpacing\":\"5\"}}");

            var layout = Assert.Single(forms.Settings);
            Assert.Equal("Default", layout.Title);
            Assert.Equal(new object[] { "go();", ".a{}", true, "5", "{}" }, new object[] { layout.Js, layout.Css, layout.HideRibbon, layout.LineSpacing, layout.JSONForm });
        }

        [Fact]
        public void AFormIdNeedsAKnownTypeAndATitle()
        {
            string document = _list.ContentTypes[0].Id.ToString();
            // A form id reads "ct_<type>_<content type id>_<title>", so this one parses to New,
            // "Managers" and content type 0.
            var form = new FormInfo(_list, "ct_New_" + document + "_Managers");

            Assert.Equal(new object[] { TypeForm.New, "Managers", _list.ContentTypes[0] }, new object[] { form.Type, form.Title, form.ContentType });
            // An unknown type and a missing title part are expected to fail with these exceptions
            // rather than fall back to a default.
            Assert.Throws<NullReferenceException>(() => new FormInfo(_list, "ct_Unknown_" + document + "_Default"));
            Assert.Throws<IndexOutOfRangeException>(() => new FormInfo(_list, "ct_Edit_" + document));
        }

        [Fact]
        public void ResettingADocumentOrVideoSetKeepsItsOwnPages()
        {
            var docSet = _list.ContentTypes[1];
            var videoSet = _list.ContentTypes[2];
            // All three URLs first point at a custom vf_ page, so the resets below must actually
            // change them.
            docSet.NewFormUrl = videoSet.NewFormUrl = videoSet.EditFormUrl = "/Library/Forms/vf_page.aspx";

            new FormInfo(_list, "ct_New_" + docSet.Id + "_Default").Reset();
            new FormInfo(_list, "ct_Edit_" + videoSet.Id + "_Default").Reset();
            // A reset restores each set's own layouts page, not the list's plain form.
            Assert.Equal("_layouts/15/NewDocSet.aspx", docSet.NewFormUrl);
            Assert.Equal("_layouts/15/EditVideoSet.aspx", videoSet.EditFormUrl);

            // Resetting the whole list also fixes the URL that no single reset touched. Content
            // type 0 gets an empty URL, which means the list default.
            FormHelper.ResetListFormUrls(_list);
            Assert.Equal("_layouts/15/NewVideoSet.aspx", videoSet.NewFormUrl);
            Assert.Equal("", _list.ContentTypes[0].NewFormUrl);
        }
    
        /// <summary>An empty form page of the library, without web parts.</summary>
        private string FormPage(string name)
        {
            // The page sits under the site's root directory. It is truncated, and its ".webparts"
            // file is deleted so it starts with no parts; File.Delete does nothing if that file is
            // absent.
            string path = Path.Combine(_list.ParentWeb.Site.RootDirectory, "Library", "Forms", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "");
            File.Delete(path + ".webparts");
            return "/Library/Forms/" + name;
        }

        private SPLimitedWebPartManager Parts(string url)
        {
            // The shared scope holds the parts every user sees.
            return _list.ParentWeb.GetFile(url).GetLimitedWebPartManager(System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared);
        }

        /// <summary>A designer row: the Title field's label and its field tag.</summary>
        private string TitleRow()
        {
            string title = Id("Title");
            // Same markup as Builder.Row, built from this site's Title field id.
            return "<div class=\"row\"><div><label for=\"" + title + "\">Title</label></div><div><field id=\"" + title + "\"></field></div></div>";
        }

        [Fact]
        public void AConnectedProviderFormGetsFilterLinksForItsFields()
        {
            string url = FormPage("EditForm.aspx");
            var layout = new FormSettings { RenderForm = TitleRow() };
            var manager = Parts(url);
            // SchemeForm holds the compressed layouts JSON the part expects, here one layout with
            // the Title row.
            var provider = new EnhancedDataFormWebPart { SchemeForm = StringCompressor.CompressString(new SaveDataForms { Settings = { layout } }.GetJson()) };
            var consumer = new RedirectWebPart();
            manager.AddWebPart(provider, "Main", 1);
            manager.AddWebPart(consumer, "Main", 1);
            // The transformer offers the provider's "@Title" field to the consumer.
            manager.SPConnectWebParts(provider, null, consumer, null, new SPRowToParametersTransformer { ProviderFieldNames = new[] { "@Title" } });

            // The request URL must be the page's own URL before the parts are loaded and bound.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost" + url, ""), new HttpResponse(TextWriter.Null));
            var part = Parts(url).WebParts.OfType<EnhancedDataFormWebPart>().Single();
            part.DataBind();

            // After binding, the Title field is expected to be followed by a hidden link whose
            // script fires the connection to the consumer, with the consumer's id and "*" as the
            // key prefix.
            Assert.Matches("FieldName=\"Title\"[^>]*></SharePoint:FormField></div><a style=\"display:none;\" target=\"_self\">.*GenFireConnection\\(concat\\('" + consumer.ID + "\\*',\\$fields\\)", part.Xsl);
        }

        [Fact]
        public void AFormWithoutFieldsOfTheListKeepsItsStoredXslAndPermissions()
        {
            string title = Id("Title");
            // The stored XSL comes from a layout that has Title and a save button, while the
            // part's current layout names only an unknown field.
            var stored = Generate(TypeForm.Edit, TitleRow());
            var layout = new FormSettings { RenderForm = "<field id=\"" + Guid.NewGuid() + "\"></field>" };
            var part = new EnhancedDataFormWebPart
            {
                SchemeForm = StringCompressor.CompressString(new SaveDataForms { Settings = { layout } }.GetJson()),
                Xsl = stored.XSL,
                PermissionForm = "[{\"FieldId\":\"" + title + "\",\"ShowAll\":false,\"SecurityTypeHide\":true}]"
            };

            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost" + FormPage("EditForm.aspx"), ""), new HttpResponse(TextWriter.Null));
            part.DataBind();

            Assert.Contains("<SharePoint:SaveButton", part.Xsl);
            // The stored XSL is expected to be kept, with the save button still present, while the
            // hide rule on Title removes the Title field.
            Assert.DoesNotContain("TitleField", part.Xsl);
        }

        [Fact]
        public void ASaveThatFailsLeavesTheFormPageAsItWas()
        {
            string broken = FormPage("vf_broken.aspx");
            Parts(broken).AddWebPart(new EnhancedDataFormWebPart { Title = "DortaLix" }, "Main", 1);
            var form = new FormInfo(_list, "ct_Edit_" + _list.ContentTypes[0].Id + "_Default");
            // A field id that is not a GUID makes generation throw, as shown earlier. The page
            // must still hold exactly its one part afterwards.
            FormHelper.SaveForm(form, _list, _list.Fields, broken, null, new FormSettings { RenderForm = "<field id=\"Title\"></field>" });
            Assert.Single(Parts(broken).WebParts);

            FormPage("EditForm.aspx");
            // The edit page name uses the same "vf_" plus 15-character prefix rule. EditForm.aspx
            // is created beside it first.
            string page = FormPage("vf_" + _list.ContentTypes[0].Id.ToString().Substring(0, 15) + "_EditForm.aspx");
            Parts(page).AddWebPart(new EnhancedDataFormWebPart { Title = "DortaLix", SchemeForm = "unreadable" }, "Main", 1);
            // Unreadable SchemeForm makes the save report false, and the stored value must stay
            // unchanged.
            Assert.False(form.Save(new FormSettings { RenderForm = "" }));
            Assert.Equal("unreadable", Parts(page).WebParts.OfType<EnhancedDataFormWebPart>().Single().SchemeForm);
        }

        [Fact]
        public void DeletingALayoutOnAPageWithoutTheFormPartDeletesNothing()
        {
            var document = _list.ContentTypes[0];
            document.EditFormUrl = FormPage("vf_plain.aspx");

            // The edit URL points at a page with no form part, so deleting a layout finds nothing
            // and returns false.
            Assert.False(new FormInfo(_list, "ct_Edit_" + document.Id + "_Default").DeleteLayout(new FormSettings()));
        }
    }
}
