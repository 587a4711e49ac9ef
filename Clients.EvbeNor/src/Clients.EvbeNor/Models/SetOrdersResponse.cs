/*
 * Adds the total_orders count to the base success flag and errors.
 */
using Newtonsoft.Json;

namespace Clients.EvbeNor.Models
{
    public class SetOrdersResponse : ResponseBase
    {
        [JsonProperty("total_orders")]
        public int TotalOrders { get; set; }
    }
}
