/*
 * Turns property-list XML into .NET values: the root's first child element must be a dict, which
 * is returned as a Dictionary<string, object>. Parse recurses by element name, so dicts map each
 * key to the element right after it, arrays become lists, integer, real and date use the invariant
 * culture, data is Base64-decoded and any unlisted element, such as string, yields its text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace soldaRo.Helpers
{
    public static class PlistHelper
    {
        public static Dictionary<string, object> ParsePlist(string xml)
        {
            return (Dictionary<string, object>)Parse(XDocument.Parse(xml).Root.Elements().First());
        }

        private static object Parse(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "dict": return element.Elements("key").ToDictionary(x => x.Value, x => Parse(x.ElementsAfterSelf().First()));
                case "array": return element.Elements().Select(Parse).ToList();
                case "integer": return int.Parse(element.Value, CultureInfo.InvariantCulture);
                case "real": return double.Parse(element.Value, CultureInfo.InvariantCulture);
                case "true": return true;
                case "false": return false;
                case "date": return DateTime.Parse(element.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                case "data": return Convert.FromBase64String(element.Value);
                default: return element.Value;
            }
        }
    }
}
