/*
 * WebClient whose requests never follow redirects and can skip certificate checks, and which keeps
 * the last request it created so StatusCode can read that request's response status afterwards.
 */
using System;
using System.Net;

namespace Torrino.Shared.Web.Clients
{
    public class WebClientResponse : WebClient
    {
        private WebRequest _request;

        public bool IgnoreCertificates { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            _request = base.GetWebRequest(address);
            if (_request is HttpWebRequest webRequest)
            {
                webRequest.AllowAutoRedirect = false;
                if (IgnoreCertificates) webRequest.ServerCertificateValidationCallback = (sender, cert, chain, ssl) => true;
            }
            return _request;
        }

        //Get Web Response status without reading the response.
        public HttpStatusCode StatusCode()
        {
            // Throws until a WebClient operation has created a request; a response that is not an
            // HttpWebResponse also throws.
            if (_request == null)
            {
                throw new InvalidOperationException();
            }

            HttpStatusCode result;
            if (GetWebResponse(_request) is HttpWebResponse response)
            {
                result = response.StatusCode;
            }
            else
            {
                throw new InvalidOperationException();
            }

            return result;
        }
    }
}
