// Stand-in for Microsoft.Owin's request, response and form types (Katana, not served here): the
// request and response that the host fills from HttpListener and the middleware reads and writes.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace Microsoft.Owin
{
    public struct PathString
    {
        public PathString(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }

    public class FormCollection
    {
        private readonly NameValueCollection values;

        public FormCollection(NameValueCollection values)
        {
            this.values = values;
        }

        /// <summary>
        /// The value of the key, several values joined by commas, or null when it is absent.
        /// </summary>
        public string Get(string key)
        {
            return values[key];
        }
    }

    public class OwinRequest
    {
        public string Method { get; set; }
        public Uri Uri { get; set; }
        public bool IsLocal { get; set; }
        public NameValueCollection Headers { get; set; }
        public byte[] Body { get; set; }
        public ClaimsPrincipal User { get; set; }

        public string Path
        {
            get { return Uri.AbsolutePath; }
        }

        /// <summary>
        /// Parses the form-encoded body; every call reads the same body again.
        /// </summary>
        public Task<FormCollection> ReadFormAsync()
        {
            var text = Encoding.UTF8.GetString(Body ?? new byte[0]);
            return Task.FromResult(new FormCollection(HttpUtility.ParseQueryString(text)));
        }
    }

    public class OwinResponse
    {
        public OwinResponse()
        {
            StatusCode = 200;
            Headers = new List<KeyValuePair<string, string>>();
            Body = new MemoryStream();
        }

        public int StatusCode { get; set; }
        public List<KeyValuePair<string, string>> Headers { get; private set; }
        public MemoryStream Body { get; private set; }
    }

    public class OwinContext
    {
        public OwinContext(OwinRequest request)
        {
            Request = request;
            Response = new OwinResponse();
        }

        public OwinRequest Request { get; private set; }
        public OwinResponse Response { get; private set; }
    }
}
