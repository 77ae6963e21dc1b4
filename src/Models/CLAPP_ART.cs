/*
 * Wide item record: decimal Base, integer Color, Marca and Regleta, DesMarca and DesColor text,
 * classification strings from Giro down to Clase, two DateTimes, RutaMin and ImagenMin, a Saved
 * flag and a Fotos list of CLAPP_ART_FOTO.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class CLAPP_ART
    {
        public decimal Base { get; set; }
        public int Color { get; set; }
        public int Marca { get; set; }
        public string DesMarca { get; set; }
        public string DesColor { get; set; }
        public string Estilo { get; set; }
        public string Acabado { get; set; }
        public int Regleta { get; set; }
        public string Corrida { get; set; }
        public string Giro { get; set; }
        public string Division { get; set; }
        public string Depto { get; set; }
        public string Linea { get; set; }
        public string SubLinea { get; set; }
        public string Descripl { get; set; }
        public string Clase { get; set; }
        /// <summary>
        /// FechaAlt and FechaModif are non-nullable, so an unset value reads as DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime FechaAlt { get; set; }
        public string Eliminado { get; set; }
        public string RutaMin { get; set; }
        public string ImagenMin { get; set; }
        public DateTime FechaModif { get; set; }
        public bool Saved { get; set; }
        /// <summary>
        /// Fotos starts null, so a list must be assigned before any photos can be added.
        /// </summary>
        public List<CLAPP_ART_FOTO> Fotos { get; set; }
        /// <summary>
        /// Each CLAPP_ART_FOTO has its own RootUrl too, and nothing here copies one value into the
        /// other.
        /// </summary>
        public string RootUrl { get; set; }

    }
}
