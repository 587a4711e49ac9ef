/*
 * Checks the plug-in pieces that need only the in-memory host and no server: the Serilog sink that
 * forwards to PluginContext.Log, the order JSON converter, and the MobileOrder mapping. Setup
 * installs a fresh InMemoryHost each time, so orders, clients and external data from one test
 * don't reach the next.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.EvbeNor.App.Extensions.Order;
using Plugin.EvbeNor.App.Models;
using Plugin.EvbeNor.App.Serialization;
using Plugin.Extension;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Serilog;
using Xunit;

namespace Plugin.EvbeNor.Tests
{
    public class AppTests
    {
        /// <summary>
        /// The sink writes to PluginContext.Log, which Setup points at the RecordingLog. An event
        /// with an exception uses the two-argument Error, so the exception's message follows the
        /// text, as in "Error failed boom".
        /// </summary>
        [Fact]
        public void IikoSinkSendsEachLevelToTheMatchingLogCall()
        {
            var log = new RecordingLog();
            TestHost.Setup(log);
            var logger = new LoggerConfiguration().WriteTo.IikoSink().CreateLogger();

            logger.Information("info");
            logger.Warning("warn");
            logger.Error("error");
            logger.Error(new InvalidOperationException("boom"), "failed");

            // Lines keep the order of the calls, so the level mapping is checked one line at a
            // time.
            Assert.Equal(new[] { "Info info", "Warn warn", "Error error", "Error failed boom" }, log.Lines);
        }

        [Fact]
        public void OrderJsonConverterWritesGuestsPhoneAndPluginValues()
        {
            // The client's main phone is found through CustomerIds and the host's TryGetClientById
            // when the order is serialized.
            var host = TestHost.Setup();
            var client = new Client { Phones = new List<IPhone> { new Phone { Value = "+79990001122", IsMain = true } } };
            host.AddClient(client);
            var order = new Order
            {
                Number = 3,
                ResultSum = 500,
                CustomerIds = new List<Guid> { client.Id },
                Guests = new List<IOrderGuestItem> { new OrderGuestItem { Name = "Anna", Rank = 1 } },
                Payments = new List<IPaymentItem> { new PaymentItem { Sum = 120, Type = new PaymentType { Name = "Cash" } } }
            };
            // Must come before AddOrderExternalData, which calls GetOrderById and would throw for
            // an order the host doesn't hold.
            host.ChangeOrder(order);
            // External data is stored under the pair (order id, key). The converter reads it back,
            // writing "B-17" as a string and "true" as a JSON bool.
            host.AddOrderExternalData(order, OrderExtensions.BillCodeKey, "B-17");
            host.AddOrderExternalData(order, OrderExtensions.IsBonusesSpendKey, "true");
            var settings = new JsonSerializerSettings { Converters = { new OrderJsonConverter() } };

            var json = JObject.Parse(JsonConvert.SerializeObject(order, settings));

            Assert.Equal("Anna", (string)json["Guests"][0]["Name"]);
            Assert.Equal(client.Id, (Guid)json["Client"]["Id"]);
            Assert.Equal("+79990001122", (string)json["Phone"]);
            Assert.Equal("B-17", (string)json["BillCode"]);
            Assert.True((bool)json["IsBonusesSpend"]);
            // maxSum is what is left to pay: ResultSum 500 minus the 120 already paid is 380.
            Assert.Equal(380m, (decimal)json["PaymentLimit"]["maxSum"]);

            // Paying 600 on a 500 order would leave -100; the expected limit is 0.
            order.Payments = new List<IPaymentItem> { new PaymentItem { Sum = 600 } };
            Assert.Equal(0m, order.GetPaymentLimit().MaxSum);

            // A delivery order with the same customer still gets no Client or Phone in its JSON.
            var delivery = JObject.Parse(JsonConvert.SerializeObject(new DeliveryOrder { CustomerIds = order.CustomerIds }, settings));
            Assert.Null(delivery["Client"]);
            Assert.Null(delivery["Phone"]);
        }

        /// <summary>
        /// Each MobileOrder item is checked at the same index as its source item. Fields a kind of
        /// item lacks stay null, such as Product on a compound or service item.
        /// </summary>
        [Fact]
        public void MobileOrderMapsProductCompoundAndServiceItems()
        {
            TestHost.Setup();
            var order = new Order
            {
                Items = new List<IOrderRootItem>
                {
                    new OrderProductItem
                    {
                        Product = new Product { Name = "Soup" },
                        Size = new ProductSize { Name = "L" },
                        Amount = 2,
                        AssignedModifiers = new List<IOrderModifierItem> { new OrderModifierItem { Product = new Product { Name = "Bread" } } }
                    },
                    new OrderCompoundItem
                    {
                        PrimaryComponent = new OrderCompoundItemComponent { Product = new Product { Name = "Half A" }, Price = 150 },
                        SecondaryComponent = new OrderCompoundItemComponent { Product = new Product { Name = "Half B" }, Price = 170 }
                    },
                    new OrderServiceItem { Price = 50 }
                }
            };

            var items = new MobileOrder(order).Items;

            Assert.Equal("Soup", items[0].Product.Name);
            Assert.Equal("L", items[0].Size.Name);
            Assert.Equal(2, items[0].Amount);
            Assert.Equal("Bread", items[0].AssignedModifiers[0].Product.Name);
            Assert.Equal("Half A", items[1].PrimaryComponent.Product.Name);
            Assert.Equal(170, items[1].SecondaryComponent.Price);
            Assert.Null(items[1].Product);
            Assert.Equal(50, items[2].Price);
            Assert.Null(items[2].Product);
        }
    }
}
