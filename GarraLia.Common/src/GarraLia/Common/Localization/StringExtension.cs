/*
 * A markup extension that looks up a resource string once, when the XAML is loaded, and applies
 * optional case flags. Unlike DynStringExtension, it does not follow later language changes. The
 * key comes from the constructor argument or the ResourceKey setter. Transform is shared with
 * DynStringExtension's TranslationData.
 */
using System;
using System.Windows.Markup;
using GarraLia.Localization;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.Common.Localization
{
    [MarkupExtensionReturnType(typeof (string))]
    public class StringExtension : MarkupExtension
    {
        public StringExtension()
        {
        }

        public StringExtension(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        /// <summary>
        /// ConstructorArgument ties this property to the constructor parameter, so both the
        /// positional and the named form set the same key in XAML.
        /// </summary>
        [ConstructorArgument("resourceKey")]
        public string ResourceKey { get; set; }

        public bool UpperCase { get; set; }

        public bool LowerCase { get; set; }

        public bool Capitalize { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(ResourceKey))
                return "[ResourceKeyNotSet]"; // do NOT use Strings to avoid recursion!

            string value = LocalizedStrings.Instance.ResourceManager.GetString(ResourceKey);
            if (value != null)
                return Transform(value, UpperCase, LowerCase, Capitalize);

            // A missing translation shows as the key in brackets, e.g. "[OkButton]", so it stands
            // out in the UI.
            return string.Format("[{0}]", Transform(ResourceKey, UpperCase, LowerCase, Capitalize));
        }

        /// <summary>
        /// avoids recursion, do not use Strings
        /// </summary>
        internal static string Transform(string s, bool upperCase, bool lowerCase, bool capitalize)
        {
            // The flags are applied in order: upper, then lower, then Capitalize. If UpperCase and
            // LowerCase are both set, the result is lowercase, and Capitalize then works on that
            // result.
            if (upperCase)
                s = s.ToUpper();

            if (lowerCase)
                s = s.ToLower();

            if (capitalize)
                s = s.Capitalize();

            return s;
        }
    }
}
