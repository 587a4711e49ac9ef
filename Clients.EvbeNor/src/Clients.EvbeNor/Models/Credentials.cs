/*
 * Login and password pair mapped from the login and password JSON fields.
 */
using Newtonsoft.Json;

namespace Clients.EvbeNor.Models
{
    public class Credentials
    {
        [JsonProperty("login")]
        public string Login { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
