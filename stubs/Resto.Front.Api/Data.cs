// Stand-in for the iikoFront plug-in API's data (Resto.Front.Api.Data.*): the interfaces with only the members
// that the plug-in reads, and a plain class for each that the host stand-in and the tests fill.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.Data.Common
{
    public interface IEntity
    {
        Guid Id { get; }
    }

    public class Entity : IEntity
    {
        public Guid Id { get; set; } = Guid.NewGuid();
    }
}

namespace Resto.Front.Api.Data.Assortment
{
    public interface IProduct : IEntity { string Name { get; } }

    public interface IProductSize : IEntity { string Name { get; } }

    public class Product : Entity, IProduct { public string Name { get; set; } }

    public class ProductSize : Entity, IProductSize { public string Name { get; set; } }
}

namespace Resto.Front.Api.Data.Brd
{
    public interface IPhone
    {
        string Value { get; }
        bool IsMain { get; }
    }

    public interface IClient : IEntity { IReadOnlyList<IPhone> Phones { get; } }

    public class Phone : IPhone
    {
        public string Value { get; set; }
        public bool IsMain { get; set; }
    }

    public class Client : Entity, IClient { public IReadOnlyList<IPhone> Phones { get; set; } = new List<IPhone>(); }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser : IEntity
    {
        string Name { get; }
        bool IsSessionOpen { get; }
        string Card { get; }
    }

    public class User : Entity, IUser
    {
        public string Name { get; set; }
        public bool IsSessionOpen { get; set; }
        public string Card { get; set; }
    }
}

namespace Resto.Front.Api.Data.Organization.Sections
{
    public interface ITable : IEntity { int Number { get; } }

    public class Table : Entity, ITable { public int Number { get; set; } }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentType : IEntity { string Name { get; } }

    public interface IPaymentItem : IEntity
    {
        bool IsPrepay { get; }
        decimal Sum { get; }
        IPaymentType Type { get; }
    }

    public class PaymentType : Entity, IPaymentType { public string Name { get; set; } }

    public class PaymentItem : Entity, IPaymentItem
    {
        public bool IsPrepay { get; set; }
        public decimal Sum { get; set; }
        public IPaymentType Type { get; set; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus { New, Bill, Closed, Deleted }

    public interface ICoupon { string Number { get; } }

    public interface IIikoCard51OrderInfo { ICoupon Coupon { get; } }

    public interface IOrderGuestItem : IEntity
    {
        string Name { get; }
        int Rank { get; }
    }

    public interface IOrderItem : IEntity
    {
        bool Deleted { get; }
        decimal Price { get; }
    }

    public interface IOrderModifierItem : IOrderItem
    {
        decimal Amount { get; }
        IProduct Product { get; }
    }

    public interface IOrderRootItem : IOrderItem { }

    public interface IOrderProductItem : IOrderRootItem
    {
        decimal Amount { get; }
        IProductSize Size { get; }
        IProduct Product { get; }
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderCompoundItemComponent : IEntity
    {
        decimal Price { get; }
        IProduct Product { get; }
    }

    public interface IOrderCompoundItem : IOrderRootItem
    {
        decimal Amount { get; }
        IProductSize Size { get; }
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
    }

    public interface IOrderServiceItem : IOrderRootItem { }

    public interface IOrder : IEntity
    {
        int Number { get; }
        int Revision { get; }
        OrderStatus Status { get; }
        decimal FullSum { get; }
        decimal ResultSum { get; }
        DateTime OpenTime { get; }
        DateTime? BillTime { get; }
        DateTime? PricingTime { get; }
        bool IsBanquetOrder { get; }
        bool WasPrepaid { get; }
        bool IsTopCookingPriority { get; }
        IIikoCard51OrderInfo IikoCard51Info { get; }
        IReadOnlyList<Guid> CustomerIds { get; }
        IReadOnlyList<IOrderGuestItem> Guests { get; }
        IUser Waiter { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        IReadOnlyList<ITable> Tables { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
    }

    public interface IAddress { }

    public interface IDeliveryOrder : IOrder { IAddress Address { get; } }

    public class OrderGuestItem : Entity, IOrderGuestItem
    {
        public string Name { get; set; }
        public int Rank { get; set; }
    }

    public class OrderModifierItem : Entity, IOrderModifierItem
    {
        public bool Deleted { get; set; }
        public decimal Price { get; set; }
        public decimal Amount { get; set; }
        public IProduct Product { get; set; }
    }

    public class OrderProductItem : Entity, IOrderProductItem
    {
        public bool Deleted { get; set; }
        public decimal Price { get; set; }
        public decimal Amount { get; set; }
        public IProductSize Size { get; set; }
        public IProduct Product { get; set; }
        public IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; set; } = new List<IOrderModifierItem>();
    }

    public class OrderCompoundItemComponent : Entity, IOrderCompoundItemComponent
    {
        public decimal Price { get; set; }
        public IProduct Product { get; set; }
    }

    public class OrderCompoundItem : Entity, IOrderCompoundItem
    {
        public bool Deleted { get; set; }
        public decimal Price { get; set; }
        public decimal Amount { get; set; }
        public IProductSize Size { get; set; }
        public IOrderCompoundItemComponent PrimaryComponent { get; set; }
        public IOrderCompoundItemComponent SecondaryComponent { get; set; }
        public IReadOnlyList<IOrderModifierItem> CommonModifiers { get; set; } = new List<IOrderModifierItem>();
    }

    public class OrderServiceItem : Entity, IOrderServiceItem
    {
        public bool Deleted { get; set; }
        public decimal Price { get; set; }
    }

    public class Order : Entity, IOrder
    {
        public int Number { get; set; }
        public int Revision { get; set; }
        public OrderStatus Status { get; set; }
        public decimal FullSum { get; set; }
        public decimal ResultSum { get; set; }
        public DateTime OpenTime { get; set; } = DateTime.Now;
        public DateTime? BillTime { get; set; }
        public DateTime? PricingTime { get; set; }
        public bool IsBanquetOrder { get; set; }
        public bool WasPrepaid { get; set; }
        public bool IsTopCookingPriority { get; set; }
        public IIikoCard51OrderInfo IikoCard51Info { get; set; }
        public IReadOnlyList<Guid> CustomerIds { get; set; } = new List<Guid>();
        public IReadOnlyList<IOrderGuestItem> Guests { get; set; } = new List<IOrderGuestItem>();
        public IUser Waiter { get; set; }
        public IReadOnlyList<IPaymentItem> Payments { get; set; } = new List<IPaymentItem>();
        public IReadOnlyList<ITable> Tables { get; set; } = new List<ITable>();
        public IReadOnlyList<IOrderRootItem> Items { get; set; } = new List<IOrderRootItem>();
    }

    public class DeliveryOrder : Order, IDeliveryOrder
    {
        public IAddress Address { get; set; }
    }
}
