/*
 * An editable, bindable copy of one JSON property or bare value. The constructor reads a name, a
 * text value, a null flag and a coarse value type from the wrapped token. The UI edits these
 * through change-notifying properties, IsValid checks the edits, and CreateNewToken builds a fresh
 * JProperty or JValue from them. The wrapped token itself is not modified here. For Object and
 * Array types the original content is carried over by deep-cloning the old property value.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
namespace ShowConfig.JsonEditor
{
    public class EditedJToken : INotifyPropertyChanged
    {
        #region 属性

        private string _name;
        private string _value;
        private bool _isNull;
        private ValueType _type;

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        public bool IsNull
        {
            get { return _isNull; }
            set
            {
                if (_isNull != value)
                {
                    _isNull = value;
                    OnPropertyChanged("IsNull");
                }
            }
        }

        public ValueType Type
        {
            get { return _type; }
            set
            {
                if (_type != value)
                {
                    _type = value;
                    OnPropertyChanged("Type");
                    // CanEditValue is derived from Type, so it is raised too; otherwise a bound
                    // editor would keep its old enabled state.
                    OnPropertyChanged("CanEditValue");
                }
            }
        }

        /// <summary>
        /// Set once in the constructor. JProperty and JValue below are casts of it, and at most one
        /// of them is non-null.
        /// </summary>
        public JToken JToken { get; private set; }

        public JProperty JProperty { get { return this.JToken as JProperty; } }

        public JValue JValue { get { return this.JToken as JValue; } }

        public bool IsProperty { get { return this.JProperty != null; } }

        public bool IsValue { get { return this.JValue != null; } }

        /// <summary>
        /// True only for a property whose edited Name differs from the original. IsValid uses it to
        /// decide whether to check the new name against its siblings.
        /// </summary>
        public bool IsNameChanged { get { return this.JProperty != null && this.JProperty.Name != this.Name; } }

        /// <summary>
        /// Objects and arrays have no scalar text to edit; their content is handled by
        /// ParseToValue.
        /// </summary>
        public bool CanEditValue { get { return this.Type != JsonEditor.ValueType.Object && this.Type != ValueType.Array; } }

        /// <summary>
        /// A bare JValue cannot become a container, so it is offered only scalar types, while a
        /// property may also switch to Array or Object. A new list is built on every read.
        /// </summary>
        public IEnumerable<ValueType> ValueTypes
        {
            get
            {
                if (this.IsValue)
                {
                    return new List<ValueType>() 
                        {
                            ValueType.Boolean,
                            ValueType.Number,
                            ValueType.String
                        };
                }
                else
                {
                    return new List<ValueType>()
                        {
                            ValueType.Boolean,
                            ValueType.Number,
                            ValueType.String,
                            ValueType.Array,
                            ValueType.Object
                        };
                }
            }
        }

        #endregion 属性

        #region 事件

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 触发PropertyChanged
        /// </summary>
        /// <param name="propertyName"></param>
        private void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion 事件

        #region 构造函数

        public EditedJToken(JToken jToken)
        {
            this.JToken = jToken;
            if (this.IsProperty)
            {
                this.Name = this.JProperty.Name;
                this.Value = this.JProperty.Value.ToString();//调用value的tostring()
                this.IsNull = this.JProperty.Value.Type == JTokenType.Null;
                this.Type = GetValueType(this.JProperty.Value.Type);
            }
            else if (this.IsValue)
            {
                // A JValue holding null leaves Value null. Otherwise the CLR value's ToString is
                // used, so a Boolean true becomes "True", which bool.TryParse still accepts.
                if (this.JValue.Value != null)
                    this.Value = this.JValue.Value.ToString();

                this.IsNull = this.JValue.Type == JTokenType.Null;
                this.Type = GetValueType(this.JValue.Type);
            }
        }

        #endregion 构造函数

        #region 方法

        /// <summary>
        /// Collapses Newtonsoft token types into the editor's five kinds. Float and Integer both
        /// become Number, and every other type, including Null, Date and Guid, falls to String.
        /// </summary>
        private ValueType GetValueType(JTokenType type)
        {
            switch (type)
            {
                case JTokenType.Float:
                case JTokenType.Integer:
                    return ValueType.Number;

                case JTokenType.Boolean:
                    return ValueType.Boolean;

                case JTokenType.Object:
                    return ValueType.Object;

                case JTokenType.Array:
                    return ValueType.Array;

                default:
                    return ValueType.String;
            }
        }

        /// <summary>
        /// Builds a new token and leaves the wrapped one untouched, so replacing the old token is
        /// left to the caller. Returns null when the wrapped token is neither a property nor a
        /// value. Number and boolean text that IsValid accepts parses in ParseToValue without
        /// throwing.
        /// </summary>
        public JToken CreateNewToken()
        {
            if (this.IsProperty)
            {
                return new JProperty(this.Name,
                    this.ParseToValue(this.Type, this.Value, this.IsNull));
            }
            else if (this.IsValue)
            {
                return new JValue(this.ParseToValue(this.Type, this.Value, this.IsNull));
            }

            return null;
        }

        private object ParseToValue(ValueType type, string text, bool isNull)
        {
            // A set null flag overrides both the type and the text, giving a JSON null.
            if (isNull)
                return null;

            switch (type)
            {
                case ValueType.String:
                    return text;

                case ValueType.Number:
                    long l;
                    // Whole numbers stay integral: "42" becomes long 42, while "4.2", or a number
                    // beyond the long range, goes to double.Parse, which throws on non-numeric
                    // text.
                    return long.TryParse(text, out l) ? (object)l : double.Parse(text);

                case ValueType.Boolean:
                    // bool.Parse accepts "true" or "false" in any letter case and throws on
                    // anything else.
                    return bool.Parse(text);

                case ValueType.Object:
                    // When the original value was already an object, its content is kept as a deep
                    // clone, so the new token shares no nodes with the old one. Switching from
                    // another type starts with an empty object.
                    if (this.IsProperty)
                    {
                        return this.JProperty.Value.Type == JTokenType.Object
                            ? this.JProperty.Value.DeepClone()
                            : new JObject();
                    }
                    return null;

                case ValueType.Array:
                    if (this.IsProperty)
                    {
                        return this.JProperty.Value.Type == JTokenType.Array
                            ? this.JProperty.Value.DeepClone()
                            : new JArray();
                    }
                    return null;

                default:
                    return null;
            }
        }

        /// <summary>
        /// The name and the value are checked separately, then combined by token kind. A token that
        /// is neither a property nor a value is never valid.
        /// </summary>
        public bool IsValid()
        {
            var isValidName = false;
            if (this.IsProperty)
            {
                // The name must be non-empty. A changed name must also be absent from the parent
                // object. An unchanged name skips this lookup, which would otherwise always find
                // the property itself.
                isValidName = (!string.IsNullOrEmpty(this.Name) &&
                    (this.IsNameChanged ? !this.JProperty.Parent.IsExistingProperty(this.Name) : true));
            }

            var isValidValue = false;
            switch (this.Type)
            {
                case ValueType.Number:
                    double db;
                    isValidValue = double.TryParse(this.Value, out db);
                    break;

                case ValueType.String:
                case ValueType.Object:
                case ValueType.Array:
                    isValidValue = true;
                    break;

                case ValueType.Boolean:
                    bool b;
                    isValidValue = bool.TryParse(this.Value, out b);
                    break;
            }

            // With the null flag set, any text is accepted, matching ParseToValue, which ignores
            // the text in that case.
            if (this.IsNull) isValidValue = true;

            if (this.IsProperty)
            {
                return isValidName ? isValidValue : false;
            }
            else if (this.IsValue)
            {
                return isValidValue;
            }
            return false;
        }

        #endregion 方法
    }
}
