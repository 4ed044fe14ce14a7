using System;
using System.Text;
using System.Collections.Generic;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// Template token expansion and HTML region helpers.
	/// </summary>
	internal sealed class TemplateFormatter
	{
		private TemplateFormatter() { }

        /// <summary>
        /// Replaces tokenized strings of text with passed in list values. Tokens are values enclosed
        /// in {} brackets. Doubled brackets {{ and }} are reduced to a single bracket and
        /// are not expanded.
        /// </summary>
        /// <param name="Text">String containing tokens</param>
        /// <param name="TokenNames">The names of the tokens</param>
        /// <param name="ReplacementValues">The value token to be replaced with</param>
        /// <returns></returns>
        public static string FormatTemplate(string Text, string[] TokenNames, string[] ReplacementValues)
        {
            if (Text == null) return null;

            // Text containing an underscore is first passed through LocalizerHelper.Localize as a
            // whole before tokens are expanded.
            if ( Text.IndexOf('_') > -1 )
                Text = LocalizerHelper.Localize(Text, new object[0]);

            // substitute actions            
            StringBuilder sb = new StringBuilder(Text);

            string sNew = sb.ToString();
            int lnToken = sNew.IndexOf('{');
            while(lnToken > -1)
            {
                // Check for { { and replace
                if (lnToken < sNew.Length - 1 && sNew[lnToken+1] == '{')
                {
                    sb.Remove(lnToken,1);
                    sNew = sb.ToString();
                    lnToken = sNew.IndexOf('{',lnToken+1);
                    continue;
                }

                int lnTokenEnd = sNew.IndexOf('}',lnToken);

                // Check for }}
                while(lnTokenEnd != -1 && lnTokenEnd < sNew.Length - 1 && sNew[lnTokenEnd+1] == '}')
                {
                    sb.Remove(lnTokenEnd,1);
                    sNew = sb.ToString();
                    lnTokenEnd = sNew.IndexOf('}', lnTokenEnd);
                }

                if (lnTokenEnd == -1)
                    break;

                // An empty "{}" is left alone. Name matching ignores case, and the first matching
                // entry in TokenNames wins.
                if (lnTokenEnd > lnToken+1)
                {
                    string lcName = "";
                    bool foundName = false;
                    
                    // Look up the token name
                    if (TokenNames != null && TokenNames.Length > 0)
                    {                        
                        for(int lnX = 0; lnX < TokenNames.Length; lnX++)
                        {
                            if (TokenNames[lnX] != null &&
                                TokenNames[lnX].Length == lnTokenEnd - lnToken - 1 &&
                                string.Compare( sNew, lnToken+1,TokenNames[lnX], 0, lnTokenEnd - lnToken - 1, true) == 0)
                            {
                                foundName = true;
                                // ReplacementValues must be at least as long as TokenNames, or
                                // this indexing throws. A null value, or one equal to its own
                                // name, is localized when the name starts with "UI_". If it is
                                // still null, the token becomes empty.
                                lcName= ReplacementValues[lnX];
                                if (lcName == null || lcName == TokenNames[lnX])
                                {
                                    if (TokenNames[lnX].StartsWith("UI_"))
                                        lcName = LocalizerHelper.Localize(TokenNames[lnX], new object[0]);
                                }
                                if (lcName != null)
                                    break;
                                
                                // known name return empty
                                lcName = "";
                                break;
                            }
                        }
                    }

                    // we found a token, replace it, otherwise just skip
                    if ( foundName )
                    {
                        sb.Remove(lnToken,lnTokenEnd - lnToken +1);
                        sb.Insert(lnToken,lcName);
                        // Scanning continues after the inserted text, so braces inside a
                        // replacement value are never expanded.
                        lnTokenEnd = lnToken + lcName.Length;
                        sNew = sb.ToString();
                    }
                    else                        
                        lnTokenEnd = lnToken + 1; // skip this one                        
                }
                
                // look farther down the string
                if (lnTokenEnd >= sNew.Length)
                    break;

                lnToken = sNew.IndexOf('{',lnTokenEnd);                
            }

            return sNew;
        }

        public static string RemoveSection(string Html, string RegionName)
        {
            if (Html == null || RegionName == null) return Html;

            int lnTag = Html.IndexOf(string.Format("<!-- {0} START -->",RegionName));
            if (lnTag == -1) return Html;

            string lcTag2 = string.Format("<!-- {0} END -->",RegionName);
            // The END marker is searched for only after the START marker. If it is missing,
            // everything from START to the end of the text is removed.
            int lnTag2 = Html.IndexOf(lcTag2,lnTag);
            if (lnTag2 == -1)            
                return Html.Substring(0,lnTag);                            
            
            // The +1 also drops the character right after the END marker, usually a line break.
            // The value is clamped so a marker at the very end does not overrun the text.
            int lnRest = lnTag2+lcTag2.Length+1;
            if (lnRest > Html.Length)
                lnRest = Html.Length;
            return Html.Substring(0,lnTag) + Html.Substring(lnRest);
        }

        /// <summary>
        /// Use to generate a unique '__TemplateInstanceId' within a RequestContext
        /// object that can be used to generate unique
        /// ids for a specific page.
        /// </summary>
        /// <param name="Context"></param>
        /// <returns></returns>
        public static string NextTemplateInstanceId(RequestContext Context)
        {
            if (Context is null)
                throw new ArgumentNullException("context");

            // create a TemplateID stored in the context to control IDs
            object value = Context.Items["__TemplateInstanceId"];
            int id;
            if (value is null)
            {            				
                value = 2;
                id = 1;
            }
            else
            {
                // Assumes whatever is stored under this key is a boxed int. Any other value makes
                // this cast throw.
                id = (int) value;
                value = id + 1;
            }
            Context.Items["__TemplateInstanceId"] = value;
            return id.ToString();
        }
    }
}
