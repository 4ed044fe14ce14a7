/*
 * Builds the "Form Builder" ribbon tab for a list. One group holds New, Edit and Display buttons
 * for each content type. The other holds one button for each saved layout of the current form. The
 * constructor picks the current form ID in this order: the event argument when the target is
 * ctypes_formPostbackId, then the given current ID, then the first content type's default Edit
 * form. It pads the ID to four underscore parts. Each form and layout button calls
 * window.changeType with ctypes_formPostbackId and a form ID, which is the target and argument
 * pair the constructor reads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EasyRibbon.Definitions;
using EasyRibbon.Definitions.Controls;
using EasyRibbon.Libraries;
using Microsoft.SharePoint;
using Newtonsoft.Json;
using DortaLix.Enums;
using DortaLix.Model;

namespace DortaLix.Common
{
    internal class FormRibbonBuilder
    {

        private SPList List;

        private string ID;

        private bool License;

        private string autoTitle = "false";
        private string autoTitleonly = "false";

        public FormRibbonBuilder(SPList list, string eventTarget, string eventArgument, string currentFormId, bool lic)
        {
            List = list;
            License = lic;
            if (eventTarget == "ctypes_formPostbackId")
            {
                ID = eventArgument;
            } 
            else
            {
                if (string.IsNullOrEmpty(currentFormId))
                {
                    // Without a current form, the first content type's Edit form is used, so the
                    // list needs at least one content type.
                    ID = "ct_Edit_" + List.ContentTypes[0].Id + "_Default";
                }
                else
                {
                    ID = currentFormId;
                }
            }

            // A three-part ID, such as "ct_Edit_<ctid>" from a form-type button, gets "_Default".
            if (ID.Split('_').Length < 4)
                ID += "_Default";
        }

        /// <summary>
        /// The builder's tab: the list's forms and the current form's layouts.
        /// </summary>
        public TabDefinition GetDefinition()
        {
            var tab = new TabDefinition { Id = "DortaLix", Title = "Form Builder" };
            var forms = new GroupDefinition { Id = "Forms", Title = "Forms" };
            forms.Controls.AddRange(GetFormTypeButtons());
            var layouts = new GroupDefinition { Id = "Layouts", Title = "Layouts" };
            layouts.Controls.AddRange(GetLayoutButtons());
            tab.Groups.Add(forms);
            tab.Groups.Add(layouts);
            return tab;
        }

        /// <summary>
        /// Builds a script that sets window.RibbonModel's active attribute to id, fires its change
        /// event and returns false.
        /// </summary>
        private String pagerdr(string id)
        {
            return "window.RibbonModel.attributes.active = '" + id + "'; window.RibbonModel.trigger('change'); return false; ";
        }

        private List<ControlDefinition> GetFormTypeButtons()
        {
            List<ControlDefinition> res = new List<ControlDefinition>();


            // Adds three buttons per content type in New, Edit, Display order, so the group holds
            // three times the content type count.
            for (var i = 0; i < List.ContentTypes.Count; i++)
            {
                res.Add(NewFormButton(List.ContentTypes[i], TypeForm.New));
                res.Add(NewFormButton(List.ContentTypes[i], TypeForm.Edit));
                res.Add(NewFormButton(List.ContentTypes[i], TypeForm.Display));
            }
            return res;
        }


        private ButtonDefinition NewFormButton(SPContentType ct,TypeForm type)
        {
            String title,id;
            int imageX, imageY;

            // Any type other than Edit or New falls to the Display case.
            switch (type)
            {
                case TypeForm.Edit:
                    title = string.Format("({0}) Edit Form", ct.Name);
                    id = string.Format("ct_Edit_{0}",ct.Id);
                    imageX = 8;
                    imageY = 6;
                    break;
                case TypeForm.New:
                    title = string.Format("({0}) New Form", ct.Name);
                    id = string.Format("ct_New_{0}", ct.Id);
                    imageX = 1;
                    imageY = 12;
                    break;
                default:
                    title = string.Format("({0}) Display Form", ct.Name);
                    id = string.Format("ct_Display_{0}", ct.Id);
                    imageX = 11;
                    imageY = 2;
                    break;

            }

            // The command stores the JavaScript-encoded title as the dropdown's selected text,
            // then calls changeType with this form's three-part ID.
            var button = new ButtonDefinition
            {
                Id = id,
                Title = title,
                CommandJavaScript = @"window.fluentDropDownSelectedItem = '"+System.Web.HttpUtility.JavaScriptStringEncode(title)+ "';window.changeType('ctypes_formPostbackId','" + id + "');",
                Image = ImageLibrary.GetStandardImage(imageX, imageY)
            };
            return button;

        }


        private List<ControlDefinition> GetLayoutButtons()
        {
            List<ControlDefinition> res = new List<ControlDefinition>();

            // Layouts are loaded for the current form ID. Missing data or a missing settings list
            // becomes empty so that the count check below works.
            var form = new FormInfo(List, ID);

            // Получим текущую конфигурацию которая содержитп список пользовательских форм
            SaveDataForms savedForms = form.LoadSaveData();

            if (savedForms == null) savedForms = new SaveDataForms();
            if (savedForms.Settings == null) savedForms.Settings = new List<FormSettings>(); 

            //ct_New_0x01001D1009B014CDE04C9BBB2796E7F6284C_Default
            var formIdPrefix = ID.Substring(0, ID.LastIndexOf("_"));


            // The prefix drops the last part: "ct_New_<ctid>_Default" becomes "ct_New_<ctid>".
            // With no saved layouts, a single Default button is shown with an empty command.
            if (savedForms.Settings.Count == 0)
            {
                res.Add(new ButtonDefinition
                {
                    Id=formIdPrefix + "_Default",
                    Title= "Default",
                    CommandJavaScript ="",
                    Image = ImageLibrary.GetStandardImage(11, 7)
                }
                );
            }
            else
            {
                // Adds one button per saved layout with ID prefix plus title: title "Short" gives
                // "ct_New_<ctid>_Short". The ID and title are JavaScript-encoded in the command.
                foreach (var layout in savedForms.Settings)
                {
                    res.Add(new ButtonDefinition
                    {
                        Id = formIdPrefix + "_" + layout.Title,
                        Title = layout.Title,
                        CommandJavaScript = string.Format("window.fluentDropDownSelectedItem = '{2}';window.changeType('{0}','{1}');", "ctypes_formPostbackId", System.Web.HttpUtility.JavaScriptStringEncode(formIdPrefix + "_" + layout.Title), System.Web.HttpUtility.JavaScriptStringEncode(layout.Title)),
                        Image = ImageLibrary.GetStandardImage(11, 7)
                    }
                        );
                }
            }

            return res;
        }
    }
}
