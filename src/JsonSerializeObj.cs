/*
 * Gives classes custom serialization by turning each instance property and field, public or not,
 * into a JSON string stored under that member's name. GetObjectData writes these strings. The
 * (SerializationInfo, StreamingContext) constructor reads them back by the same names, using the
 * same shared JsonSetting. Both sides must therefore list the same members. The nested resolver
 * makes Json.NET also include non-public members of the values being converted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Reflection;

namespace GarsaLio
{
    public class JsonSerializeObj : ISerializable
    {
        /// <summary>
        /// Used in both directions. Nulls inside nested objects are left out of the JSON, and every
        /// instance property and field of a nested value is written, not only the public ones.
        /// </summary>
        internal static JsonSerializerSettings JsonSetting = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new AllContractResolver()
        };

        private class AllContractResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                // Properties and fields are both taken, so an auto-property appears under its own
                // name and again under its backing field.
                var props = type.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Select(p => CreateMemberProperty(p, memberSerialization))
                    .Union(type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Select(p => CreateMemberProperty(p, memberSerialization)));
                return props.ToList();
            }

            private JsonProperty CreateMemberProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                return base.CreateProperty(member, memberSerialization);
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public JsonSerializeObj() { }

        public JsonSerializeObj(SerializationInfo info, StreamingContext context)
        {
            if (info == null) return;

            Type t = this.GetType();

            // A member name absent from info makes this loop throw. A property without a setter
            // is skipped; an auto-property's value comes back through its backing field.
            foreach (PropertyInfo field in t.GetProperties(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public))
            {
                if (!field.CanWrite) continue;
                field.SetValue(this, JsonConvert.DeserializeObject(info.GetString(field.Name), field.PropertyType, JsonSetting), null);
            }
            foreach (FieldInfo field in t.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public))
            {
                field.SetValue(this, JsonConvert.DeserializeObject(info.GetString(field.Name), field.FieldType, JsonSetting));
            }
        }

        /// <summary>
        /// The runtime type is used, so a subclass's members are written too. A property and a
        /// field that share a name would make AddValue throw on the duplicate key. Read-only
        /// properties are written here even though the constructor skips them.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            Type t = this.GetType();

            foreach (PropertyInfo field in t.GetProperties(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public))
            {
                info.AddValue(field.Name, JsonConvert.SerializeObject(field.GetValue(this, null), JsonSetting));
            }
            foreach (FieldInfo field in t.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public))
            {
                info.AddValue(field.Name, JsonConvert.SerializeObject(field.GetValue(this), JsonSetting));
            }
        }
    }
}
