/*
 * Writes messages and exceptions to the SharePoint diagnostics trace log under one fixed area
 * name. Each logging method builds a lambda that calls WriteTrace and passes it to
 * RunWithDiagnostics. RunWithDiagnostics runs the lambda with elevated privileges, and only when a
 * local diagnostics service exists; otherwise the message is silently dropped.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;

namespace DortaLix.Utils
{
    public static class LogHelper
    {
        private const string _diagnosticAreaText = "Prirador.Form";

        /// <summary>
        /// Error severity maps to an Unexpected/Error category; any other severity gets a
        /// Monitorable/Information category. Every category uses the same area text.
        /// </summary>
        private static SPDiagnosticsCategory GetCategory(EventSeverity eventSeverity)
        {
            if (eventSeverity == EventSeverity.Error)
            {
                return new SPDiagnosticsCategory(_diagnosticAreaText, TraceSeverity.Unexpected, EventSeverity.Error);
            }

            return new SPDiagnosticsCategory(_diagnosticAreaText, TraceSeverity.Monitorable, EventSeverity.Information);
        }

        internal static void LogException(Exception ex)
        {
            RunWithDiagnostics((diagSvc) =>
            {
                diagSvc.WriteTrace(1, LogHelper.GetCategory(EventSeverity.Error), TraceSeverity.Monitorable, ex.ToString(), new object[0]);
            });
        }

        internal static void LogMessage(string message)
        {
            RunWithDiagnostics((diagSvc) =>
            {
                diagSvc.WriteTrace(1, LogHelper.GetCategory(EventSeverity.Information), TraceSeverity.Monitorable, message, new object[0]);
            });
        }

        internal static void LogMessageWithException(string message, Exception ex)
        {
            RunWithDiagnostics((diagSvc) =>
            {
                // The message and the exception text are joined into one trace entry, but it is
                // logged under the Information category rather than Error.
                var fullMessage = $"{message}: {ex.ToString()}";
                diagSvc.WriteTrace(1, LogHelper.GetCategory(EventSeverity.Information), TraceSeverity.Monitorable, fullMessage, new object[0]);
            });
        }

        internal static void RunWithDiagnostics(Action<SPDiagnosticsService> action)
        {
            SPSecurity.RunWithElevatedPrivileges(() =>
            {
                // When no local diagnostics service is available, the action is skipped, so
                // logging never throws for that reason.
                if (SPDiagnosticsService.Local != null)
                {
                    action(SPDiagnosticsService.Local);
                }
            });
        }
    }
}
