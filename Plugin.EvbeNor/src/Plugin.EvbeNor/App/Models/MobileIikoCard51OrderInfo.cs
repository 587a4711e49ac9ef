/*
 * Keeps only the coupon number, with an empty string when the info, its coupon or the number is
 * null.
 */
using Resto.Front.Api.Data.Orders;

namespace Plugin.EvbeNor.App.Models
{
    public class MobileIikoCard51OrderInfo
    {
        public string Coupon { get; set; }

        public MobileIikoCard51OrderInfo(IIikoCard51OrderInfo info)
        {
            Coupon = info?.Coupon?.Number ?? string.Empty;
        }
    }
}
