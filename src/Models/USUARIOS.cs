/*
 * Carries the ints USUARIO and ZONA, the strings CLAVE, NOMBRE, PUESTO and DEPTO, and a PERMISOS
 * list.
 */
using System.Collections.Generic;

namespace Seldara.Web.Api.Models
{
    public class USUARIOS
    {
        public int USUARIO { get; set; }
        public string CLAVE { get; set; }
        public string NOMBRE { get; set; }
        public string PUESTO { get; set; }
        public string DEPTO { get; set; }
        public int ZONA { get; set; }
        /// <summary>
        /// Null until assigned, so code that reads it must check first.
        /// </summary>
        public List<PERMISOS_USUARIOS> PERMISOS { get; set; }
    }


}
