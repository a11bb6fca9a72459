/*
 * Pairs a header name with its key value, both set by the constructor.
 */
namespace Torrino.Shared.Models.Web
{
    public class HttpHeader
    {
        public HttpHeader(string name, string key)
        {
            Name = name;
            Key = key;
        }

        public string Name { get; set; }
        public string Key { get; set; }

    }
}
