/*
 * Receives an authenticated multipart/form-data POST from any origin and buffers its parts to
 * files in the system temp folder. It writes every form field to the console as "key: value",
 * deletes the saved file parts and answers 200 with no body.
 */
using System;
using System.Net;
using System.Web;
using System.Net.Http;
using System.Web.Http;
using System.Threading.Tasks;
using Seldara.Web.Vale.Repositorio;
using Seldara.Web.Api.Models;
using System.IO;
using Newtonsoft.Json;
using System.Runtime.Serialization.Json;

namespace Seldara.Web.Api.Controllers
{
    [System.Web.Http.Authorize]
    [System.Web.Http.Cors.EnableCors(origins: "*", headers: "*", methods: "*")]
    public class BOLCTEController : ApiController
    {
        Repo bol = new Repo();

        public async System.Threading.Tasks.Task<HttpResponseMessage> PostFormData()
        {
            // Check if the request contains multipart/form-data. 
            if (!Request.Content.IsMimeMultipartContent())
            {
                // Requests that are not multipart end here with 415 before anything is read.
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
            }

            var streamProvider = await Request.Content.ReadAsMultipartAsync<MultipartFormDataStreamProvider>(new MultipartFormDataStreamProvider(Path.GetTempPath()));

            foreach (var key in streamProvider.FormData.AllKeys)
            {
                // GetValues returns every value posted under a key, so a repeated field prints
                // once per value.
                foreach (var val in streamProvider.FormData.GetValues(key))
                {
                    Console.WriteLine(string.Format("{0}: {1}", key, val));
                }
            }
            // The file parts are not used: they leave the temp folder.
            foreach (var file in streamProvider.FileData)
                File.Delete(file.LocalFileName);

            return Request.CreateResponse(HttpStatusCode.OK);
        }
    }
}
