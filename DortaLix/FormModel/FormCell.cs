/*
 * Table cell node; its Items set holds child form items, each instance once.
 */
using System.Collections.Generic;

namespace DortaLix.FormModel
{
    public class FormCell : FormItem
    {
        public ICollection<FormItem> Items { get; private set; }

        public FormCell()
        {
            this.Items = new HashSet<FormItem>();
        }
    }
}
