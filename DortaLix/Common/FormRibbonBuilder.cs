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

        public FormRibbonBuilder(SPList list, string formPostbackId, string ddFormListChangedId, string arg, bool lic)
        {
            List = list;
            License = lic;
            if (formPostbackId == "ctypes_formPostbackId")
            {
                ID = ddFormListChangedId;
            } 
            else
            {
                if (string.IsNullOrEmpty(arg))
                {
                    ID = "ct_Edit_" + List.ContentTypes[0].Id + "_Default";
                }
                else
                {
                    ID = arg;
                }
            }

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
            forms.Controls.AddRange(AdduFormTypes());
            var layouts = new GroupDefinition { Id = "Layouts", Title = "Layouts" };
            layouts.Controls.AddRange(AdduFormColors());
            tab.Groups.Add(forms);
            tab.Groups.Add(layouts);
            return tab;
        }

        private String pagerdr(string id)
        {
            return "window.RibbonModel.attributes.active = '" + id + "'; window.RibbonModel.trigger('change'); return false; ";
        }

        private List<ControlDefinition> AdduFormTypes()
        {
            List<ControlDefinition> res = new List<ControlDefinition>();


            Int32 maxct = List.ContentTypes.Count;
            for (var i = 0; i < maxct; i++)
            {
                res.Add((ControlDefinition)New(List.ContentTypes[i], TypeForm.New));
                res.Add((ControlDefinition)New(List.ContentTypes[i], TypeForm.Edit));
                res.Add((ControlDefinition)New(List.ContentTypes[i], TypeForm.Display));
            }
            return res;
        }


        private ButtonDefinition New(SPContentType ct,TypeForm type)
        {
            String title,id;
            int ImageStart=1, ImageNumber=12;

            switch (type)
            {
                case TypeForm.Edit:
                    title = string.Format("({0}) Edit Form", ct.Name);
                    id = string.Format("ct_Edit_{0}",ct.Id);
                    ImageStart = 8;
                    ImageNumber = 6;
                    break;
                case TypeForm.New:
                    title = string.Format("({0}) New Form", ct.Name);
                    id = string.Format("ct_New_{0}", ct.Id);
                    ImageStart = 1;
                    ImageNumber = 12;
                    break;
                default:
                    title = string.Format("({0}) Display Form", ct.Name);
                    id = string.Format("ct_Display_{0}", ct.Id);
                    ImageStart = 11;
                    ImageNumber = 2;
                    break;

            }

            var button = new ButtonDefinition
            {
                Id = id,
                Title = title,
                CommandJavaScript = @"window.fluentDropDownSelectedItem = '"+System.Web.HttpUtility.JavaScriptStringEncode(title)+ "';window.changeType('" + "ctypes_formPostbackId" + "','" + id + "');",
                Image = ImageLibrary.GetStandardImage(ImageStart, ImageNumber )
            };
            return button;

        }


        private List<ControlDefinition> AdduFormColors()
        {
            List<ControlDefinition> res = new List<ControlDefinition>();

            var Form = new FormInfo(List, ID);

            // Получим текущую конфигурацию которая содержитп список пользовательских форм
            SaveDataForms sdf = Form.LoadSaveData();

            if (sdf == null) sdf = new SaveDataForms();
            if (sdf.Settings == null) sdf.Settings = new List<FormSettings>(); 

            //ct_New_0x01001D1009B014CDE04C9BBB2796E7F6284C_Default
            var beginid = ID.Substring(0, ID.LastIndexOf("_"));


            if (sdf.Settings.Count == 0)
            {
                res.Add(new ButtonDefinition
                {
                    Id=beginid + "_Default",
                    Title= "Default",
                    CommandJavaScript ="",
                    Image = ImageLibrary.GetStandardImage(11, 7)
                }
                );
            }
            else
            {
                foreach (var set in sdf.Settings)
                {
                    res.Add(new ButtonDefinition
                    {
                        Id = beginid + "_" + set.Title,
                        Title = set.Title,
                        CommandJavaScript = string.Format("window.fluentDropDownSelectedItem = '{2}';window.changeType('{0}','{1}');", "ctypes_formPostbackId", System.Web.HttpUtility.JavaScriptStringEncode(beginid + "_" + set.Title), System.Web.HttpUtility.JavaScriptStringEncode(set.Title)),
                        Image = ImageLibrary.GetStandardImage(11, 7)
                    }
                        );
                }
            }

            return res;
        }
    }
}
