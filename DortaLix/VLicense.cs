/*
 * Validates the product license through the .NET LicenseManager and can render a warning banner
 * into a placeholder. CheckLicense(PlaceHolder) returns true with no banner for an activated or
 * unlocked license, and shows the remaining time for a trial license. When validation yields no
 * license, it falls back to a built-in trial that lasts until a fixed end date, then reports
 * expiry. The parameterless overload only reports whether validation produced a license.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web;
using System.Web.Services;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;


namespace DortaLix
{
    /// <summary>
    /// LicenseManager.Validate reads this attribute to choose the provider that validates VLicense.
    /// </summary>
    [LicenseProvider(typeof(DeployLX.Licensing.v3.co))]
    public class VLicense
    {
        private readonly string _SystemName = "DortaLix";
        private readonly string _WarningImagePath = "~/_layouts/15/images/DortaLix/attention.gif";
        private readonly string _TrialTemplate = "You are using Trial Version of {0}. It's valid within {1}. For more information please refer to <a style='color:red;font-weight:bold;' target='_blank' href='https://www.forms-vendor.example'>https://www.forms-vendor.example</a>.";
        private readonly string _ExpiredTemplate = "Your License of {0} is expired.<br />Please visit <a href='https://www.forms-vendor.example/' target='_blank' style='color:red;font-weight:bold;'>https://www.forms-vendor.example/</a>" +
                                                   "for product support and purchasing information." +
                                                   "If you have a valid license and your system configuration has changed,please refer to the support section at <a href='https://www.forms-vendor.example/getsupport' target='_blank' style='color:red;font-weight:bold;'>https://www.forms-vendor.example/getsupport</a>." +
                                                   "<br />For the latest news and updates please go to <a href='https://www.forms-vendor.example/sharepoint/sharepoint-forms-designer-web-part' target='_blank' style='color:red;font-weight:bold;'>https://www.forms-vendor.example/sharepoint/sharepoint-forms-designer-web-part</a>.";

        /// <summary>
        /// Taken when the instance is created, and the fallback trial's remaining time is measured
        /// from this moment.
        /// </summary>
        private DateTime ApplicationStartTime = DateTime.Now;
        /// <summary>
        /// End of the fallback trial that applies when no license validates.
        /// </summary>
        private DateTime ExpiredDateTime = new DateTime(2019, 1, 20);

        public bool CheckLicense(PlaceHolder ph)
        {

            DeployLX.Licensing.v3.SecureLicense license = null;
            try
            {
                // Validate throws when no valid license exists, and the catch only traces the
                // message. A null license therefore selects the fallback path below.
                license = LicenseManager.Validate(typeof(VLicense), this) as DeployLX.Licensing.v3.SecureLicense;
            }
            catch (Exception er)
            {
                Prirador.Licensing.Helpers.PriradorTraceProvider.AddMessage(er.Message);
            }
            bool valid = license != null;
            string message = string.Empty;
            if (!valid)
            {
                // Only the dates are compared, so the fallback is still valid the day before the
                // end date and counts as expired on the end date itself.
                if (ExpiredDateTime.Date > ApplicationStartTime.Date)
                {
                    var CountOfDay = ExpiredDateTime - ApplicationStartTime;

                    // Whole days are shown unless fewer than one remains. With 1 day 5 hours left
                    // the text is "1 days", and with 0 days 7 hours it is "7 hours".
                    string rema =
                    CountOfDay.Days == 0 ?
                           CountOfDay.Hours.ToString() + " hours" :
                           CountOfDay.Days.ToString() + " days";

                    message = string.Format(_TrialTemplate, _SystemName, rema);
                    // During the fallback trial, valid is forced to true so the builder stays
                    // usable while the trial message is still shown.
                    valid = true;
                }
                else message = string.Format(_ExpiredTemplate, _SystemName);
            }
            else
            {
                // Returning here skips the banner code, so activated or unlocked licenses add no
                // banner.
                if (license.IsActivated || license.IsUnlocked) return true;

                // A validated license that is neither activated, unlocked nor trial keeps valid
                // true with an empty message, and an empty banner is rendered.
                if (license.IsTrial)
                {

                    var CountOfDay = license.HistoryStart.TimeRemaining;

                    string rema =
                           CountOfDay.Days == 0 ?
                           CountOfDay.Hours.ToString() + " hours" :
                           CountOfDay.Days.ToString() + " days";

                    message = string.Format(_TrialTemplate, _SystemName, rema);
                }
            }

            if (ph != null)
            {
                HtmlGenericControl pschange;
                // An existing divLicense element is reused so repeated calls overwrite one banner
                // rather than add another. A new one is inserted first in the placeholder.
                if (ph.FindControl("divLicense") == null)
                {
                    pschange = new HtmlGenericControl("div") { ID = "divLicense" };
                    ph.Controls.AddAt(0, pschange);

                }
                else
                {
                    pschange = (HtmlGenericControl)ph.FindControl("divLicense");
                }
                // The message goes in as raw HTML because the templates contain links, and the
                // icon path is resolved from its app-relative form.
                pschange.InnerHtml =
                    string.Format(
                    "<div id='spanPriradorLicense'><div style='background-color:#ffffe1;padding:5px;'><blockquote style='border-left:solid 2px #CE3431; padding-left:10px; margin:5px; margin-left:15px; padding-top:3px; padding-bottom:3px'><table width='90%' style='background-color:#ffffe1;'><tr><td style='padding:3px;'><img alt='' border='0' src='{1}' /></td><td style='padding:5px;color:red;font-size:11px;font-names:Arial;'>{0}</td></tr></table></blockquote></div></div>", message,
                    ph.Page.ResolveUrl(_WarningImagePath));
            }
            return valid;
        }

        /// <summary>
        /// Returns only whether validation produced a license, with no trial fallback and no
        /// banner.
        /// </summary>
        public bool CheckLicense()
        {
            DeployLX.Licensing.v3.SecureLicense license = null;
            try
            {
                license = LicenseManager.Validate(typeof(VLicense), this) as DeployLX.Licensing.v3.SecureLicense;
            }
            catch (Exception er)
            {
                Prirador.Licensing.Helpers.PriradorTraceProvider.AddMessage(er.Message);
            }
            bool valid = license != null;
            return valid;
        }
    }
}
