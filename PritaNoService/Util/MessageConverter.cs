using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PritaNoService.Util.Plugins.Messages;

namespace PritaNoService.Util
{
    /// <summary>
    /// Reads a message's type and requestId, then turns its body into the class that the handler
    /// of that type casts to; any other type's body arrives as a plain MessageBody. Messages are
    /// written as plain JSON.
    /// </summary>
    public class MessageConverter : JsonConverter<MessageBase>
    {
        private static readonly Dictionary<string, Type> bodyTypes = new Dictionary<string, Type>
        {
            { "set-settings", typeof(SettingsConfig) },
            { "set-brightness", typeof(BrightnessMessage) },
            { "color-preview", typeof(ColorPreview) },
            { "set-devices-profiles", typeof(DevicesProfiles) },
            { "switch-profile", typeof(SwitchProfileMessage) },
            { "add-plugin", typeof(AddPlugin) },
            { "remove-plugin", typeof(RemovePlugin) },
            { "set-integrations", typeof(IntegrationsConfig) },
        };

        public override bool CanWrite => false;

        public override MessageBase ReadJson(JsonReader reader, Type objectType, MessageBase existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);
            string type = (string)jo["type"];
            JToken body = jo["body"];
            Type bodyType = type != null && bodyTypes.ContainsKey(type) ? bodyTypes[type] : typeof(MessageBody);
            return new MessageBase(type, (string)jo["requestId"], body == null || body.Type == JTokenType.Null ? null : (MessageBody)body.ToObject(bodyType, serializer));
        }

        public override void WriteJson(JsonWriter writer, MessageBase value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
