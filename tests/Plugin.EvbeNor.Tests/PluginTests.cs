/*
 * Runs the whole plug-in life cycle against the in-memory host and the in-process server. It
 * writes a settings file beside the plug-in assembly and builds the plug-in, then checks the
 * connect call and the initial order send. Next it checks that host order changes reach the
 * server, that check_in and bonuses_spend commands are answered, and that Dispose disconnects and
 * drops the subscription.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Xunit;

namespace Plugin.EvbeNor.Tests
{
    public class PluginTests
    {
        [Fact]
        public void PluginStartSendsOrdersAndAnswersTheServer()
        {
            var host = TestHost.Setup();
            var server = TestHost.StartServer(out var port);
            // ResultSum 500 with 120 already paid.
            var order = new Order { Number = 1, ResultSum = 500, Payments = new[] { new PaymentItem { Sum = 120 } } };
            host.ChangeOrder(order);
            // The plug-in reads Plugin.EvbeNor.json from its own assembly's folder. The file is
            // written before construction so it points at this server's port and token.
            var settingsPath = Path.Combine(Path.GetDirectoryName(typeof(EvbeNorPlugin).Assembly.Location), "Plugin.EvbeNor.json");
            File.WriteAllText(settingsPath, $"{{\"BaseUri\":\"http://localhost:{port}/\",\"AuthToken\":\"{TestHost.Token}\"}}");
            try
            {
                var plugin = new EvbeNorPlugin();

                // Asserted right after the constructor with no wait, so connecting and sending the
                // host's orders happen during construction.
                Assert.Contains(server.Log, line => line.StartsWith("POST /api/v1/plugins/connect"));
                Assert.True(server.Orders.ContainsKey(order.Id));

                order.ResultSum = 600;
                host.ChangeOrder(order);
                // Also asserted without waiting: the change must reach the server while
                // ChangeOrder runs.
                Assert.Equal(600m, (decimal)server.Orders[order.Id]["ResultSum"]);

                TestHost.WaitUntil(() => server.Subscribed == 1);
                server.SendCommand("check_in", 1, "+79990001122");
                Assert.True(server.Answers.TryTake(out var answer, TimeSpan.FromSeconds(10)));
                // After the update, 600 minus the 120 paid gives a payment limit of 480.
                Assert.Equal(480m, (decimal)answer["args"]["payment_limit"]["max"]);

                var unknownId = Guid.NewGuid();
                // Order 99 exists only on the server, not in the host. The check_in answer still
                // names the action but carries an error_message.
                server.Orders[unknownId] = new JObject { ["Id"] = unknownId, ["Number"] = 99 };
                server.SendCommand("check_in", 99, "+79990001122");
                Assert.True(server.Answers.TryTake(out answer, TimeSpan.FromSeconds(10)));
                Assert.Equal("check_in", (string)answer["action"]);
                Assert.NotNull(answer["error_message"]);

                // After bonuses_spend is answered without error, the server's copy shows
                // IsBonusesSpend true, so the changed order was sent again.
                Assert.False((bool)server.Orders[order.Id]["IsBonusesSpend"]);
                server.SendCommand("bonuses_spend", 1);
                Assert.True(server.Answers.TryTake(out answer, TimeSpan.FromSeconds(10)));
                Assert.Null(answer["error_message"]);
                Assert.True((bool)server.Orders[order.Id]["IsBonusesSpend"]);

                order.Status = OrderStatus.Deleted;
                host.ChangeOrder(order);
                Assert.Equal("Deleted", (string)server.Orders[order.Id]["Status"]);

                plugin.Dispose();
                Assert.Contains(server.Log, line => line.StartsWith("POST /api/v1/plugins/disconnect"));
                // After Dispose, the server's subscription count falls back to 0.
                TestHost.WaitUntil(() => server.Subscribed == 0);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
