/*
 * Replaces the page's standard SharePoint save button with a plain button and, when that button
 * posts back, creates a document set from a new form's values. OnInit swaps the button early in
 * the page lifecycle, so the replacement exists by Load. Page_Load then calls SaveForm only when
 * GetPostBackControlId reports the replacement's ID. After saving, a dialog page is closed or sent
 * on by a written script, and a normal page is redirected to the configured URL or the new
 * document set's home page.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using DortaLix.Utils;
using System.Web.UI;
using Microsoft.SharePoint.WebControls;
using Microsoft.Office.DocumentManagement.DocumentSets;
using DortaLix.WebPart;
using DortaLix.Model;
using DortaLix.Common;
using System.Linq;
using System.Collections.Generic;
                      

namespace DortaLix.CONTROLTEMPLATES.DortaLix
{
    public class FormHandler : BaseFormHandler
    {
        /// <summary>
        /// Saves at Load, once the page holds the posted field values, which Init comes before.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (GetPostBackControlId(this.Page) == "PriradorBtnSave")
            {
                SaveForm();
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);


            // Only the first SaveButton in page order is replaced; any others stay.
            List<Microsoft.SharePoint.WebControls.SaveButton> buttons = new List<Microsoft.SharePoint.WebControls.SaveButton>();
            GetControlList(Page.Controls, buttons);
            Microsoft.SharePoint.WebControls.SaveButton btnSaveItem = buttons.FirstOrDefault();
            if (btnSaveItem != null)
            {
                var parent = btnSaveItem.Parent;

                // The index is taken before removal so that the new button takes the same place
                // among its siblings.
                int index = parent.Controls.IndexOf(btnSaveItem);
               
                parent.Controls.Remove(btnSaveItem);

                var btnSaveItemPrirador = new Button() { ID = "PriradorBtnSave", Text = "Save" };

                // With submit behaviour off, the button posts through __doPostBack, so
                // GetPostBackControl finds it through __EVENTTARGET.
                btnSaveItemPrirador.UseSubmitBehavior = false;

                parent.Controls.AddAt(index, btnSaveItemPrirador);
            }
        }

        private void SaveForm()
        {
            // Load runs before postback events, so the button's own validation has not run yet,
            // and Page.IsValid needs Validate to have been called first.
            Page.Validate();
            if (Page.IsValid)
            {

                string redirectUrl = GetRedirectUrl();

                var context = SPContext.Current;
                // Only New mode creates a document set; in every other mode nothing is saved here
                // and control goes straight to the redirect.
                if (context.FormContext.FormMode == SPControlMode.New)
                {
                    var currentItem = SPContext.Current.ListItem;
                    SPFolder rootFolder = context.List.RootFolder;

                    // FileLeafRef holds the name. It is kept out of the property table and passed
                    // to DocumentSet.Create as the set's name instead.
                    var titleField = "FileLeafRef";

                    Hashtable hashTable = new Hashtable();
                    foreach (SPField field in context.Fields)
                    {

                        if (field.InternalName != titleField)
                        {
                            // Writable, visible fields are copied from the context item by field
                            // ID and keyed by internal name.
                            if (!field.ReadOnlyField && !field.Hidden)
                            {
                                hashTable.Add(field.InternalName, currentItem[field.Id]);
                            }
                        }
                    }


                    // Read from the posted text box by GetFieldValue; empty when no matching box
                    // was posted.
                    string docSetName = GetFieldValue(titleField);
                    var newDocSet = DocumentSet.Create(rootFolder, docSetName, currentItem.ContentTypeId, hashTable, true);

                    // Builds the set's welcome page under the list's Forms folder, named after the
                    // parent content type when there is one. With web W, folder "Docs", content
                    // type "Project", item ID 7 and name "X", it gives
                    // "W/Docs/Forms/Project/docsethomepage.aspx?ID=7&RootFolder=Docs/X".
                    string defRedirectUrl = string.Format("{0}/{1}/Forms/{2}/docsethomepage.aspx?ID={3}&RootFolder={4}/{5}", context.List.ParentWeb.Url, context.List.RootFolder.Url, newDocSet.ContentType.Parent != null ? newDocSet.ContentType.Parent.Name : newDocSet.ContentType.Name, newDocSet.Item.ID, context.List.RootFolder.Url, docSetName);
                    // A configured redirect URL takes precedence over the welcome page.
                    if (string.IsNullOrEmpty(redirectUrl))
                    {
                        redirectUrl = defRedirectUrl;
                    }
                }

                if (IsDlg)
                {
                    // With no target, commitPopup closes the dialog as committed. With one, the
                    // frame navigates and the dialog is asked to close. Flush sends the script
                    // immediately.
                    if (string.IsNullOrEmpty(redirectUrl))
                    {
                        Response.Write("<script type=\"text/javascript\">window.frameElement.commitPopup()</script>");
                    }
                    else
                    {
                        // The URL is JavaScript-string encoded so that it fits inside the
                        // double-quoted literal.
                        Response.Write(String.Format("<script type=\"text/javascript\">window.location.href=\"{0}\";window.frameElement.commonModalDialogClose();</script>", HttpUtility.JavaScriptStringEncode(redirectUrl)));
                    }
                    Response.Flush();
                }
                else
                {
                    Response.Redirect(redirectUrl);
                } 
            }
        }

    }
}
