/*
 * Turns a saved form design into the XSL and settings stored on a SharePoint form page, and points
 * content types at custom or default form pages. SaveForm merges one FormSettings entry into the
 * saved collection and calls GenerateFormXsl, which rewrites each field tag of the rendered HTML
 * into template markup and collects permission JSON. It then clears the page's web parts and adds
 * new ones through WebPartsHelper. The URL setters and resetters first try with the caller's
 * rights; if that throws, they repeat the change on an elevated copy of the web through
 * RunElevated.
 */
using HtmlAgilityPack;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using System;
using System.Collections.Generic;
using System.Linq;
using DortaLix.Model;
using DortaLix.WebPart;
using DortaLix.Enums;

using System.Text.RegularExpressions;
using System.Text;

namespace DortaLix.Utils
{
    public class FormHelper
    {
        /// <summary>
        /// Rebuilds the form page: this form's settings replace any entry with the same title, the
        /// XSL is generated, then every web part on the page is removed and the parts are added
        /// again. Any exception is logged and swallowed, so callers never see a failure; one
        /// raised while generating leaves the page's web parts as they were.
        /// </summary>
        internal static void SaveForm(FormInfo form, SPList list, SPFieldCollection fields, string urlPageForm, SaveDataForms formOptions, FormSettings settings)
        {
            try
            {
                SPWeb web = list.ParentWeb;
                SPFile formPage = web.GetFile(urlPageForm);
                LogHelper.LogMessage(string.Format("Save form: load form {0}", urlPageForm));
                // If the URL does not resolve to an existing file, nothing is changed and only a
                // log entry is written.
                if (formPage.Exists)
                {
                    // Shared scope edits the page for all users rather than one user's
                    // personalization; the manager is disposed when the using block ends.
                    using (SPLimitedWebPartManager spm = formPage.GetLimitedWebPartManager(System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared))
                    {
                        // With no saved collection, a new one is started and the incoming entry is
                        // retitled Default, whatever title it carried.
                        if (formOptions == null)
                        {
                            formOptions = new SaveDataForms();
                            settings.Title = "Default";
                        }

                        // Titles act as keys: the first entry with the same title is removed and
                        // the new one is appended at the end. For example, saving Default twice
                        // leaves one Default entry, now last.
                        var foundItem = formOptions.Settings.FirstOrDefault(setting => setting.Title == settings.Title);
                        if (foundItem != null)
                        {
                            formOptions.Settings.Remove(foundItem);
                        }
                        formOptions.Settings.Add(settings);

                        // The whole collection, not only this form's entry, is serialized and
                        // compressed; it ends up in the web part's SchemeForm property.
                        string jsonFormSetting = StringCompressor.CompressString(formOptions.GetJson());
                        // First finds an entry because one with this title was just appended.
                        var dataXsl = GenerateFormXsl(form.Type, fields, formOptions.Settings.First(setting => setting.Title == settings.Title));

                        LogHelper.LogMessage(string.Format("Generated xsl size: {0}", dataXsl.XSL.Length));

                        // Old parts are deleted before the new ones are added, so the page ends
                        // with only the parts AddWebPartToPage creates, in zone Main at index 1.
                        WebPartsHelper.RemoveAllWebPart(spm);
                        WebPartsHelper.AddWebPartToPage(spm, "Main", 1, list, dataXsl, jsonFormSetting, form);

                        web.Update();
                    }
                }
                else
                    LogHelper.LogMessage("Save form: Page Not found for adding web parts");
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Builds the XSL for one form type from the saved rendered HTML. Each matched field tag
        /// becomes the FormField resource filled with the field's name, size and mode, and
        /// remaining security attributes are gathered. The body is wrapped in FormsHtml and numeric
        /// entities are decoded; scripts and styles are then inserted into the form type's XSL
        /// template.
        /// </summary>
        internal static GenerateXSLData GenerateFormXsl(TypeForm type, SPFieldCollection spFields, FormSettings data)
        {
            GenerateXSLData res = new GenerateXSLData();
            // The template is assigned only inside the loop. If no tag matches a field of the
            // list, or the type is none of the three cases, it stays empty and the final Replace
            // calls yield an empty XSL.
            string template = string.Empty;

            string formHtml = data.RenderForm;
            // Group 1 is the whole opening tag and group 2 the id value. In <field class="a"
            // id="{guid}" size="3">, group 2 is {guid}. The id value must be followed by a space
            // or quote, so an unquoted id directly before > is not matched.
            string fieldTagPattern = @"(<field[^>]*?id\s*=\s*[""']?([^'"" >]+?)[ '""][^>]*?>)";

            List<string> permissions = new List<string>();

            Regex reg = new Regex(fieldTagPattern, RegexOptions.None);
            List<string> fieldMappings = new List<string>();

            // Matches come from the HTML as it was before the loop, so replacements made inside
            // the loop do not change which tags are visited.
            foreach (Match m in reg.Matches(formHtml))
            {
                if (m.Success)
                {
                    // The opening tag plus </field> is the exact text replaced below, so only a
                    // tag directly followed by its closing tag is rewritten or removed.
                    string strMatch = m.Groups[1].Value + "</field>";
                    var id = m.Groups[2].Value;
                    // A value that is not a GUID makes new Guid throw, which ends generation; from
                    // SaveForm the exception is logged. SingleOrDefault gives null when no list
                    // field has that ID.
                    var field = spFields.Cast<SPField>().Where(f => f.Id == new Guid(id)).SingleOrDefault();
                    // A tag whose id is not a field of this list is removed from the HTML in the
                    // else branch, adding no mapping or permission.
                    if (field != null)
                    {
                        // Adds a pair such as @DueDate,Due_x0020_Date: the internal name, then the
                        // title encoded by GetTitleInternalNameMapping.
                        fieldMappings.Add("@" + field.InternalName + "," + GetTitleInternalNameMapping(field));

                        //template field
                        string show = string.Empty;
                        string openTag = string.Empty;
                        // The form type picks the mode word, the one-letter tag and the XSL
                        // template. New uses i, while Edit and Display use u.
                        switch (type)
                        {
                            case TypeForm.Edit:
                                show = "Edit";
                                openTag = "u";
                                template = Properties.Resources.EditForm;
                                break;
                            case TypeForm.New:
                                show = "New";
                                openTag = "i";
                                template = Properties.Resources.NewForm;
                                break;
                            case TypeForm.Display:
                                show = "Display";
                                openTag = "u";
                                template = Properties.Resources.DisplayForm;
                                break;
                        }
                        string size = string.Empty;
                        // Example: size="120" is 10 characters, which passes the length check.
                        // Substring(6, 3) takes 120 and gives DisplaySize="120". An empty size=""
                        // is 7 characters and adds nothing.
                        if (strMatch.IndexOf("size") > -1)
                        {
                            Match matchSize = Regex.Match(strMatch, @"size=""[^""]*""", RegexOptions.IgnoreCase);
                            if (matchSize.Value.Length > 7)
                            {
                                size = " DisplaySize=\"" + matchSize.Value.Substring(6, matchSize.Value.Length - 7) + "\"";
                            }
                        }

                        // The matched text is URL-unescaped, then the leading security=" (10
                        // characters) and the closing quote are cut off. For example,
                        // security="abc" yields abc. The non-greedy match stops at the first
                        // quote, so a raw quote cannot appear in the value. " showall" loses its
                        // leading space.
                        if (strMatch.IndexOf("security") > -1)
                        {
                            Match matchJson = Regex.Match(strMatch, @"security="".*?""", RegexOptions.IgnoreCase);
                            if (matchJson.Value.Length > 10)
                            {
                                var str = Uri.UnescapeDataString(matchJson.Value);
                                var prStr = str.Substring(10, str.Length - 11);
                                permissions.Add(prStr.Replace(" showall", "showall"));
                            }
                        }

                        // The FormField resource gets {0} as the internal name, {1} as the
                        // DisplaySize attribute or empty, {2} as the mode word and {3} as the tag
                        // letter.
                        string content = Properties.Resources.FormField.Replace("{0}", field.InternalName).Replace("{1}", size).Replace("{2}", show).Replace("{3}", openTag);
                        // The && chain reaches the cast only for Note fields on Edit or Display
                        // forms. There, append-only text gets the AppendOnlyHistory block after
                        // the field.
                        if (field.Type == SPFieldType.Note && type != TypeForm.New && (field as SPFieldMultiLineText).AppendOnly)
                        {
                            content += Properties.Resources.AppendOnlyHistory.Replace("{0}", field.InternalName);
                        }
                        // Replace changes every identical occurrence at once, so repeated copies
                        // of the same tag are all rewritten on the first match.
                        formHtml = formHtml.Replace(strMatch, content);
                    }
                    else
                        formHtml = formHtml.Replace(strMatch, string.Empty);
                }
            }
            // A second pass collects security attributes left on elements other than field tags
            // and adds their values in the same way as above.
            Regex attributes = new Regex("security=\".*?\"", RegexOptions.None);
            foreach (Match attribute in attributes.Matches(formHtml))
            {
                if (attribute.Success)
                {
                    string str = attribute.Groups[0].Value;
                    if (str.Length > 10)
                    {
                        var unescaped = Uri.UnescapeDataString(str);
                        var prStr = unescaped.Substring(10, unescaped.Length - 11);
                        permissions.Add(prStr.Replace(" showall", "showall"));
                    }

                    // The attribute text is removed only where it is directly followed by "="";
                    // anywhere else it stays in the HTML.
                    formHtml = formHtml.Replace(str + "\"=\"\"", string.Empty);
                }
            }

            // Each collected value becomes one array element as it is. For example, the values
            // {"a":1} and {"b":2} give [{"a":1},{"b":2}], and no values give [].
            string perm = "[" + string.Join(",", permissions) + "]";
            // The body goes into the FormsHtml resource at {0}. <br> becomes <br/> so the markup
            // stays well-formed XML inside the XSL.
            formHtml = Properties.Resources.FormsHtml.Replace("{0}", formHtml);
            formHtml = formHtml.Replace("<br>", "<br/>");

            //unformat
            Regex unformat = new Regex("&#[0-9]{1,3};", RegexOptions.None);
            // Only numeric entities of one to three digits are decoded, for example &#39; into an
            // apostrophe; a longer one such as &#8212; is left as is.
            foreach (Match m in unformat.Matches(formHtml))
            {
                if (m.Success)
                {
                    string ns = System.Web.HttpUtility.HtmlDecode(m.Value);
                    formHtml = formHtml.Replace(m.Value, ns);
                }
            }
            // &nbsp; is replaced by the literal non-breaking space character, because XML knows no
            // nbsp entity.
            formHtml = formHtml.Replace("&nbsp;", System.Web.HttpUtility.HtmlDecode("&nbsp;"));

            string lineSpacingStyles = string.Empty;
            // For example, a LineSpacing of 10 gives margin-bottom: 10px on each component except
            // .row-fake; an empty value adds no rule.
            if (!string.IsNullOrEmpty(data.LineSpacing))
            {
                lineSpacingStyles = @".bootstrap-scope .component:not(.row-fake){
                                    margin-bottom: " + data.LineSpacing + @"px;
                                }";
            }

            // Server-side block that calls window.initForm once sp.js has loaded, and then calls
            // window.defer.
            string scriptPart = @"<SharePoint:ScriptBlock runat='server'>
                                            ExecuteOrDelayUntilScriptLoaded(window.initForm, 'sp.js');
                                            window.defer();
                                </SharePoint:ScriptBlock>
                                 ";
            // These strings are searched for verbatim in the template, including quote style and
            // spacing; text that differs is not replaced.
            string formsHtmlTemplate = "<xsl:template name=\"FormsHtml\">";
            string formsHtmlCall = "<xsl:call-template name=\"FormsHtml\"/>";
            // Hides the ribbon row with CSS when HideRibbon is set; otherwise an empty line is
            // written.
            string hideRibbonStyle = data.HideRibbon ? "#s4-ribbonrow {display: none;}" : "";

            // Reads the locale of the current SharePoint request, so this needs SPContext.Current.
            // For en-US the result is "M/d/yyyy h:mm tt".
            var culture = System.Globalization.CultureInfo.GetCultureInfo((int)SPContext.Current.RegionalSettings.LocaleId);
            var spDateFormat = string.Format("{0} {1}", culture.DateTimeFormat.ShortDatePattern, culture.DateTimeFormat.ShortTimePattern);

            StringBuilder templates = new StringBuilder();
            templates.AppendLine("\n<script type='text/javascript'>");
            // spDateFormat is written as a page-level script variable, ahead of the wrapper
            // function.
            templates.AppendFormat("spDateFormat = \"{0}\";\n", spDateFormat);

            // Custom JS runs inside window._dortaLixJS rather than at load, so it executes only
            // when that function is called.
            templates.AppendLine(@"window._dortaLixJS =  function() {");
            // ShowToolbar adds a line that shows the parent of the part1 toolbar table when the
            // wrapper runs.
            if (data.ShowToolbar)
            {
                templates.AppendLine("$(\"#part1  table.ms-toolbar\").parent().show();");
            }
            // Custom JS is inserted as raw text into the function body, so it must be valid inside
            // a function.
            if (!string.IsNullOrEmpty(data.Js)) //assign custom JS
            {
                templates.AppendLine(data.Js);
            }
            templates.AppendLine(@"}");
            templates.AppendLine("</script>\n");
            templates.AppendLine(scriptPart);

            templates.AppendLine("\n<style>");
            // Custom CSS comes first in the style block, followed by the ribbon rule and the line
            // spacing rule.
            if (!string.IsNullOrEmpty(data.Css))
            {
                templates.AppendLine(data.Css);
            }
            templates.AppendLine(hideRibbonStyle);
            templates.AppendLine(lineSpacingStyles);
            templates.AppendLine("</style>\n");
            templates.AppendLine(formsHtmlCall);

            templates.AppendLine("\n");
            // The template tag is replaced by the form markup and the call by scripts and styles;
            // the scripts end with the call again, so it stays. Escaped CDATA terminators are
            // restored last.
            string xsl = template.Replace(formsHtmlTemplate, formHtml).Replace(formsHtmlCall, templates.ToString()).Replace("]]&gt;", "]]>");

            res.PermissionJSON = perm;
            res.XSL = xsl;
            // For example, two fields give @Title,Title;@DueDate,Due_x0020_Date.
            res.FormFields = string.Join(";", fieldMappings);
            return res;
        }

        /// <summary>
        /// get from form field
        /// </summary>
        private static string GetTitleInternalNameMapping(SPField field)
        {
            // XmlConvert.EncodeName escapes characters that are not allowed in XML names, for
            // example a space as _x0020_ or a leading digit as _x0031_.
            return System.Xml.XmlConvert.EncodeName(field.Title);
        }

        /// <summary>
        /// Tries the change with the current user's rights first; only if that attempt throws does
        /// it redo the change in an elevated web.
        /// </summary>
        internal static void SetFormUrl(FormInfo form, string newUrlForm)
        {
            if (TrySetFormUrl(form, newUrlForm))
                return;

            // The URL is computed once, outside the elevated block.
            var url = form.GetFormUrl(newUrlForm);
            RunElevated(form.List.ParentWeb, (web) =>
            {
                // The content type is loaded again through the elevated web by list and content
                // type ID. Each value is also written to form.ContentType so the caller's object
                // matches without reloading.
                var ct = web.Lists[form.List.ID].ContentTypes[form.ContentType.Id];
                // The content type is unsealed before its form URL is changed and Update is
                // called.
                if (ct.Sealed)
                    ct.Sealed = false;
                switch (form.Type)
                {
                    case TypeForm.Edit:
                        form.ContentType.EditFormUrl = ct.EditFormUrl = url;
                        break;
                    case TypeForm.New:
                        form.ContentType.NewFormUrl = ct.NewFormUrl = url;
                        break;
                    case TypeForm.Display:
                        form.ContentType.DisplayFormUrl = ct.DisplayFormUrl = url;
                        break;
                }
                ct.Update();
            });
        }

        /// <summary>
        /// Returns false on any exception, including one from GetFormUrl. Values already written to
        /// form.ContentType before the failure stay in memory.
        /// </summary>
        private static bool TrySetFormUrl(FormInfo form, string url)
        {
            try
            {
                var formUrl = form.GetFormUrl(url);
                if (form.ContentType.Sealed)
                    form.ContentType.Sealed = false;
                switch (form.Type)
                {
                    case TypeForm.Edit:
                        form.ContentType.EditFormUrl = formUrl;
                        break;
                    case TypeForm.New:
                        form.ContentType.NewFormUrl = formUrl;
                        break;
                    case TypeForm.Display:
                        form.ContentType.DisplayFormUrl = formUrl;
                        break;
                }
                form.ContentType.Update();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same pattern as SetFormUrl: a direct attempt, then an elevated retry. An empty URL
        /// clears the custom form; doc set and video set types get their built-in layout pages
        /// instead.
        /// </summary>
        internal static void ResetFormUrls(FormInfo form)
        {
            if (TryResetFormUrls(form))
                return;

            RunElevated(form.List.ParentWeb, (web) =>
            {
                var ct = web.Lists[form.List.ID].ContentTypes[form.ContentType.Id];
                if (ct.Sealed)
                    ct.Sealed = false;
                switch (form.Type)
                {
                    case TypeForm.Edit:
                        // Video sets keep their own edit page, since a plain empty URL would not
                        // point there.
                        if (IsVideoSetContentType(form.ContentType))
                        {
                            form.ContentType.EditFormUrl = ct.EditFormUrl = "_layouts/15/EditVideoSet.aspx";
                        }
                        else
                        {
                            form.ContentType.EditFormUrl = ct.EditFormUrl = "";
                        }
                        break;
                    case TypeForm.New:
                        // The doc set check comes first and uses the form's IsDocSet flag; video
                        // sets are tested only when that flag is false.
                        if (form.IsDocSet)
                        {
                            form.ContentType.NewFormUrl = ct.NewFormUrl = "_layouts/15/NewDocSet.aspx";
                        }
                        else if (IsVideoSetContentType(form.ContentType))
                        {
                            form.ContentType.NewFormUrl = ct.NewFormUrl = "_layouts/15/NewVideoSet.aspx";
                        }
                        else
                        {
                            form.ContentType.NewFormUrl = ct.NewFormUrl = "";
                        }
                        break;
                    case TypeForm.Display:
                        form.ContentType.DisplayFormUrl = ct.DisplayFormUrl = "";
                        break;
                }
                ct.Update();
            });
        }

        /// <summary>
        /// Mirrors the elevated branch of ResetFormUrls on form.ContentType alone, and returns
        /// false on any exception.
        /// </summary>
        private static bool TryResetFormUrls(FormInfo form)
        {
            try
            {
                if (form.ContentType.Sealed)
                    form.ContentType.Sealed = false;
                switch (form.Type)
                {
                    case TypeForm.Edit:
                        if (IsVideoSetContentType(form.ContentType))
                        {
                            form.ContentType.EditFormUrl = "_layouts/15/EditVideoSet.aspx";
                        }
                        else
                        {
                            form.ContentType.EditFormUrl = "";
                        }
                        break;
                    case TypeForm.New:
                        if (form.IsDocSet)
                        {
                            form.ContentType.NewFormUrl = "_layouts/15/NewDocSet.aspx";
                        }
                        else if (IsVideoSetContentType(form.ContentType))
                        {
                            form.ContentType.NewFormUrl = "_layouts/15/NewVideoSet.aspx";
                        }
                        else
                        {
                            form.ContentType.NewFormUrl = "";
                        }
                        break;
                    case TypeForm.Display:
                        form.ContentType.DisplayFormUrl = "";
                        break;
                }
                form.ContentType.Update();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The elevated retry ignores the result, so a second failure is swallowed without any
        /// signal to the caller.
        /// </summary>
        internal static void ResetListFormUrls(SPList list)
        {
            if (TryResetFormUrls(list))
                return;

            RunElevated(list.ParentWeb, (web) =>
            {
                TryResetFormUrls(web.Lists[list.ID]);
            });
        }

        /// <summary>
        /// Resets every content type of the list, then fills only the list's default form URLs that
        /// are empty. Returns false on the first exception; content types already updated keep
        /// their changes.
        /// </summary>
        private static bool TryResetFormUrls(SPList list)
        {
            try
            {
                foreach (SPContentType ct in list.ContentTypes)
                {
                    if (ct.Sealed)
                        ct.Sealed = false;
                    var isDocSet = IsDocSetContentType(ct);
                    var isVideoSet = IsVideoSetContentType(ct);
                    ct.DisplayFormUrl = "";
                    // Example: a video set gets EditVideoSet.aspx and NewVideoSet.aspx; a doc set
                    // gets an empty edit URL and NewDocSet.aspx. Display is cleared for all types.
                    ct.EditFormUrl = (isVideoSet) ? "_layouts/15/EditVideoSet.aspx" : "";
                    ct.NewFormUrl = (isDocSet) ? "_layouts/15/NewDocSet.aspx" : (isVideoSet) ? "_layouts/15/NewVideoSet.aspx" : "";
                    ct.Update();
                }

                // For a root folder /sites/a/Shared Documents in a document library template, this
                // gives /sites/a/Shared Documents/Forms/.
                string folderUrlPart = string.Format("{0}/", list.RootFolder.ServerRelativeUrl);
                if (list.BaseTemplate == SPListTemplateType.DocumentLibrary)
                {
                    folderUrlPart += "Forms/";
                }
                if (string.IsNullOrEmpty(list.DefaultDisplayFormUrl))
                {
                    list.DefaultDisplayFormUrl = folderUrlPart + "DispForm.aspx";
                }
                if (string.IsNullOrEmpty(list.DefaultEditFormUrl))
                {
                    list.DefaultEditFormUrl = folderUrlPart + "EditForm.aspx";
                }
                if (string.IsNullOrEmpty(list.DefaultNewFormUrl))
                {
                    // Upload.aspx is chosen by BaseType, while Forms/ is added by BaseTemplate. A
                    // library with a document library base type but another template gets
                    // Upload.aspx without Forms/.
                    if (list.BaseType == SPBaseType.DocumentLibrary)
                    {
                        list.DefaultNewFormUrl = folderUrlPart + "Upload.aspx";
                    }
                    else
                    {
                        list.DefaultNewFormUrl = folderUrlPart + "NewForm.aspx";
                    }
                }
                list.Update();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True only for a non-empty URL that lies outside folderUrlPart and does not contain
        /// newdocset.aspx.
        /// </summary>
        private static bool FormUrlNonDefaultValue(string fUrl, string folderUrlPart)
        {
            if (UrlContains(fUrl))
                return false;
            return !string.IsNullOrEmpty(fUrl) && !fUrl.StartsWith(folderUrlPart);
        }

        /// <summary>
        /// ToString gives a lowercase 0x prefix, so ToUpper makes the comparison case-insensitive.
        /// Video set IDs share the doc set prefix, so they are excluded here.
        /// </summary>
        internal static bool IsDocSetContentType(SPContentType ct)
        {
            return ct.Id.ToString().ToUpper().StartsWith("0X0120D520") && !IsVideoSetContentType(ct);
        }

        internal static bool IsVideoSetContentType(SPContentType ct)
        {
            return ct.Id.ToString().ToUpper().StartsWith("0X0120D520A80");
        }

        /// <summary>
        /// typeFormUrl is compared against the lowercased URL, so it must itself be lowercase.
        /// IndexOf &gt; 0 rejects a match at position 0: _layouts/15/NewDocSet.aspx is true,
        /// newdocset.aspx alone is false.
        /// </summary>
        internal static bool UrlContains(string fUrl, string typeFormUrl = "newdocset.aspx")
        {
            if (string.IsNullOrEmpty(fUrl))
            {
                return false;
            }
            return (fUrl.ToLower().IndexOf(typeFormUrl) > 0);
        }

        /// <summary>
        /// The site and web are reopened by ID inside the elevated delegate, because objects
        /// created earlier keep the original user's rights. Both are disposed after the action, so
        /// the action must not keep references to them.
        /// </summary>
        internal static void RunElevated(SPWeb web, Action<SPWeb> action)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(web.Site.ID))
                {
                    using (SPWeb elevatedWeb = site.OpenWeb(web.ID))
                    {
                        action(elevatedWeb);
                    }
                }
            });
        }
    }
}
