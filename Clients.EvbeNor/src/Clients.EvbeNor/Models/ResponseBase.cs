/*
 * Common part of server responses: the errors list and the success flag, which AuthClient.Connect
 * overwrites with the HTTP result.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace Clients.EvbeNor.Models
{
    public class ResponseBase
    {
        [JsonProperty("errors")]
        public ReadOnlyCollection<string> Errors { get; set; }

        [JsonProperty("success")]
        public bool IsSuccess { get; set; }
    }
}
