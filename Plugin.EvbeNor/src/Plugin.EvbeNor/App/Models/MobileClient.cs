/*
 * Copies a client's id and the value of its phone marked main; a null client leaves both null, and
 * so does a client with no main phone.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Data.Brd;
using System;
using System.Linq;

namespace Plugin.EvbeNor.App.Models
{
    public class MobileClient
    {
        public Guid? Id { get; set; }

        public string Phones { get; set; }

        public MobileClient(IClient client)
        {
            Id = client?.Id;
            Phones = client?.Phones.FirstOrDefault(i => i.IsMain)?.Value;
        }
    }
}
