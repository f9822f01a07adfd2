/*
 * Defines a colour input and a Json.NET converter that reads it. If the serializer already holds
 * an instance, the converter updates only that instance's colour in place and returns it.
 * Otherwise it builds a new object from the loaded JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;

namespace PritaNoPlugin.Inputs
{
    public class PritaNoColorInput : IPritaNoInput
    {
        public string InputType
        {
            get
            {
                return "Color";
            }
        }
        public string Name { get; set; }

        /// <summary>
        /// Starts as black (0, 0, 0) until code or JSON sets it.
        /// </summary>
        public Color color = new Color(0, 0, 0);

        public bool IsVisible { get; set; } = true;

        public PritaNoColorInput(string name)
        {
            Name = name;
        }
    }

    public class PritaNoColorInputConverter : JsonConverter<PritaNoColorInput>
    {
        public override PritaNoColorInput ReadJson(JsonReader reader, Type objectType, PritaNoColorInput existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);
            // Only color is copied, so Name and IsVisible keep the existing instance's values. For
            // example, {"color":{"r":255,"g":0,"b":0}} turns the existing input red. The JSON must
            // contain a color key.
            if(hasExistingValue)
            {
                existingValue.color = jo["color"].ToObject<Color>();
                return existingValue;
            }

            // With no instance to update, the loaded object is serialized back to text and
            // deserialized into a new input.
            return JsonConvert.DeserializeObject<PritaNoColorInput>(JsonConvert.SerializeObject(jo));
        }

        public override void WriteJson(JsonWriter writer, PritaNoColorInput value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
