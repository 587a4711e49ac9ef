/*
 * Builds a flat snapshot of an order: scalar fields are copied, and the guests, waiter, payments,
 * tables and items are converted into their Mobile model counterparts. Collections that are null
 * on the source stay null here and do not become empty lists. Items are converted through
 * MobileOrderItem.ConvertFrom instead of a constructor. The client is looked up through
 * PluginContext.Operations by the first customer id, so building a snapshot needs the plugin
 * context to be available.
 */
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.EvbeNor.App.Models
{
    public class MobileOrder
    {
        public Guid Id { get; set; }

        public decimal FullSum { get; set; }

        public decimal ResultSum { get; set; }

        public DateTime OpenTime { get; set; }

        public DateTime? BillTime { get; set; }

        public bool IsBanquetOrder { get; set; }

        public DateTime? PricingTime { get; set; }

        public bool WasPrepaid { get; set; }

        public bool IsTopCookingPriority { get; set; }

        public OrderStatus Status { get; set; }

        public MobileIikoCard51OrderInfo IikoCard51Info { get; set; }

        public IReadOnlyList<Guid> CustomerIds { get; set; }

        public IReadOnlyList<MobileOrderGuest> Guests { get; set; }

        public MobileUser Waiter { get; set; }

        public IReadOnlyList<MobilePaymentItem> Payments { get; set; }

        public IReadOnlyList<MobileTable> Tables { get; set; }

        public IReadOnlyList<MobileOrderItem> Items { get; set; }

        public MobileClient Client { get; set; }

        public MobileOrder(IOrder order)
        {
            Id = order.Id;
            FullSum = order.FullSum;
            ResultSum = order.ResultSum;
            OpenTime = order.OpenTime;
            BillTime = order.BillTime;
            IsBanquetOrder = order.IsBanquetOrder;
            PricingTime = order.PricingTime;
            WasPrepaid = order.WasPrepaid;
            IsTopCookingPriority = order.IsTopCookingPriority;
            Status = order.Status;
            // Each nested object gets a model only when the source has one; otherwise the property
            // stays null.
            IikoCard51Info = order.IikoCard51Info != null ? new MobileIikoCard51OrderInfo(order.IikoCard51Info) : null;
            CustomerIds = order.CustomerIds;
            Guests = order.Guests?
                .Select(guest => new MobileOrderGuest(guest))
                .ToList();
            Waiter = order.Waiter != null ? new MobileUser(order.Waiter) : null;
            Payments = order.Payments?
                .Select(payment => new MobilePaymentItem(payment))
                .ToList();
            Tables = order.Tables?
                .Select(table => new MobileTable(table))
                .ToList();
            Items = order.Items?
                .Select(item => MobileOrderItem.ConvertFrom(item))
                .ToList();
            // order.CustomerIds must be non-null here. With at least one id, the first id is
            // looked up and the result is wrapped even if the lookup returns null, so Client is
            // then non-null with a null Id and null Phones.
            Client = order.CustomerIds.Any()
                ? new MobileClient(PluginContext.Operations.TryGetClientById(CustomerIds.FirstOrDefault()))
                : null;
        }
    }
}
