/*
 * Reads plug-in values kept as strings in an iikoFront order's external data, each under its own
 * key, and turns them into typed values. It also works out how much may still be paid on an order.
 * All typed getters go through GetValue and parse with TryParse, so text that does not parse gives
 * false, 0 or null instead of an exception.
 */
using Clients.EvbeNor.Models;
using Resto.Front.Api.Data.Orders;
using System;
using System.Globalization;
using System.Linq;

namespace Plugin.EvbeNor.App.Extensions.Order
{
    /// <summary>
    /// Значения плагина, хранимые в заказе (во внешних данных заказа iikoFront по ключу - имени значения).
    /// </summary>
    public static class OrderExtensions
    {
        #region Keys

        /// <summary>
        /// These strings are the keys under which values are written into order external data and
        /// read back, so renaming one loses access to values already stored under the old key.
        /// </summary>
        public const string BillCodeKey = "BillCode";
        public const string IsBonusesSpendKey = "IsBonusesSpend";
        public const string GuestBalanceKey = "GuestBalance";
        public const string PointsReserveKey = "PointsReserve";
        public const string ParentIdKey = "ParentId";

        #endregion

        public static string GetBillCode(this IOrder order) => GetValue(order, BillCodeKey);

        /// <summary>
        /// Only text that bool.TryParse reads as true counts, such as "true" in any letter case;
        /// anything else, including a missing value, gives false.
        /// </summary>
        public static bool GetIsBonusesSpend(this IOrder order) => bool.TryParse(GetValue(order, IsBonusesSpendKey), out var value) && value;

        public static decimal GetGuestBalance(this IOrder order) => GetDecimal(order, GuestBalanceKey);

        public static decimal GetPointsReserve(this IOrder order) => GetDecimal(order, PointsReserveKey);

        public static Guid? GetParentId(this IOrder order) => Guid.TryParse(GetValue(order, ParentIdKey), out var value) ? value : (Guid?)null;

        /// <summary> Ограничение оплаты: не больше неоплаченного остатка заказа </summary>
        public static PaymentLimit GetPaymentLimit(this IOrder order)
        {
            // Null Payments counts as nothing paid. Example: ResultSum 1000 with payments of 300
            // and 800 gives 1000 - 1100 = -100, which Math.Max clamps to a MaxSum of 0.
            var paid = order.Payments?.Sum(payment => payment.Sum) ?? 0;
            return new PaymentLimit { MaxSum = Math.Max(order.ResultSum - paid, 0), MinSum = 0 };
        }

        private static string GetValue(IOrder order, string key) => PluginContext.Operations.TryGetOrderExternalDataByKey(order, key);

        /// <summary>
        /// Parses with the invariant culture, so stored text must use a dot for decimals; text that
        /// does not parse gives 0.
        /// </summary>
        private static decimal GetDecimal(IOrder order, string key) =>
            decimal.TryParse(GetValue(order, key), NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? value : default;
    }
}
