/*
 * Builds ribbon button definitions for a list edit form, using the same steps as the display form
 * factories. Each factory draws a random three-digit Id, fetches title and tooltip text with
 * GetLocalizedString for the lcid, localizes afterward each image URL that holds a $Resources
 * token, and stores the caller's javascript as the command. Each two-argument factory has a
 * one-argument overload fixed to lcid 1033.
 */
using EasyRibbon.Definitions;
using EasyRibbon.Definitions.Controls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System;
using System.Linq;
using System.Web;

namespace EasyRibbon.Libraries
{
    public partial class ControlLibrary
    {
        public partial class StandardButtons
        {
            public partial class ListForm_Edit
            {
                /// <summary>
                /// Forwards with lcid 1033.
                /// </summary>
                public static ButtonDefinition Commit_Publish(String javascript)
                {
                    return Commit_Publish(javascript, 1033);
                }
                /// <summary>
                /// Publish button. Its title and tooltip title come from cui_ButListFormSave and
                /// its description from cui_STT_ButListFormSave, so the visible text is the save
                /// text.
                /// </summary>
                public static ButtonDefinition Commit_Publish(String javascript, int lcid)
                {
                    // The suffix is from 100 to 998, giving Ids such as "Button100" through
                    // "Button998".
                    var buttonId = GetRandom().Next(100, 999).ToString();
                    var btn = new ButtonDefinition()
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListFormSave;", "core", (uint)lcid),
                        Image = new ImageDefinition
                        {
                            Url16 = "/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = "/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 8,
                            Y = 13,
                        },
                        ToolTip = new ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListFormSave;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButListFormSave;", "core", (uint)lcid),
                        },
                        CommandJavaScript = javascript,
                    };
                    // This runs after construction because it reads Url16. The formatmap URL holds
                    // the Language token, so it is resolved for lcid.
                    if (btn.Image.Url16.ToLowerInvariant().Contains("$resources")) { btn.Image.Url16 = SPUtility.GetLocalizedString(btn.Image.Url16, "core", (uint)lcid); }
                    if (btn.Image.Url32.ToLowerInvariant().Contains("$resources")) { btn.Image.Url32 = SPUtility.GetLocalizedString(btn.Image.Url32, "core", (uint)lcid); }
                    return btn;
                }

                /// <summary>
                /// Forwards with lcid 1033.
                /// </summary>
                public static ButtonDefinition Commit_Cancel(String javascript)
                {
                    return Commit_Cancel(javascript, 1033);
                }

                /// <summary>
                /// Builds the edit form's cancel button, with the list form cancel keys.
                /// </summary>
                public static ButtonDefinition Commit_Cancel(String javascript, int lcid)
                {
                    // This uses the same Id scheme as Commit_Publish, so the cancel and publish
                    // buttons can end up with equal Ids.
                    var buttonId = GetRandom().Next(100, 999).ToString();
                    var btn = new ButtonDefinition()
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListFormCancel;", "core", (uint)lcid),
                        Image = new ImageDefinition
                        {
                            Url16 = "/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = "/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 16,
                            Y = 0,
                        },
                        ToolTip = new ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListFormCancel;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButListFormCancel;", "core", (uint)lcid),
                        },
                        CommandJavaScript = javascript,
                    };
                    // Both image URLs contain the token, so both are replaced by the string
                    // GetLocalizedString returns for lcid.
                    if (btn.Image.Url16.ToLowerInvariant().Contains("$resources")) { btn.Image.Url16 = SPUtility.GetLocalizedString(btn.Image.Url16, "core", (uint)lcid); }
                    if (btn.Image.Url32.ToLowerInvariant().Contains("$resources")) { btn.Image.Url32 = SPUtility.GetLocalizedString(btn.Image.Url32, "core", (uint)lcid); }
                    return btn;
                }
            }
        }
    }
}
