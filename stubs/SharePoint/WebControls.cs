// Stand-in for SharePoint's web controls: the layouts page base, the ribbon (shown as plain
// buttons), the form field and save button of list forms, and the script block. Called members only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using Microsoft.Web.CommandUI;

namespace Microsoft.Web.CommandUI
{
    public interface IRibbonCommand
    {
        string Id { get; }
        string HandlerScript { get; }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public enum SPControlMode { Invalid = 0, Display = 1, Edit = 2, New = 3 }

    public class SPControl : Control
    {
        /// <summary>
        /// This stub ignores the context argument and always returns the current context's web,
        /// whereas SharePoint returns the web of the context it is given.
        /// </summary>
        public static SPWeb GetContextWeb(HttpContext context) { return SPContext.Current.Web; }
    }

    public class UnsecuredLayoutsPageBase : Page
    {
        public SPWeb Web { get { return SPContext.Current.Web; } }
    }

    public class LayoutsPageBase : UnsecuredLayoutsPageBase
    {
    }

    public class SPRibbonCommand : IRibbonCommand
    {
        public SPRibbonCommand(string id, string handlerScript)
        {
            Id = id;
            HandlerScript = handlerScript;
        }

        public string Id { get; private set; }
        public string HandlerScript { get; private set; }
    }

    /// <summary>Keeps the page's ribbon commands for SPRibbon to render.</summary>
    public class SPRibbonScriptManager
    {
        /// <summary>
        /// functionName is ignored here and no client function is registered; SharePoint emits a
        /// script function of that name that returns the commands to the client ribbon.
        /// </summary>
        public void RegisterGetCommandsFunction(Page page, string functionName, IEnumerable<IRibbonCommand> commands)
        {
            var all = Commands(page);
            foreach (var command in commands)
                all[command.Id] = command.HandlerScript;
        }

        internal static Dictionary<string, string> Commands(Page page)
        {
            var commands = page.Items["SPRibbonCommands"] as Dictionary<string, string>;
            if (commands == null)
                page.Items["SPRibbonCommands"] = commands = new Dictionary<string, string>();
            return commands;
        }
    }

    /// <summary>
    /// The page's ribbon: the tabs registered as data extensions, shown as plain buttons that run
    /// their command's script.
    /// </summary>
    public class SPRibbon : Control
    {
        private readonly List<XmlNode> _extensions = new List<XmlNode>();
        private readonly HashSet<string> _available = new HashSet<string>();

        public static SPRibbon GetCurrent(Page page)
        {
            return page.Items["SPRibbon"] as SPRibbon;
        }

        /// <summary>
        /// Nothing in this stub reads InitialTabId, so it does not choose which tab opens first as
        /// it does in SharePoint.
        /// </summary>
        public string InitialTabId { get; set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.Items["SPRibbon"] = this;
        }

        /// <summary>
        /// The xpath is ignored and the node is kept whole, whereas SharePoint merges the extension
        /// into the ribbon definition at that location.
        /// </summary>
        public void RegisterDataExtension(XmlNode xmlExtensionNode, string xpath)
        {
            _extensions.Add(xmlExtensionNode);
        }

        public void MakeTabAvailable(string tabId)
        {
            _available.Add(tabId);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            var commands = SPRibbonScriptManager.Commands(Page);
            writer.Write("<div id=\"s4-ribbonrow\" class=\"ms-cui-ribbon\">");
            foreach (XmlElement tab in _extensions.OfType<XmlElement>().Where(t => _available.Contains(t.GetAttribute("Id"))))
            {
                writer.Write("<div class=\"ms-cui-tabBody\" id=\"{0}\"><span class=\"ms-cui-tt\">{1}</span>", HttpUtility.HtmlAttributeEncode(tab.GetAttribute("Id")), HttpUtility.HtmlEncode(tab.GetAttribute("Title")));
                foreach (XmlElement group in tab.SelectNodes("Groups/Group"))
                {
                    writer.Write("<span class=\"ms-cui-group\" title=\"{0}\">", HttpUtility.HtmlAttributeEncode(group.GetAttribute("Title")));
                    foreach (XmlElement button in group.SelectNodes("Controls/Button"))
                    {
                        string script;
                        commands.TryGetValue(button.GetAttribute("Command"), out script);
                        writer.Write("<button type=\"button\" class=\"ms-cui-ctl\" id=\"{0}\" title=\"{1}\" onclick=\"{2}\"><img src=\"{3}\" alt=\"\" data-x=\"{4}\" data-y=\"{5}\"/>{6}</button>",
                            HttpUtility.HtmlAttributeEncode(button.GetAttribute("Id")),
                            HttpUtility.HtmlAttributeEncode(button.GetAttribute("ToolTipTitle")),
                            HttpUtility.HtmlAttributeEncode(script ?? ""),
                            HttpUtility.HtmlAttributeEncode(button.GetAttribute("Image16by16")),
                            button.GetAttribute("Image16by16Left"), button.GetAttribute("Image16by16Top"),
                            HttpUtility.HtmlEncode(button.GetAttribute("LabelText")));
                    }
                    writer.Write("</span>");
                }
                writer.Write("</div>");
            }
            writer.Write("</div>");
        }
    }

