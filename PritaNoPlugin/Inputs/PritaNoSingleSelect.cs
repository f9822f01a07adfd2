/*
 * Defines a single-choice input and a Json.NET converter that reads it. The input keeps a list of
 * options and the currently selected one. When the serializer passes an existing instance, the
 * converter refreshes only the selection, so the option list stays as the code built it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace PritaNoPlugin.Inputs
{
    public class PritaNoSingleSelect : IPritaNoInput
    {
        public IList<string> Options { get; set; }
        /// <summary>
        /// Neither this property nor the converter checks the value against Options.
        /// </summary>
        public string SelectedOption { get; set; }
        public string InputType
        {
            get
            {
                return "SingleSelect";
            }
        }
        public string Name { get; set; }
        public bool IsVisible { get; set; } = true;

        public PritaNoSingleSelect(string name, IList<string> options, string selectedOption)
        {
            Name = name;
            Options = options;
            SelectedOption = selectedOption;
        }
    }

    public class PritaNoSingleSelectConverter : JsonConverter<PritaNoSingleSelect>
    {
        public override PritaNoSingleSelect ReadJson(JsonReader reader, Type objectType, PritaNoSingleSelect existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);
            // A missing SelectedOption key casts to null, which clears the selection.
            if (hasExistingValue)
            {
                existingValue.SelectedOption = (string)jo["SelectedOption"];
                return existingValue;
            }
            // Otherwise the whole object, Options included, is rebuilt by serializing the loaded
            // JSON to text and deserializing it again.
            return JsonConvert.DeserializeObject<PritaNoSingleSelect>(JsonConvert.SerializeObject(jo));
        }

        public override void WriteJson(JsonWriter writer, PritaNoSingleSelect value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
