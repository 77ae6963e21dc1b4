// Stand-in for Microsoft.Owin.Security and Microsoft.Owin.Security.Infrastructure (Katana, not served
// here): the ticket a signed-in identity travels in, and the refresh-token provider contract.
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Microsoft.Owin.Security
{
    public enum AuthenticationMode
    {
        Active,
        Passive
    }

    public class AuthenticationProperties
    {
        public AuthenticationProperties() : this(null)
        {
        }

        public AuthenticationProperties(IDictionary<string, string> dictionary)
        {
            Dictionary = new Dictionary<string, string>(dictionary ?? new Dictionary<string, string>());
        }

        public IDictionary<string, string> Dictionary { get; private set; }
        /// <summary>
        /// Katana keeps IssuedUtc and ExpiresUtc inside Dictionary under keys of its own; here they
        /// are separate, so properties copied from Dictionary alone start with both null.
        /// </summary>
        public DateTimeOffset? IssuedUtc { get; set; }
        public DateTimeOffset? ExpiresUtc { get; set; }
    }

    public class AuthenticationTicket
    {
        public AuthenticationTicket(ClaimsIdentity identity, AuthenticationProperties properties)
        {
            Identity = identity;
            Properties = properties ?? new AuthenticationProperties();
        }

        public ClaimsIdentity Identity { get; private set; }
        public AuthenticationProperties Properties { get; private set; }
    }
}

namespace Microsoft.Owin.Security.Infrastructure
{
    public class AuthenticationTokenCreateContext
    {
        public AuthenticationTokenCreateContext(AuthenticationTicket ticket)
        {
            Ticket = ticket;
        }

        public AuthenticationTicket Ticket { get; private set; }
        public string Token { get; private set; }

        public void SetToken(string token)
        {
            Token = token;
        }
    }

    public class AuthenticationTokenReceiveContext
    {
        public AuthenticationTokenReceiveContext(string token)
        {
            Token = token;
        }

        public string Token { get; private set; }
        public AuthenticationTicket Ticket { get; private set; }

        public void SetTicket(AuthenticationTicket ticket)
        {
            Ticket = ticket;
        }
    }

    public interface IAuthenticationTokenProvider
    {
        void Create(AuthenticationTokenCreateContext context);
        Task CreateAsync(AuthenticationTokenCreateContext context);
        void Receive(AuthenticationTokenReceiveContext context);
        Task ReceiveAsync(AuthenticationTokenReceiveContext context);
    }
}
