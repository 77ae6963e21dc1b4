// Stand-in for Microsoft.Owin.Security.OAuth (Katana, not served here): the token endpoint
// (password and refresh_token grants) and bearer authentication of later requests. Access tokens
// are random strings kept in memory with their ticket until they expire.
using System;
using System.Collections.Concurrent;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Infrastructure;
using Microsoft.Owin.Security.OAuth;
using Newtonsoft.Json.Linq;

namespace Microsoft.Owin.Security.OAuth
{
    public class OAuthAuthorizationServerOptions
    {
        public OAuthAuthorizationServerOptions()
        {
            AuthenticationType = "Bearer";
            AccessTokenExpireTimeSpan = TimeSpan.FromMinutes(20);
        }

        public string AuthenticationType { get; set; }
        public bool AllowInsecureHttp { get; set; }
        public PathString TokenEndpointPath { get; set; }
        public TimeSpan AccessTokenExpireTimeSpan { get; set; }
        public OAuthAuthorizationServerProvider Provider { get; set; }
        public IAuthenticationTokenProvider RefreshTokenProvider { get; set; }
    }

    public class OAuthBearerAuthenticationOptions
    {
        public AuthenticationMode AuthenticationMode { get; set; }
    }

    /// <summary>
    /// Unlike Katana's context of this name, this one carries nothing from the request, no client
    /// id and no credentials, so a provider can only call Validated() or leave the client
    /// unvalidated.
    /// </summary>
    public class OAuthValidateClientAuthenticationContext
    {
        public bool IsValidated { get; private set; }

        public bool Validated()
        {
            IsValidated = true;
            return true;
        }
    }

    public class OAuthGrantResourceOwnerCredentialsContext
    {
        public OAuthGrantResourceOwnerCredentialsContext(OwinContext context, OAuthAuthorizationServerOptions options, string userName, string password)
        {
            Request = context.Request;
            Options = options;
            UserName = userName;
            Password = password;
        }

        public OwinRequest Request { get; private set; }
        public OAuthAuthorizationServerOptions Options { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }
        public string Error { get; private set; }
        public string ErrorDescription { get; private set; }
        public AuthenticationTicket Ticket { get; private set; }

        public void SetError(string error, string errorDescription)
        {
            Error = error;
            ErrorDescription = errorDescription;
        }

        public bool Validated(ClaimsIdentity identity)
        {
            Ticket = new AuthenticationTicket(identity, new AuthenticationProperties());
            return true;
        }
    }

    public class OAuthAuthorizationServerProvider
    {
        public virtual Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            return Task.FromResult(0);
        }

