/*
 * Table node whose Rows set holds its rows; Rows itself cannot be reassigned.
 */
using System.Collections.Generic;

namespace DortaLix.FormModel
{
    public class FormTable : FormItem
    {
        public ICollection<FormRow> Rows { get; private set; }

        public FormTable()
        {
            this.Rows = new HashSet<FormRow>();
        }
    }
}
