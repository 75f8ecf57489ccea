using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarraLia.RemotingSharedLib.Business.Preferences;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarraLia.ServiceCommon.Business
{
    /// <summary>
    /// Json converter to remove duplicates in <see cref="FileGroup"/> list.
    /// </summary>
    public class RemoveFileGroupDuplicatesConverter : JsonConverter
    {
        /// <summary>
        /// With this custom converter only supports lists of <see cref="FileGroup"/>.
        /// </summary>
        /// <param name="objectType">The target type.</param>
        /// <returns>true if object type is <see cref="IEnumerable{T}"/> of <see cref="FileGroup"/>.</returns>
        public override bool CanConvert(Type objectType)
        {
            return typeof(IEnumerable<FileGroup>).IsAssignableFrom(objectType);
        }

        /// <summary>
        /// Write the list of <see cref="FileGroup"/> without any duplicates.
        /// </summary>
        /// <param name="writer">Json writer.</param>
        /// <param name="value">Json value.</param>
        /// <param name="serializer">Json serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartArray();
            // Groups by Id and keeps the first occurrence in list order, so a later entry with the
            // same Id is dropped when writing.
            foreach (var item in ((IEnumerable<FileGroup>)value).GroupBy(x => x.Id).Select(y => y.FirstOrDefault()))
            {
                serializer.Serialize(writer, item);
            }

            writer.WriteEndArray();
        }

        /// <inheritdoc/>
        public override bool CanRead
        {
            get { return true; }
        }

        /// <summary>
        /// Read the list of <see cref="FileGroup"/> without any duplicates.
        /// </summary>
        /// <param name="reader">Json reader.</param>
        /// <param name="objectType">The target type.</param>
        /// <param name="existingValue">The initial value.</param>
        /// <param name="serializer">Json serializer.</param>
        /// <returns>Json list of <see cref="FileGroup"/>.</returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Only an array is converted; any other token, such as null, returns the existing
            // value unchanged.
            if (reader.TokenType == JsonToken.StartArray)
            {
                var target = JArray.Load(reader).ToObject<IList<FileGroup>>();
                // Duplicates are also removed on read, so an older file that still holds repeated
                // Ids loads with one FileGroup per Id.
                return target.GroupBy(x => x.Id).Select(y => y.FirstOrDefault()).ToList();
            }
            else
            {
                return existingValue;
            }
        }
    }
}
