/*
 * Chooses a named data template from the container's resources based on the kind of JSON token
 * being shown. Properties are matched by the kind of their value, bare objects and values are
 * matched directly, and anything else gets ErrorTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;

namespace ShowConfig.JsonEditor
{
    /// <summary>
    /// DataTemplateSelector能根据传进来的item类型，动态的改变资源的选择。也就是可以动态的
    /// 选择具体用什么样的资源。 
    /// </summary>
    public class ItemTemplateSelector : DataTemplateSelector 
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            DataTemplate temp = null;

            // Without a FrameworkElement there is nothing to search for resources, so no template
            // is chosen.
            if (item == null || element == null)
                return null;

            //如果类型是Property，根据它的值进行选择
            if (item is JProperty)
            {
                if (((JProperty)item).Value is JArray)
                {
                    // FindResource throws when a key is not found in the element tree or in
                    // application resources, so every key used here must be defined.
                    return element.FindResource("JPropertyWithArrayTemplate") as DataTemplate;
                }
                else if (((JProperty)item).Value is JObject)
                {
                    return element.FindResource("JPropertyWithObjectTemplate") as DataTemplate;
                }
                else if (((JProperty)item).Value is JValue)
                {
                    return element.FindResource("JPropertyWithValueTemplate") as DataTemplate;
                }
            }
            else
            {
                //直接选择对象类型
                if (item is JObject)
                {
                    return element.FindResource("JObjectTemplate") as DataTemplate;
                }
                else if (item is JValue)
                {
                    return element.FindResource("JValueTemplate") as DataTemplate;
                }
            }

            //其他情况使用错误模板
            if (temp == null)
                temp = element.FindResource("ErrorTemplate") as DataTemplate;

            return temp;
        }
    }
}
