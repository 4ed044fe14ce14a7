// Stand-in for SharePoint's "core" resource files: a small table per installed language holding
// the keys that the ribbon's standard buttons use. An unknown key or language resolves to nothing.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Utilities
{
    internal static class CoreResources
    {
        private static readonly Dictionary<uint, Dictionary<string, string>> Tables = new Dictionary<uint, Dictionary<string, string>>
        {
            { 1033, new Dictionary<string, string>
                {
                    { "Language", "1033" },
                    { "cui_ButApproveReject", "Approve/Reject" },
                    { "cui_STT_ButItemApproveReject", "Approve or reject the selected item." },
                    { "cui_ButAttachFile", "Attach File" },
                    { "cui_STT_ButAttachFile", "Attach a file to this item." },
                    { "cui_ButConnectToClient", "Connect to Outlook" },
                    { "cui_STT_ButConnectToClient", "Synchronize items and make them available offline." },
                    { "cui_ButCreateColumn", "Create Column" },
                    { "cui_STT_ButCreateColumn", "Create a column to store additional information about each item." },
                    { "cui_ButCreateView", "Create View" },
                    { "cui_STT_ButCreateView", "Create a view of this list." },
                    { "cui_ButEditList", "Edit List" },
                    { "cui_STT_Title_ButEditList", "Edit List" },
                    { "cui_STT_ButEditList", "Edit this list in a client application." },
                    { "cui_ButEmailLink", "E-mail a Link" },
                    { "cui_STT_ButEmailLinkList", "Share this list by e-mailing a link." },
                    { "cui_ButExportToSpreadsheet", "Export to Excel" },
                    { "cui_STT_ButExportListToSpreadsheet", "Analyze items with a spreadsheet application." },
                    { "cui_ButListFormSave", "Save" },
                    { "cui_STT_ButListFormSave", "Save the changes made to this item." },
                    { "cui_ButListFormCancel", "Cancel" },
                    { "cui_STT_ButListFormCancel", "Cancel the changes and return to the list." },
                    { "cui_ButListSettings", "List Settings" },
                    { "cui_STT_ButListSettings", "Manage settings such as permissions, columns and views." },
                    { "cui_ButListPermissions", "List Permissions" },
                    { "cui_STT_ButListPermissions", "Manage who may read and change items in this list." },
                    { "cui_ButManageCopies", "Manage Copies" },
                    { "cui_STT_ButManageCopies", "Manage the copies of this item." },
                    { "cui_ButOpenWithAccess", "Open with Access" },
                    { "cui_STT_ButOpenWithAccess", "Work with this list in a database application." },
                    { "cui_ButViewRSSFeed", "RSS Feed" },
                    { "cui_STT_ButViewRSSFeedList", "Subscribe to this list with an RSS reader." },
                    { "cui_ButWorkflows", "Workflows" },
                    { "cui_STT_ButEventManageWorkflow", "Start or manage the workflows of this list." },
                    { "cui_STT_ButItemManageWorkflow", "Start or manage the workflows of this item." },
                    { "cui_CalendarAddCalendar", "Calendars Overlay" },
                    { "cui_stt_CalendarAddCalendar", "Calendars Overlay" },
                    { "cui_stt_CalendarAddCalendarDesc", "Show other calendars on top of this one." },
                    { "cui_CalendarCollapse", "Collapse All" },
                    { "cui_stt_CalendarCollapse", "Collapse All" },
                    { "cui_stt_CalendarCollapseDesc", "Show fewer events on each day." },
                    { "cui_CalendarExpand", "Expand All" },
                    { "cui_stt_CalendarExpand", "Expand All" },
                    { "cui_stt_CalendarExpandDesc", "Show every event on each day." },
                    { "cui_CalendarResource", "Resources" },
                    { "cui_stt_CalendarResourceSelect", "Select Resources" },
                    { "cui_stt_CalendarResourceSelectDesc", "Choose the resources whose calendars are shown." },
                    { "cui_ButListFormDisplayClaimReleaseTask", "Claim Release" },
                    { "cui_STT_ButListFormDisplayClaimReleaseTask", "Claim or release this task." },
                    { "cui_ButListFormDisplayDeleteItemVersion", "Delete Version" },
                    { "cui_STT_ButListFormDisplayDeleteItemVersion", "Delete this version of the item." },
                    { "cui_ButListFormDisplayDistributionListsApproval", "Approve/Reject" },
                    { "cui_STT_ButListFormDisplayDistributionListsApproval", "Approve or reject this distribution group request." },
                    { "cui_ButListFormDisplayEnterFolder", "Open Folder" },
                    { "cui_STT_ButListFormDisplayEnterFolder", "Open this folder." },
                    { "cui_ButListFormDisplayHealthReportRepair", "Repair Now" },
                    { "cui_STT_ButListFormDisplayHealthReportRepair", "Repair the problem this report names." },
                    { "cui_ButListFormDisplayHealthReportRunNow", "Reanalyze Now" },
                    { "cui_STT_ButListFormDisplayHealthReportRunNow", "Check again whether the problem is solved." },
                    { "cui_ButListFormDisplayHealthRuleRunNow", "Run Now" },
                    { "cui_STT_ButListFormDisplayHealthRuleRunNow", "Run this health rule now." },
                    { "cui_ButListFormDisplayRestoreItemVersion", "Restore Version" },
                    { "cui_STT_ButListFormDisplayRestoreItemVersion", "Restore this version of the item." },
                    { "cui_SolutionTabCommandActivate", "Activate" },
                    { "cui_STT_SolutionTabCommandActivate", "Activate this solution." },
                    { "cui_SolutionTabCommandDeactivate", "Deactivate" },
                    { "cui_STT_SolutionTabCommandDeactivate", "Deactivate this solution." },
                    { "cui_SolutionTabCommandUpgrade", "Upgrade" },
                    { "cui_STT_SolutionTabCommandUpgrade", "Upgrade this solution." },
                }
            },
            { 1031, new Dictionary<string, string>
                {
                    { "Language", "1031" },
                    { "cui_ButListFormSave", "Speichern" },
                    { "cui_ButListFormCancel", "Abbrechen" },
                    { "cui_ButListSettings", "Listeneinstellungen" },
                    { "cui_ButListPermissions", "Listenberechtigungen" },
                    { "cui_ButAttachFile", "Datei anfügen" },
                }
            },
        };

        /// <summary>
        /// Only the "core" file and the two tables above are known here, so any other file,
        /// language or key gives null. SharePoint's own core resource files hold far more keys for
        /// each installed language.
        /// </summary>
        public static string Get(string file, string key, uint language)
        {
            Dictionary<string, string> table;
            string value;
            if (file == "core" && Tables.TryGetValue(language, out table) && table.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
