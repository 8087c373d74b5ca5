/*
 * Turns one JSON object into the matching Item subclass. It reads the object whole, checks its
 * ObjectType text to pick Folder, Document, Project or DocumentStatus, and then fills that
 * instance by property name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;

namespace Plugin.JSONobjects {
    class ItemDeserializer : CustomCreationConverter<Item> {
        public override Item Create(Type objectType) {
            // Create is never reached on the read path, because ReadJson builds the instance
            // itself.
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            JObject jsonObject = JObject.Load(reader);
            // The match is case-sensitive. A missing ObjectType yields null, which falls to the
            // default branch and throws, as "folder" in lower case would.
            String type = (String)jsonObject["ObjectType"];
            Item target;

            switch (type) {
                case "FOLDER": target = new Folder(); break;
                case "DOCUMENT": target = new Document(); break;
                case "PROJECT": target = new Project(); break;
                case "DOCUMENTSTATUS": target = new DocumentStatus(); break;
                default: throw new NotSupportedException();
            }

            // Populate reads the buffered object again through a fresh reader, so the base fields,
            // ObjectType included, are filled along with the subclass fields.
            serializer.Populate(jsonObject.CreateReader(), target);
            return target;
        }

        /// <summary>
        /// Serializing through this converter writes nothing for the value.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
        }
    }
}
