/*
 * Carries only NUMALM as an int and SUCURSAL as a string.
 */
namespace Seldara.Web.Api.Models
{
    public class SOLO_ALMACENES_AUDITORIA
    {
        public int NUMALM { get; set; }
        public string SUCURSAL { get; set; }
    }
    
}
