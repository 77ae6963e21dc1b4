// Stand-in for UseWebApi from System.Web.Http.Owin (Microsoft.AspNet.WebApi.Owin, not served here):
// hands each request that reaches it to Web API's HttpServer, with the request's user as principal.
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Routing;
using Microsoft.Owin;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            var invoker = new HttpMessageInvoker(new HttpServer(configuration));
            // next is never called, so Web API answers every request that gets here; Katana's
            // adapter passes a request on when no route matched.
            return app.Use(async (context, next) =>
            {
                var owinRequest = context.Request;
                var request = new HttpRequestMessage(new HttpMethod(owinRequest.Method), owinRequest.Uri);
                request.Content = new ByteArrayContent(owinRequest.Body ?? new byte[0]);
                foreach (string name in owinRequest.Headers)
                {
                    var values = owinRequest.Headers.GetValues(name);
                    if (!request.Headers.TryAddWithoutValidation(name, values))
                        request.Content.Headers.TryAddWithoutValidation(name, values);
                }
                // IncludeErrorDetail follows IsLocal alone; Web API's OWIN adapter follows the
                // configuration's IncludeErrorDetailPolicy.
                request.SetRequestContext(new HttpRequestContext
                {
                    Configuration = configuration,
                    Principal = owinRequest.User ?? new GenericPrincipal(new GenericIdentity(""), new string[0]),
                    IsLocal = owinRequest.IsLocal,
                    IncludeErrorDetail = owinRequest.IsLocal,
                    Url = new UrlHelper(request),
                    VirtualPathRoot = "/"
                });

                using (var response = await invoker.SendAsync(request, CancellationToken.None))
                {
                    context.Response.StatusCode = (int)response.StatusCode;
                    var headers = response.Headers.AsEnumerable();
                    if (response.Content != null)
                        headers = headers.Concat(response.Content.Headers);
                    foreach (var header in headers)
                        foreach (var value in header.Value)
                            context.Response.Headers.Add(new System.Collections.Generic.KeyValuePair<string, string>(header.Key, value));
                    if (response.Content != null)
                        await response.Content.CopyToAsync(context.Response.Body);
                }
            });
        }
    }
}
