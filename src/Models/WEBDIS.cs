/*
 * Holds NUMDIS, ZONA, USRDIS and ACEPTO_TYC as ints, FECNACDIS as a DateTime, and all remaining
 * members, BONIF included, as strings; it has no logic.
 */
using System;

namespace Seldara.Web.Api.Models
{
    public class WEBDIS
        {
            public int NUMDIS { get; set; }
            public string NOMDIS { get; set; }
            public string DIRDIS { get; set; }
            public string TELDIS { get; set; }
            public string CELDIS { get; set; }
            public string EMAILDIS { get; set; }
            public int USRDIS { get; set; }
            public string CONDIS { get; set; }
            /// <summary>
            /// This is non-nullable, so an unset value reads as DateTime.MinValue.
            /// </summary>
            public DateTime FECNACDIS { get; set; }
            public int ACEPTO_TYC { get; set; }
            public int ZONA { get; set; }
            public string BONIF { get; set; }
    }
}
