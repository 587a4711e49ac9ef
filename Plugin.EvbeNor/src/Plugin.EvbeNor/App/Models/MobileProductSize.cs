/*
 * Reduces a product size to its id and name, both read directly, so the size passed in must not be
 * null.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using System;

namespace Plugin.EvbeNor.App.Models
{
    public class MobileProductSize
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public MobileProductSize(IProductSize size)
        {
            Id = size.Id;
            Name = size.Name;
        }
    }
}
