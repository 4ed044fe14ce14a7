/*
 * Form settings held in public fields; a new instance starts with empty js and css, both flags
 * false and lineSpacing the string "10".
 */
using System;

namespace DortaLix.Model
{
    public class FormSettingsV0 
    {
        public string js;
        public string css;
        public bool hide_ribbon;
        public bool show_toolbar;
        public string lineSpacing;

        public FormSettingsV0()
        {
            js = String.Empty;
            css = String.Empty;
            hide_ribbon = false;
            show_toolbar = false;
            lineSpacing = "10";
        }


    }
}
