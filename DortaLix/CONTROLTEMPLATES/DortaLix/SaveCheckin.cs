/*
 * Adds a "Save & Check-In" button next to the form's first save button and, when that button posts
 * back, saves the current item and checks its file in. OnInit acts only for file items whose form
 * settings (read through GetSettings) enable the button. It copies the original save button's
 * mode, list, item and contexts into a new SaveButton and inserts it at the original's index. On
 * postback, Page_Load finds the source control and calls SaveAndCheckIn. That method validates,
 * saves, checks in, then redirects the page or closes the dialog.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;

namespace DortaLix.CONTROLTEMPLATES.DortaLix
{
    public class SaveCheckin : BaseFormHandler
    {

        /// <summary>
        /// Saves at Load, once the page holds the posted field values, which Init comes before.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The postback source is matched by the fixed ID "PriradorCheckin" given to the added
            // button.
            Control postBackCtl = GetPostBackControl(Page);
	    // UniqueID carries the prefixes of the naming containers above the button, so the ID is
	    // matched with Contains rather than by equality.
	    if (postBackCtl != null && postBackCtl.UniqueID.Contains("PriradorCheckin"))
            {
                Console.WriteLine(postBackCtl);
                          
                  
                SaveAndCheckIn();

            }
        }

       

        /// <summary>
        /// The button is created at Init so it is already in the control tree when the postback is
        /// processed, letting Page_Load find it as the source.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Only file items get the button, since check-in works on an SPFile; folders and plain
            // list items leave the form unchanged.
            if (SPContext.Current.ListItem.FileSystemObjectType !=
                           SPFileSystemObjectType.File)
                return;
            string redirectUrl = string.Empty;
            var settings = GetSettings();
            if (settings != null)
            {
                if (!settings.AddCheckinBtn)
                {
                    return;
                }
                var redirect = settings.RedirectUrl;
                if (!string.IsNullOrEmpty(redirect))
                {
                    // The stored redirect is URL-encoded and is decoded once here; an empty value
                    // leaves the new button's RedirectUrl at its default.
                    redirectUrl = HttpUtility.UrlDecode(redirect);
                }
            }
            else
            {
                return;
            }


            List<SaveButton> saveList = new List<SaveButton>();
            GetControlList(Page.Controls, saveList);
            SaveButton saveBtn = saveList.FirstOrDefault();
            if (saveBtn != null)
            {
                // AddAt at the original's index places the new button just before it and shifts
                // the original one slot on.
                int index = saveBtn.Parent.Controls.IndexOf(saveBtn);
                Control parent = saveBtn.Parent;

                SaveButton checkInButton = new SaveButton()
                {
                    ID = "PriradorCheckin",
                    ControlMode = saveBtn.ControlMode,
                    ListId = saveBtn.ListId,
                    ItemId = saveBtn.ItemId,
                    RenderContext = saveBtn.RenderContext,
                    ItemContext = saveBtn.ItemContext,
                    Text = "Save & Check-In"
                };

                if (!string.IsNullOrEmpty(redirectUrl))
                {
                    checkInButton.RedirectUrl = redirectUrl;
                }

                parent.Controls.AddAt(index, checkInButton);

            }
        }

        private void SaveAndCheckIn()
        {
            // Validate must run before IsValid is read, because ASP.NET throws when IsValid is
            // read without validation; invalid input saves nothing.
            Page.Validate();

            if (Page.IsValid)
            {
                var item = SPContext.Current.ListItem;
                SPContext spContext = SPContext.GetContext(
                    HttpContext.Current,
                    item.ID,
                    SPContext.Current.ListId,
                    SPContext.Current.Web);
                SaveButton.SaveItem(spContext, false, "");
                // Check-in comes after SaveItem, so the checked-in version holds the just-saved
                // field values.
                item.File.CheckIn("PriradorCheckIn");
                List<SaveButton> saveList = new List<SaveButton>();
                GetControlList(Page.Controls, saveList);

                // The redirect target comes from the first SaveButton the control walk returns.
                SaveButton saveBtn = saveList.FirstOrDefault();
                if (IsDlg)
                {
                    // In dialog mode the script moves the parent window to the redirect URL and
                    // closes the modal dialog. The URL is JavaScript-encoded so it is safe inside
                    // the string literal.
                    Response.Write(string.Format("<script type=\"text/javascript\"> window.parent.location.href=\"{0}\";window.frameElement.commonModalDialogClose();</script>", HttpUtility.JavaScriptStringEncode(saveBtn.RedirectUrl)));
                    // Flush sends the script, and return skips the server redirect below.
                    Response.Flush();
                    return;
                }

                Response.Redirect(saveBtn.RedirectUrl);


            }
        }

      
    }
}
