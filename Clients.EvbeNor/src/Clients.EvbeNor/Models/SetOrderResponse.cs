/*
 * Adds an HTTP status code to the base response; only code in this assembly can set it.
 */
using System.Net;
using Newtonsoft.Json;

namespace Clients.EvbeNor.Models
{
    public class SetOrderResponse : ResponseBase
    {
        public HttpStatusCode StatusCode { get; internal set; }
    }
}
