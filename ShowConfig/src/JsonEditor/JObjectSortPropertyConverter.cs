/*
 * A one-way binding converter that reorders a JObject's properties by name in place and returns
 * the same object. Because the object itself changes, every other view of it also sees the new
 * order. Input that is not a JObject passes through untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using Newtonsoft.Json.Linq;

namespace ShowConfig.JsonEditor
{
    /// <summary>
    /// 自定义数据绑定时使用的数据转换器：对JObject进行排序
    /// </summary>
    public class JObjectSortPropertyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //复制一份副本，准备在副本中进行排序
            List<JProperty> props = null;
            JObject jo = value as JObject;
            if (jo != null)
            {
                props = new List<JProperty>();
                // ToList takes a snapshot before any removal, because removing properties while
                // reading Properties() would change the sequence being enumerated.
                jo.Properties().ToList().ForEach(p =>
                {
                    p.Remove();
                    props.Add(p);
                });

                // Properties are sorted with the default string comparer and re-added in that
                // order.
                props.OrderBy(p => p.Name).ToList().ForEach(p => jo.Add(p));
            }
            return value;   
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
