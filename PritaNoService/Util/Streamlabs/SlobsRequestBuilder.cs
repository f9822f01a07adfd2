/*
 * A fluent builder that fills one SlobsRequest created at construction and hands that same object
 * back from BuildRequest.
 */
namespace PritaNoService.Util.Streamlabs
{
    /// <summary>
    /// A plain <see cref="SlobsRequest"/> builder.
    /// </summary>
    public sealed class SlobsRequestBuilder : ISlobsRequestBuilder
    {
        private readonly SlobsRequest currentRequest;


        public SlobsRequestBuilder()
        {
            currentRequest = new SlobsRequest();
        }

        public ISlobsRequestBuilder AddArgs(params object[] args)
        {
            currentRequest.Parameters.AddArgs(args);
            return this;
        }

        public ISlobsRequest BuildRequest()
        {
            // Returns the live instance, not a copy, so builder calls made after BuildRequest
            // still change the request already returned.
            return currentRequest;
        }

        public ISlobsRequestBuilder SetMethod(string method)
        {
            currentRequest.Method = method;
            return this;
        }

        public ISlobsRequestBuilder SetRequestId(string requestId)
        {
            currentRequest.Id = requestId;
            return this;
        }

        public ISlobsRequestBuilder SetResource(string resource)
        {
            currentRequest.Parameters.Resource = resource;
            return this;
        }

        /// <summary>
        /// Starts a fresh builder, which comes with a new request and its own generated id.
        /// </summary>
        public static SlobsRequestBuilder NewRequest()
        {
            return new SlobsRequestBuilder();
        }
    }
}
