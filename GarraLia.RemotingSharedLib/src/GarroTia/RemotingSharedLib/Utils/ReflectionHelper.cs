/*
 * Assigns a loosely typed value to a property through reflection, converting it first according to
 * the property's type. Booleans, 32- and 64-bit integers, doubles and time spans are parsed from
 * the value's text with fixed fallbacks, enums are matched by name or value, and any other type
 * receives the value unchanged. Null values are rejected up front, and a property without a setter
 * always ends in InvalidOperationException.
 */
using System;
using System.Reflection;
using GarroTia.RemotingSharedLib.Exceptions;

namespace GarroTia.RemotingSharedLib.Utils
{
    public static class ReflectionHelper
    {
        public static void SetPropertyValue(object instance, PropertyInfo property, object value)
        {
            // The null check runs before the property type is examined, and the exception names
            // the value parameter.
            if (value == null)
            {
                throw new PreferencesNullDefaultValueException("value");
            }

            // Type.ToString gives the full type name, so only these exact types hit a case;
            // Nullable<int> shows as "System.Nullable`1[System.Int32]" and goes to default.
            switch (property.PropertyType.ToString()) // faster than many "typeOf" comparisons
            {
                case "System.Boolean":
                    {
                        bool resultBool = true;
                        // Only "0" or "false" in any case, after trimming, give false; anything
                        // else, such as "no" or "", gives true.
                        if (value.ToString().Trim() == "0" || value.ToString().Trim().ToLower() == "false")
                        {
                            resultBool = false;
                        }
                        // Conversion happens before the setter check, so a readonly property
                        // throws here after its value was already converted.
                        if (property.CanWrite)
                        {
                            property.SetValue(instance, resultBool, new object[] {});
                        }
                        else
                        {
                            throw new InvalidOperationException(property.Name + " is readonly. Could not set value.");
                        }
                        break;
                    }
                case "System.Int32":
                    {
                        int resultInt;
                        // Unparsable text stores -1 instead of failing, e.g. "abc" and "1.5" both
                        // give -1.
                        if (!(int.TryParse(value.ToString(), out resultInt))) resultInt = -1;
                        if (property.CanWrite)
                        {
                            property.SetValue(instance, resultInt, new object[] {});
                        }
                        else
                        {
                            throw new InvalidOperationException(property.Name + " is readonly. Could not set value.");
                        }
                        break;
                    }
                case "System.Int64":
                    {
                        long resultLong;
                        if (!(long.TryParse(value.ToString(), out resultLong))) resultLong = -1;
                        if (property.CanWrite)
                        {
                            property.SetValue(instance, resultLong, new object[] {});
                        }
                        else
                        {
                            throw new InvalidOperationException(property.Name + " is readonly. Could not set value.");
                        }
                        break;
                    }
                case "System.Double":
                    {
                        double resultDouble;
                        // Parsing uses the current culture, so the accepted decimal separator
                        // depends on the machine's settings.
                        if (!(double.TryParse(value.ToString(), out resultDouble))) resultDouble = -1;
                        if (property.CanWrite)
                        {
                            property.SetValue(instance, resultDouble, new object[] {});
                        }
                        else
                        {
                            throw new InvalidOperationException(property.Name + " is readonly. Could not set value.");
                        }
                        break;
                    }
                case "System.TimeSpan":
                    {
                        TimeSpan resultTimeSpan;
                        // Unparsable text gives TimeSpan.Zero; "01:30:00" parses as ninety
                        // minutes.
                        if (!(System.TimeSpan.TryParse(value.ToString(), out resultTimeSpan)))
                            resultTimeSpan = System.TimeSpan.Zero;
                        if (property.CanWrite)
                        {
                            property.SetValue(instance, resultTimeSpan, null);
                        }
                        else
                        {
                            throw new InvalidOperationException(property.Name + " is readonly. Could not set value.");
                        }
                        break;
                    }
                default:
                    {
                        // Enum.IsDefined accepts a member name, matched case-sensitively, or a
                        // value of the enum's underlying type; a defined value is then parsed from
                        // its text, otherwise the first entry of Enum.GetValues is stored, e.g. an
                        // unknown name such as "Purple".
                        if (property.PropertyType.IsEnum)
                        {
                            object resultObject = Enum.IsDefined(property.PropertyType, value)
                                                      ?
                                                          Enum.Parse(property.PropertyType, value.ToString(), true)
                                                      : Enum.GetValues(property.PropertyType).GetValue(0);

                            if (property.CanWrite)
                            {
                                property.SetValue(instance, resultObject, null);
                            }
                            else
                            {
                                throw new InvalidOperationException(property.Name + " is readonly. Could not set value.");
                            }
                        }
                        else
                        {
                            //Exemple: Useful for parsing a string to an enum
                            if (property.CanWrite)
                            {
                                if (property.PropertyType.IsEnum)
                                    value = Enum.Parse(property.PropertyType, value.ToString());
                                // Any other type receives the value unchanged, so it must already
                                // be assignable to the property; reflection throws
                                // ArgumentException otherwise.
                                property.SetValue(instance, value, new object[] {});
                            }
                            else
                            {
                                throw new InvalidOperationException(property.Name + " is readonly. Could not set value.");
                            }
                        }
                        break;
                    }
            }
        }
    }
}
