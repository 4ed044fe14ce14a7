/*
 * Builds a custom ribbon tab from the TabDefinition that a derived page returns, and makes it the
 * page's opening tab. During pre-render it turns the tab, its groups and their controls into a Tab
 * XML element holding nested Groups, Group, Controls and Button elements. Each id extends the id
 * of its parent, and one ribbon command is collected per control. The XML is registered under the
 * ribbon's tabs, and the commands go to the client as getGlobalCommands, which maps each command
 * id to its JavaScript. Add builds every element and drops any attribute whose value is null.
 */
using System;
using System.Linq;
using System.Xml;
using EasyRibbon.Definitions;
using EasyRibbon.Definitions.Controls;
using Microsoft.SharePoint.WebControls;
using Microsoft.Web.CommandUI;

namespace EasyRibbon
{
    /// <summary>
    /// A layouts page that shows the tab of GetTabDefinition on the SharePoint ribbon; a control's
    /// click runs its CommandJavaScript.
    /// </summary>
    public abstract class RibbonLayoutsPage : LayoutsPageBase
    {
        /// <summary>
        /// The tab to show, or null for none.
        /// </summary>
        public abstract TabDefinition GetTabDefinition();

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            TabDefinition tab = GetTabDefinition();
            SPRibbon ribbon = SPRibbon.GetCurrent(this);
            // With no tab, or no ribbon on this request, nothing is added to the ribbon and no
            // commands are registered.
            if (tab == null || ribbon == null)
            {
                return;
            }

            // Ids extend one another with dots. Tab "Edit", group "Main" and control "Save" give
            // Ribbon.Edit, Ribbon.Edit.Main, Ribbon.Edit.Main.Save and the command
            // Ribbon.Edit.Main.Save.Command.
            string tabId = "Ribbon." + tab.Id;
            var document = new XmlDocument();
            XmlElement tabNode = Add(document, document, "Tab", "Id", tabId, "Title", tab.Title, "Description", tab.Description, "Sequence", "110");
            XmlElement groups = Add(document, tabNode, "Groups", "Id", tabId + ".Groups");
            var commands = new System.Collections.Generic.List<IRibbonCommand>();
            int sequence = 10;
            foreach (GroupDefinition group in tab.Groups)
            {
                string groupId = tabId + "." + group.Id;
                // sequence is raised before it is used, so the groups get 20, 30, 40 in list
                // order.
                XmlElement controls = Add(document, Add(document, groups, "Group", "Id", groupId, "Title", group.Title, "Sequence", (sequence += 10).ToString(), "Template", "Ribbon.Templates.Flexible2"),
                    "Controls", "Id", groupId + ".Controls");
                foreach (ControlDefinition control in group.Controls)
                {
                    string command = groupId + "." + control.Id + ".Command";
                    // A control with no image gets null URLs, which Add omits, while its offsets
                    // still come out as "0".
                    ImageDefinition image = control.Image ?? new ImageDefinition();
                    ToolTipDefinition toolTip = control.ToolTip ?? new ToolTipDefinition { Title = control.Title };
                    // The offsets pick the sprite cell. For X=2 and Y=3, the 16-pixel image shifts
                    // -32 left and -48 up, and the 32-pixel image shifts -64 and -96.
                    Add(document, controls, "Button", "Id", groupId + "." + control.Id, "Command", command, "LabelText", control.Title,
                        "Image16by16", image.Url16, "Image16by16Left", (-16 * image.X).ToString(), "Image16by16Top", (-16 * image.Y).ToString(),
                        "Image32by32", image.Url32, "Image32by32Left", (-32 * image.X).ToString(), "Image32by32Top", (-32 * image.Y).ToString(),
                        "ToolTipTitle", toolTip.Title, "ToolTipDescription", toolTip.Description, "TemplateAlias", "o1");
                    var button = control as ButtonDefinition;
                    // A control that is not a ButtonDefinition still gets a command, but with an
                    // empty script.
                    commands.Add(new SPRibbonCommand(command, button == null ? string.Empty : button.CommandJavaScript));
                }
            }

            ribbon.RegisterDataExtension(tabNode, "Ribbon.Tabs._children");
            ribbon.MakeTabAvailable(tabId);
            ribbon.InitialTabId = tabId;
            new SPRibbonScriptManager().RegisterGetCommandsFunction(this, "getGlobalCommands", commands);
        }

        private static XmlElement Add(XmlDocument document, XmlNode parent, string name, params string[] attributes)
        {
            XmlElement element = document.CreateElement(name);
            // The attributes alternate name then value, so the array must have an even length.
            // With an odd length, reading i + 1 at the last name throws.
            for (int i = 0; i < attributes.Length; i += 2)
            {
                if (attributes[i + 1] != null)
                {
                    element.SetAttribute(attributes[i], attributes[i + 1]);
                }
            }
            parent.AppendChild(element);
            return element;
        }
    }
}
