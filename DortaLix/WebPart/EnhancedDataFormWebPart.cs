/*
 * A data form web part that replaces its XSL at data-binding time with a form generated from
 * stored settings. SchemeForm holds compressed settings. Settings decompresses them, orders them
 * by Priority and picks the first one that applies to the current user. DataBind asks FormHelper
 * for XSL and permission JSON for the current form mode, falling back to the part's own Xsl and
 * PermissionForm. ApplyPermission then removes fields or switches them to display mode, and
 * ApplyFilterWebPart adds connection links. Any exception swaps in the error form, and
 * base.DataBind runs afterwards in every case.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Newtonsoft.Json;
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using DortaLix.Model;
using DortaLix.Utils;
using Microsoft.SharePoint.Administration;
using DortaLix.Properties;
using DortaLix.Enums;

namespace DortaLix.WebPart
{
    public class EnhancedDataFormWebPart : DataFormWebPart
    {
        /// <summary>
        /// Compressed settings text. A cleared value is stored as null, and the property getter
        /// exposes it as an empty string.
        /// </summary>
        private string _SchemeForm = string.Empty;
        private string _PermissionForm = string.Empty;

        /// <summary>
        /// Shared personalization stores one value for all users, and WebBrowsable(false) keeps it
        /// out of the tool pane.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared), WebBrowsable(false)]
        public string SchemeForm
        {
            get
            {
                return NullToEmpty(_SchemeForm);
            }
            set
            {
                AssignOrClear(ref _SchemeForm, value);
            }
        }

        [Personalizable(PersonalizationScope.Shared), WebBrowsable(false)]
        public string PermissionForm
        {
            get
            {
                return NullToEmpty(_PermissionForm);
            }
            set
            {
                AssignOrClear(ref _PermissionForm, value);
            }
        }

        /// <summary>
        /// Recomputed on every read: it decompresses, sorts and resolves the settings again. It
        /// returns null when SchemeForm is empty or when no setting matches the current user.
        /// </summary>
        public FormSettings Settings
        {
            get
            {
                if (!string.IsNullOrEmpty(SchemeForm))
                {
                    var dataForms = new SaveDataForms(StringCompressor.DecompressString(SchemeForm));
                    // Sorting ascending puts lower Priority values first, and GetSetting returns
                    // the first match. For example, priorities 3, 1, 2 are checked in the order 1,
                    // 2, 3.
                    dataForms.Settings.Sort((a, b) => a.Priority.CompareTo(b.Priority));

                    var webContext = SPControl.GetContextWeb(Context);

                    return GetSetting(dataForms, webContext);
                }

                return null;
            }
        }

        public EnhancedDataFormWebPart()
            : base()
        {
        }

        /// <summary>
        /// Xsl must be set before base.DataBind, so the base part renders the generated form or the
        /// error form rather than the stored one.
        /// </summary>
        public override void DataBind()
        {
            try
            {
                var spFormContext = ItemContext.FormContext;
                var settingForm = Settings;
                if (settingForm == null)
                {
                    LogHelper.LogMessage("No settings");
                    Xsl = Resources.ErrorForm;
                }
                else
                {
                    var webContext = SPControl.GetContextWeb(Context);

                    // Display is the default for any mode other than New and Edit.
                    var typeForm = TypeForm.Display;
                    switch (spFormContext.FormMode)
                    {
                        case SPControlMode.New:
                            typeForm = TypeForm.New;
                            break;
                        case SPControlMode.Edit:
                            typeForm = TypeForm.Edit;
                            break;
                    }

                    var generate = FormHelper.GenerateFormXsl(typeForm, ItemContext.Fields, settingForm);

                    // An empty generated form falls back to the part's current Xsl and its stored
                    // PermissionForm. Both are then processed like a generated form.
                    if (string.IsNullOrEmpty(generate.XSL))
                    {
                        LogHelper.LogMessage("Received form size is Null setted as error");
                        generate.XSL = Xsl;
                        generate.PermissionJSON = PermissionForm;
                        LogHelper.LogMessage($"WebPart Xsl size: {generate.XSL.Length}");
                    }
                    else
                    {
                        LogHelper.LogMessage($"Received form size: {generate.XSL.Length}");
                    }
                    // Parsed after the fallback above, so a replacement PermissionJSON is used.
                    var listPermission = JsonConvert.DeserializeObject<List<PermissionField>>(generate.PermissionJSON);

                    var htmlDoc = new HtmlDocument()
                    {
                        OptionOutputOriginalCase = true,
                        OptionWriteEmptyNodes = true,
                    };

                    htmlDoc.LoadHtml(generate.XSL);

                    // The leading // makes each XPath search the whole document, not only the
                    // indexed node. Even so, the index path must exist: a document whose first
                    // node has fewer than 22 children throws, and the catch below then shows the
                    // error form. SelectNodes gives null when nothing matches, and ApplyPermission
                    // checks for that.
                    var sharepointNodeCollection = htmlDoc.DocumentNode.ChildNodes[0].ChildNodes[21].SelectNodes("//*[@for]");
                    var hideNodeCollection = htmlDoc.DocumentNode.ChildNodes[0].ChildNodes[21].SelectNodes("//*[@hide]");

                    // ApplyPermission removes nodes from htmlDoc directly, then serializes it and
                    // applies its recorded text replacements. The result is a string, so the later
                    // steps work on text rather than on the DOM.
                    string resultPrm = ApplyPermission(webContext, listPermission, htmlDoc, sharepointNodeCollection, hideNodeCollection);

                    LogHelper.LogMessage($"Form size after permission apply: {resultPrm.Length}");

                    // Links are added only when the page has at least one connection;
                    // ApplyFilterWebPart then looks for one where this part is the provider.
                    if (WebPartManager.Connections.Count > 0)
                    {
                        resultPrm = ApplyFilterWebPart(sharepointNodeCollection, resultPrm);
                    }

                    Xsl = resultPrm;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the steps above, including settings parsing, JSON, indexing or
                // integer parsing, ends here. The user sees the error form rather than a partial
                // form.
                LogHelper.LogException(ex);
                Xsl = Resources.ErrorForm;
            }

            base.DataBind();
        }

        /// <summary>
        /// Finds the first connection whose provider is this part. For each provider field name of
        /// its row-to-parameters transformers, it finds the node whose for attribute holds that
        /// field's ID. It then appends a hidden anchor after the element that wraps the first
        /// SharePoint form field in that node's grandparent. The anchor's XSL builds a javascript
        /// href that calls GenFireConnection with the consumer ID and the encoded field value. The
        /// foreach cast throws if a transformer is of another type.
        /// </summary>
        private string ApplyFilterWebPart(HtmlNodeCollection sharepointNodeCollection, string resultPrm)
        {
            var connection = WebPartManager.Connections.Cast<WebPartConnection>()
                                      .Where(a => a.ProviderID == this.ID).FirstOrDefault();
            if (connection != null)
            {
                foreach (SPRowToParametersTransformer item in connection.Transformers)
                {
                    foreach (var providerFieldName in item.ProviderFieldNames)
                    {

                        // Provider field names carry a leading @ (for example "@Title"), which is
                        // removed to get the internal name.
                        var providerField = ItemContext.Fields.GetFieldByInternalName(providerFieldName.Replace("@", ""));
                      

                        var sharepointField = sharepointNodeCollection.Where(a => a.Attributes["for"].Value == providerField.Id.ToString()).FirstOrDefault();

                        if (sharepointField != null)
                        {
                            var newLink = "<a style=\"display:none;\" target=\"_self\"><xsl:attribute name=\"href\"><xsl:variable xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" name=\"fields\">" + providerFieldName + "=<xsl:value-of select=\"ddwrt:ConnEncode(string(" + providerFieldName + "))\" /></xsl:variable><xsl:text>javascript:</xsl:text><xsl:value-of select=\"ddwrt:GenFireConnection(concat('" + connection.ConsumerID + "*',$fields),string(''))\"></xsl:value-of></xsl:attribute><xsl:value-of select=\"" + providerFieldName + "\" /></a>";
                            // The element name is compared in lower case, as HtmlAgilityPack
                            // stores node names.
                            var parentForField = sharepointField.ParentNode.ParentNode.Descendants().Where(a => a.Name == "sharepoint:formfield").FirstOrDefault();
                           
                            if (parentForField != null)
                            {
                                // This is a plain text replacement on the permission-processed
                                // string, so every identical occurrence gets the link. If
                                // ApplyPermission already rewrote that markup, the old OuterHtml
                                // is not found and no link is added.
                                resultPrm = resultPrm.Replace(parentForField.ParentNode.OuterHtml, parentForField.ParentNode.OuterHtml + newLink);
                               
                            }
                        }
                    }
                }
            }

            return resultPrm;
        }

        /// <summary>
        /// Permissions with ShowAll set are skipped. For each other permission, a user in any
        /// SelectedGroup, or whose login equals any SelectedUsers entry, is exempt; otherwise the
        /// restriction applies. Without read-only, matching nodes are removed from the DOM. With
        /// read-only, a source/result text pair is recorded and replaced after serialization.
        /// Example: FieldId X, SelectedGroup ["5"], the user is not in group 5 and SelectedUsers is
        /// empty, so the row around X's label is removed.
        /// </summary>
        private string ApplyPermission(SPWeb web, List<PermissionField> listPermission, HtmlDocument htmlDoc, HtmlNodeCollection sharepointNodeCollection, HtmlNodeCollection hideNodeCollection)
        {
            List<hidePerm> listHide = new List<hidePerm>();
            var currentUser = web.CurrentUser;
            for (int i = 0; i < listPermission.Count; i++)
            {
                var permission = listPermission[i];
                if (!permission.ShowAll) // Hide all field\part
                {
                    bool showForField = true;
                    if (permission.SelectedGroup != null && permission.SelectedGroup.Count > 0) // Check group
                    {
                        for (int j = 0; j < permission.SelectedGroup.Count; j++)
                        {
                            // int.Parse sits outside IsUserInGroup's try, so a non-numeric group
                            // entry throws out to DataBind's catch.
                            if (IsUserInGroup(web, int.Parse(permission.SelectedGroup[j])))
                            {
                                showForField = false;
                                break;
                            }
                        }
                    }

                    if (showForField && permission.SelectedUsers != null && permission.SelectedUsers.Count > 0) // Check user
                    {
                        for (int j = 0; j < permission.SelectedUsers.Count; j++)
                        {
                            // There is no break here, but any single match leaves showForField
                            // false, so the outcome is the same.
                            if (currentUser.LoginName == permission.SelectedUsers[j])
                            {
                                showForField = false;
                            }
                        }
                    }

                    if (showForField)
                    {
                        if (sharepointNodeCollection != null)
                        {
                            // The for attribute holds a field ID, or a tab or accordion key, and
                            // is compared as an exact string with FieldId.
                            foreach (HtmlNode htmlNode in sharepointNodeCollection.Where(a => a.Attributes["for"].Value == permission.FieldId))
                            {
                                if (permission.SecurityTypeReadOnly)
                                {
                                    var fieldBySharepointField = ItemContext.Fields.Cast<SPField>().Where(a => a.Id.ToString() == permission.FieldId).FirstOrDefault();

                                    if (fieldBySharepointField != null)
                                    {
                                        // A new item (ItemId 0) whose field has no default value
                                        // has its FormField elements stripped, and any ControlMode
                                        // switched to Display. Without Singleline, the regex dot
                                        // does not cross line breaks, so multi-line FormField
                                        // elements are not matched. Each match rebuilds
                                        // formFieldResult from the unmodified InnerHtml, so the
                                        // result reflects only the last match. With no match,
                                        // formFieldResult stays empty and the whole block is later
                                        // replaced by nothing.
                                        if (ItemContext.ItemId == 0 && fieldBySharepointField.DefaultValue == null)
                                        {
                                            var pattern = "<SharePoint:FormField[^>]*>(.*?)</SharePoint:FormField>"; // Disable all sharepoint field
                                            var regexFormField = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.None);
                                            var formFieldResult = string.Empty;

                                            foreach (System.Text.RegularExpressions.Match match in regexFormField.Matches(htmlNode.ParentNode.ParentNode.InnerHtml))
                                            {
                                                if (match.Success)
                                                {
                                                    var formFieldMatch = match.Value;
                                                    formFieldResult = htmlNode.ParentNode.ParentNode.InnerHtml.Replace(formFieldMatch, string.Empty).Replace("ControlMode=\"Edit\"", "ControlMode=\"Display\"").Replace("ControlMode=\"New\"", "ControlMode=\"Display\"");
                                                }
                                            }

                                            listHide.Add(new hidePerm { source = htmlNode.ParentNode.ParentNode.InnerHtml, result = formFieldResult });
                                        }
                                        else
                                        {
                                            // For an existing item, or a field with a default
                                            // value, the controls stay but render in Display mode.
                                            listHide.Add(new hidePerm { source = htmlNode.ParentNode.ParentNode.InnerHtml, result = htmlNode.ParentNode.ParentNode.InnerHtml.Replace("ControlMode=\"Edit\"", "ControlMode=\"Display\"").Replace("ControlMode=\"New\"", "ControlMode=\"Display\"") });
                                        }
                                    }
                                    
                                    else if (permission.FieldId.IndexOf("accordion") > -1 || permission.FieldId.IndexOf("tab") > -1) // If it is tab or accordion make all fields readonly inside
                                    {
                                        var pattern = "<SharePoint:FormField[^>]*>(.*?)</SharePoint:FormField>"; // Disable all sharepoint field
                                        var regexFormField = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.None);
                                        var formFieldResult = htmlNode.InnerHtml.Replace("ControlMode=\"Edit\"", "ControlMode=\"Display\"").Replace("ControlMode=\"New\"", "ControlMode=\"Display\"");

                                        // Unlike the single-field branch, this loop removes
                                        // matches cumulatively, so on a new item every matched
                                        // FormField in the container is removed.
                                        if (ItemContext.ItemId == 0)
                                        {
                                            foreach (System.Text.RegularExpressions.Match match in regexFormField.Matches(formFieldResult))
                                            {
                                                if (match.Success)
                                                {
                                                    var formFieldMatch = match.Value;
                                                    formFieldResult = formFieldResult.Replace(formFieldMatch, string.Empty);
                                                }
                                            }
                                        }

                                        listHide.Add(new hidePerm { source = htmlNode.InnerHtml, result = formFieldResult });
                                    }
                                }
                                else
                                {
                                    // The grandparent of the labelled node (the field's row) is
                                    // removed from the DOM, so it is absent from the serialized
                                    // form.
                                    htmlNode.ParentNode.ParentNode.Remove(); // Hide field from form
                                }
                            }
                        }


                        // Elements carrying a hide attribute get the same treatment. Without
                        // read-only, though, the element itself is removed rather than its
                        // grandparent.
                        if (hideNodeCollection != null)
                        {
                            foreach (HtmlNode htmlNode in hideNodeCollection.Where(a => a.Attributes["hide"].Value == permission.FieldId))
                            {
                                if (permission.SecurityTypeReadOnly)
                                {
                                    var fieldBySharepointField = ItemContext.Fields.Cast<SPField>().Where(a => a.Id.ToString() == permission.FieldId).FirstOrDefault();

                                    if (fieldBySharepointField != null)
                                    {
                                        if (ItemContext.ItemId == 0 && fieldBySharepointField.DefaultValue == null)
                                        {
                                            var pattern = "<SharePoint:FormField[^>]*>(.*?)</SharePoint:FormField>"; // Disable all sharepoint field
                                            var regexFormField = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.None);
                                            var formFieldResult = string.Empty;

                                            foreach (System.Text.RegularExpressions.Match match in regexFormField.Matches(htmlNode.ParentNode.ParentNode.InnerHtml))
                                            {
                                                if (match.Success)
                                                {
                                                    var formFieldMatch = match.Value;
                                                    formFieldResult = htmlNode.ParentNode.ParentNode.InnerHtml.Replace(formFieldMatch, string.Empty).Replace("ControlMode=\"Edit\"", "ControlMode=\"Display\"").Replace("ControlMode=\"New\"", "ControlMode=\"Display\"");
                                                }
                                            }

                                            listHide.Add(new hidePerm { source = htmlNode.ParentNode.ParentNode.InnerHtml, result = formFieldResult });
                                        }
                                        else
                                        {
                                            listHide.Add(new hidePerm { source = htmlNode.ParentNode.ParentNode.InnerHtml, result = htmlNode.ParentNode.ParentNode.InnerHtml.Replace("ControlMode=\"Edit\"", "ControlMode=\"Display\"").Replace("ControlMode=\"New\"", "ControlMode=\"Display\"") });
                                        }
                                    }
                                    else if (permission.FieldId.IndexOf("accordion") > -1 || permission.FieldId.IndexOf("tab") > -1) // If it is tab or accordion make all fields readonly inside
                                    {
                                        var pattern = "<SharePoint:FormField[^>]*>(.*?)</SharePoint:FormField>"; // Disable all sharepoint field
                                        var regexFormField = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.None);
                                        var formFieldResult = htmlNode.InnerHtml.Replace("ControlMode=\"Edit\"", "ControlMode=\"Display\"").Replace("ControlMode=\"New\"", "ControlMode=\"Display\"");

                                        if (ItemContext.ItemId == 0)
                                        {
                                            foreach (System.Text.RegularExpressions.Match match in regexFormField.Matches(formFieldResult))
                                            {
                                                if (match.Success)
                                                {
                                                    var formFieldMatch = match.Value;
                                                    formFieldResult = formFieldResult.Replace(formFieldMatch, string.Empty);
                                                }
                                            }
                                        }

                                        listHide.Add(new hidePerm { source = htmlNode.InnerHtml, result = formFieldResult });
                                    }
                                }
                                else
                                {
                                    htmlNode.Remove();
                                }
                            }
                        }
                    }
                }
            }

            // DOM removals are already reflected here. Read-only changes exist only as recorded
            // pairs and are applied to this text.
            string finalForm = htmlDoc.DocumentNode.InnerHtml;

            // Pairs are applied last-recorded first. When one recorded source contains another,
            // such as a tab and a field inside it, the order decides which replacement takes
            // effect. After the first Replace, the other source text may no longer be present.
            // Each Replace changes every identical occurrence.
            listHide.Reverse();
            foreach (var hide in listHide)
            {
                finalForm = finalForm.Replace(hide.source, hide.result);
            }

            return finalForm;
        }

        /// <summary>
        /// Holds one text substitution: the original markup captured from the DOM and its read-only
        /// replacement.
        /// </summary>
        public class hidePerm
        {
            public string source;
            public string result;
        }

        /// <summary>
        /// Returns the first setting in list order (Priority order when called from Settings) that
        /// applies to the current user, or null if none does. A setting with no users and no groups
        /// applies to everyone. Otherwise the login name must equal a user's value exactly, or the
        /// user must belong to one of the listed groups. Example: [P1 with group "7", P2
        /// unrestricted] gives P2 to a user outside group 7.
        /// </summary>
        private static FormSettings GetSetting(SaveDataForms dataForms, SPWeb web)
        {
            var currentUser = web.CurrentUser;
            foreach (var settingForm in dataForms.Settings)
            {
                var isValidUsers = settingForm.Permission.Users != null && settingForm.Permission.Users.Count > 0;
                var isValidGroups = settingForm.Permission.Groups != null && settingForm.Permission.Groups.Count > 0;

                if (!isValidUsers && !isValidGroups)
                {
                    return settingForm;
                }
                if (isValidUsers)
                {
                    for (int i = 0; i < settingForm.Permission.Users.Count; i++)
                    {
                        if (currentUser.LoginName == settingForm.Permission.Users[i].value)
                            return settingForm;
                    }
                }
                if (isValidGroups)
                {
                    for (int i = 0; i < settingForm.Permission.Groups.Count; i++)
                    {
                        // Group values must be numeric IDs; int.Parse throws otherwise, which
                        // reaches DataBind's catch.
                        if (IsUserInGroup(web, int.Parse(settingForm.Permission.Groups[i].value)))
                        {
                            return settingForm;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Any exception from the group lookup or the membership check is logged and returns false.
        /// A group that cannot be read therefore never grants a match.
        /// </summary>
        internal static bool IsUserInGroup(SPWeb web, int id)
        {
            try
            {
                var group = web.SiteGroups.GetByID(id);

                return group.ContainsCurrentUser;

            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Lets the property getters never return null.
        /// </summary>
        internal static string NullToEmpty(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            return value;
        }

        /// <summary>
        /// An empty string is stored as null, so null and "" both read back as an empty string
        /// through NullToEmpty.
        /// </summary>
        internal static void AssignOrClear(ref string field, string value)
        {
            if (value != null && value.Length > 0)
            {
                field = value;
                return;
            }

            field = null;
        }
    }
}
