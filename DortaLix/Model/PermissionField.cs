/*
 * Per-field permission settings identified by FieldId: selected groups and users, show-all or
 * show-selected flags, and hide or read-only flags; both lists start null.
 */
using System.Collections.Generic;
namespace DortaLix.Model
{
    public class PermissionField
    {
        public string FieldId { get; set; }

        public List<string> SelectedGroup { get; set; }
        public List<string> SelectedUsers { get; set; }
        public bool ShowAll { get; set; }
        public bool ShowSelected { get; set; }

        public bool SecurityTypeHide { get; set; }
        public bool SecurityTypeReadOnly { get; set; }
    }
}
