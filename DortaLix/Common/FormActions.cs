/*
 * Carries out form-designer actions for one list, each returning a FormReference to the form that
 * is current afterwards. The constructor stores all inputs. Id is a form ID of
 * underscore-separated parts; as rebuilt here, it is two leading parts, a content type ID and a
 * layout name. Settings holds FormSettings as JSON. Arg is the action's argument, which is a
 * layout title, a form ID or a serialized SaveArg depending on the action. JsonForm and RenderForm
 * hold the designer's output. Some actions rewrite Id so the returned reference points at the
 * resulting layout.
 */
using Microsoft.SharePoint;
using Newtonsoft.Json;
using DortaLix.Model;
using DortaLix.Utils;

namespace DortaLix.Common
{
    internal class FormActions
    {
        private SPList List { get; set; }

        private string Id { get; set; }

        private string Settings { get; set; }

        private string Arg { get; set; }

        private string JsonForm { get; set; }

        private string RenderForm { get; set; }

        public FormActions(SPList list, string id, string settings, string arg, string jsonForm, string renderForm)
        {
            List = list;
            Id = id;
            Settings = settings;
            Arg = arg;
            JsonForm = jsonForm;
            RenderForm = renderForm;
        }

        public FormReference GetForm()
        {
            return new FormReference(new FormInfo(List, Id));
        }

        public FormReference ResetForm()
        {
            // Resets through one FormInfo, then returns a fresh one so the reference reflects the
            // state after the reset.
            var formInfo = new FormInfo(List, Id);
            formInfo.Reset();
            return new FormReference(new FormInfo(List, Id));
        }

        public FormReference ProvisionForm()
        {
            FormHelper.ResetListFormUrls(List);
            return new FormReference(new FormInfo(List, Id));
        }

        public FormReference DeleteSettingsAndSelectDefault()
        {
            // Deletes the layout described by Settings, then points Id at the Default layout of
            // the FormInfo's content type: "ct_Edit_<ctid>_Mine" becomes "ct_Edit_<ctid>_Default".
            var currentSettings = JsonConvert.DeserializeObject<FormSettings>(Settings);
            var formInfo = new FormInfo(List, Id);
            formInfo.DeleteLayout(currentSettings);
            var idParts = Id.Split('_');
            Id = idParts[0] + "_" + idParts[1] + "_" + formInfo.ContentType.Id + "_Default";
            formInfo = new FormInfo(List, Id);
            return new FormReference(formInfo);
        }

        public FormReference SelectForm()
        {
            // A three-part ID with no layout name gets "_Default": "ct_New_<ctid>" becomes
            // "ct_New_<ctid>_Default".
            if (Arg.Split('_').Length < 4)
                Arg = Arg + "_Default";

            Id = Arg;
            return new FormReference(new FormInfo(List, Id));
        }

        public FormReference SaveFormWithTitle()
        {
            // Arg is the new layout's title. The designer's output is saved under it, and Id is
            // rebuilt to name that layout.
            var formSettings = JsonConvert.DeserializeObject<FormSettings>(Settings);
            formSettings.JSONForm = JsonForm;
            formSettings.RenderForm = RenderForm;
            formSettings.Title = Arg;
            var formInfo = new FormInfo(List, Id);
            formInfo.Save(formSettings);
            var idParts = Id.Split('_');
            Id = idParts[0] + "_" + idParts[1] + "_" + formInfo.ContentType.Id + "_" + Arg;
            formInfo = new FormInfo(List, Id);
            return new FormReference(formInfo);
        }

        public FormReference SaveFormForViews()
        {
            LogHelper.LogMessage("Save form: start");
            // Arg holds JSON flags for which other form kinds should receive a copy of these
            // settings.
            var saveArg = JsonConvert.DeserializeObject<SaveArg>(Arg);
            var formSettings = JsonConvert.DeserializeObject<FormSettings>(Settings);
            formSettings.JSONForm = JsonForm;
            formSettings.RenderForm = RenderForm;
            var formInfo = new FormInfo(List, Id);
            if (!formInfo.Save(formSettings))
            {
                LogHelper.LogMessage("Save form: fail");
                // After a failed save, the FormInfo is rebuilt from the same Id before saved data
                // is loaded.
                formInfo = new FormInfo(List, Id);
            }
            else
            {
                LogHelper.LogMessage("Save form: done");
            }

            // Copies are made only when saved data loads.
            var data = formInfo.LoadSaveData();
            if (data != null)
            {
                // The copy's ID swaps the form kind in Id, and the form's own kind is skipped:
                // "ct_New_<ctid>_Default" with EditForm set saves to "ct_Edit_<ctid>_Default".
                if (saveArg.EditForm && Id.IndexOf("Edit") == -1)
                {
                    var editFormInfo = new FormInfo(List, Id.Replace("Display", "Edit").Replace("New", "Edit"));
                    editFormInfo.Save(formSettings);
                }

                if (saveArg.DisplayForm && Id.IndexOf("Display") == -1)
                {
                    var dispFormInfo = new FormInfo(List, Id.Replace("Edit", "Display").Replace("New", "Display"));
                    dispFormInfo.Save(formSettings);
                }

                if (saveArg.NewForm && Id.IndexOf("New") == -1)
                {
                    var newFormInfo = new FormInfo(List, Id.Replace("Edit", "New").Replace("Display", "New"));
                    newFormInfo.Save(formSettings);
                }
            }
            else
            {
                LogHelper.LogMessage("Save form: fail no load data");
            }

            return new FormReference(formInfo);
        }
    }
}