    /// <summary>A script block: its text is written inside a script element.</summary>
    public class ScriptBlock : Literal
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<script type=\"text/javascript\">");
            writer.Write(Text);
            writer.Write("</script>");
        }
    }

    /// <summary>
    /// A field of the item: a text box holding the item's value, which the page's post data then
    /// replaces as ASP.NET loads it after Init, or the value as text in display mode. An editable
    /// field joins the form context, for SaveButton, and the page's validators: validating writes
    /// its value to the item and fails for an empty required field.
    /// </summary>
    public class FormField : Control, INamingContainer, IValidator
    {
        private TextBox _textBox;

        public string FieldName { get; set; }
        public SPControlMode ControlMode { get; set; }
        public int DisplaySize { get; set; }
        public bool IsValid { get; set; } = true;
        public string ErrorMessage { get; set; }

        public object Value
        {
            get { EnsureChildControls(); return _textBox == null ? ItemValue() : _textBox.Text; }
        }

        private object ItemValue()
        {
            SPListItem item = SPContext.Current.ListItem;
            return item == null ? null : item[FieldName];
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (ControlMode == SPControlMode.Display)
                return;
            SPContext.Current.FormContext.FieldControlCollection.Add(this);
            Page.Validators.Add(this);
        }

        public void Validate()
        {
            string value = Convert.ToString(Value);
            IsValid = !(string.IsNullOrEmpty(value) && SPContext.Current.List.Fields.GetFieldByInternalName(FieldName).Required);
            ErrorMessage = IsValid ? null : "You must specify a value for this required field.";
            SPContext.Current.ListItem[FieldName] = value;
        }

        protected override void CreateChildControls()
        {
            if (ControlMode == SPControlMode.Display)
            {
                Controls.Add(new Literal { Text = HttpUtility.HtmlEncode(Convert.ToString(ItemValue())) });
                return;
            }
            _textBox = new TextBox { ID = "TextField" };
            if (DisplaySize > 0)
                _textBox.Columns = DisplaySize;
            Controls.Add(_textBox);
            _textBox.Text = Convert.ToString(ItemValue());
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (!IsValid)
                writer.Write("<span class=\"ms-formvalidation\">{0}</span>", ErrorMessage);
        }
    }

    /// <summary>The form's save button: its button "diidIOSaveItem" saves the item and redirects.</summary>
    public class SaveButton : Control, INamingContainer
    {
        private string _redirectUrl;

        public SPControlMode ControlMode { get; set; }
        public Guid ListId { get; set; }
        public int ItemId { get; set; }
        public SPContext RenderContext { get; set; }
        public SPContext ItemContext { get; set; }
        public string Text { get; set; }

        /// <summary>Where saving goes: the set URL, else the query's Source, else the site's home page (the stand-in has no list views).</summary>
        public string RedirectUrl
        {
            get
            {
                if (!string.IsNullOrEmpty(_redirectUrl))
                    return _redirectUrl;
                string source = HttpContext.Current.Request.QueryString["Source"];
                return !string.IsNullOrEmpty(source) ? source : SPContext.Current.Web.Url + "/";
            }
            set { _redirectUrl = value; }
        }

        protected override void CreateChildControls()
        {
            var button = new Button { ID = "diidIOSaveItem", Text = string.IsNullOrEmpty(Text) ? "Save" : Text };
            button.Click += (sender, e) =>
            {
                if (SaveItem(ItemContext ?? SPContext.Current, false, string.Empty))
                    Page.Response.Redirect(RedirectUrl);
            };
            Controls.Add(button);
        }

        /// <summary>
        /// saveAsDraft and checkInComment are ignored: this stub always publishes the item with
        /// Update, while SharePoint can save a draft or check in with the comment.
        /// </summary>
        public static bool SaveItem(SPContext itemContext, bool saveAsDraft, string checkInComment)
        {
            SPListItem item = itemContext.ListItem;
            foreach (FormField field in itemContext.FormContext.FieldControlCollection)
                item[field.FieldName] = field.Value;
            item.Update();
            return true;
        }
    }
}
