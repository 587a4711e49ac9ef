/*
 * Every test gets a fresh in-memory host, a server on a free port, settings holding its token, and
 * an OrdersClient that serializes with OrderJsonConverter. xUnit builds a new instance for each
 * test and calls Dispose after it, so the server is stopped even after a failure. Tests can also
 * change _settings or stop _server partway through to check failure results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Clients.EvbeNor.Clients;
using Clients.EvbeNor.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.EvbeNor.App.Serialization;
using Plugin.Extension;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Host;
using Serilog;
using Xunit;

namespace Plugin.EvbeNor.Tests
{
    /// <summary> The clients of Clients.EvbeNor against the in-process EvbeNor server replacement. </summary>
    public class ClientsTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so PluginContext is set before
        /// the server starts.
        /// </summary>
        private readonly InMemoryHost _host = TestHost.Setup();
        private readonly EvbeNorServer.EvbeNorServer _server;
        private readonly EvbeNorSettings _settings;
        private readonly OrdersClient _orders;

        public ClientsTests()
        {
            _server = TestHost.StartServer(out var port);
            _settings = new EvbeNorSettings { BaseUri = new Uri($"http://localhost:{port}/"), AuthToken = TestHost.Token };
            // With OrderJsonConverter, the server stores orders in the same shape the plug-in
            // produces.
            _orders = new OrdersClient(Log.Logger, _settings, new JsonSerializerSettings { Converters = { new OrderJsonConverter() } });
        }

        public void Dispose() => _server.Stop();

        /// <summary>
        /// Registers a client with the main phone "+7999000" plus the number, so 1 gives
        /// "+79990001". With ResultSum 100 and no payments, the payment limit is 100.
        /// </summary>
        private Order OrderWithPhone(int number)
        {
            var client = new Client { Phones = new List<IPhone> { new Phone { Value = "+7999000" + number, IsMain = true } } };
            _host.AddClient(client);
            return new Order { Number = number, ResultSum = 100, CustomerIds = new List<Guid> { client.Id } };
        }

        /// <summary>
        /// Puts an order straight into the server's store, so calls that take only an id have
        /// something to act on.
        /// </summary>
        private Guid KeptOrder()
        {
            var id = Guid.NewGuid();
            _server.Orders[id] = new JObject { ["Id"] = id, ["Number"] = 1 };
            return id;
        }

        [Fact]
        public void ConnectDecryptsTheCredentialsAndAWrongTokenFails()
        {
            // The login is address and port joined by a colon. The password returned to the client
            // must match the one the server logged.
            var response = new AuthClient(Log.Logger, _settings).Connect(new[] { "10.0.0.5" }, 8099, new Version(3, 4, 0), true);

            Assert.True(response.Data.IsSuccess);
            Assert.Equal("10.0.0.5:8099", response.Data.Credentials.Login);
            Assert.Contains(_server.Log, line => line.EndsWith("password " + response.Data.Credentials.Password));

            // Changing the token is safe here because _settings belongs only to this test
            // instance.
            _settings.AuthToken = "wrong";
            var refused = new AuthClient(Log.Logger, _settings).Connect(new[] { "10.0.0.5" }, 8099, new Version(3, 4, 0), true);
            Assert.False(refused.Data.IsSuccess);
            Assert.NotEmpty(refused.Data.Errors);
        }

        [Fact]
        public void Disconnect()
        {
            Assert.True(new AuthClient(Log.Logger, _settings).Disconnect());
            Assert.Contains(_server.Log, line => line.StartsWith("POST /api/v1/plugins/disconnect"));
        }

        [Fact]
        public void SetOrderSendsTheOrderAsThePluginSerializesIt()
        {
            var order = OrderWithPhone(1);

            Assert.True(_orders.SetOrder(order).IsSuccess);
            Assert.Equal("+79990001", (string)_server.Orders[order.Id]["Phone"]);
            Assert.Equal(100m, (decimal)_server.Orders[order.Id]["PaymentLimit"]["maxSum"]);
        }

        [Fact]
        public void SetOrdersSendsPhonesAndRefusesMoreThan99()
        {
            var withPhone = OrderWithPhone(1);
            var withoutPhone = new Order { Number = 2 };

            // TotalOrders counts both orders, but only the one with a phone gets an entry in the
            // server's Phones.
            Assert.Equal(2, _orders.SetOrders(new[] { withPhone, withoutPhone }, _host).TotalOrders);
            Assert.Equal("+79990001", _server.Phones[withPhone.Id]);
            Assert.False(_server.Phones.ContainsKey(withoutPhone.Id));
            // 99 orders are allowed; 100 throw ArgumentException.
            Assert.Throws<ArgumentException>(() => _orders.SetOrders(Enumerable.Range(1, 100).Select(n => new Order { Number = n }), _host));
        }

        [Fact]
        public void SetOrderGroupsSplitsIntoRequestsOfAtMost99()
        {
            // 150 orders can't fit in one request of at most 99. The log shows exactly two bulk
            // requests, and all 150 orders arrive.
            _orders.SetOrderGroups(Enumerable.Range(1, 150).Select(n => new Order { Number = n }).ToList(), _host);

            Assert.Equal(150, _server.Orders.Count);
            Assert.Equal(2, _server.Log.Count(line => line.StartsWith("POST /api/v2/plugins/bulk_orders")));
        }

        [Fact]
        public void AFailedBulkSendIsReportedAndLoggedAsFailed()
        {
            var log = new RecordingLog();
            // The sink logger below writes to PluginContext.Log, so its lines land in this
            // RecordingLog.
            PluginContext.Log = log;
            _settings.AuthToken = "wrong";
            new OrdersClient(new LoggerConfiguration().WriteTo.IikoSink().CreateLogger(), _settings, new JsonSerializerSettings())
                .SetOrderGroups(new[] { new Order { Number = 1 } }, _host);

            // The failure line carries the server's error list. The success message must be
            // absent.
            Assert.Contains(log.Lines, line => line.StartsWith("Error Групповая отправка не удалась: [\"Unauthorized: wrong token\"]"));
            Assert.DoesNotContain(log.Lines, line => line.Contains("прошла успешно"));

            // With the server stopped, SetOrders reports IsSuccess false instead of throwing.
            _server.Stop();
            Assert.False(_orders.SetOrders(new[] { new Order { Number = 1 } }, _host).IsSuccess);
        }

        [Fact]
        public void SetGuestAndItsErrorForAnEmptyPhone()
        {
            var id = KeptOrder();

            Assert.True(_orders.SetGuest(id, "+79990001122").IsSuccess);
            Assert.Equal("+79990001122", _server.Phones[id]);
            // A blank phone counts as missing and gives exactly this one error.
            Assert.Equal("Phone is null.", Assert.Single(_orders.SetGuest(id, " ").Errors));
            _server.Stop();
            Assert.NotEmpty(_orders.SetGuest(id, "+79990001122").Errors);
        }

        [Fact]
        public void SetBonusLimitAndItsErrorForASumNotAboveZero()
        {
            var id = KeptOrder();

            Assert.True(_orders.SetBonusLimit(id, 150).IsSuccess);
            Assert.Equal(150m, (decimal)_server.Orders[id]["MaxSum"]);
            // A limit of 0 is refused, so the sum has to be above zero.
            Assert.False(_orders.SetBonusLimit(id, 0).IsSuccess);
            Assert.NotEmpty(_orders.SetBonusLimit(id, 0).Errors);
            _server.Stop();
            Assert.NotEmpty(_orders.SetBonusLimit(id, 150).Errors);
        }

        [Fact]
        public void DeleteOrderAndNotFoundForAnUnknownOne()
        {
            var id = KeptOrder();

            // The server keeps the deleted order and marks its Status "Deleted". An unknown id
            // comes back as HTTP 404.
            Assert.True(_orders.DeleteOrder(id).IsSuccessful);
            Assert.Equal("Deleted", (string)_server.Orders[id]["Status"]);
            Assert.Equal(HttpStatusCode.NotFound, _orders.DeleteOrder(Guid.NewGuid()).StatusCode);
        }
    }
}
