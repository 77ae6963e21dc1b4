/*
 * Settable properties only: decimal rangoInicial, rangoFinal and factor, int dia and
 * diasTolerancia, and an AplicaCargos flag that defaults to false.
 */
namespace Seldara.Web.Api.Models
{
    public class TABCOR
    {
        public int id { get; set; }
        public decimal rangoInicial { get; set; }
        public decimal rangoFinal { get; set; }
        public int dia { get; set; }
        public decimal factor { get; set; }
        public int diasTolerancia { get; set; }
        public bool AplicaCargos { get; set; }
    }
}
