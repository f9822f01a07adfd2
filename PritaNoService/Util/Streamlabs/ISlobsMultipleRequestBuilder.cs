/*
 * Builds several Streamlabs requests, sharing its option methods with the single-request builder.
 */
using System.Collections.Generic;

namespace PritaNoService.Util.Streamlabs
{
  public interface ISlobsMultipleRequestBuilder : ISlobsRequestBuilderOptions<ISlobsMultipleRequestBuilder>
  {
    IEnumerable<ISlobsRequest> BuildRequests();
    ISlobsMultipleRequestBuilder NextRequest();
  }
}
