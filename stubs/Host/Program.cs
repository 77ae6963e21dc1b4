// Stand-in for the Katana host (Microsoft.Owin.Host.HttpListener / IIS, not served here): builds the
// OWIN stand-in pipeline with the project's Startup and serves it over HttpListener.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Owin;
using Owin;

namespace Seldara.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var baseAddress = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/";
            var app = new AppBuilder();
            new Seldara.Web.Api.Startup().Configuration(app);
            var pipeline = app.Build();

            var listener = new HttpListener();
            listener.Prefixes.Add(baseAddress);
            listener.Start();
            Console.WriteLine("Listening on " + baseAddress);
            while (true)
            {
                var listenerContext = listener.GetContext();
                Task.Run(() => Serve(pipeline, listenerContext));
            }
        }

        private static async Task Serve(Func<OwinContext, Task> pipeline, HttpListenerContext listenerContext)
        {
            var response = listenerContext.Response;
            try
            {
                // The whole request body is read into memory before the pipeline runs, and the
                // response is sent only after the pipeline has finished, with its length taken
                // from the buffer; Katana's HttpListener host passes both as streams instead.
                var body = new MemoryStream();
                await listenerContext.Request.InputStream.CopyToAsync(body);
                var context = new OwinContext(new OwinRequest
                {
                    Method = listenerContext.Request.HttpMethod,
                    Uri = listenerContext.Request.Url,
                    IsLocal = listenerContext.Request.IsLocal,
                    Headers = listenerContext.Request.Headers,
                    Body = body.ToArray()
                });
                await pipeline(context);

                response.StatusCode = context.Response.StatusCode;
                foreach (var header in context.Response.Headers)
                {
                    if (header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        response.ContentType = header.Value;
                    else
                        response.AddHeader(header.Key, header.Value);
                }
                var bytes = context.Response.Body.ToArray();
                response.ContentLength64 = bytes.Length;
                await response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }
    }
}
