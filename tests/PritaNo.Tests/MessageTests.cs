using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PritaNoService.Util;
using PritaNoService.Util.Plugins.Messages;
using Xunit;

namespace PritaNo.Tests
{
    public class MessageTests
    {
        [Theory]
        [InlineData("set-settings", "{'responseCurve':2,'brightness':40,'stopOnLock':false}", typeof(SettingsConfig))]
        [InlineData("set-brightness", "{'brightness':40}", typeof(BrightnessMessage))]
        [InlineData("color-preview", "{'color':{'r':1,'g':2,'b':3}}", typeof(ColorPreview))]
        [InlineData("set-devices-profiles", "{'devices':[],'profiles':[]}", typeof(DevicesProfiles))]
        [InlineData("switch-profile", "{'profile':'P','deviceId':'D'}", typeof(SwitchProfileMessage))]
        [InlineData("add-plugin", "{'pluginPath':'a.dll'}", typeof(AddPlugin))]
        [InlineData("remove-plugin", "{'pluginName':'A'}", typeof(RemovePlugin))]
        [InlineData("set-integrations", "{'voicemeeter':{'enabled':true}}", typeof(IntegrationsConfig))]
        [InlineData("input-devices", "{}", typeof(MessageBody))]
        public void BodyArrivesAsTheClassItsHandlerCastsTo(string type, string body, Type expected)
        {
            var message = JsonConvert.DeserializeObject<MessageBase>(("{'type':'" + type + "','requestId':'7','body':" + body + "}").Replace('\'', '"'));

            Assert.Equal(type, message.type);
            Assert.Equal("7", message.requestId);
            Assert.IsType(expected, message.body);
        }

        [Fact]
        public void BodyFieldsAreReadAndMessagesWrittenAsPlainJson()
        {
            var preview = (ColorPreview)JsonConvert.DeserializeObject<MessageBase>("{\"type\":\"color-preview\",\"body\":{\"color\":{\"r\":1,\"g\":2,\"b\":3}}}").body;
            var written = JObject.Parse(new MessageBase("get-settings", "9", new BrightnessMessage(55)).Serialize());

            Assert.Equal(new[] { 1, 2, 3 }, new[] { preview.color.r, preview.color.g, preview.color.b });
            Assert.Equal("get-settings", (string)written["type"]);
            Assert.Equal("9", (string)written["requestId"]);
            Assert.Equal(55f, (float)written["body"]["brightness"]);
        }
    }
}