        public virtual Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            return Task.FromResult(0);
        }
    }

    /// <summary>
    /// The token endpoint: answers the grant requests and keeps the access tokens it issues.
    /// </summary>
    internal class OAuthAuthorizationServer
    {
        internal static readonly ConcurrentDictionary<string, AuthenticationTicket> AccessTokens = new ConcurrentDictionary<string, AuthenticationTicket>();

        private readonly OAuthAuthorizationServerOptions options;

        internal OAuthAuthorizationServer(OAuthAuthorizationServerOptions options)
        {
            this.options = options;
        }

        internal async Task Invoke(OwinContext context, Func<Task> next)
        {
            // Over plain HTTP the endpoint answers only when AllowInsecureHttp is set.
            if (context.Request.Method != "POST" || !string.Equals(context.Request.Path, options.TokenEndpointPath.Value, StringComparison.OrdinalIgnoreCase)
                || (!options.AllowInsecureHttp && context.Request.Uri.Scheme != Uri.UriSchemeHttps))
            {
                await next();
                return;
            }
            var form = await context.Request.ReadFormAsync();
            var grantType = form.Get("grant_type");
            AuthenticationTicket ticket;
            if (grantType == "password")
            {
                // Client validation runs only for the password grant here; Katana's token endpoint
                // validates the client first for every grant type, refresh_token included.
                var client = new OAuthValidateClientAuthenticationContext();
                await options.Provider.ValidateClientAuthentication(client);
                if (!client.IsValidated)
                {
                    Error(context, "invalid_client", null);
                    return;
                }
                var grant = new OAuthGrantResourceOwnerCredentialsContext(context, options, form.Get("username"), form.Get("password"));
                await options.Provider.GrantResourceOwnerCredentials(grant);
                if (grant.Error != null || grant.Ticket == null)
                {
                    Error(context, grant.Error ?? "invalid_grant", grant.ErrorDescription);
                    return;
                }
                ticket = grant.Ticket;
            }
            else if (grantType == "refresh_token")
            {
                var receive = new AuthenticationTokenReceiveContext(form.Get("refresh_token"));
                if (options.RefreshTokenProvider != null && receive.Token != null)
                    await options.RefreshTokenProvider.ReceiveAsync(receive);
                if (receive.Ticket == null || receive.Ticket.Properties.ExpiresUtc < DateTimeOffset.UtcNow)
                {
                    Error(context, "invalid_grant", null);
                    return;
                }
                // Katana would next call the provider's GrantRefreshToken, which can refuse or
                // change the ticket; this provider type has no such method, so the received
                // identity is reissued unchanged.
                ticket = new AuthenticationTicket(receive.Ticket.Identity, new AuthenticationProperties(receive.Ticket.Properties.Dictionary));
            }
            else
            {
                // Katana hands client_credentials, authorization_code and other grant types to the
                // provider as well; here every grant type but password and refresh_token ends in
                // this error.
                Error(context, "unsupported_grant_type", null);
                return;
            }

            ticket.Properties.IssuedUtc = DateTimeOffset.UtcNow;
            ticket.Properties.ExpiresUtc = DateTimeOffset.UtcNow.Add(options.AccessTokenExpireTimeSpan);
            var accessToken = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
            AccessTokens[accessToken] = ticket;
            var answer = new JObject
            {
                ["access_token"] = accessToken,
                ["token_type"] = "bearer",
                ["expires_in"] = (long)options.AccessTokenExpireTimeSpan.TotalSeconds
            };
            if (options.RefreshTokenProvider != null)
            {
                var create = new AuthenticationTokenCreateContext(ticket);
                await options.RefreshTokenProvider.CreateAsync(create);
                if (create.Token != null)
                    answer["refresh_token"] = create.Token;
            }
            Write(context, 200, answer);
        }

        private static void Error(OwinContext context, string error, string description)
        {
            var answer = new JObject { ["error"] = error };
            if (description != null)
                answer["error_description"] = description;
            Write(context, 400, answer);
        }

        private static void Write(OwinContext context, int status, JObject answer)
        {
            context.Response.StatusCode = status;
            context.Response.Headers.Add(new System.Collections.Generic.KeyValuePair<string, string>("Content-Type", "application/json;charset=UTF-8"));
            context.Response.Headers.Add(new System.Collections.Generic.KeyValuePair<string, string>("Cache-Control", "no-cache"));
            var bytes = Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None));
            context.Response.Body.Write(bytes, 0, bytes.Length);
        }
    }
}

namespace Owin
{
    public static class OAuthAppBuilderExtensions
    {
        public static IAppBuilder UseOAuthAuthorizationServer(this IAppBuilder app, OAuthAuthorizationServerOptions options)
        {
            var server = new OAuthAuthorizationServer(options);
            return app.Use(server.Invoke);
        }

        /// <summary>
        /// A live access token in "Authorization: Bearer" makes the request's user its ticket's
        /// identity; no token, or an unknown or expired one, leaves the request anonymous.
        /// </summary>
        public static IAppBuilder UseOAuthBearerAuthentication(this IAppBuilder app, OAuthBearerAuthenticationOptions options)
        {
            return app.Use((context, next) =>
            {
                var header = context.Request.Headers["Authorization"];
                AuthenticationTicket ticket;
                // Passive mode never signs a request in here; in Katana a passive bearer
                // middleware still authenticates when the application asks for its authentication
                // type.
                if (options.AuthenticationMode == AuthenticationMode.Active && header != null
                    && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                    && OAuthAuthorizationServer.AccessTokens.TryGetValue(header.Substring(7).Trim(), out ticket)
                    && ticket.Properties.ExpiresUtc > DateTimeOffset.UtcNow)
                {
                    context.Request.User = new ClaimsPrincipal(ticket.Identity);
                }
                return next();
            });
        }
    }
}
