/*
 * Builds the OWIN pipeline: Web API routes are configured, an OAuth server issuing bearer tokens
 * at /token is added, and Web API runs last. Sign-in uses the password grant in
 * CredentialsAuthorizationServerProvider, which checks credentials through Repo's login queries
 * and stamps a Name claim and a Role claim. Access tokens last 12 hours. Refresh tokens live 60
 * minutes in a process-wide in-memory dictionary and are removed when redeemed, so each one works
 * once and all are lost on restart.
 */
using Microsoft.Owin;
using Microsoft.Owin.Security.OAuth;
using Microsoft.Owin.Security.Infrastructure;
using Owin;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Collections.Concurrent;
using Seldara.Web.Vale.Repositorio;
using Microsoft.Owin.Security;
using System.Configuration;
using System.Linq;

namespace Seldara.Web.Api
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            HttpConfiguration config = new HttpConfiguration();
            WebApiConfig.Register(config);
            // OAuth middleware is registered before UseWebApi, so tokens are issued and bearer
            // headers are read before requests reach controllers.
            ConfigureOAuth(app);
            app.UseWebApi(config);
        }

        private void ConfigureOAuth(IAppBuilder app)
        {
            // AllowInsecureHttp comes from appSettings; a missing key gives
            // Convert.ToBoolean(null) = false, so /token then requires HTTPS, while a value such
            // as "yes" throws at startup.
            var OAuthServerOptions = new OAuthAuthorizationServerOptions()
            {
                AllowInsecureHttp = Convert.ToBoolean(ConfigurationManager.AppSettings["AllowInsecureHttp"]),
                TokenEndpointPath = new PathString("/token"),
                AccessTokenExpireTimeSpan = TimeSpan.FromHours(12),
                Provider = new CredentialsAuthorizationServerProvider(),
                RefreshTokenProvider = new RefreshTokenProvider()
            };

            app.UseOAuthAuthorizationServer(OAuthServerOptions);
            var OAuthBearerOptions = new OAuthBearerAuthenticationOptions
            {
                AuthenticationMode = AuthenticationMode.Active
            };
            // Active mode makes the bearer middleware authenticate every request that carries a
            // token, without a controller having to ask for it.
            app.UseOAuthBearerAuthentication(OAuthBearerOptions);
        }

        public class CredentialsAuthorizationServerProvider : OAuthAuthorizationServerProvider
        {
            public async override Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
            {
                context.Validated();
            }

            public async override Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
            {
                Repo db = new Repo();
                var tipo = "";
                var myFormData = await context.Request.ReadFormAsync();
                if (myFormData == null)
                {
                    context.SetError("invalid_grant", "Invalid request");
                    return;
                }
                else
                {
                    // A missing Cliente field converts to false and takes the staff path; "true"
                    // in any letter case selects the customer path; any other non-boolean text
                    // throws FormatException.
                    if (Convert.ToBoolean(myFormData.Get("Cliente")))
                    {
                        // A customer without a stored password (one registered from the app) signs in by e-mail alone.
                        if (db.loginClie(context.UserName).Count(c => c.PSWCLIE == "" || c.PSWCLIE == context.Password) == 0)
                        {
                            context.SetError("invalid_grant", "El Nombre de Usuario o Contraseña es Incorrecto.");
                            return;
                        }
                        else
                        {
                            tipo = "Cliente";
                        }
                    }
                    else
                    {
                        int numdis;
                        // Staff user names must be numeric: "1024" becomes numdis 1024 and is
                        // checked with the password, while "abc" fails TryParse and short-circuits
                        // before any database call.
                        if (!int.TryParse(context.UserName, out numdis) || db.login(numdis, context.Password).Count == 0)
                        {
                            context.SetError("invalid_grant", "El Nombre de Usuario o Contraseña es Incorrecto.");
                            return;
                        }
                        else
                        {
                            tipo = "user";
                        }
                    }
                }

                var identity = new ClaimsIdentity(context.Options.AuthenticationType);
                
                identity.AddClaim(new Claim(ClaimTypes.Name, context.UserName));
                // The role is "Cliente" or "user" depending on the branch taken, while the Name
                // claim keeps the user name exactly as sent.
                identity.AddClaim(new Claim(ClaimTypes.Role, tipo));
                context.Validated(identity);
            }
        }

        public class RefreshTokenProvider : IAuthenticationTokenProvider
        {
            /// <summary>
            /// Static, so every provider instance shares one store for the life of the process;
            /// entries leave it only in ReceiveAsync.
            /// </summary>
            private static ConcurrentDictionary<string, AuthenticationTicket> _refreshTokens = new ConcurrentDictionary<string, AuthenticationTicket>();

            public async Task CreateAsync(AuthenticationTokenCreateContext context)
            {
                // This GUID string is both the dictionary key and the refresh token given to the
                // client; its ticket reuses the access ticket's identity and properties but
                // expires 60 minutes from now.
                var guid = Guid.NewGuid().ToString();

                // copy properties and set the desired lifetime of refresh token
                var refreshTokenProperties = new AuthenticationProperties(context.Ticket.Properties.Dictionary)
                {
                    IssuedUtc = context.Ticket.Properties.IssuedUtc,
                    ExpiresUtc = DateTime.UtcNow.AddMinutes(60)
                };
                var refreshTokenTicket = new AuthenticationTicket(context.Ticket.Identity, refreshTokenProperties);
                _refreshTokens.TryAdd(guid, refreshTokenTicket);
                context.SetToken(guid);
            }

            public void Create(AuthenticationTokenCreateContext context)
            {

            }

            public void Receive(AuthenticationTokenReceiveContext context)
            {

            }

            public async Task ReceiveAsync(AuthenticationTokenReceiveContext context)
            {
                AuthenticationTicket ticket;
                // TryRemove looks up and deletes in one step, so a refresh token succeeds once; an
                // unknown or reused token leaves no ticket set.
                if (_refreshTokens.TryRemove(context.Token, out ticket))
                {
                    context.SetTicket(ticket);
                }

            }
        }
    }
}
