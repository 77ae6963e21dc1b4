/*
 * Handles a mobile-app account endpoint that branches on the numeric "tipo" field of a dynamic
 * JSON body: 1 looks up an account, 2 checks a verification code, 3 creates an account and may
 * e-mail its code, and any other value deletes the account. Each branch makes one Repo call and
 * returns the resulting CLAPP_CUENTA with 200 OK. EnviarCorreo runs only from the creation branch,
 * and its outcome goes into the result's mensaje field.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Net.Mail;
using System.Text;

namespace Seldara.Web.Api.Controllers
{
    public class CLAPP_CUENTASController : ApiController
    {

        // POST: api/CLAPP_CUENTAS
        /// <summary>
        /// Login o registro de clientes para la app móvil. En caso de hacer el registro regresa el código para verificar y enviarlo por correo electronico
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [HttpPost()]
        public IHttpActionResult Post([FromBody]dynamic value)
        {
            CLAPP_CUENTA resultado;
            Repo repositorio = new Repo();
            // Tipo is converted again at each check, so a value such as 5 matches none of 1, 2 or
            // 3 and reaches the deletion branch.
            if (Convert.ToInt32(value.tipo) == 1)
            {
                resultado = repositorio.CLAPP_VALIDA_CUENTA(Convert.ToString(value.USERID));
            }
            else
            {
                if (Convert.ToInt32(value.tipo) == 2)
                {
                    resultado = repositorio.CLAPP_VALIDA_CODIGO(Convert.ToString(value.USERID), Convert.ToInt32(value.CODIGO));
                }
                else
                {
                    if (Convert.ToInt32(value.tipo) == 3)
                    {
                        // VALIDO gates the e-mail: the code is sent only when the repository sets
                        // enviarCorreo and VALIDO is 0, so VALIDO 1 creates the account without
                        // mail.
                        int valido = Convert.ToInt32(value.VALIDO);
                        resultado = repositorio.CLAPP_CREAR_CUENTA(Convert.ToString(value.USERID), Convert.ToString(value.EMAIL), Convert.ToString(value.NOMBRE), Convert.ToInt32(value.VALIDO));
                        if (resultado.enviarCorreo && valido == 0)
                        {
                            resultado.mensaje = EnviarCorreo(resultado);
                        }
                    }
                    else
                    {
                        // Only the signed-in customer whose e-mail the account holds deletes it.
                        CLAPP_CUENTA cuenta = repositorio.CLAPP_VALIDA_CUENTA(Convert.ToString(value.USERID));
                        if (!User.IsInRole("Cliente") || cuenta == null || !cuenta.EMAIL.Equals(User.Identity.Name, StringComparison.OrdinalIgnoreCase))
                            return Unauthorized();
                        resultado = repositorio.CLAPP_ELIMINA_CUENTA(Convert.ToString(value.USERID));
                    }
                }
            }
            return Ok(resultado);
        }

        /// <summary>
        /// Sends the account's name and code as a plain-text UTF-8 message over SSL, with host and
        /// port read from the SmtpHost and SmtpPort app settings and defaults used when a key is
        /// absent.
        /// </summary>
        private string EnviarCorreo(CLAPP_CUENTA cuenta)
        {
            MailMessage msg = new MailMessage();
            msg.To.Add(cuenta.EMAIL);
            msg.From = new MailAddress("verificacion@correo.example", "TIENDA EJEMPLO, S.A. DE C.V.", Encoding.UTF8);
            msg.Subject = "VERIFICA TU CORREO";
            msg.SubjectEncoding = Encoding.UTF8;
            msg.Body = string.Format("Hola {0}, tu código de verificación es el siguiente:\n{1}", cuenta.NOMBRE,cuenta.CODIGO);
            msg.BodyEncoding = Encoding.UTF8;
            msg.IsBodyHtml = false;
            // int.Parse throws on a non-numeric SmtpPort, and because this line is outside the
            // try, that exception is not turned into a message.
            SmtpClient client = new SmtpClient(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"] ?? "smtp.office365.com", int.Parse(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"] ?? "587"));
            System.Net.NetworkCredential basicauthenticationinfo = new System.Net.NetworkCredential("verificacion@correo.example", "<SMTP_PASSWORD>");
            client.Credentials = basicauthenticationinfo;
            client.EnableSsl = true;
            try
            {
                client.Send(msg);
                return "Correo Enviado";
            }
            catch (Exception e)
            {
                // Send failures return "Error: " plus the exception text, which the caller puts in
                // mensaje, so the client still receives an OK response.
                return string.Format("Error: {0}", e.Message);
            }
        }
    }
}
