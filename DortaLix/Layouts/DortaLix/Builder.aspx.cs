/*
 * Code-behind for a layouts page that edits form layouts for the SharePoint list named by the
 * SPListId query-string GUID. On each load it checks the license, resolves the list, and maps the
 * postback's __EVENTTARGET to one FormActions operation that returns the form model. The model's
 * data is then written into the public JSON string fields and hidden fields that the page markup
 * reads, and those hidden fields come back on the next postback. GetTabDefinition builds the
 * ribbon from the same list, selected form id and IsValid flag, and IsValid stays false until
 * Page_Load sets it. SearchUser is a static page web method that returns matching site users as
 * JSON tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Services;
using System.Web.Services;
using EasyRibbon;
using EasyRibbon.Definitions;
using Microsoft.SharePoint;
using DortaLix.Common;

using DortaLix.Utils;
using Newtonsoft.Json;
using DortaLix.Model;
using Control = System.Web.UI.Control;

namespace DortaLix.Layouts.DortaLix
{

    public partial class Builder : RibbonLayoutsPage
    {
        /// <summary>
        /// Each defaults to two single quotes rather than an empty string, and Page_Load keeps this
        /// default when the loaded JSON is empty.
        /// </summary>
        public string json_fields = "''";
        public string json_form = "''";
        public string json_settings_form = "''";
        public string json_siteGroups = "''";

        /// <summary>
        /// Set to "disabledDiv" when no form id is selected or loading throws; it stays empty
        /// otherwise.
        /// </summary>
        public string disabledDiv = "";

        public string formType = "";
        public string listName = "";

        private VLicense _license;

        private bool _isValid;
        
        // SPList info
        private SPList _list;

        // FormInfo
        private FormInfo _formInfo;

        public bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }

        public FormInfo FormInfo
        {
            get { return _formInfo; }
            private set { _formInfo = value; }
        }

        /// <summary>
        /// Lazily resolves the list from the SPListId GUID. Only a found list is cached, so a
        /// missing or non-GUID parameter gives null and the query string is read again on the next
        /// access.
        /// </summary>
        public SPList List
        {
            get
            {

                if (_list == null)
                {

                    var qs = Page.Request.QueryString["SPListId"];

                    Guid guid;
                    if (!string.IsNullOrEmpty(qs) && Guid.TryParse(qs, out guid))
                    {
                        _list = Web.Lists.GetList(guid, true);
                    }
                }
                return _list;
            }
        }

        protected void Page_PreInit(object sender, EventArgs e)
        {
            Console.Write(this);
            Console.Write(SPContext.Current.Web.MasterUrl);
        }

        /// <summary>
        /// Returns no tab when the list cannot be resolved. Otherwise it passes the raw postback
        /// target and argument, the selected form id and the license flag to FormRibbonBuilder.
        /// </summary>
        public override TabDefinition GetTabDefinition()
        {
            if (List != null)
            {
                string currentFormId = selectedForm.Value;
                string eventArg = Request["__EVENTARGUMENT"];
                string eventTargetArg = Request["__EVENTTARGET"];

                var ribbon = new FormRibbonBuilder(List, eventTargetArg, eventArg, currentFormId, IsValid);

                return ribbon.GetDefinition();
            }

            return null;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The license panel is always shown so that the trial or expiry banner rendered into
            // it is visible, while the builder area is shown only when the check passes.
            _license = new VLicense();
            IsValid = _license.CheckLicense(License);
            License.Visible = true;
            MainBuilder.Visible = IsValid;
            _formInfo = null;

            try
            {
                if (List != null)
                {
                    // Lets the save, delete and reset actions below write to the web during this
                    // request without the usual update validation.
                    Web.AllowUnsafeUpdates = true;
                    listName = List.Title;

                    FormReference model = null;
                    FormSettings formSettings = null;
                    string currentFormId = selectedForm.Value;
                    string eventArg = Request["__EVENTARGUMENT"];
                    string eventTargetArg = Request["__EVENTTARGET"];
                    // These hidden fields carry the client's field, settings and render JSON back
                    // to the server on each postback.
                    string fieldsJSON = jsonForm.Value;
                    string formsJSON = settings.Value;
                    string renderJSON = render.Value;

                    var actions = new FormActions(List, currentFormId, formsJSON, eventArg, fieldsJSON, renderJSON);


                    // A first load has no __EVENTTARGET, and unrecognized targets fall to the
                    // default case, so both just load the current form.
                    if (eventTargetArg != null)
                    {
                        switch (eventTargetArg)
                        {
                            case "savePostbackId":
                                model = actions.SaveFormForViews();
                                break;

                            case "newLayoutPostbackId":
                                model = actions.SaveFormWithTitle();
                                break;

                            case "deleteLayoutPostbackId":
                                model = actions.DeleteSettingsAndSelectDefault();
                                break;

                            case "resetPostbackId":
                                model = actions.ResetForm();
                                break;

                            case "resetAllPostback":
                                model = actions.ProvisionForm();
                                break;

                            // Import loads the current form, then decompresses and deserializes
                            // the uploaded settings. These settings are used instead of the stored
                            // ones at the Load step below.
                            case "importPostbackId":
                                model = actions.GetForm();
                                formSettings = JsonConvert.DeserializeObject<FormSettings>(StringCompressor.DecompressString(importData.Value));
                                break;
                            case "ctypes_formPostbackId":
                                model = actions.SelectForm();
                                break;

                            default:
                                model = actions.GetForm();
                                break;
                        }
                    }
                    else
                    {
                        model = actions.GetForm();
                    }


                    // Any exception from the actions, the deserialization or the steps below is
                    // caught further down, where it is logged and the editor is disabled.
                    FormInfo = model.Form;

                    if (FormInfo != null)
                    {

                        var loadData = formSettings != null
                            ? FormInfo.Load(formSettings)
                            : FormInfo.Load();


                        json_fields = string.IsNullOrEmpty(loadData.JSONFields) ? "''" : loadData.JSONFields;
                        json_form = string.IsNullOrEmpty(loadData.Settings.JSONForm) ? "''" : loadData.Settings.JSONForm;
                        // Writing the settings back into the hidden field means the next postback
                        // sends the settings that were just loaded.
                        json_settings_form = JsonConvert.SerializeObject(loadData.Settings);
                        json_siteGroups = UserHelper.GetGroupsJson(Web);
                        settings.Value = json_settings_form;
                        formType = FormInfo.Type.ToString();
                        // Keeps the model's id in the hidden field so the next postback and
                        // GetTabDefinition use the same form.
                        selectedForm.Value = model.Id;

                        LogHelper.LogMessage(String.Format("Try to open form: {0} {1}", formType, model.Id));
                    }

                    if (string.IsNullOrEmpty(selectedForm.Value))
                    {
                        disabledDiv = "disabledDiv";
                    }
                }
            }
            catch (Exception er)
            {
                LogHelper.LogException(er);
                disabledDiv = "disabledDiv";
                return;
            }
        }

        /// <summary>
        /// Case-insensitively matches site users whose e-mail or display name contains filter,
        /// skipping logins already chosen. It keeps only users who are not hidden and not domain
        /// groups and whose issuer is the Active Directory identity provider. A user whose
        /// properties throw is logged and skipped, and any other failure returns an empty string
        /// instead of JSON.
        /// </summary>
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        [WebMethod]
        public static string SearchUser(string filter, List<string> logins)
        {
            var web = SPContext.Current.Web;
            var res = string.Empty;
            // A null list is treated as no exclusions.
            if (logins == null)
            {
                logins = new List<string>();
            }
            try
            {
                var users = new List<UserData>();

                foreach (var user in (web.SiteUsers).Cast<SPUser>().Where(p => (p.Email.IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) >= 0 || p.Name.IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) >= 0)
                                                                               &&
                                                                               !logins.Contains(p.LoginName)))
                {
                    try
                    {
                        if (!user.IsHiddenInUI
                            && (false == user.IsDomainGroup && user.UserId.NameIdIssuer == "urn:office:idp:activedirectory"))
                        {
                            users.Add(new UserData(user.Name, user.Email, user.LoginName, user.ID));

                        }
                    }
                    catch (Exception er)
                    {
                        LogHelper.LogException(er);
                    }

                }

                res = JsonConvert.SerializeObject(users.Select(u => new TokenData { value = u.LoginName, label = u.Title }).ToList());
            }
            catch (Exception er)
            {
                LogHelper.LogException(er);
            }
            return res;
        }
    }
}
