// Stand-in for Katana's Owin.IAppBuilder (packages Owin, Microsoft.Owin, not served here): the app
// builder that Startup.Configuration fills, run as one pipeline in the order the middleware is added.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Owin;

namespace Owin
{
    public interface IAppBuilder
    {
        IAppBuilder Use(Func<OwinContext, Func<Task>, Task> middleware);
    }

    public class AppBuilder : IAppBuilder
    {
        private readonly List<Func<OwinContext, Func<Task>, Task>> middlewares = new List<Func<OwinContext, Func<Task>, Task>>();

        public IAppBuilder Use(Func<OwinContext, Func<Task>, Task> middleware)
        {
            middlewares.Add(middleware);
            return this;
        }

        /// <summary>
        /// Chains the middleware; a request that passes them all is answered 404.
        /// </summary>
        public Func<OwinContext, Task> Build()
        {
            Func<OwinContext, Task> next = context =>
            {
                context.Response.StatusCode = 404;
                return Task.FromResult(0);
            };
            for (int i = middlewares.Count - 1; i >= 0; i--)
            {
                var middleware = middlewares[i];
                var following = next;
                next = context => middleware(context, () => following(context));
            }
            return next;
        }
    }
}
