using System.Collections.Generic;

namespace EasyRibbon.Definitions
{
    /// <summary>
    /// A ribbon tab: its groups of controls, shown on a RibbonLayoutsPage.
    /// </summary>
    public class TabDefinition
    {
        public TabDefinition()
        {
            Groups = new List<GroupDefinition>();
        }

        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public List<GroupDefinition> Groups { get; set; }
    }

    public class GroupDefinition
    {
        public GroupDefinition()
        {
            Controls = new List<ControlDefinition>();
        }

        public string Id { get; set; }
        public string Title { get; set; }
        public List<ControlDefinition> Controls { get; set; }
    }

    public abstract class ControlDefinition
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public ImageDefinition Image { get; set; }
        public ToolTipDefinition ToolTip { get; set; }
    }

    /// <summary>
    /// A cell of the 16x16 and 32x32 sprite images: X is the column, Y the row.
    /// </summary>
    public class ImageDefinition
    {
        public string Url16 { get; set; }
        public string Url32 { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
    }

    public class ToolTipDefinition
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }
}

namespace EasyRibbon.Definitions.Controls
{
    /// <summary>
    /// A button that runs CommandJavaScript when clicked.
    /// </summary>
    public class ButtonDefinition : ControlDefinition
    {
        public string CommandJavaScript { get; set; }
    }
}
