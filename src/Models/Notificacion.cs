/*
 * Two strings, Titulo and Cuerpo, both null until assigned.
 */
using System;
using System.Web;

namespace Seldara.Web.Api.Models
{
    public class Notificacion
    {
        public String Titulo { get; set; }
        public String Cuerpo { get; set; }
    }
}
