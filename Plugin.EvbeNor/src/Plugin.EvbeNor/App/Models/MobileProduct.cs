/*
 * Reduces a product to its id and name, both read directly, so the product passed in must not be
 * null.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using System;

namespace Plugin.EvbeNor.App.Models
{
    public class MobileProduct
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public MobileProduct(IProduct product)
        {
            Id = product.Id;
            Name = product.Name;
        }
    }
}
