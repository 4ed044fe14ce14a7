/*
 * Holds every saved form settings entry and converts the collection to and from JSON with
 * Newtonsoft.Json. Reading accepts either this shape or the older single-form SaveData shape,
 * which becomes a one-entry list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DortaLix.Model {
    public class SaveDataForms {
        public List<FormSettings> Settings { get; set; }

        /// <summary>
        /// Each access returns a new settings object. Ignore skips any property that would loop
        /// back to an object already being serialized, instead of throwing.
        /// </summary>
        public static JsonSerializerSettings JsonSettings {
            get {
                return new JsonSerializerSettings() {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                };
            }
        }

        public SaveDataForms() {
            this.Settings = new List<FormSettings>();
        }

        public SaveDataForms(string data) {
            try {
                var options = JsonConvert.DeserializeObject<SaveDataForms>(data, JsonSettings);
                this.Settings = options.Settings;
            }
            catch {
                // Any failure with the current format falls back to the legacy shape, including a
                // null result that makes options.Settings throw. If the legacy parse also fails,
                // the exception leaves the constructor.
                var oldData = JsonConvert.DeserializeObject<SaveData>(data);
                var oldForm = new FormSettings() {
                    JSONForm = oldData.JSONForm,
                    Css = oldData.Settings.css,
                    Js = oldData.Settings.js,
                    HideRibbon = oldData.Settings.hide_ribbon,
                    LineSpacing = oldData.Settings.lineSpacing,
                };
                // The migrated entry keeps the constructor's Title "Default".
                this.Settings = new List<FormSettings>() { oldForm };
            }
        }

        public string GetJson() {
            return JsonConvert.SerializeObject(this, Formatting.None, JsonSettings);
        }
    }
}
