/*
 * Wires the plug-in up when iikoFront constructs it. It points Serilog at the iiko sink, reads
 * settings from a JSON file beside the assembly and registers this terminal with EvbeNor over
 * REST. It then pushes all current orders, followed by every order change, and opens an
 * ActionCable web socket whose check-in and bonus-spend commands it answers from order data. The
 * logger must be set before the clients are built because they take Log.Logger, and the command
 * handlers are attached before the socket connects. Dispose stops the subscriptions first, then
 * closes the socket and the REST session.
 */
using Awesome.ActionCable;
using Clients.EvbeNor.Clients;
using Clients.EvbeNor.Models;
using Newtonsoft.Json;
using Plugin.EvbeNor.App.Extensions.Order;
using Plugin.EvbeNor.App.Serialization;
using Plugin.Extension;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Orders;
using Serilog;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Disposables;

namespace Plugin.EvbeNor
{
    /// <summary>
    /// Плагин EvbeNor для iikoFront: подключается к EvbeNor, отправляет заказы и отвечает на команды сервера.
    /// </summary>
    [PluginLicenseModuleId(Consts.PluginLicenseModuleId)]
    public sealed class EvbeNorPlugin : IFrontPlugin
    {
        #region Fields & Properties

        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private readonly AuthClient _authClient;
        private readonly OrdersClient _ordersClient;
        private readonly ActionClient _actionClient;

        #endregion

        public EvbeNorPlugin()
        {
            Log.Logger = new LoggerConfiguration().WriteTo.IikoSink().CreateLogger();

            // The settings file is the plug-in name plus ".json" in the assembly's folder; a
            // missing file or invalid JSON throws here, and the plug-in is not created.
            var settingsPath = Path.Combine(Path.GetDirectoryName(typeof(EvbeNorPlugin).Assembly.Location), Consts.PluginName + ".json");
            var settings = JsonConvert.DeserializeObject<EvbeNorSettings>(File.ReadAllText(settingsPath));

            _authClient = new AuthClient(Log.Logger, settings);
            // Only this machine's IPv4 addresses are sent, as text, together with the plug-in port
            // and whether this terminal is the main one.
            var ips = Dns.GetHostAddresses(Dns.GetHostName())
                .Where(ip => ip.AddressFamily == AddressFamily.InterNetwork)
                .Select(ip => ip.ToString())
                .ToArray();
            var connect = _authClient.Connect(ips, Consts.PluginPort, Version.Parse(Consts.ReleaseVersion), PluginContext.Operations.GetHostTerminal().IsMainTerminal);
            // A failed connect is only logged and construction goes on, so orders are still sent
            // and the socket still opens.
            if (connect.Data.IsSuccess)
                Log.Information("Плагин подключён к EvbeNor.");
            else
                Log.Error("Плагин не подключён к EvbeNor: {@Errors}", connect.Data.Errors);

            _ordersClient = new OrdersClient(Log.Logger, settings, new JsonSerializerSettings { Converters = { new OrderJsonConverter() } });
            // All current orders are sent once before the change subscription is attached.
            _ordersClient.SetOrderGroups(PluginContext.Operations.GetOrders(), PluginContext.Operations);
            _subscriptions.Add(PluginContext.Notifications.OrderChanged.Subscribe(e =>
            {
                // A deleted order is sent as a delete by Id; any other status resends the whole
                // order.
                if (e.Entity.Status == OrderStatus.Deleted)
                    _ordersClient.DeleteOrder(e.Entity.Id);
                else
                    _ordersClient.SetOrder(e.Entity);
            }));

            var cableUri = new UriBuilder(settings.BaseUri) { Scheme = settings.BaseUri.Scheme == Uri.UriSchemeHttps ? "wss" : "ws", Path = "cable" };
            _actionClient = new ActionClient(Log.Logger, new WebSocket(cableUri.Uri.AbsoluteUri), settings);
            _subscriptions.Add(_actionClient.OnCheckIn.Subscribe(e =>
            {
                try
                {
                    // The reply carries the order's unpaid remainder. Any exception from the
                    // lookup or the send is reported to the server under the same transaction id
                    // rather than leaving the handler.
                    _actionClient.SendCheckInInfo(e.transactionId, PluginContext.Operations.GetOrderById(e.orderId).GetPaymentLimit().MaxSum);
                }
                catch (Exception exception)
                {
                    _actionClient.SendCheckInException(e.transactionId, exception);
                }
            }));
            _subscriptions.Add(_actionClient.OnBonusesSpend.Subscribe(e =>
            {
                try
                {
                    // The flag is stored as the text "true", the form GetIsBonusesSpend reads
                    // back. The reply goes out only after the flag is stored, and a failure is
                    // reported under the same transaction id instead.
                    PluginContext.Operations.AddOrderExternalData(PluginContext.Operations.GetOrderById(e.orderId), OrderExtensions.IsBonusesSpendKey, "true");
                    _actionClient.SendBonusesSpendInfo(e.transactionId);
                }
                catch (Exception exception)
                {
                    _actionClient.SendBonusesSpendException(e.transactionId, exception);
                }
            }));
            _actionClient.Connect();
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
            _actionClient.Disconnect();
            _authClient.Disconnect();
        }
    }
}
