/*
 * Tab container node whose Tabs set holds its panes, each instance once.
 */
using System.Collections.Generic;

namespace DortaLix.FormModel
{
    public class FormTab : FormItem
    {
        public ICollection<FormTabPane> Tabs { get; set; }

        public FormTab()
        {
            this.Tabs = new HashSet<FormTabPane>();
        }
    }
}
