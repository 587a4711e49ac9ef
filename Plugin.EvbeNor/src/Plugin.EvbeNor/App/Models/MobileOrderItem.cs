using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.EvbeNor.App.Models
{
    /// <summary>
    /// One class covers product, compound and service items. Fields that do not apply to a kind
    /// stay null or zero.
    /// </summary>
    public class MobileOrderItem
    {
        public Guid Id { get; set; }

        public MobileProduct Product { get; set; }

        public MobileCompoundItemComponent PrimaryComponent { get; set; }

        public MobileCompoundItemComponent SecondaryComponent { get; set; }

        public MobileProductSize Size { get; set; }

        public decimal Price { get; set; }

        public decimal Amount { get; set; }

        public bool Deleted { get; set; }

        public List<MobileOrderModifier> CommonModifiers { get; set; }

        public List<MobileOrderModifier> AssignedModifiers { get; set; }

        /// <summary>
        /// Конструктор для продукта.
        /// </summary>
        public MobileOrderItem(IOrderProductItem item)
        {
            // Products fill AssignedModifiers only, so CommonModifiers stays null.
            Id = item.Id;
            Deleted = item.Deleted;
            Amount = item.Amount;
            Size = item.Size != null ? new MobileProductSize(item.Size) : null;
            Product = item.Product != null ? new MobileProduct(item.Product) : null;
            Price = item.Price;
            AssignedModifiers = item.AssignedModifiers?
                .Select(mod => new MobileOrderModifier(mod))
                .ToList();
        }

        /// <summary>
        /// Конструктор для составного блюда.
        /// </summary>
        public MobileOrderItem(IOrderCompoundItem item)
        {
            // Compound items set no Product or Price here; these are on the primary and secondary
            // components.
            Id = item.Id;
            Deleted = item.Deleted;
            Amount = item.Amount;
            Size = item.Size != null ? new MobileProductSize(item.Size) : null;
            PrimaryComponent = item.PrimaryComponent != null ? new MobileCompoundItemComponent(item.PrimaryComponent) : null;
            SecondaryComponent = item.SecondaryComponent != null ? new MobileCompoundItemComponent(item.SecondaryComponent) : null;
            // Compound items fill CommonModifiers only, so AssignedModifiers stays null.
            CommonModifiers = item.CommonModifiers?
                .Select(mod => new MobileOrderModifier(mod))
                .ToList();
        }

        /// <summary>
        /// Конструктор для услуги.
        /// </summary>
        public MobileOrderItem(IOrderServiceItem item)
        {
            // Service items set no Amount, Size, Product or modifiers, so Amount stays zero.
            Id = item.Id;
            Deleted = item.Deleted;
            Price = item.Price;
        }

        /// <summary>
        /// Checks run product, compound, service in that order, so an item matching several types
        /// takes the first. Any other type returns null.
        /// </summary>
        public static MobileOrderItem ConvertFrom(IOrderRootItem rootItem)
        {
            if (rootItem is IOrderProductItem productItem)
            {
                return new MobileOrderItem(productItem);
            }

            if (rootItem is IOrderCompoundItem compoundItem)
            {
                return new MobileOrderItem(compoundItem);
            }

            if (rootItem is IOrderServiceItem serviceItem)
            {
                return new MobileOrderItem(serviceItem);
            }

            // Некорректный тип
            return null;
        }
    }
}
