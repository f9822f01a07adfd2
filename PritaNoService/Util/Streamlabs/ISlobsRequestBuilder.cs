/*
 * Single-request counterpart of the multiple builder, producing one ISlobsRequest.
 */
namespace PritaNoService.Util.Streamlabs
{
  public interface ISlobsRequestBuilder : ISlobsRequestBuilderOptions<ISlobsRequestBuilder>
  {
    ISlobsRequest BuildRequest();
  }
}
