/*
 * Builds ready-made ribbon button definitions for a list display form, with one static factory per
 * standard command. Each factory draws a random three-digit number for the Id, looks up the title
 * and tooltip text through SPUtility.GetLocalizedString for the given lcid, fills an
 * ImageDefinition with 16 and 32 pixel image URLs plus X and Y values, and stores the caller's
 * javascript unchanged as CommandJavaScript. After the object is built, each image URL that still
 * holds a $Resources token is passed through GetLocalizedString as well. Most factories also have
 * a one-argument overload that forwards with lcid 1033.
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
            public partial class ListForm_Display
            {
                /// <summary>
                /// Approve/reject button. The title and the tooltip title use the same resource
                /// key, so they always match; the description comes from
                /// cui_STT_ButItemApproveReject instead. lcid is cast to uint for every lookup, so
                /// in the default unchecked context a negative value wraps around, for example -1
                /// becomes 4294967295.
                /// </summary>
                public static ButtonDefinition Actions_ApproveReject(String javascript, int lcid)
                {
                    // Random.Next excludes its upper bound, so the suffix runs from 100 to 998 and
                    // the Id is always "Button" followed by exactly three digits, for example
                    // "Button417". Ids from earlier calls are not consulted, so two buttons built
                    // in one session can carry the same Id.
                    var buttonId = GetRandom().Next(100, 999).ToString();
                    // The javascript argument goes into CommandJavaScript as given, with no check,
                    // so a null or empty string passes straight through.
                    var btn = new ButtonDefinition()
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButApproveReject;", "core", (uint)lcid),
                        Image = new ImageDefinition
                        {
                            Url16 = "/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = "/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 12,
                            Y = 14,
                        },
                        ToolTip = new ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButApproveReject;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButItemApproveReject;", "core", (uint)lcid),
                        },
                        CommandJavaScript = javascript,
                    };
                    // This must run after the initializer, because it reads the URL just assigned.
                    // Lowercasing first lets any casing of the token match. Here the URL contains
                    // "$Resources:core,Language;", so the whole string is handed to
                    // GetLocalizedString with the same lcid, and the result replaces the URL.
                    if (btn.Image.Url16.ToLowerInvariant().Contains("$resources")) { btn.Image.Url16 = SPUtility.GetLocalizedString(btn.Image.Url16, "core", (uint)lcid); }
                    // This check is independent of the 16 pixel one, so either URL can be
                    // localized while the other is left alone.
                    if (btn.Image.Url32.ToLowerInvariant().Contains("$resources")) { btn.Image.Url32 = SPUtility.GetLocalizedString(btn.Image.Url32, "core", (uint)lcid); }
                    return btn;
                }

                /// <summary>
                /// Forwards with a fixed lcid of 1033, so text and image URLs are resolved for that
                /// locale rather than from any caller or site setting.
                /// </summary>
                public static ButtonDefinition Actions_ManageCopies(String javascript)
                {
                    return Actions_ManageCopies(javascript, 1033);
                }
                /// <summary>
                /// Same build steps as Actions_ApproveReject. Only the resource keys and the X and
                /// Y values differ; the title and tooltip title again share cui_ButManageCopies.
                /// </summary>
                public static ButtonDefinition Actions_ManageCopies(String javascript, int lcid)
                {
                    // The number is drawn on its own, so this button's Id can equal one produced
                    // by any other factory in this class.
                    var buttonId = GetRandom().Next(100, 999).ToString();
                    var btn = new ButtonDefinition()
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButManageCopies;", "core", (uint)lcid),
                        Image = new ImageDefinition
                        {
                            Url16 = "/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = "/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 9,
                            Y = 7,
                        },
                        ToolTip = new ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButManageCopies;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButManageCopies;", "core", (uint)lcid),
                        },
                        CommandJavaScript = javascript,
                    };
                    // Both formatmap URLs carry the Language token, so both branches run for this
                    // button.
                    if (btn.Image.Url16.ToLowerInvariant().Contains("$resources")) { btn.Image.Url16 = SPUtility.GetLocalizedString(btn.Image.Url16, "core", (uint)lcid); }
                    if (btn.Image.Url32.ToLowerInvariant().Contains("$resources")) { btn.Image.Url32 = SPUtility.GetLocalizedString(btn.Image.Url32, "core", (uint)lcid); }
                    return btn;
                }

                /// <summary>
                /// Convenience overload that pins lcid to 1033 and adds no behaviour of its own.
                /// </summary>
                public static ButtonDefinition Actions_Workflows(String javascript)
                {
                    return Actions_Workflows(javascript, 1033);
                }
                /// <summary>
                /// Workflows button. The title key is cui_ButWorkflows, but the description uses
                /// cui_STT_ButItemManageWorkflow, so the two stems differ.
                /// </summary>
                public static ButtonDefinition Actions_Workflows(String javascript, int lcid)
                {
                    // Same three-digit range as every factory here, 100 to 998.
                    var buttonId = GetRandom().Next(100, 999).ToString();
                    var btn = new ButtonDefinition()
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButWorkflows;", "core", (uint)lcid),
                        Image = new ImageDefinition
                        {
                            Url16 = "/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = "/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 13,
                            Y = 6,
                        },
                        ToolTip = new ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButWorkflows;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButItemManageWorkflow;", "core", (uint)lcid),
                        },
                        CommandJavaScript = javascript,
                    };
                    // The lookup is repeated for each size, so a button costs four
                    // GetLocalizedString calls for its text and two more for its images.
                    if (btn.Image.Url16.ToLowerInvariant().Contains("$resources")) { btn.Image.Url16 = SPUtility.GetLocalizedString(btn.Image.Url16, "core", (uint)lcid); }
                    if (btn.Image.Url32.ToLowerInvariant().Contains("$resources")) { btn.Image.Url32 = SPUtility.GetLocalizedString(btn.Image.Url32, "core", (uint)lcid); }
                    return btn;
                }

                /// <summary>
                /// Delegates with lcid 1033.
                /// </summary>
                public static ButtonDefinition Actions_EnterFolder(String javascript)
                {
                    return Actions_EnterFolder(javascript, 1033);
                }
                /// <summary>
                /// Enter-folder button. All three text keys share the ButListFormDisplayEnterFolder
                /// stem, with the cui_STT_ prefix marking the description.
                /// </summary>
                public static ButtonDefinition Actions_EnterFolder(String javascript, int lcid)
                {
                    var buttonId = GetRandom().Next(100, 999).ToString();
                    var btn = new ButtonDefinition()
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListFormDisplayEnterFolder;", "core", (uint)lcid),
                        Image = new ImageDefinition
                        {
                            Url16 = "/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = "/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 6,
                            Y = 10,
                        },
                        ToolTip = new ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListFormDisplayEnterFolder;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButListFormDisplayEnterFolder;", "core", (uint)lcid),
                        },
                        CommandJavaScript = javascript,
                    };
                    // The token test is a plain substring search, so any URL containing
                    // "$resources" in any case is sent for localization, not just one with the
                    // Language key.
                    if (btn.Image.Url16.ToLowerInvariant().Contains("$resources")) { btn.Image.Url16 = SPUtility.GetLocalizedString(btn.Image.Url16, "core", (uint)lcid); }
                    if (btn.Image.Url32.ToLowerInvariant().Contains("$resources")) { btn.Image.Url32 = SPUtility.GetLocalizedString(btn.Image.Url32, "core", (uint)lcid); }
                    return btn;
                }

                /// <summary>
                /// Delegates with lcid 1033.
                /// </summary>
                public static ButtonDefinition Actions_ClaimReleaseTask(String javascript)
                {
                    return Actions_ClaimReleaseTask(javascript, 1033);
                }
                /// <summary>
                /// Claim/release task button, built the same way as the others. X is 4 and Y is 12
                /// for both image sizes.
                /// </summary>
                public static ButtonDefinition Actions_ClaimReleaseTask(String javascript, int lcid)
                {
                    var buttonId = GetRandom().Next(100, 999).ToString();
                    var btn = new ButtonDefinition()
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListFormDisplayClaimReleaseTask;", "core", (uint)lcid),
                        Image = new ImageDefinition
                        {
                            Url16 = "/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = "/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 4,
                            Y = 12,
                        },
                        ToolTip = new ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListFormDisplayClaimReleaseTask;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButListFormDisplayClaimReleaseTask;", "core", (uint)lcid),
                        },
                        CommandJavaScript = javascript,
                    };
                    // The resolved URL overwrites the original, so the token text is gone from the
                    // returned definition.
                    if (btn.Image.Url16.ToLowerInvariant().Contains("$resources")) { btn.Image.Url16 = SPUtility.GetLocalizedString(btn.Image.Url16, "core", (uint)lcid); }
                    if (btn.Image.Url32.ToLowerInvariant().Contains("$resources")) { btn.Image.Url32 = SPUtility.GetLocalizedString(btn.Image.Url32, "core", (uint)lcid); }
                    return btn;
                }

                /// <summary>
                /// Delegates with lcid 1033.
                /// </summary>
                public static ButtonDefinition Actions_DistributionListsApproval(String javascript)
                {
                    return Actions_DistributionListsApproval(javascript, 1033);
                }
                /// <summary>
                /// Distribution list approval button. X is 12 and Y is 14, the same values as
                /// Actions_ApproveReject, so the two buttons differ only in their text keys and
                /// command.
                /// </summary>
                public static ButtonDefinition Actions_DistributionListsApproval(String javascript, int lcid)
                {
                    var buttonId = GetRandom().Next(100, 999).ToString();
                    var btn = new ButtonDefinition()
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListFormDisplayDistributionListsApproval;", "core", (uint)lcid),
                        Image = new ImageDefinition
                        {
                            Url16 = "/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = "/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 12,
                            Y = 14,
                        },
                        ToolTip = new ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListFormDisplayDistributionListsApproval;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButListFormDisplayDistributionListsApproval;", "core", (uint)lcid),
                        },
                        CommandJavaScript = javascript,
                    };
                    // The same two-step localization as above, first the 16 pixel URL and then the
                    // 32 pixel URL.
                    if (btn.Image.Url16.ToLowerInvariant().Contains("$resources")) { btn.Image.Url16 = SPUtility.GetLocalizedString(btn.Image.Url16, "core", (uint)lcid); }
                    if (btn.Image.Url32.ToLowerInvariant().Contains("$resources")) { btn.Image.Url32 = SPUtility.GetLocalizedString(btn.Image.Url32, "core", (uint)lcid); }
                    return btn;
                }

                /// <summary>
                /// Delegates with lcid 1033.
                /// </summary>
                public static ButtonDefinition Actions_DeleteItemVersion(String javascript)
                {
                    return Actions_DeleteItemVersion(javascript, 1033);
                }
                /// <summary>
                /// Delete-version button. The javascript passed in is the only thing tying this
                /// button to an action; this method performs no deletion itself.
                /// </summary>
                public static ButtonDefinition Actions_DeleteItemVersion(String javascript, int lcid)
                {
                    var buttonId = GetRandom().Next(100, 999).ToString();
                    var btn = new ButtonDefinition()
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListFormDisplayDeleteItemVersion;", "core", (uint)lcid),
                        Image = new ImageDefinition
                        {
                            Url16 = "/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = "/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 4,
                            Y = 4,
                        },
                        ToolTip = new ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListFormDisplayDeleteItemVersion;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButListFormDisplayDeleteItemVersion;", "core", (uint)lcid),
                        },
                        CommandJavaScript = javascript,
                    };
                    // The 16 pixel URL is localized for the same lcid that was used for the text,
                    // so the image language follows the text language.
                    if (btn.Image.Url16.ToLowerInvariant().Contains("$resources")) { btn.Image.Url16 = SPUtility.GetLocalizedString(btn.Image.Url16, "core", (uint)lcid); }
                    if (btn.Image.Url32.ToLowerInvariant().Contains("$resources")) { btn.Image.Url32 = SPUtility.GetLocalizedString(btn.Image.Url32, "core", (uint)lcid); }
                    return btn;
                }

                /// <summary>
                /// Delegates with lcid 1033.
                /// </summary>
                public static ButtonDefinition Actions_RestoreItemVersion(String javascript)
                {
                    return Actions_RestoreItemVersion(javascript, 1033);
                }
                /// <summary>
                /// Restore-version button. It follows the same pattern, with X 3 and Y 13.
                /// </summary>
                public static ButtonDefinition Actions_RestoreItemVersion(String javascript, int lcid)
                {
                    var buttonId = GetRandom().Next(100, 999).ToString();
                    var btn = new ButtonDefinition()
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListFormDisplayRestoreItemVersion;", "core", (uint)lcid),
                        Image = new ImageDefinition
                        {
                            Url16 = "/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = "/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 3,
                            Y = 13,
                        },
                        ToolTip = new ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListFormDisplayRestoreItemVersion;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButListFormDisplayRestoreItemVersion;", "core", (uint)lcid),
                        },
                        CommandJavaScript = javascript,
                    };
                    // The result is assigned back to the same property, so calling
                    // GetLocalizedString twice on one button is never needed.
                    if (btn.Image.Url16.ToLowerInvariant().Contains("$resources")) { btn.Image.Url16 = SPUtility.GetLocalizedString(btn.Image.Url16, "core", (uint)lcid); }
                    if (btn.Image.Url32.ToLowerInvariant().Contains("$resources")) { btn.Image.Url32 = SPUtility.GetLocalizedString(btn.Image.Url32, "core", (uint)lcid); }
                    return btn;
                }

                /// <summary>
                /// Delegates with lcid 1033.
                /// </summary>
                public static ButtonDefinition HealthActions_HealthRuleRunNow(String javascript)
                {
                    return HealthActions_HealthRuleRunNow(javascript, 1033);
                }
                /// <summary>
                /// Health rule run-now button. X is 11 and Y is 10, identical to
                /// HealthActions_HealthReportRunNow, so only the text keys tell them apart.
                /// </summary>
                public static ButtonDefinition HealthActions_HealthRuleRunNow(String javascript, int lcid)
                {
                    var buttonId = GetRandom().Next(100, 999).ToString();
                    var btn = new ButtonDefinition()
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListFormDisplayHealthRuleRunNow;", "core", (uint)lcid),
                        Image = new ImageDefinition
                        {
                            Url16 = "/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = "/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 11,
                            Y = 10,
                        },
                        ToolTip = new ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListFormDisplayHealthRuleRunNow;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButListFormDisplayHealthRuleRunNow;", "core", (uint)lcid),
                        },
                        CommandJavaScript = javascript,
                    };
                    // Both URLs hold the token, so both are resolved.
                    if (btn.Image.Url16.ToLowerInvariant().Contains("$resources")) { btn.Image.Url16 = SPUtility.GetLocalizedString(btn.Image.Url16, "core", (uint)lcid); }
                    if (btn.Image.Url32.ToLowerInvariant().Contains("$resources")) { btn.Image.Url32 = SPUtility.GetLocalizedString(btn.Image.Url32, "core", (uint)lcid); }
                    return btn;
                }

                /// <summary>
                /// Delegates with lcid 1033.
                /// </summary>
                public static ButtonDefinition HealthActions_HealthReportRunNow(String javascript)
                {
                    return HealthActions_HealthReportRunNow(javascript, 1033);
                }
                /// <summary>
                /// Health report run-now button. It has the same image values as the health rule
                /// button above, and its own ButListFormDisplayHealthReportRunNow keys.
                /// </summary>
                public static ButtonDefinition HealthActions_HealthReportRunNow(String javascript, int lcid)
                {
                    var buttonId = GetRandom().Next(100, 999).ToString();
                    var btn = new ButtonDefinition()
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListFormDisplayHealthReportRunNow;", "core", (uint)lcid),
                        Image = new ImageDefinition
                        {
                            Url16 = "/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = "/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 11,
                            Y = 10,
                        },
                        ToolTip = new ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListFormDisplayHealthReportRunNow;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButListFormDisplayHealthReportRunNow;", "core", (uint)lcid),
                        },
                        CommandJavaScript = javascript,
                    };
                    // Step order is the same as in every factory: build, localize 16 pixel,
                    // localize 32 pixel, return.
                    if (btn.Image.Url16.ToLowerInvariant().Contains("$resources")) { btn.Image.Url16 = SPUtility.GetLocalizedString(btn.Image.Url16, "core", (uint)lcid); }
                    if (btn.Image.Url32.ToLowerInvariant().Contains("$resources")) { btn.Image.Url32 = SPUtility.GetLocalizedString(btn.Image.Url32, "core", (uint)lcid); }
                    return btn;
                }

                /// <summary>
                /// Delegates with lcid 1033.
                /// </summary>
                public static ButtonDefinition HealthActions_HealthReportRepair(String javascript)
                {
                    return HealthActions_HealthReportRepair(javascript, 1033);
                }
                /// <summary>
                /// Health report repair button, with X 1 and Y 9.
                /// </summary>
                public static ButtonDefinition HealthActions_HealthReportRepair(String javascript, int lcid)
                {
                    var buttonId = GetRandom().Next(100, 999).ToString();
                    var btn = new ButtonDefinition()
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListFormDisplayHealthReportRepair;", "core", (uint)lcid),
                        Image = new ImageDefinition
                        {
                            Url16 = "/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = "/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 1,
                            Y = 9,
                        },
                        ToolTip = new ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListFormDisplayHealthReportRepair;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButListFormDisplayHealthReportRepair;", "core", (uint)lcid),
                        },
                        CommandJavaScript = javascript,
                    };
                    // The 16 pixel URL is localized here, as for every formatmap URL.
                    if (btn.Image.Url16.ToLowerInvariant().Contains("$resources")) { btn.Image.Url16 = SPUtility.GetLocalizedString(btn.Image.Url16, "core", (uint)lcid); }
                    if (btn.Image.Url32.ToLowerInvariant().Contains("$resources")) { btn.Image.Url32 = SPUtility.GetLocalizedString(btn.Image.Url32, "core", (uint)lcid); }
                    return btn;
                }

                /// <summary>
                /// Delegates with lcid 1033.
                /// </summary>
                public static ButtonDefinition Solution_Activate(String javascript)
                {
                    return Solution_Activate(javascript, 1033);
                }
                /// <summary>
                /// Solution activate button. The text keys use the cui_SolutionTabCommand prefix
                /// rather than cui_But, and Url16 points at edit.gif instead of formatmap16x16.png.
                /// </summary>
                public static ButtonDefinition Solution_Activate(String javascript, int lcid)
                {
                    var buttonId = GetRandom().Next(100, 999).ToString();
                    var btn = new ButtonDefinition()
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_SolutionTabCommandActivate;", "core", (uint)lcid),
                        Image = new ImageDefinition
                        {
                            Url16 = "/_layouts/15/images/edit.gif",
                            Url32 = "/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 9,
                            Y = 3,
                        },
                        ToolTip = new ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_SolutionTabCommandActivate;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_SolutionTabCommandActivate;", "core", (uint)lcid),
                        },
                        CommandJavaScript = javascript,
                    };
                    // Url16 is "/_layouts/15/images/edit.gif", which has no "$resources", so this
                    // test is false and the URL is returned as written.
                    if (btn.Image.Url16.ToLowerInvariant().Contains("$resources")) { btn.Image.Url16 = SPUtility.GetLocalizedString(btn.Image.Url16, "core", (uint)lcid); }
                    // The 32 pixel URL still holds the Language token, so for Solution buttons
                    // only this URL is localized.
                    if (btn.Image.Url32.ToLowerInvariant().Contains("$resources")) { btn.Image.Url32 = SPUtility.GetLocalizedString(btn.Image.Url32, "core", (uint)lcid); }
                    return btn;
                }

                /// <summary>
                /// Delegates with lcid 1033.
                /// </summary>
                public static ButtonDefinition Solution_Deactivate(String javascript)
                {
                    return Solution_Deactivate(javascript, 1033);
                }
                /// <summary>
                /// Solution deactivate button. It pairs the same edit.gif Url16 with a formatmap
                /// Url32, and uses X 6 and Y 11.
                /// </summary>
                public static ButtonDefinition Solution_Deactivate(String javascript, int lcid)
                {
                    var buttonId = GetRandom().Next(100, 999).ToString();
                    var btn = new ButtonDefinition()
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_SolutionTabCommandDeactivate;", "core", (uint)lcid),
                        Image = new ImageDefinition
                        {
                            Url16 = "/_layouts/15/images/edit.gif",
                            Url32 = "/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 6,
                            Y = 11,
                        },
                        ToolTip = new ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_SolutionTabCommandDeactivate;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_SolutionTabCommandDeactivate;", "core", (uint)lcid),
                        },
                        CommandJavaScript = javascript,
                    };
                    // Skipped for the same reason as in Solution_Activate, because edit.gif
                    // carries no token.
                    if (btn.Image.Url16.ToLowerInvariant().Contains("$resources")) { btn.Image.Url16 = SPUtility.GetLocalizedString(btn.Image.Url16, "core", (uint)lcid); }
                    if (btn.Image.Url32.ToLowerInvariant().Contains("$resources")) { btn.Image.Url32 = SPUtility.GetLocalizedString(btn.Image.Url32, "core", (uint)lcid); }
                    return btn;
                }

                /// <summary>
                /// Delegates with lcid 1033.
                /// </summary>
                public static ButtonDefinition Solution_Upgrade(String javascript)
                {
                    return Solution_Upgrade(javascript, 1033);
                }
                /// <summary>
                /// Solution upgrade button. It has the same image layout as the other Solution
                /// factories, with X 9 and Y 4.
                /// </summary>
                public static ButtonDefinition Solution_Upgrade(String javascript, int lcid)
                {
                    var buttonId = GetRandom().Next(100, 999).ToString();
                    var btn = new ButtonDefinition()
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_SolutionTabCommandUpgrade;", "core", (uint)lcid),
                        Image = new ImageDefinition
                        {
                            Url16 = "/_layouts/15/images/edit.gif",
                            Url32 = "/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 9,
                            Y = 4,
                        },
                        ToolTip = new ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_SolutionTabCommandUpgrade;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_SolutionTabCommandUpgrade;", "core", (uint)lcid),
                        },
                        CommandJavaScript = javascript,
                    };
                    // False for edit.gif, so only the 32 pixel branch below changes the image.
                    if (btn.Image.Url16.ToLowerInvariant().Contains("$resources")) { btn.Image.Url16 = SPUtility.GetLocalizedString(btn.Image.Url16, "core", (uint)lcid); }
                    if (btn.Image.Url32.ToLowerInvariant().Contains("$resources")) { btn.Image.Url32 = SPUtility.GetLocalizedString(btn.Image.Url32, "core", (uint)lcid); }
                    return btn;
                }
            }
        }
    }
}
