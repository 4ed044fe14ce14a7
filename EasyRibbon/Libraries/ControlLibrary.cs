/*
 * Builds ready-made ribbon button definitions for calendar list commands, each a ButtonDefinition
 * whose title, tooltip and icon paths are resolved from the SharePoint "core" resource file for a
 * chosen locale id. Every builder draws a three-digit number from the single Random that GetRandom
 * returns to form the button Id. It fills the definition in one object initializer and then
 * localizes the two icon URLs in place, because their $Resources token sits inside a longer path.
 * The caller's JavaScript is stored unchanged as the command. Overloads without an lcid pass 1033,
 * so a caller who wants another language must pass it explicitly.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.Web.CommandUI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EasyRibbon.Libraries
{
    /// <summary>
    /// Gets buton controls such as standard or O15 controls
    /// </summary>
    public partial class ControlLibrary
    {
        /// <summary>
        /// Standard controls that can be applied
        /// </summary>
        public partial class StandardButtons
        {
            /// <summary>
            /// Calendar Events
            /// </summary>
            public partial class Calendar_Events
            {
                /// <summary>
                /// Attach File
                /// </summary>
                /// <param name="javascript"></param>
                /// <param name="lcid"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Actions_AttachFile(string javascript, int lcid)
                {
                    // Next(100, 999) excludes its upper bound, so the value lies between 100 and
                    // 998 and the Id is always "Button" plus three digits; for example, a draw of
                    // 482 gives "Button482". Nothing here records issued ids, so two buttons built
                    // in one run can share an Id, and a caller that needs distinct ids must check
                    // for that itself.
                    string buttonId = GetRandom().Next(100, 999).ToString();
                    // Title and tooltip title read the same key, cui_ButAttachFile, and the
                    // description reads its own cui_STT_ key; each lookup goes to the "core"
                    // resource file for the given lcid. The lcid is cast to uint, so in the
                    // default unchecked context a negative value wraps to a large number instead
                    // of being rejected here. X and Y are stored in the image definition exactly
                    // as written.
                    Definitions.Controls.ButtonDefinition def = new Definitions.Controls.ButtonDefinition
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButAttachFile;", "core", (uint)lcid),
                        Image = new Definitions.ImageDefinition
                        {
                            Url16 = @"/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = @"/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 4,
                            Y = 11
                        },
                        ToolTip = new Definitions.ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButAttachFile;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButAttachFile;", "core", (uint)lcid)
                        },
                        CommandJavaScript = javascript
                    };

                    // Translate Graphic
                    if (def.Image.Url16.ToLowerInvariant().Contains("$resources"))
                    {
                        // The whole URL is handed to GetLocalizedString, which is relied on to
                        // replace the embedded $Resources:core,Language; token and keep the
                        // surrounding path, so the folder in the final URL follows the lcid. The
                        // case-insensitive Contains test lets a URL with no token pass through
                        // unchanged.
                        def.Image.Url16 = SPUtility.GetLocalizedString(def.Image.Url16, "core", (uint)lcid);
                    }
                    if (def.Image.Url32.ToLowerInvariant().Contains("$resources"))
                    {
                        // Url32 is checked and localized separately from Url16, so if one literal
                        // is edited to drop its token, the other is still translated.
                        def.Image.Url32 = SPUtility.GetLocalizedString(def.Image.Url32, "core", (uint)lcid);
                    }

                    // A new definition and a new image definition are created on every call, so a
                    // caller may change the returned fields without affecting buttons built later.
                    return def;
                } 

                /// <summary>
                /// View Workflows
                /// </summary>
                /// <param name="javascript"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Workflow_ViewWorkflows(string javascript)
                {
                    // Passes 1033, the Windows locale id for English (United States), so the
                    // title, tooltip and icon folder come from that language whatever the site's
                    // own language is.
                    return Workflow_ViewWorkflows(javascript, 1033);
                }

                /// <summary>
                /// View Workflows
                /// </summary>
                /// <param name="javascript"></param>
                /// <param name="lcid"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Workflow_ViewWorkflows(string javascript, int lcid)
                {
                    // Uses the same Id scheme as the other builders: a value from 100 to 998 taken
                    // from the shared generator. Each call advances that shared sequence, so the
                    // Id a caller receives depends on how many buttons were built before it.
                    string buttonId = GetRandom().Next(100, 999).ToString();
                    // Title and tooltip title share the cui_ButWorkflows key. The description uses
                    // cui_STT_ButEventManageWorkflow, whose name does not follow the title key's
                    // pattern, so a change to one key does not imply the other.
                    Definitions.Controls.ButtonDefinition def = new Definitions.Controls.ButtonDefinition
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButWorkflows;", "core", (uint)lcid),
                        Image = new Definitions.ImageDefinition
                        {
                            Url16 = @"/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = @"/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 13,
                            Y = 6
                        },
                        ToolTip = new Definitions.ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButWorkflows;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButEventManageWorkflow;", "core", (uint)lcid)
                        },
                        CommandJavaScript = javascript
                    };

                    // Translate Graphic
                    if (def.Image.Url16.ToLowerInvariant().Contains("$resources"))
                    {
                        // Resolves the language token in the Url16 path with the same lcid as the
                        // text, so the text and the image folder stay in the same language.
                        def.Image.Url16 = SPUtility.GetLocalizedString(def.Image.Url16, "core", (uint)lcid);
                    }
                    if (def.Image.Url32.ToLowerInvariant().Contains("$resources"))
                    {
                        // Without this second call, the Url32 path would reach the caller with the
                        // raw $Resources token still in it.
                        def.Image.Url32 = SPUtility.GetLocalizedString(def.Image.Url32, "core", (uint)lcid);
                    }

                    // The returned definition holds the caller's script in CommandJavaScript
                    // exactly as passed in.
                    return def;
                } 

                /// <summary>
                /// Moderate
                /// </summary>
                /// <param name="javascript"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Workflow_Moderate(string javascript)
                {
                    // Passes lcid 1033 to the two-argument overload. The JavaScript string is
                    // passed on as given, null included, because neither overload inspects it.
                    return Workflow_Moderate(javascript, 1033);
                }

                /// <summary>
                /// Moderate
                /// </summary>
                /// <param name="javascript"></param>
                /// <param name="lcid"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Workflow_Moderate(string javascript, int lcid)
                {
                    // The Id number does not depend on the command or the lcid, so two calls
                    // return definitions that differ only in Id, and occasionally not even in
                    // that.
                    string buttonId = GetRandom().Next(100, 999).ToString();
                    // Title and tooltip title both come from cui_ButApproveReject, and the
                    // description comes from cui_STT_ButItemApproveReject. If a key is missing
                    // from the core resource file for this lcid, GetLocalizedString decides what
                    // comes back, not this code.
                    Definitions.Controls.ButtonDefinition def = new Definitions.Controls.ButtonDefinition
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButApproveReject;", "core", (uint)lcid),
                        Image = new Definitions.ImageDefinition
                        {
                            Url16 = @"/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = @"/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 12,
                            Y = 14
                        },
                        ToolTip = new Definitions.ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButApproveReject;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButItemApproveReject;", "core", (uint)lcid)
                        },
                        CommandJavaScript = javascript
                    };

                    // Translate Graphic
                    if (def.Image.Url16.ToLowerInvariant().Contains("$resources"))
                    {
                        // The Url16 literal always carries the token, so this branch runs on every
                        // call unless the literal above is changed.
                        def.Image.Url16 = SPUtility.GetLocalizedString(def.Image.Url16, "core", (uint)lcid);
                    }
                    if (def.Image.Url32.ToLowerInvariant().Contains("$resources"))
                    {
                        // Because the lcid is cast to uint for the image lookup as well, the
                        // images get the same value as the text lookups, including any wrapped
                        // negative value.
                        def.Image.Url32 = SPUtility.GetLocalizedString(def.Image.Url32, "core", (uint)lcid);
                    }

                    // The image URLs are already localized when the definition is returned, so the
                    // caller should not run them through localization again.
                    return def;
                } 
            }

            /// <summary>
            /// Calendar Calendar
            /// </summary>
            public partial class Calendar_Calendar
            {
                /// <summary>
                /// Resource Selector
                /// </summary>
                /// <param name="javascript"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Selector_Resource(string javascript)
                {
                    // Fixes lcid at 1033; apart from that, this pair of overloads builds the same
                    // definition.
                    return Selector_Resource(javascript, 1033);
                }

                /// <summary>
                /// Resource Selector
                /// </summary>
                /// <param name="javascript"></param>
                /// <param name="lcid"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Selector_Resource(string javascript, int lcid)
                {
                    // Draws from the same generator as the Calendar_Events builders, so ids issued
                    // by both nested classes come from one shared range of 899 values.
                    string buttonId = GetRandom().Next(100, 999).ToString();
                    // Unlike the Calendar_Events builders, the tooltip title here has its own key,
                    // cui_stt_CalendarResourceSelect, separate from the button title key
                    // cui_CalendarResource, and both tooltip keys use lowercase "stt". The keys
                    // are passed exactly as spelled.
                    Definitions.Controls.ButtonDefinition def = new Definitions.Controls.ButtonDefinition
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_CalendarResource;", "core", (uint)lcid),
                        Image = new Definitions.ImageDefinition
                        {
                            Url16 = @"/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = @"/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 3,
                            Y = 12
                        },
                        ToolTip = new Definitions.ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_stt_CalendarResourceSelect;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_stt_CalendarResourceSelectDesc;", "core", (uint)lcid)
                        },
                        CommandJavaScript = javascript
                    };

                    // Translate Graphic
                    if (def.Image.Url16.ToLowerInvariant().Contains("$resources"))
                    {
                        // Localization runs after the initializer because it reads def.Image,
                        // which exists only once the initializer has finished.
                        def.Image.Url16 = SPUtility.GetLocalizedString(def.Image.Url16, "core", (uint)lcid);
                    }
                    if (def.Image.Url32.ToLowerInvariant().Contains("$resources"))
                    {
                        // Replaces the token in the Url32 path in place, changing the def.Image
                        // object that was just created.
                        def.Image.Url32 = SPUtility.GetLocalizedString(def.Image.Url32, "core", (uint)lcid);
                    }

                    // Returns the definition with a localized title, a localized tooltip, and both
                    // icon paths resolved for the lcid.
                    return def;
                } 

                /// <summary>
                /// Expand All
                /// </summary>
                /// <param name="javascript"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Expander_ExpandAll(string javascript)
                {
                    // Passes 1033 so that callers without a locale still get a fully populated
                    // definition.
                    return Expander_ExpandAll(javascript, 1033);
                }

                /// <summary>
                /// Expand All
                /// </summary>
                /// <param name="javascript"></param>
                /// <param name="lcid"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Expander_ExpandAll(string javascript, int lcid)
                {
                    // ToString with no format argument turns the three-digit number into text, for
                    // example 100 becomes "100", so the Id suffix never has leading zeros or a
                    // sign.
                    string buttonId = GetRandom().Next(100, 999).ToString();
                    // Uses three distinct keys: cui_CalendarExpand for the button title, and
                    // cui_stt_CalendarExpand plus cui_stt_CalendarExpandDesc for the tooltip.
                    // Image coordinates 0 and 12 are stored as given.
                    Definitions.Controls.ButtonDefinition def = new Definitions.Controls.ButtonDefinition
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_CalendarExpand;", "core", (uint)lcid),
                        Image = new Definitions.ImageDefinition
                        {
                            Url16 = @"/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = @"/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 0,
                            Y = 12
                        },
                        ToolTip = new Definitions.ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_stt_CalendarExpand;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_stt_CalendarExpandDesc;", "core", (uint)lcid)
                        },
                        CommandJavaScript = javascript
                    };

                    // Translate Graphic
                    if (def.Image.Url16.ToLowerInvariant().Contains("$resources"))
                    {
                        // Applies the Url16 translation only when the lowercase URL contains
                        // "$resources", so the test also matches a differently cased token.
                        def.Image.Url16 = SPUtility.GetLocalizedString(def.Image.Url16, "core", (uint)lcid);
                    }
                    if (def.Image.Url32.ToLowerInvariant().Contains("$resources"))
                    {
                        // Leaves the Url32 path untouched when it holds no token, so an absolute
                        // or plain path would survive as written.
                        def.Image.Url32 = SPUtility.GetLocalizedString(def.Image.Url32, "core", (uint)lcid);
                    }

                    // The caller receives its own instance; no definition is cached or reused
                    // between calls.
                    return def;
                } 

                /// <summary>
                /// Collapse All
                /// </summary>
                /// <param name="javascript"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Expander_CollapseAll(string javascript)
                {
                    // Passes the fixed 1033 locale id and the caller's script to the two-argument
                    // overload.
                    return Expander_CollapseAll(javascript, 1033);
                }

                /// <summary>
                /// Collapse All
                /// </summary>
                /// <param name="javascript"></param>
                /// <param name="lcid"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Expander_CollapseAll(string javascript, int lcid)
                {
                    // Two definitions built back to back get different ids only when the
                    // generator's next values differ; with 899 possible values, repeats become
                    // likely as more buttons are built.
                    string buttonId = GetRandom().Next(100, 999).ToString();
                    // The tooltip title and description use cui_stt_CalendarCollapse and
                    // cui_stt_CalendarCollapseDesc, following the same pattern as the Expand All
                    // builder. The title uses cui_CalendarCollapse.
                    Definitions.Controls.ButtonDefinition def = new Definitions.Controls.ButtonDefinition
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_CalendarCollapse;", "core", (uint)lcid),
                        Image = new Definitions.ImageDefinition
                        {
                            Url16 = @"/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = @"/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 8,
                            Y = 3
                        },
                        ToolTip = new Definitions.ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_stt_CalendarCollapse;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_stt_CalendarCollapseDesc;", "core", (uint)lcid)
                        },
                        CommandJavaScript = javascript
                    };

                    // Translate Graphic
                    if (def.Image.Url16.ToLowerInvariant().Contains("$resources"))
                    {
                        // Uses the same "core" resource file and the same cast lcid as the text
                        // lookups above.
                        def.Image.Url16 = SPUtility.GetLocalizedString(def.Image.Url16, "core", (uint)lcid);
                    }
                    if (def.Image.Url32.ToLowerInvariant().Contains("$resources"))
                    {
                        // After this step, neither image path still holds a $Resources token as
                        // long as the lookup succeeds.
                        def.Image.Url32 = SPUtility.GetLocalizedString(def.Image.Url32, "core", (uint)lcid);
                    }

                    // Returns the completed definition with CommandJavaScript set to the caller's
                    // script.
                    return def;
                } 

                /// <summary>
                /// Add Calendar
                /// </summary>
                /// <param name="javascript"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition CustomViews_AddCalendar(string javascript)
                {
                    // Passes lcid 1033.
                    return CustomViews_AddCalendar(javascript, 1033);
                }

                /// <summary>
                /// Add Calendar
                /// </summary>
                /// <param name="javascript"></param>
                /// <param name="lcid"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition CustomViews_AddCalendar(string javascript, int lcid)
                {
                    // The Id is built before the definition so that it can be set in the
                    // initializer together with the other fields.
                    string buttonId = GetRandom().Next(100, 999).ToString();
                    // The title key cui_CalendarAddCalendar and the two cui_stt_ tooltip keys are
                    // all distinct lookups, so this call reads the resource file three times for
                    // text plus up to twice for images.
                    Definitions.Controls.ButtonDefinition def = new Definitions.Controls.ButtonDefinition
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_CalendarAddCalendar;", "core", (uint)lcid),
                        Image = new Definitions.ImageDefinition
                        {
                            Url16 = @"/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = @"/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 12,
                            Y = 11
                        },
                        ToolTip = new Definitions.ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_stt_CalendarAddCalendar;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_stt_CalendarAddCalendarDesc;", "core", (uint)lcid)
                        },
                        CommandJavaScript = javascript
                    };

                    // Translate Graphic
                    if (def.Image.Url16.ToLowerInvariant().Contains("$resources"))
                    {
                        // Localizes the 16-size icon URL for the given lcid.
                        def.Image.Url16 = SPUtility.GetLocalizedString(def.Image.Url16, "core", (uint)lcid);
                    }
                    if (def.Image.Url32.ToLowerInvariant().Contains("$resources"))
                    {
                        // Localizes the 32-size icon URL independently of the 16-size one.
                        def.Image.Url32 = SPUtility.GetLocalizedString(def.Image.Url32, "core", (uint)lcid);
                    }

                    // Returns the finished definition.
                    return def;
                } 

                /// <summary>
                /// Create View
                /// </summary>
                /// <param name="javascript"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition CustomViews_CreateView(string javascript)
                {
                    // Fixes the locale at 1033 for callers that do not have one.
                    return CustomViews_CreateView(javascript, 1033);
                }

                /// <summary>
                /// Create View
                /// </summary>
                /// <param name="javascript"></param>
                /// <param name="lcid"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition CustomViews_CreateView(string javascript, int lcid)
                {
                    // Takes the next value from the shared generator, from 100 to 998.
                    string buttonId = GetRandom().Next(100, 999).ToString();
                    // Title and tooltip title share cui_ButCreateView, and the description reads
                    // cui_STT_ButCreateView. The X and Y values here sit next to those of Add
                    // Calendar but are independent literals.
                    Definitions.Controls.ButtonDefinition def = new Definitions.Controls.ButtonDefinition
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButCreateView;", "core", (uint)lcid),
                        Image = new Definitions.ImageDefinition
                        {
                            Url16 = @"/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = @"/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 11,
                            Y = 11
                        },
                        ToolTip = new Definitions.ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButCreateView;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButCreateView;", "core", (uint)lcid)
                        },
                        CommandJavaScript = javascript
                    };

                    // Translate Graphic
                    if (def.Image.Url16.ToLowerInvariant().Contains("$resources"))
                    {
                        // Resolves the language token inside the Url16 path.
                        def.Image.Url16 = SPUtility.GetLocalizedString(def.Image.Url16, "core", (uint)lcid);
                    }
                    if (def.Image.Url32.ToLowerInvariant().Contains("$resources"))
                    {
                        // Resolves the language token inside the Url32 path.
                        def.Image.Url32 = SPUtility.GetLocalizedString(def.Image.Url32, "core", (uint)lcid);
                    }

                    // Returns the definition to the caller, who owns it from here.
                    return def;
                } 

                /// <summary>
                /// Create Column
                /// </summary>
                /// <param name="javascript"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition CustomViews_CreateColumn(string javascript)
                {
                    // Passes lcid 1033.
                    return CustomViews_CreateColumn(javascript, 1033);
                }

                /// <summary>
                /// Create Column
                /// </summary>
                /// <param name="javascript"></param>
                /// <param name="lcid"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition CustomViews_CreateColumn(string javascript, int lcid)
                {
                    // A new three-digit Id suffix is drawn on each call, so two calls never return
                    // the same stable Id for the same command.
                    string buttonId = GetRandom().Next(100, 999).ToString();
                    // Title and tooltip title share cui_ButCreateColumn, and the description uses
                    // cui_STT_ButCreateColumn, all from the "core" file.
                    Definitions.Controls.ButtonDefinition def = new Definitions.Controls.ButtonDefinition
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButCreateColumn;", "core", (uint)lcid),
                        Image = new Definitions.ImageDefinition
                        {
                            Url16 = @"/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = @"/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 11,
                            Y = 3
                        },
                        ToolTip = new Definitions.ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButCreateColumn;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButCreateColumn;", "core", (uint)lcid)
                        },
                        CommandJavaScript = javascript
                    };

                    // Translate Graphic
                    if (def.Image.Url16.ToLowerInvariant().Contains("$resources"))
                    {
                        // Applies the Url16 translation using the same lcid as the text.
                        def.Image.Url16 = SPUtility.GetLocalizedString(def.Image.Url16, "core", (uint)lcid);
                    }
                    if (def.Image.Url32.ToLowerInvariant().Contains("$resources"))
                    {
                        // Applies the Url32 translation.
                        def.Image.Url32 = SPUtility.GetLocalizedString(def.Image.Url32, "core", (uint)lcid);
                    }

                    // Returns the Create Column definition.
                    return def;
                } 

                /// <summary>
                /// Email List
                /// </summary>
                /// <param name="javascript"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Share_EmailLibraryLink(string javascript)
                {
                    // Passes lcid 1033 to the localized overload.
                    return Share_EmailLibraryLink(javascript, 1033);
                }

                /// <summary>
                /// Email List
                /// </summary>
                /// <param name="javascript"></param>
                /// <param name="lcid"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Share_EmailLibraryLink(string javascript, int lcid)
                {
                    // Uses the shared generator; the value is from 100 to 998.
                    string buttonId = GetRandom().Next(100, 999).ToString();
                    // The title key cui_ButEmailLink is reused for the tooltip title, and the
                    // description key cui_STT_ButEmailLinkList carries a "List" suffix that the
                    // title key does not.
                    Definitions.Controls.ButtonDefinition def = new Definitions.Controls.ButtonDefinition
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButEmailLink;", "core", (uint)lcid),
                        Image = new Definitions.ImageDefinition
                        {
                            Url16 = @"/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = @"/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 14,
                            Y = 4
                        },
                        ToolTip = new Definitions.ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButEmailLink;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButEmailLinkList;", "core", (uint)lcid)
                        },
                        CommandJavaScript = javascript
                    };

                    // Translate Graphic
                    if (def.Image.Url16.ToLowerInvariant().Contains("$resources"))
                    {
                        // Translates the language token in Url16.
                        def.Image.Url16 = SPUtility.GetLocalizedString(def.Image.Url16, "core", (uint)lcid);
                    }
                    if (def.Image.Url32.ToLowerInvariant().Contains("$resources"))
                    {
                        // Translates the language token in Url32.
                        def.Image.Url32 = SPUtility.GetLocalizedString(def.Image.Url32, "core", (uint)lcid);
                    }

                    // Returns the definition.
                    return def;
                } 

                /// <summary>
                /// RSS Feed
                /// </summary>
                /// <param name="javascript"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Share_ViewRSSFeed(string javascript)
                {
                    // Passes lcid 1033.
                    return Share_ViewRSSFeed(javascript, 1033);
                }

                /// <summary>
                /// RSS Feed
                /// </summary>
                /// <param name="javascript"></param>
                /// <param name="lcid"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Share_ViewRSSFeed(string javascript, int lcid)
                {
                    // Takes the next Id number from the shared sequence.
                    string buttonId = GetRandom().Next(100, 999).ToString();
                    // Title and tooltip title share cui_ButViewRSSFeed, and the description reads
                    // cui_STT_ButViewRSSFeedList. Coordinates 4 and 7 are stored as given.
                    Definitions.Controls.ButtonDefinition def = new Definitions.Controls.ButtonDefinition
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButViewRSSFeed;", "core", (uint)lcid),
                        Image = new Definitions.ImageDefinition
                        {
                            Url16 = @"/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = @"/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 4,
                            Y = 7
                        },
                        ToolTip = new Definitions.ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButViewRSSFeed;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButViewRSSFeedList;", "core", (uint)lcid)
                        },
                        CommandJavaScript = javascript
                    };

                    // Translate Graphic
                    if (def.Image.Url16.ToLowerInvariant().Contains("$resources"))
                    {
                        // Translates the Url16 token.
                        def.Image.Url16 = SPUtility.GetLocalizedString(def.Image.Url16, "core", (uint)lcid);
                    }
                    if (def.Image.Url32.ToLowerInvariant().Contains("$resources"))
                    {
                        // Translates the Url32 token.
                        def.Image.Url32 = SPUtility.GetLocalizedString(def.Image.Url32, "core", (uint)lcid);
                    }

                    // Returns the RSS definition.
                    return def;
                } 

                /// <summary>
                /// Connect to Client
                /// </summary>
                /// <param name="javascript"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Actions_ConnectToClient(string javascript)
                {
                    // Passes lcid 1033.
                    return Actions_ConnectToClient(javascript, 1033);
                }

                /// <summary>
                /// Connect to Client
                /// </summary>
                /// <param name="javascript"></param>
                /// <param name="lcid"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Actions_ConnectToClient(string javascript, int lcid)
                {
                    // The Id number comes from the shared generator, as for every builder here.
                    string buttonId = GetRandom().Next(100, 999).ToString();
                    // Title and tooltip title share cui_ButConnectToClient, and the description
                    // reads the key of the same name with the cui_STT_ prefix.
                    Definitions.Controls.ButtonDefinition def = new Definitions.Controls.ButtonDefinition
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButConnectToClient;", "core", (uint)lcid),
                        Image = new Definitions.ImageDefinition
                        {
                            Url16 = @"/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = @"/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 11,
                            Y = 4
                        },
                        ToolTip = new Definitions.ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButConnectToClient;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButConnectToClient;", "core", (uint)lcid)
                        },
                        CommandJavaScript = javascript
                    };

                    // Translate Graphic
                    if (def.Image.Url16.ToLowerInvariant().Contains("$resources"))
                    {
                        // Localizes the Url16 path.
                        def.Image.Url16 = SPUtility.GetLocalizedString(def.Image.Url16, "core", (uint)lcid);
                    }
                    if (def.Image.Url32.ToLowerInvariant().Contains("$resources"))
                    {
                        // Localizes the Url32 path.
                        def.Image.Url32 = SPUtility.GetLocalizedString(def.Image.Url32, "core", (uint)lcid);
                    }

                    // Returns the definition.
                    return def;
                } 

                /// <summary>
                /// Export to Spreadsheet
                /// </summary>
                /// <param name="javascript"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Actions_ExportToSpreadsheet(string javascript)
                {
                    // Passes lcid 1033.
                    return Actions_ExportToSpreadsheet(javascript, 1033);
                }

                /// <summary>
                /// Export to Spreadsheet
                /// </summary>
                /// <param name="javascript"></param>
                /// <param name="lcid"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Actions_ExportToSpreadsheet(string javascript, int lcid)
                {
                    // The Id number is in the range 100 to 998.
                    string buttonId = GetRandom().Next(100, 999).ToString();
                    // The description key cui_STT_ButExportListToSpreadsheet contains "List",
                    // while the title and tooltip title both read cui_ButExportToSpreadsheet.
                    Definitions.Controls.ButtonDefinition def = new Definitions.Controls.ButtonDefinition
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButExportToSpreadsheet;", "core", (uint)lcid),
                        Image = new Definitions.ImageDefinition
                        {
                            Url16 = @"/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = @"/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 0,
                            Y = 11
                        },
                        ToolTip = new Definitions.ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButExportToSpreadsheet;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButExportListToSpreadsheet;", "core", (uint)lcid)
                        },
                        CommandJavaScript = javascript
                    };

                    // Translate Graphic
                    if (def.Image.Url16.ToLowerInvariant().Contains("$resources"))
                    {
                        // Localizes Url16 for the lcid.
                        def.Image.Url16 = SPUtility.GetLocalizedString(def.Image.Url16, "core", (uint)lcid);
                    }
                    if (def.Image.Url32.ToLowerInvariant().Contains("$resources"))
                    {
                        // Localizes Url32 for the lcid.
                        def.Image.Url32 = SPUtility.GetLocalizedString(def.Image.Url32, "core", (uint)lcid);
                    }

                    // Returns the Export to Spreadsheet definition.
                    return def;
                } 

                /// <summary>
                /// Open with Access
                /// </summary>
                /// <param name="javascript"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Actions_OpenWithAccess(string javascript)
                {
                    // Passes lcid 1033.
                    return Actions_OpenWithAccess(javascript, 1033);
                }

                /// <summary>
                /// Open with Access
                /// </summary>
                /// <param name="javascript"></param>
                /// <param name="lcid"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Actions_OpenWithAccess(string javascript, int lcid)
                {
                    // Takes the next shared random value for the Id.
                    string buttonId = GetRandom().Next(100, 999).ToString();
                    // Title and tooltip title share cui_ButOpenWithAccess, and the description
                    // reads cui_STT_ButOpenWithAccess. X is 0 and Y is 9, stored as written.
                    Definitions.Controls.ButtonDefinition def = new Definitions.Controls.ButtonDefinition
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButOpenWithAccess;", "core", (uint)lcid),
                        Image = new Definitions.ImageDefinition
                        {
                            Url16 = @"/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = @"/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 0,
                            Y = 9
                        },
                        ToolTip = new Definitions.ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButOpenWithAccess;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButOpenWithAccess;", "core", (uint)lcid)
                        },
                        CommandJavaScript = javascript
                    };

                    // Translate Graphic
                    if (def.Image.Url16.ToLowerInvariant().Contains("$resources"))
                    {
                        // Translates Url16.
                        def.Image.Url16 = SPUtility.GetLocalizedString(def.Image.Url16, "core", (uint)lcid);
                    }
                    if (def.Image.Url32.ToLowerInvariant().Contains("$resources"))
                    {
                        // Translates Url32.
                        def.Image.Url32 = SPUtility.GetLocalizedString(def.Image.Url32, "core", (uint)lcid);
                    }

                    // Returns the definition.
                    return def;
                } 

                /// <summary>
                /// Edit List
                /// </summary>
                /// <param name="javascript"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition CustomizeList_EditList(string javascript)
                {
                    // Passes lcid 1033.
                    return CustomizeList_EditList(javascript, 1033);
                }

                /// <summary>
                /// Edit List
                /// </summary>
                /// <param name="javascript"></param>
                /// <param name="lcid"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition CustomizeList_EditList(string javascript, int lcid)
                {
                    // The Id number comes from the shared generator.
                    string buttonId = GetRandom().Next(100, 999).ToString();
                    // The tooltip title reads its own key, cui_STT_Title_ButEditList, rather than
                    // reusing the button title key cui_ButEditList, so the two texts can differ
                    // for the same lcid.
                    Definitions.Controls.ButtonDefinition def = new Definitions.Controls.ButtonDefinition
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButEditList;", "core", (uint)lcid),
                        Image = new Definitions.ImageDefinition
                        {
                            Url16 = @"/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = @"/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 11,
                            Y = 12
                        },
                        ToolTip = new Definitions.ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_STT_Title_ButEditList;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButEditList;", "core", (uint)lcid)
                        },
                        CommandJavaScript = javascript
                    };

                    // Translate Graphic
                    if (def.Image.Url16.ToLowerInvariant().Contains("$resources"))
                    {
                        // Translates Url16.
                        def.Image.Url16 = SPUtility.GetLocalizedString(def.Image.Url16, "core", (uint)lcid);
                    }
                    if (def.Image.Url32.ToLowerInvariant().Contains("$resources"))
                    {
                        // Translates Url32.
                        def.Image.Url32 = SPUtility.GetLocalizedString(def.Image.Url32, "core", (uint)lcid);
                    }

                    // Returns the Edit List definition.
                    return def;
                } 

                /// <summary>
                /// List Settings
                /// </summary>
                /// <param name="javascript"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Settings_ListSettings(string javascript)
                {
                    // Passes lcid 1033.
                    return Settings_ListSettings(javascript, 1033);
                }

                /// <summary>
                /// List Settings
                /// </summary>
                /// <param name="javascript"></param>
                /// <param name="lcid"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Settings_ListSettings(string javascript, int lcid)
                {
                    // The Id number comes from the shared generator, from 100 to 998.
                    string buttonId = GetRandom().Next(100, 999).ToString();
                    // Title and tooltip title share cui_ButListSettings, and the description reads
                    // cui_STT_ButListSettings. Y is 0 here, stored as written like every other
                    // coordinate.
                    Definitions.Controls.ButtonDefinition def = new Definitions.Controls.ButtonDefinition
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListSettings;", "core", (uint)lcid),
                        Image = new Definitions.ImageDefinition
                        {
                            Url16 = @"/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = @"/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 12,
                            Y = 0
                        },
                        ToolTip = new Definitions.ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListSettings;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButListSettings;", "core", (uint)lcid)
                        },
                        CommandJavaScript = javascript
                    };

                    // Translate Graphic
                    if (def.Image.Url16.ToLowerInvariant().Contains("$resources"))
                    {
                        // Translates Url16.
                        def.Image.Url16 = SPUtility.GetLocalizedString(def.Image.Url16, "core", (uint)lcid);
                    }
                    if (def.Image.Url32.ToLowerInvariant().Contains("$resources"))
                    {
                        // Translates Url32.
                        def.Image.Url32 = SPUtility.GetLocalizedString(def.Image.Url32, "core", (uint)lcid);
                    }

                    // Returns the List Settings definition.
                    return def;
                } 

                /// <summary>
                /// List Permissions
                /// </summary>
                /// <param name="javascript"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Settings_ListPermissions(string javascript)
                {
                    // Passes lcid 1033.
                    return Settings_ListPermissions(javascript, 1033);
                }

                /// <summary>
                /// List Permissions
                /// </summary>
                /// <param name="javascript"></param>
                /// <param name="lcid"></param>
                /// <returns></returns>
                public static Definitions.Controls.ButtonDefinition Settings_ListPermissions(string javascript, int lcid)
                {
                    // Draws the last Id number among these builders from the same shared sequence.
                    string buttonId = GetRandom().Next(100, 999).ToString();
                    // Title and tooltip title share cui_ButListPermissions, and the description
                    // reads cui_STT_ButListPermissions.
                    Definitions.Controls.ButtonDefinition def = new Definitions.Controls.ButtonDefinition
                    {
                        Id = "Button" + buttonId,
                        Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListPermissions;", "core", (uint)lcid),
                        Image = new Definitions.ImageDefinition
                        {
                            Url16 = @"/_layouts/15/$Resources:core,Language;/images/formatmap16x16.png",
                            Url32 = @"/_layouts/15/$Resources:core,Language;/images/formatmap32x32.png",
                            X = 13,
                            Y = 0
                        },
                        ToolTip = new Definitions.ToolTipDefinition
                        {
                            Title = SPUtility.GetLocalizedString("$Resources:core,cui_ButListPermissions;", "core", (uint)lcid),
                            Description = SPUtility.GetLocalizedString("$Resources:core,cui_STT_ButListPermissions;", "core", (uint)lcid)
                        },
                        CommandJavaScript = javascript
                    };

                    // Localizes the two icon paths after the initializer, the same step the other
                    // builders label Translate Graphic; each path is replaced only when it still
                    // holds a $Resources token.
                    if (def.Image.Url16.ToLowerInvariant().Contains("$resources"))
                    {
                        // Replaces the token in Url16 using the lcid.
                        def.Image.Url16 = SPUtility.GetLocalizedString(def.Image.Url16, "core", (uint)lcid);
                    }
                    if (def.Image.Url32.ToLowerInvariant().Contains("$resources"))
                    {
                        // Replaces the token in Url32 using the lcid.
                        def.Image.Url32 = SPUtility.GetLocalizedString(def.Image.Url32, "core", (uint)lcid);
                    }

                    // Returns the List Permissions definition.
                    return def;
                }
            }
        }

        /// <summary>
        /// There is one generator for the whole class, created once during static initialization.
        /// Because it is shared, builders called in quick succession draw successive values from a
        /// single sequence, instead of each new clock-seeded Random possibly repeating another's
        /// values.
        /// </summary>
        private static readonly Random Random = new Random();

        /// <summary>
        /// The generator of the standard buttons' ids, shared by all of them.
        /// </summary>
        public static Random GetRandom()
        {
            // Returns the same instance every time, so a call to Next from any builder, or from
            // any outside caller of this method, advances the one sequence that all button Ids
            // come from.
            return Random;
        }
    }
}
