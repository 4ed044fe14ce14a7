/*
 * Builds a JSON array of the site collection's groups as label/value pairs, with the group name as
 * label and its numeric ID as value, sorted by name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System.Xml.Xsl;
using DortaLix.Model;
using DortaLix.Enums;
using DortaLix.Properties;
using Microsoft.SharePoint;

namespace DortaLix.Utils
{
    public class UserHelper
    {
        internal static string GetGroupsJson(SPWeb web)
        {
            // A null web yields an empty string, not an empty JSON array.
            string groupsJson = string.Empty;

            if (web != null)
            {
                var listGroups = new List<TokenData>();

                foreach (var group in web.SiteGroups.Cast<SPGroup>())
                {
                    listGroups.Add(new TokenData { label = group.Name, value = group.ID.ToString() });
                }

                groupsJson = JsonConvert.SerializeObject(listGroups.OrderBy(a => a.label));
            }
            return groupsJson;
        }
    }
}
