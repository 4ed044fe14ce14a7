/*
 * Web part that loads the SaveCheckin user control from the layouts folder and adds it as its only
 * child control.
 */
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;

namespace DortaLix.WebPart
{
    public class CheckinWebPart : System.Web.UI.WebControls.WebParts.WebPart
    {

        private const string UCPath = @"~/_layouts/15/DortaLix/SaveCheckin.ascx";

        protected override void CreateChildControls()
        {
            Control userControl = Page.LoadControl(UCPath);
            Controls.Add(userControl);
        }
    }
}
