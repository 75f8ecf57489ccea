/*
 * A XAML markup extension that returns a localized string and keeps it current when the language
 * changes. For a dependency property target it returns a binding to a TranslationData's Value, so
 * each LanguageChanged event raises PropertyChanged and the binding reads the resource string
 * again. For any other target it returns the current string once, with no updates. TranslationData
 * subscribes to the static LanguageHelper.LanguageChanged event when it is built and unsubscribes
 * only in Dispose.
 */
using System;
using System.ComponentModel;
using System.Resources;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.Localization;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.Common.Localization
{
    [MarkupExtensionReturnType(typeof (string))]
    public class DynStringExtension : StringExtension
    {
        public DynStringExtension()
        {
        }

        public DynStringExtension(string resourceKey)
            : base(resourceKey)
        {
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // GetService yields null when no target service is offered, and the cast yields null
            // for any other type, so targeter can be null here.
            var targeter = serviceProvider.GetService(typeof (IProvideValueTarget)) as IProvideValueTarget;

            var value = new TranslationData(ResourceKey, UpperCase, LowerCase, Capitalize);

            // A Binding can only be set on a dependency property, so plain CLR property targets
            // get a fixed string instead.
            if (targeter != null && targeter.TargetProperty is DependencyProperty)
                return new Binding("Value") { Source = value }.ProvideValue(serviceProvider);

            return value.Value;
        }

        public sealed class TranslationData : INotifyPropertyChanged, IDisposable
        {
            public event PropertyChangedEventHandler PropertyChanged;

            private readonly string _key;
            private readonly bool _upperCase;
            private readonly bool _lowerCase;
            private readonly bool _capitalize;

            public TranslationData(string key, bool upperCase = false, bool lowerCase = false, bool capitalize = false)
            {
                _key = key;

                _upperCase = upperCase;
                _lowerCase = lowerCase;
                _capitalize = capitalize;

                // The static event keeps a reference to this instance, so it stays alive and keeps
                // receiving notifications until Dispose is called.
                LanguageHelper.LanguageChanged += LanguageChanged;
            }

            private void LanguageChanged(object sender, EventArgs e)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Value"));
            }

            /// <summary>
            /// Follows the same lookup rules as StringExtension.ProvideValue, but runs again on
            /// every read, so a binding picks up the current language.
            /// </summary>
            public object Value
            {
                get
                {
                    if (string.IsNullOrEmpty(_key))
                        return "[ResourceKeyNotSet]"; // do NOT use Strings to avoid recursion!

                    string value = LocalizedStrings.Instance.ResourceManager.GetString(_key);
                    if (value != null)
                        return Transform(value, _upperCase, _lowerCase, _capitalize);

                    // An unknown key is shown in brackets with the same case flags applied, e.g.
                    // key "save" with UpperCase gives "[SAVE]".
                    return string.Format("[{0}]", Transform(_key, _upperCase, _lowerCase, _capitalize));
                }
            }

            public void Dispose()
            {
                LanguageHelper.LanguageChanged -= LanguageChanged;
            }
        }
    }
}
