/*
 * Lists four web client transports, numbered zero to three.
 */
namespace Torrino.Shared.Web;

public enum WebClientMode
{
    WebService = 0,
    HttpRequest,
    Curl,
    WebApi
}
