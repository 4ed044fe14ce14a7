/*
 * Groups and users as label/value pairs; the constructor makes both lists empty so a new instance
 * starts with non-null lists.
 */
using System.Collections.Generic;

namespace DortaLix.Model
{
    public class PermissionModel
    {
        public List<TokenData> Groups { get; set; }

        public List<TokenData> Users { get; set; }

        public PermissionModel()
        {
            Groups = new List<TokenData>();
            Users = new List<TokenData>();
        }
    }
}
