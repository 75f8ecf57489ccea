/*
 * Small helpers over Newtonsoft tokens for the JSON editor: a duplicate-name check on an object,
 * the chain of tokens from the root down to an item, and a case-insensitive substring test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ShowConfig.JsonEditor
{
    public static class ExtensionMethods
    {
        public static bool IsExistingProperty(this JToken targetJToken, JToken newJToken)
        {
            return newJToken.Type == JTokenType.Property
                && targetJToken.IsExistingProperty(((JProperty)newJToken).Name);
        }

        public static bool IsExistingProperty(this JToken targetJToken, string name)
        {
            // Returns false for a null target, an empty name, or a target that is not an object.
            // An object is read through its dictionary view to compare keys.
            return (targetJToken != null
                && !string.IsNullOrEmpty(name)
                && targetJToken.Type == JTokenType.Object
                && ((IDictionary<string, JToken>)targetJToken).Any(pair => pair.Key == name));
        }

        public static IEnumerable<JToken> GetJTokenAncestors(this JToken item)
        {
            var jtList = new List<JToken>();
            JToken jToken = item;

            while (jToken != null)
            {
                jtList.Add(jToken);
                jToken = jToken.Parent;
                // When the parent is itself the value of a property, the walk jumps to that
                // property instead. For {"a":{"b":1}}, starting at property b gives root, a, b.
                if (jToken != null && jToken.Parent != null && jToken.Parent.Type == JTokenType.Property)
                    jToken = jToken.Parent;
            }
            jtList.Reverse();
            return jtList;
        }

        public static bool LowerCaseContains(this string source, string text)
        {
            return source.ToLowerInvariant().Contains(text.ToLowerInvariant());
        }
    }
}
