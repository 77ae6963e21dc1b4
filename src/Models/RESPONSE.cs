/*
 * Wraps one string in a property named response and has no logic.
 */
namespace Seldara.Web.Api.Models
{
    public class RESPONSE
    {
        public string response { get; set; }
    }
}
