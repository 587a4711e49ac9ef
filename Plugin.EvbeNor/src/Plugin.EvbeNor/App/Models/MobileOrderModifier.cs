/*
 * Copies an order modifier's id, price, amount and deleted flag, and wraps its product in a
 * MobileProduct or leaves Product null when there is none; deleted modifiers are kept and flagged,
 * not dropped.
 */
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using System;

namespace Plugin.EvbeNor.App.Models
{
    public class MobileOrderModifier
    {
        public Guid Id { get; set; }

        public decimal Price { get; set; }

        public decimal Amount { get; set; }

        public bool Deleted { get; set; }

        public MobileProduct Product { get; set; }

        public MobileOrderModifier(IOrderModifierItem item)
        {
            Id = item.Id;
            Price = item.Price;
            Amount = item.Amount;
            Deleted = item.Deleted;
            Product = item.Product != null ? new MobileProduct(item.Product) : null;
        }
    }
}
