/*
 * Table row node holding its cells in a Columns set, each instance stored once.
 */
using System.Collections.Generic;

namespace DortaLix.FormModel
{
    public class FormRow : FormItem
    {
        public ICollection<FormCell> Columns { get; set; }

        public FormRow()
        {
            this.Columns = new HashSet<FormCell>();
        }
        
    }
}
