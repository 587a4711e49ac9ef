/*
 * Decimal upper and lower limits read from the maxSum and minSum JSON fields.
 */
using Newtonsoft.Json;

namespace Clients.EvbeNor.Models
{
    public class PaymentLimit
    {
        [JsonProperty("maxSum")]
        public decimal MaxSum { get; set; }

        [JsonProperty("minSum")]
        public decimal MinSum { get; set; }
    }
}
