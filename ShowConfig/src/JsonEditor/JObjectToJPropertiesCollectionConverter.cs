/*
 * A binding converter that turns a JSON object or array into the list of its children of one kind,
 * chosen by the converter parameter: VALUES, OBJECTS or ARRAYS, matched without regard to case.
 * The input may be the container itself, a property holding it, or a TreeViewItem whose header is
 * it. The object lookup runs first, and the array lookup runs only if the object lookup gives
 * null. A missing parameter, an unknown keyword or any other input yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;

namespace ShowConfig.JsonEditor
{
    /// <summary>
    /// 自定义数据转换器：按参数选择值、对象或数组作为列表
    /// </summary>
    public class JObjectToJPropertiesCollectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            IEnumerable<JToken> props = null;

            if (parameter != null)
            {
                // A non-null result, even an empty one, means the input was an object and the
                // keyword was known, so the array lookup is skipped.
                props = GetPropertyColFromJObject(value, parameter);

                if (props == null)
                    props = GetPropertyColFromJArray(value, parameter);
            }
            return props;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 从JSON对象（JObject）中获取属性的集合
        /// </summary>
        private IEnumerable<JProperty> GetPropertyColFromJObject(object value, object parameter)
        {
            JProperty jp = null;
            JObject jo = null;
            IEnumerable<JProperty> props = null;

            jo = value as JObject;

            if (jo == null)
            {
                //JSON属性（JProperty）的值可能会是JSON对象（JObject）
                jp = value as JProperty;
                if (jp != null)
                    jo = jp.Value as JObject;
                else if (value is TreeViewItem)
                    jo = ((TreeViewItem)value).Header as JObject;
            }

            if (jo != null)
            {
                // The keyword is upper-cased, so "objects" and "Objects" both match OBJECTS; any
                // other text leaves props null.
                switch (parameter.ToString().ToUpper())
                {
                    case "VALUES":
                        // These queries are deferred. They read jo.Properties() each time the
                        // result is enumerated, so later edits to the object show up when the
                        // result is enumerated again. Each list is ordered by property name.
                        props = from t in jo.Properties()
                                where t.Value is JValue
                                orderby t.Name
                                select t;
                        break;

                    case "OBJECTS":
                        props = from t in jo.Properties()
                                where t.Value is JObject
                                orderby t.Name
                                select t;
                        break;

                    case "ARRAYS":
                        props = from t in jo.Properties()
                                where t.Value is JArray
                                orderby t.Name
                                select t;
                        break;
                }
            }

            return props;
        }

        /// <summary>
        /// 从JSON数组（JArray）中获取属性的集合
        /// </summary>
        private IEnumerable<JToken> GetPropertyColFromJArray(object value, object parameter)
        {
            JProperty jp = null;
            JArray ja = null;
            IEnumerable<JToken> props = null;

            ja = value as JArray;

            if (ja == null)
            {
                //JSON属性（JProperty）的值可能会是JSON数组（JArray）
                jp = value as JProperty;
                if (jp != null)
                    ja = jp.Value as JArray;
                else if (value is TreeViewItem)
                    ja = ((TreeViewItem)value).Header as JArray;
            }

            if (ja != null)
            {
                switch (parameter.ToString().ToUpper())
                {
                    case "VALUES":
                        // Values are ordered first by token type and then by their underlying
                        // value within a type. For example, [3,"b",1,"a"] gives 1, 3, "a", "b",
                        // because Integer comes before String in JTokenType.
                        props = from p in ja.OfType<JValue>()
                                orderby p.Type, p.Value
                                select p;
                        break;

                    case "OBJECTS":
                        // Objects and nested arrays keep their original array order.
                        props = from p in ja.OfType<JObject>()
                                select p;
                        break;

                    case "ARRAYS":
                        props = from p in ja.OfType<JArray>()
                                select p;
                        break;
                }
            }

            return props;
        }
    }
}
