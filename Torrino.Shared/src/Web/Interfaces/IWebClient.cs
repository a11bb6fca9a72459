/*
 * HTTP client contract: DownloadFile reports its outcome as a DownloadResult, Request returns a
 * string alongside a settable StatusCode, and StartTicks and EndTicks hold timing ticks.
 */
using System.Collections.Generic;
using System.Net;

using Torrino.Shared.Models.Web;
using Torrino.Shared.Web.Api;

namespace Torrino.Shared.Web.Interfaces;

public interface IWebClient
{
    HttpStatusCode StatusCode { get; set; }
    DownloadResult DownloadFile(string sourceFileUrl, string destinationFolder, long destinationBytes);
    string Request(string httpMethod, string methodEndpoint, string jsonBody, int timeoutInMilliseconds, List<HttpHeader> headers);

    #region [ Properties ]

    bool Initialized();
    long StartTicks { get; set; }
    long EndTicks { get; set; }
    #endregion


}
