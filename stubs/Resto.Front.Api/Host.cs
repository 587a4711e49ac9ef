// Host side of the iikoFront stand-in: what iikoFront itself does for a plug-in, kept in memory
// (orders, clients, each order's external data, the OrderChanged notifications) and a log to the console.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;

namespace Resto.Front.Api.Host
{
    /// <summary> Операции и уведомления хоста в памяти. </summary>
    public class InMemoryHost : IOperationService, INotificationService
    {
        private readonly ConcurrentDictionary<Guid, IOrder> _orders = new ConcurrentDictionary<Guid, IOrder>();
        private readonly ConcurrentDictionary<Guid, IClient> _clients = new ConcurrentDictionary<Guid, IClient>();
        private readonly ConcurrentDictionary<(Guid, string), string> _externalData = new ConcurrentDictionary<(Guid, string), string>();
        private readonly Subject<EntityChangedEventArgs<IOrder>> _orderChanged = new Subject<EntityChangedEventArgs<IOrder>>();

        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => _orderChanged;

        public void AddClient(IClient client) => _clients[client.Id] = client;

        /// <summary> Сохранить новый или изменённый заказ и оповестить об изменении. </summary>
        public void ChangeOrder(IOrder order)
        {
            _orders[order.Id] = order;
            _orderChanged.OnNext(new EntityChangedEventArgs<IOrder>(order));
        }

        public IClient TryGetClientById(Guid clientId) => _clients.TryGetValue(clientId, out var client) ? client : null;

        public string TryGetOrderExternalDataByKey(IOrder order, string key) =>
            _externalData.TryGetValue((order.Id, key), out var value) ? value : null;

        public void AddOrderExternalData(IOrder order, string key, string value)
        {
            _externalData[(order.Id, key)] = value;
            ChangeOrder(GetOrderById(order.Id));
        }

        public IReadOnlyList<IOrder> GetOrders() => _orders.Values.OrderBy(order => order.Number).ToList();

        public IOrder GetOrderById(Guid orderId) =>
            _orders.TryGetValue(orderId, out var order) ? order : throw new InvalidOperationException($"Order {orderId} not found.");

        public ITerminal GetHostTerminal() => new Terminal { IsMainTerminal = true };
    }

    /// <summary> Журнал хоста: каждая строка с уровнем в консоль. </summary>
    public class ConsoleLog : ILog
    {
        public void Info(string message) => Console.WriteLine($"[INFO] {message}");

        public void Warn(string message) => Console.WriteLine($"[WARN] {message}");

        public void Error(string message) => Console.WriteLine($"[ERROR] {message}");

        public void Error(string message, Exception exception) => Console.WriteLine($"[ERROR] {message} {exception}");
    }
}
