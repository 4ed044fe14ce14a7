/*
 * Describes one form of a SharePoint list: its content type, its mode, the visible fields it shows
 * and the page URL that serves it. The constructor parses a form id shaped
 * ct_{Mode}_{ContentTypeId}_{Title} and picks a default id when none is given. Settings for
 * several forms sit together as a compressed JSON scheme in a web part titled "DortaLix" on a
 * generated page whose name contains vf_. Load, LoadSaveData, Save and DeleteLayout read or
 * rewrite that scheme. Save names the page through PrepareUrl and GetFormUrl, reads the old
 * scheme, copies the default form over the page, and then writes the scheme back.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls.WebParts;
using DortaLix.Enums;
using DortaLix.Utils;
using DortaLix.WebPart;


namespace DortaLix.Model
{
    public class FormInfo
    {
        private string _title;
        private TypeForm _type;
        List<FieldInfo> _fields;
        SPContentType _ct;
        private string _url;
        private string _urlDefault;
        private SPList _list;
        private bool _isDocSet;

        public string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                this._title = value;
            }
        }

        public TypeForm Type
        {
            get
            {
                return this._type;
            }
            set
            {
                this._type = value;
            }
        }

        public List<FieldInfo> Fields
        {
            get
            {
                return this._fields;
            }
            set
            {
                this._fields = value;
            }
        }


        public SPContentType ContentType
        {
            get
            {
                return _ct;
            }

            set
            {
                _ct = value;
            }
        }

        public string Url
        {
            get
            {
                return this._url;
            }
            set
            {
                this._url = value;
            }
        }

        public string UrlDefault
        {
            get
            {
                return this._urlDefault;
            }

            set
            {
                this._urlDefault = value;
            }
        }

        public SPList List
        {
            get
            {
                return this._list;
            }

            set
            {
                this._list = value;
            }
        }

        public bool IsDocSet
        {
            get
            {
                return this._isDocSet;
            }

            set
            {
                _isDocSet = value;
            }
        }

        private string _id;

        public string Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// Example: "ct_Edit_0x0101_Default" splits into ["ct", "Edit", "0x0101", "Default"]. Index
        /// 1 picks the mode, index 2 the content type id and index 3 the Title. Text after a
        /// further underscore is ignored.
        /// </summary>
        public FormInfo(SPList list, string idForm)
        {

            //ENG: If Id is not sent, then form ContentType = Default
            //RUS: Если Id не пришло, значит для формы ContentType = Default
            if (string.IsNullOrEmpty(idForm))
            {
                // Each content type is checked edit, then new, then display, and the first
                // generated (vf_) URL found sets the default id. Later content types are not
                // examined.
                foreach (SPContentType ct in list.ContentTypes)
                {
                    if (IsPriradorForm(ct.EditFormUrl))
                    {
                        idForm = "ct_Edit_" + ct.Id.ToString() + "_Default";
                        break;
                    }

                    if (IsPriradorForm(ct.NewFormUrl))
                    {
                        idForm = "ct_New_" + ct.Id.ToString() + "_Default";
                        break;
                    }

                    if (IsPriradorForm(ct.DisplayFormUrl))
                    {
                        idForm = "ct_Display_" + ct.Id.ToString() + "_Default";
                        break;
                    }
                }

                if (string.IsNullOrEmpty(idForm))
                {
                    // With no generated form anywhere, the default is the edit form of the list's
                    // first content type.
                    idForm = "ct_Edit_" + list.ContentTypes[0].Id.ToString() + "_Default";
                }
            }

            Id = idForm;
            List = list;

            string[] formData = idForm.Split('_');
            ContentType = list.ContentTypes[new SPContentTypeId(formData[2])];
            IsDocSet = FormHelper.IsDocSetContentType(ContentType);
            Title = formData[3];

            // Hidden fields are dropped in every mode before the mode-specific filter is applied.
            IEnumerable<SPField> fieldsList = ContentType.Fields.Cast<SPField>().Where(f => !f.Hidden);

            // A mode other than Edit, New or Display leaves Type, Url and UrlDefault unset and
            // keeps all non-hidden fields.
            switch (formData[1])
            {
                case "Edit":
                    Type = TypeForm.Edit;
                    // Edit keeps a field if it can be shown in the edit form and its ShowInEditForm
                    // is not false, so a null setting counts as shown.
                    fieldsList = fieldsList.Where((f) => f.CanBeDisplayedInEditForm == true && f.ShowInEditForm != false);
                    // The content type's own form URL wins whenever it is non-empty; otherwise the
                    // list default is used. UrlDefault always stays the list default that Save
                    // copies from.
                    Url = HasFormUrl(ContentType.EditFormUrl) ? ContentType.EditFormUrl : list.DefaultEditFormUrl;
                    UrlDefault = list.DefaultEditFormUrl;
                    break;
                case "New":
                    Type = TypeForm.New;
                    fieldsList = fieldsList.Where((f) => f.ShowInNewForm != false);
                    Url = HasFormUrl(ContentType.NewFormUrl) ? ContentType.NewFormUrl : list.DefaultNewFormUrl;
                    // For a document set, the content type's new form is kept only if it already
                    // points at newdocset.aspx; otherwise the list's default new form is used.
                    if(IsDocSet && !FormHelper.UrlContains(ContentType.NewFormUrl, "newdocset.aspx"))
                    {
                        Url = list.DefaultNewFormUrl;
                    }
                    
                    UrlDefault = list.DefaultNewFormUrl;
                    break;
                case "Display":
                    Type = TypeForm.Display;
                    fieldsList = fieldsList.Where((f) => f.ShowInDisplayForm != false);
                    Url = HasFormUrl(ContentType.DisplayFormUrl) ? ContentType.DisplayFormUrl : list.DefaultDisplayFormUrl;
                    UrlDefault = list.DefaultDisplayFormUrl;
                    break;
            }

            // Only plain field properties are copied, so the list can be serialized to JSON by
            // Load.
            Fields = fieldsList.Select((f) => new FieldInfo()
            {
                Title = f.Title,
                Type = f.TypeAsString,
                Required = f.Required,
                Id = f.Id.ToString(),
                InternalName = f.InternalName
            }).ToList();

            // A "~list" token is expanded to the list root's server-relative path. For example,
            // "~list/NewForm.aspx" on a list rooted at "/Lists/Tasks" becomes
            // "/Lists/Tasks/NewForm.aspx".
            Url = Url.Replace("~list", list.RootFolder.ServerRelativeUrl);
        }

        private bool HasFormUrl(string link)
        {
            if (string.IsNullOrEmpty(link))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A form counts as generated when "vf_" appears anywhere in its URL.
        /// </summary>
        private bool IsPriradorForm(string link)
        {
            if (string.IsNullOrEmpty(link))
            {
                return false;
            }

            return link.IndexOf("vf_") > -1;
        }
        
        /// <summary>
        /// JSONFields stays the empty string when no fields survive the filter. Stored settings are
        /// read only for a generated page; otherwise Settings keeps LoadData's fresh defaults.
        /// </summary>
        public LoadData Load()
        {
            LoadData loaddata = new LoadData();

            if (Fields.Count > 0)
            {
                loaddata.JSONFields = JsonConvert.SerializeObject(Fields);
            }

            if (Url.IndexOf("vf_") != -1)
            {
                LogHelper.LogMessage(string.Format("Load settings form: Url={0}, Title={1}", Url, Title));
                loaddata.Settings = LoadSettings(List.ParentWeb, Url, Title);
                if (loaddata.Settings != null)
                {
                    // IsLibrary is derived from the list's base type on each load rather than
                    // taken from the stored value.
                    loaddata.Settings.IsLibrary = List.BaseType == SPBaseType.DocumentLibrary;
                }
            }

            return loaddata;
        }

        /// <summary>
        /// An empty SaveDataForms comes back for a page that is not generated. A generated page
        /// whose file, web part or scheme is missing, or whose read fails, yields null.
        /// </summary>
        public SaveDataForms LoadSaveData()
        {
            SaveDataForms sData = new SaveDataForms();

            if (Url.IndexOf("vf_") != -1)
            {
                sData = LoadFormData(List.ParentWeb, Url);
            }

            return sData;
        }

        /// <summary>
        /// The caller's settings are returned unchanged. A serialization failure is only logged and
        /// leaves JSONFields empty.
        /// </summary>
        public LoadData Load(FormSettings settings)
        {
            LoadData loaddata = new LoadData();
            try
            {
                if (Fields.Count > 0)
                {
                    loaddata.JSONFields = JsonConvert.SerializeObject(Fields);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
            }

            loaddata.Settings = settings;
            return loaddata;
        }
        /// <summary>
        /// Example: default file EditForm.aspx and content type id starting "0x0100ABCDEF012" give
        /// "vf_0x0100ABCDEF012_EditForm.aspx". Content types sharing those first 15 characters get
        /// the same name. An id shorter than 15 characters makes Substring throw.
        /// </summary>
        public string PrepareUrl()
        {
            SPFile f = List.ParentWeb.GetFile(UrlDefault);
            string name = f.Name;

            if (Type == TypeForm.New && IsDocSet)
            {
                name = "newdocset.aspx";
            }


            string contentTypePart = ContentType.Id.ToString().Substring(0, 15);

            name = "vf_" + contentTypePart + "_" + name;


            // Url is switched to the generated name by swapping in the default file name, but only
            // when it does not already contain that name.
            if (Url.IndexOf(name) < 0)
            {
                Url = Url.Replace(f.Name, name);
            }
            return name;
        }
        /// <summary>
        /// Сохраняет форму
        /// </summary>
        /// <param name="settings">Настройки формы</param>
        /// <returns></returns>
        public bool Save(FormSettings settings)
        {
            // Existing stored data is read before CopyTo overwrites the page with the default
            // form, otherwise the other forms kept in it would be lost; a read that fails ends the
            // save before the page is touched.
            try
            {
                SPFile f = List.ParentWeb.GetFile(UrlDefault);
                //Make page copy and add prefix vf_
                string name = PrepareUrl();
                // Url is rebuilt from the list root, so later steps use the generated page
                // regardless of the earlier Url.
                Url =  GetFormUrl(name);

                SaveDataForms form = LoadFormData(List.ParentWeb, Url, true);
                LogHelper.LogMessage(string.Format("Save form: FormType={0}, Url={1}", Type.ToString(), Url));
                // Overwrite is true, so each save replaces the page with a fresh copy of the
                // default form. Only the scheme read just before carries over the earlier
                // settings.
                f.CopyTo(Url, true);

                FormHelper.SaveForm(this, List, List.Fields, Url, form, settings);

                FormHelper.SetFormUrl(this, name);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure returns false after logging. Steps already done, such as the page
                // copy, stay in place.
                LogHelper.LogMessageWithException("Save form error", ex);
                return false;
            }
        }

        public bool DeleteLayout(FormSettings settings)
        {
            // The current Url is used, so this affects the generated page only when Url already
            // points at it.
            SPFile file = List.ParentWeb.GetFile(Url);
            return DeleteFromLayout(file, settings);
        }

        /// <summary>
        /// Сбрасывает сгенерированную форму
        /// </summary>
        public void Reset()
        {
            FormHelper.ResetFormUrls(this);
        }

        #region Private

        private FormSettings LoadSettings(SPWeb web, string url, string title)
        {
            FormSettings settings = null;
            SaveDataForms sData = LoadFormData(web, url);
            if (sData != null)
            {
                // Settings are matched by Title and the first hit wins. With no match, or no
                // stored data, fresh defaults are returned, so the result is never null.
                settings = sData.Settings.FirstOrDefault(f => f.Title == title);
            }

            if (settings == null)
            {
                settings = new FormSettings();
            }

            return settings;
        }

        /// <summary>
        /// Загружает из страницы данные формы
        /// </summary>
        /// <param name="web">Веб сайт</param>
        /// <param name="url">Относительный адрес страницы</param>
        /// <param name="throwOnError">Rethrows a failed read instead of returning null</param>
        /// <returns></returns>
        private SaveDataForms LoadFormData(SPWeb web, string url, bool throwOnError = false)
        {
            // Null means the file, the web part or the scheme is missing, or the read failed and
            // throwOnError was false.
            SaveDataForms sData = null;
            try
            {
                SPFile file = web.GetFile(url);
                if (file.Exists)
                {
                    using (SPLimitedWebPartManager manager = file.GetLimitedWebPartManager(PersonalizationScope.Shared))
                    {
                        // The web part is found by title, and the cast below throws when a
                        // different kind of part carries that title. That error goes to the catch
                        // block.
                        System.Web.UI.WebControls.WebParts.WebPart wp = WebPartsHelper.GetWebPartByTitle(manager, "DortaLix");
                        if (wp != null)
                        {
                            EnhancedDataFormWebPart dataFormWP = (EnhancedDataFormWebPart)wp;
                            if (!string.IsNullOrEmpty(dataFormWP.SchemeForm))
                            {
                                // The scheme is stored compressed and is decompressed into JSON
                                // before parsing.
                                string json = StringCompressor.DecompressString(dataFormWP.SchemeForm);
                                sData = new SaveDataForms(json);
                                LogHelper.LogMessage(json);
                            }
                            else
                            {
                                LogHelper.LogMessage(string.Format("Empty schemeon url: {0}", url));
                            }
                        }
                        else
                        {
                            LogHelper.LogMessage(string.Format("No webpart: {0}", url));
                        }
                    }
                }
                else
                {
                    LogHelper.LogMessage(string.Format("Form file does not exist: {0}", url));
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(string.Format("Error load form from url {0}\r\n{1}", url, ex.ToString()));
                if (throwOnError)
                    throw;
            }

            return sData;
        }


        /// <summary>
        /// Removes one form's settings by Title and writes the compressed scheme back; false when
        /// the file, its form web part or the entry is missing.
        /// </summary>
        private bool DeleteFromLayout(SPFile file, FormSettings settings)
        {
            bool result = false;

            if (file.Exists)
            {
                using (SPLimitedWebPartManager manager = file.GetLimitedWebPartManager(PersonalizationScope.Shared))
                {
                    EnhancedDataFormWebPart dataFormWP = (EnhancedDataFormWebPart)WebPartsHelper.GetWebPartByTitle(manager, "DortaLix");
                    if (dataFormWP != null && !string.IsNullOrEmpty(dataFormWP.SchemeForm))
                    {
                        SaveDataForms sData = new SaveDataForms(StringCompressor.DecompressString(dataFormWP.SchemeForm));
                        // Only the first entry with the same Title is removed. Other forms stored
                        // on the page stay and are recompressed with it.
                        FormSettings set = sData.Settings.FirstOrDefault(f => f.Title == settings.Title);
                        if (set != null)
                        {
                            sData.Settings.Remove(set);
                            dataFormWP.SchemeForm = StringCompressor.CompressString(sData.GetJson());
                            // SaveChanges persists the changed SchemeForm; without it the removal
                            // would exist only in memory.
                            manager.SaveChanges(dataFormWP);
                            result = true;
                        }
                    }
                }
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Only the document library template gets the Forms/ folder. For example, a library rooted
        /// at "/Docs" gives "/Docs/Forms/" + name, while a list rooted at "/Lists/Tasks" gives
        /// "/Lists/Tasks/" + name.
        /// </summary>
        public string GetFormUrl(string name)
        {
            string formDir = string.Empty;
            if (List.BaseTemplate == SPListTemplateType.DocumentLibrary)
            {
                formDir = "Forms/";
            }

            return List.RootFolder.ServerRelativeUrl + "/" + formDir + name;
        }
    }
}
