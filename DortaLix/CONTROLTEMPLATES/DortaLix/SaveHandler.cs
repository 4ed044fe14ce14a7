/*
 * Takes over saving only when the form's web part settings give a redirect URL. It swaps the
 * page's first SaveButton for a copy that carries that URL, then saves the item itself on a
 * matching postback and sends the user to the URL. OnInit reads the URL once into RedirectUrl, and
 * Page_Load depends on it being set there. An empty URL leaves both the button and the save path
 * untouched. In a dialog the parent window is navigated by script and the dialog is closed;
 * otherwise the response redirects.
 */
using System;

using System.Web;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using DortaLix.Utils;
using System.Web.UI;
using Microsoft.SharePoint.WebControls;
using Microsoft.Office.DocumentManagement.DocumentSets;
using System.Linq;
using System.Collections.Generic;
using DortaLix.WebPart;
using DortaLix.Model;
using DortaLix.Common;

namespace DortaLix.CONTROLTEMPLATES.DortaLix
{
    public class SaveHandler : BaseFormHandler
    {
        /// <summary>
        /// Set in OnInit and read in Page_Load; empty means this handler does nothing.
        /// </summary>
        private string RedirectUrl;

        /// <summary>
        /// Saves at Load, once the page holds the posted field values, which Init comes before.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Acts only when the posting control's server ID is diidIOSaveItem.
            if (!string.IsNullOrEmpty(RedirectUrl) && GetPostBackControlId(this.Page) == "diidIOSaveItem")
            {
                SaveItemAndRedirect();
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            RedirectUrl = GetRedirectUrl();
            if (!string.IsNullOrEmpty(RedirectUrl))
            {

                List<Microsoft.SharePoint.WebControls.SaveButton> buttons = new List<Microsoft.SharePoint.WebControls.SaveButton>();
                GetControlList(Page.Controls, buttons);
                Microsoft.SharePoint.WebControls.SaveButton btnSaveItem = buttons.FirstOrDefault();
                if (btnSaveItem != null)
                {
                    var parent = btnSaveItem.Parent;

                    // The index is taken before removal so that the copy takes the same place
                    // among its siblings.
                    int index = parent.Controls.IndexOf(btnSaveItem);
                    parent.Controls.Remove(btnSaveItem);

                    // The copy takes the mode, list, item, contexts and text from the original, so
                    // it works on the same item, and adds the configured RedirectUrl.
                    var btnSaveItemPrirador = new Microsoft.SharePoint.WebControls.SaveButton()
                    {
                        ID = "PriradorSave",
                        ControlMode = btnSaveItem.ControlMode,
                        ListId = btnSaveItem.ListId,
                        ItemId = btnSaveItem.ItemId,
                        RenderContext = btnSaveItem.RenderContext,
                        ItemContext = btnSaveItem.ItemContext,

                        Text = btnSaveItem.Text,
                        RedirectUrl = RedirectUrl,
                    };

                    parent.Controls.AddAt(index, btnSaveItemPrirador);

                    Console.WriteLine(btnSaveItem);
                }
            }

        }

        private void SaveItemAndRedirect()
        {
            // Load runs before postback events, so validation is called here before Page.IsValid
            // is read.
            Page.Validate();
            if (Page.IsValid)
            {
                var currentItem = SPContext.Current.ListItem;

                //save current version of item
                System.Web.HttpContext httpContext = System.Web.HttpContext.Current;
                // Builds a context for the current item's ID, list and web, and hands it to
                // SaveButton.SaveItem.
                var currentContext = SPContext.GetContext(httpContext,currentItem.ID, SPContext.Current.ListId, SPContext.Current.Web);
                Microsoft.SharePoint.WebControls.SaveButton.SaveItem(currentContext, false, string.Empty);
                
                List<Microsoft.SharePoint.WebControls.SaveButton> buttons = new List<Microsoft.SharePoint.WebControls.SaveButton>();
                // The tree is searched again. After OnInit the first SaveButton is the copy in the
                // original's place, so the redirect uses the URL given to it.
                GetControlList(Page.Controls, buttons);
                Microsoft.SharePoint.WebControls.SaveButton btnSaveItem = buttons.FirstOrDefault();
                if (IsDlg)
                {
                    // Navigates the parent window instead of the dialog frame; the URL is
                    // JavaScript-string encoded for the quoted literal.
                    Response.Write(String.Format("<script type=\"text/javascript\"> window.parent.location.href=\"{0}\";window.frameElement.commonModalDialogClose();</script>", HttpUtility.JavaScriptStringEncode(btnSaveItem.RedirectUrl)));
                    Response.Flush();
                } 
                else
                { 
                    Response.Redirect(btnSaveItem.RedirectUrl);
                }
            }
        }
    }


}
