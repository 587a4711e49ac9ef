/*
 * Flattens an order compound item component into its id, its price and a MobileProduct copy of its
 * product, leaving Product null when the component has no product; the component itself is read
 * directly and must not be null.
 */
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using System;

namespace Plugin.EvbeNor.App.Models
{
    public class MobileCompoundItemComponent
    {
        public Guid Id { get; set; }

        public decimal Price { get; set; }

        public MobileProduct Product { get; set; }

        public MobileCompoundItemComponent(IOrderCompoundItemComponent component)
        {
            Id = component.Id;
            Price = component.Price;
            Product = component.Product != null ? new MobileProduct(component.Product) : null;
        }
    }
}
