/*
 * A single tab pane; its Items set holds child form items, each once.
 */
using System.Collections.Generic;

namespace DortaLix.FormModel
{
    public class FormTabPane : FormItem
    {
        public ICollection<FormItem> Items { get; private set; }

        public FormTabPane()
        {
            this.Items = new HashSet<FormItem>();
        }
    }
}
