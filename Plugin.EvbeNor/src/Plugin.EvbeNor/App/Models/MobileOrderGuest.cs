/*
 * Copies an order guest's id, name and rank into get-only properties, so they cannot change after
 * construction.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using System;

namespace Plugin.EvbeNor.App.Models
{
    public class MobileOrderGuest
    {
        public Guid Id { get; }

        public string Name { get; }

        public int Rank { get; }

        public MobileOrderGuest(IOrderGuestItem item)
        {
            Id = item.Id;
            Name = item.Name;
            Rank = item.Rank;
        }
    }
}
