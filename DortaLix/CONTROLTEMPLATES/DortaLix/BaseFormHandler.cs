/*
 * Gives form user controls shared helpers for reading the current request: whether the page runs
 * in a dialog, which button caused the postback, and the text posted for a named field.
 * GetControlList walks the control tree to collect controls of one type, which derived handlers
 * use to find the standard save button. GetSettings finds the first EnhancedDataFormWebPart on the
 * requested page through a shared-scope web part manager. GetRedirectUrl decodes that part's
 * configured redirect URL, and returns an empty string when there is no part, no settings or no
 * URL. The postback helpers return null or empty on a first, non-postback request.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using DortaLix.WebPart;
using DortaLix.Model;
using DortaLix.Common;

namespace DortaLix.CONTROLTEMPLATES.DortaLix
{
    public class BaseFormHandler : UserControl
    {
       protected bool IsDlg
        {
            get
            {
                // True only when the query string carries IsDlg=1; any other value or a missing
                // key gives false.
                return Page.Request.QueryString["IsDlg"] == "1";
            }
        }

        /// <summary>
        /// Appends to the caller's list, so matches build up across the recursion. The walk is
        /// depth-first with each parent before its children, so FirstOrDefault on the result gives
        /// the earliest match in page order.
        /// </summary>
        protected void GetControlList<T>(ControlCollection controlCollection, List<T> resultCollection) where T : Control
        {
            foreach (Control control in controlCollection)
            {
                if (control is T)
                {
                    resultCollection.Add((T)control);
                }
                // A matching control is still descended into, so matches nested inside it are
                // collected too.
                if (control.HasControls())
                {
                    GetControlList(control.Controls, resultCollection);
                }
            }
        }

        /// <summary>
        /// Returns the server ID of the posting control, not its unique or client ID, or an empty
        /// string when none is found; callers compare it with fixed IDs.
        /// </summary>
        public static string GetPostBackControlId(Page page)
        {
            Control control = GetPostBackControl(page);
            if (control != null)
            {
                return control.ID;
            }

            return string.Empty;
        }

        public static Control GetPostBackControl(Page page)
        {
            if (!page.IsPostBack)
            {
                return null;
            }

            Control control = null;
            // __EVENTTARGET is filled by the __doPostBack script, which controls that post through
            // JavaScript use, such as buttons with UseSubmitBehavior set to false.
            string ctrlname = page.Request.Params.Get("__EVENTTARGET");
            if (!string.IsNullOrEmpty(ctrlname))
            {
                control = page.FindControl(ctrlname);
            }
            else
            {
                // A plain submit button leaves __EVENTTARGET empty and posts its own name as a
                // form key instead, so the keys are scanned and the first that resolves to a
                // Button or ImageButton wins.
                foreach (string ctl in page.Request.Form)
                {
                    Control c;
                    // An image button posts its click coordinates as name.x and name.y, so the
                    // two-character suffix is cut off: "ctl00$Img.x" becomes "ctl00$Img".
                    if (ctl.EndsWith(".x") || ctl.EndsWith(".y"))
                    {
                        String cName = ctl.Substring(0, ctl.Length - 2);
                        c = page.FindControl(cName);
                    }
                    else
                    {
                        c = page.FindControl(ctl);
                    }
                    if (c is System.Web.UI.WebControls.Button || c is ImageButton)
                    {
                        control = c;
                        break;
                    }
                }
            }
            return control;
        }

        public string GetFieldValue(string fieldName)
        {
            if (!Page.IsPostBack)
            {
                return string.Empty;
            }

            string value = string.Empty;

            // For fieldName "Title" the pattern is "$TitleField$". The first posted key containing
            // it that resolves to a TextBox gives the value; if none does, the result is empty.
            string lookUp = string.Format("${0}Field$", fieldName);

            foreach (string ctrName in Page.Request.Form)
            {
                if (ctrName.Contains(lookUp))
                {
                    var txtBox = Page.FindControl(ctrName) as TextBox;
                    if (txtBox != null)
                    {
                        value = txtBox.Text;
                        break;
                    }
                }
            }
            return value;
        }

        public string GetRedirectUrl()
        {
            FormSettings settings = GetSettings();
            if (settings != null)
            {
                string formRedirectUrl = settings.RedirectUrl;
                if (!string.IsNullOrEmpty(formRedirectUrl))
                {
                    formRedirectUrl = HttpUtility.UrlDecode(formRedirectUrl);
                    return formRedirectUrl;
                }
            }

            return string.Empty;
        }

        public FormSettings GetSettings()
        {

            // The manager is opened for the current request path and disposed at the end of the
            // block; Settings is read before that.
            using (SPLimitedWebPartManager oWebPartManager = SPContext.Current.Web.GetLimitedWebPartManager(Context.Request.Path, PersonalizationScope.Shared))
            {
                // Only the first matching web part on the page is used.
                var dfw = oWebPartManager.WebParts.OfType<EnhancedDataFormWebPart>().FirstOrDefault();

                if (dfw != null)
                {
                    return dfw.Settings;
                }
            }

            return null;
        }
    }
}
