/*
 * Copies a payment item's id, sum and prepay flag into a settable model; the payment type is not
 * carried over.
 */
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Payments;
using System;

namespace Plugin.EvbeNor.App.Models
{
    public class MobilePaymentItem
    {
        public Guid Id { get; set; }

        public bool IsPrepay { get; set; }

        public decimal Sum { get; set; }

        public MobilePaymentItem(IPaymentItem item)
        {
            IsPrepay = item.IsPrepay;
            Sum = item.Sum;
            Id = item.Id;
        }
    }
}
