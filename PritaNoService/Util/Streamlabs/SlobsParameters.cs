/*
 * Defines the JSON-RPC request shape sent to the streaming app. A request carries an id, the fixed
 * version 2.0, a method name and a params object that holds a resource name and positional
 * arguments. The fluent setters return the same instance so calls can be chained.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PritaNoService.Util.Streamlabs
{
    public class SlobsParameters : IEquatable<SlobsParameters>
    {
        [JsonProperty("args")]
        public List<object> Args { get; set; }

        [JsonProperty("resource")]
        public string Resource { get; set; }

        public SlobsParameters()
        {
            Args = new List<object>();
        }

        public SlobsParameters AddArgs(params object[] args)
        {
            Args.AddRange(args);
            return this;
        }

        public SlobsParameters SetResource(string resource)
        {
            Resource = resource;
            return this;
        }

        /// <summary>
        /// Arguments are compared in order using each element's own Equals, after the resources and
        /// the argument counts are compared.
        /// </summary>
        public bool Equals(SlobsParameters other)
        {
            var eq = ((Resource == other.Resource) && (Args.Count == other.Args.Count));
            for (int i = 0; i < Args.Count; i++)
                eq = eq && Args[i].Equals(other.Args[i]);

            return eq;
        }
    }

    public class SlobsRequest : ISlobsRequest
    {
        [JsonProperty("id")]
        public string Id { get; internal set; }

        [JsonProperty("jsonrpc")]
        public string JsonRpc => "2.0";

        [JsonProperty("method")]
        public string Method { get; internal set; }

        [JsonProperty("params")]
        public SlobsParameters Parameters { get; internal set; }

        /// <summary>
        /// The default id is a new GUID in N format, 32 hex digits with no hyphens, so each request
        /// gets its own id.
        /// </summary>
        public SlobsRequest() : this(Guid.NewGuid().ToString("N"))
        {
        }

        public SlobsRequest(string id)
        {
            Id = id;
            Parameters = new SlobsParameters();
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
