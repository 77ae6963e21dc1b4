namespace Seldara.Web.Api.Models
{
    /// <summary>
    /// IMPORTE is a float, so it carries binary rounding, unlike the decimal amounts in the other
    /// models.
    /// </summary>
    public class TOTAL_COMPRAS_POR_CORTAR
    {
        public float IMPORTE { get; set; }
    }
}
