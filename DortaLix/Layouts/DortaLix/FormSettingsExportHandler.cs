/*
 * HTTP handler that turns posted form settings into a downloadable file. It URL-decodes the
 * Settings and NameFile form fields, deserializes the settings, then re-serializes them through
 * GetJson and compresses the result. The compressed text is written as a .txt attachment, the same
 * format the Builder page's import path decompresses.
 */
using System;
using System.Linq;
using System.Web;

using Newtonsoft.Json;
using DortaLix.Model;
using DortaLix.Utils;

namespace DortaLix.Layouts.DortaLix
{
    public class FormSettingsExportHandler : IHttpHandler
    {

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            var settings = Uri.UnescapeDataString(context.Request.Form["Settings"]);
            var nameFile = Uri.UnescapeDataString(context.Request.Form["NameFile"]);

            var formSettings = JsonConvert.DeserializeObject<FormSettings>(settings);
            if (formSettings != null)
            {
                string exportString = StringCompressor.CompressString(formSettings.GetJson());
                context.Response.ContentType = "application/octet-stream";
                context.Response.AddHeader("content-disposition", "attachment;filename=\"" + ToHeaderFileName(nameFile) + ".txt\"");
                context.Response.Write(exportString);
            }
            // The response is ended even when the settings deserialize to null, which leaves the
            // response with no body.
            context.Response.End();
        }

        /// <summary>
        /// Removes control characters, double quotes and backslashes so the name cannot break the
        /// quoted filename value. For example, a"b\c becomes abc.
        /// </summary>
        private static string ToHeaderFileName(string name)
        {
            return new string(name.Where(c => !char.IsControl(c) && c != '"' && c != '\\').ToArray());
        }
    }
}
