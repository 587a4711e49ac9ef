/*
 * Tests ActionClient, which turns incoming cable frames into typed observables and sends answers
 * back. The first test pushes hand-built frames through a fake socket and checks which observable
 * each server command reaches. The second connects over a real web socket to the in-process server
 * and runs a full check-in round trip: the server sends a command, the client raises OnCheckIn,
 * and the answer comes back to the server.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Awesome.ActionCable;
using Awesome.ActionCable.Events;
using Awesome.ActionCable.Models;
using Clients.EvbeNor.Clients;
using Clients.EvbeNor.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Xunit;

namespace Plugin.EvbeNor.Tests
{
    public class ActionClientTests
    {
        [Fact]
        public void RoutesServerCommandsToTheirSubjects()
        {
            var socket = new FakeWebSocket();
            // Log.Logger is Serilog's shared logger, which these tests don't configure; the fake
            // socket replaces the network.
            var client = new ActionClient(Log.Logger, socket, new EvbeNorSettings());
            var checkIns = new List<(Guid, Guid, string)>();
            var spends = new List<(Guid, Guid)>();
            var posData = new List<DataObject>();
            // Each observable only appends to a list, so the asserts can count what reached it.
            client.OnCheckIn.Subscribe(e => checkIns.Add(e));
            client.OnBonusesSpend.Subscribe(e => spends.Add(e));
            client.OnUpdatePosProperties.Subscribe(posData.Add);
            var transactionId = Guid.NewGuid();
            var orderId = Guid.NewGuid();
            // The snake_case names become the JSON field names in the frame; the ids and phone
            // must come back unchanged in the tuples.
            var data = new { transaction_id = transactionId, args = new { order_iiko_id = orderId, guest_phone = "+79990001122" } };

            // In these frames data is a JSON string inside message. get_orders has no subscriber
            // here, so Assert.Single below also shows it adds nothing to the check-in or spend
            // lists.
            foreach (var command in new[] { "check_in", "bonuses_spend", "get_orders" })
                socket.Receive(new { identifier = "{}", message = new { command, data = JsonConvert.SerializeObject(data) } });
            // update_pos_data is framed differently: the command sits under message.content, and
            // data is a nested object, not a string.
            socket.Receive(new { identifier = "{}", message = new { content = new { command = "update_pos_data", data } } });

            Assert.Equal((transactionId, orderId, "+79990001122"), Assert.Single(checkIns));
            Assert.Equal((transactionId, orderId), Assert.Single(spends));
            Assert.Equal(orderId, Assert.Single(posData).Args.OrderIikoId);
        }

        [Fact]
        public void ConnectsOverTheRealWebSocketAndAnswersCheckIn()
        {
            var server = TestHost.StartServer(out var port);
            var settings = new EvbeNorSettings { BaseUri = new Uri($"http://localhost:{port}/"), AuthToken = TestHost.Token };
            var client = new ActionClient(Log.Logger, new WebSocket($"ws://localhost:{port}/cable"), settings);
            // The wait on the first check-in is set up before Connect, so a check-in arriving
            // right after the connection is already caught.
            var checkIn = client.OnCheckIn.FirstAsync().ToTask();
            try
            {
                client.Connect();
                // The command is sent only after the server has counted the client's subscription.
                TestHost.WaitUntil(() => server.Subscribed == 1);
                var orderId = Guid.NewGuid();
                // The command carries only the order number 5. The expected tuple holds this id,
                // so the number must be resolved to the order the server keeps under it.
                server.Orders[orderId] = new JObject { ["Id"] = orderId, ["Number"] = 5 };

                var transactionId = server.SendCommand("check_in", 5, "+79990001122");

                Assert.True(checkIn.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal((transactionId.Value, orderId, "+79990001122"), checkIn.Result);
                // The client answers with 250, which the server must receive as
                // args.payment_limit.max. TryTake waits up to 10 seconds.
                client.SendCheckInInfo(transactionId.Value, 250);
                Assert.True(server.Answers.TryTake(out var answer, TimeSpan.FromSeconds(10)));
                Assert.Equal(transactionId, (Guid)answer["args"]["transaction_id"]);
                Assert.Equal(250m, (decimal)answer["args"]["payment_limit"]["max"]);
            }
            finally
            {
                // Runs even when an assert fails, so the socket and the server's port don't
                // outlive the test.
                client.Disconnect();
                server.Stop();
            }
        }

        /// <summary>
        /// Only OnMessage is ever raised, and only through Receive, which serializes an object as
        /// if the server had sent it. Connect, Send and Close do nothing, and IsAlive is always
        /// false.
        /// </summary>
        private class FakeWebSocket : IWebSocket
        {
            public event EventHandler<MessageEventArgs> OnMessage;
            public event EventHandler<CloseEventArgs> OnClose;
            public event EventHandler<ErrorEventArgs> OnError;
            public event EventHandler OnOpen;

            public bool IsAlive => false;
            public Uri Url => null;
            public string Origin { get; set; }
            public string Token { get; set; }
            public SslConfiguration SslConfiguration { get; } = new SslConfiguration();

            public void Receive(object frame) => OnMessage?.Invoke(this, new MessageEventArgs(JsonConvert.SerializeObject(frame)));

            public void ResetRetryCountForConnect() { }
            public void Connect() { }
            public void Close() { }
            public void Send(string data) { }
        }
    }
}
