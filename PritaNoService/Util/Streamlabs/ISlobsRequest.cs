namespace PritaNoService.Util.Streamlabs
{
  /// <summary>
  /// One JSON-RPC request to Streamlabs, sent as one line of JSON.
  /// </summary>
  public interface ISlobsRequest
  {
    string ToJson();
  }

  /// <summary>
  /// The option methods every request builder has; each returns the builder so calls chain.
  /// </summary>
  public interface ISlobsRequestBuilderOptions<T>
  {
    T AddArgs(params object[] args);
    T SetMethod(string method);
    T SetRequestId(string requestId);
    T SetResource(string resource);
  }
}
