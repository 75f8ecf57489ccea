/*
 * A markup extension that gives XAML the ResourceManager of LocalizedStrings.Instance, the same
 * manager the string extensions read from.
 */
using System;
using System.Resources;
using System.Windows.Markup;
using GarraLia.Localization;

namespace GarraLia.Common.Localization
{
    [MarkupExtensionReturnType(typeof (ResourceManager))]
    public class ResourceManagerExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return LocalizedStrings.Instance.ResourceManager;
        }
    }
}
