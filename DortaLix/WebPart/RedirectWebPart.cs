/*
 * Hosts a user control from a fixed layouts path: CreateChildControls loads it with
 * Page.LoadControl and adds it to the web part's children.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace DortaLix.WebPart
{
    public class RedirectWebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        private const string _ascxPath = @"~/_layouts/15/DortaLix/SaveHandler.ascx";

        protected override void CreateChildControls()
        {
            Control saveHandlerUrlControl = Page.LoadControl(_ascxPath);
            Controls.Add(saveHandlerUrlControl);
        }
    }
}
