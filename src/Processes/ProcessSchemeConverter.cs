/*
 * Lets Json.NET deserialize any value typed as AbstractBlock into its concrete type. ReadJson
 * reads the object's Type property, lower-cases it, gets a fresh block of that type from
 * BlocksHelper and populates it from the same JSON. An object without a Type property throws, and
 * writing a block through this converter always throws NotSupportedException.
 */
using Master.Models;
using Master.Processes.Implementation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Master.Processes
{
    public class ProcessSchemeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(AbstractBlock).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);
            string blockType = jo["Type"].ToString().ToLower();
            AbstractBlock newBlock = BlocksHelper.GetNewBlockByBlockType(blockType);
            serializer.Populate(jo.CreateReader(), newBlock);
            return newBlock;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
