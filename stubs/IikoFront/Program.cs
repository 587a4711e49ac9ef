// Stand-in for the iikoFront host: sets PluginContext up with the in-memory host, creates the plug-in as iikoFront does,
// and changes orders from typed commands. It does no licensing (that is iikoFront's own, and iikoFront is not rebuilt).
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.EvbeNor;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Host;

namespace IikoFront
{
    public static class Program
    {
        private const string Usage = "usage: order <number> <sum> [phone] | pay <number> <sum> | delete <number> | restart | quit";

        public static void Main()
        {
            var host = new InMemoryHost();
            PluginContext.Log = new ConsoleLog();
            PluginContext.Operations = host;
            PluginContext.Notifications = host;

            var plugin = new EvbeNorPlugin();
            Console.WriteLine(Usage);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var command = words.FirstOrDefault();
                var number = 0;
                var sum = 0m;
                var order = words.Length > 1 && int.TryParse(words[1], out number)
                    ? host.GetOrders().OfType<Order>().FirstOrDefault(o => o.Number == number)
                    : null;
                var hasSum = words.Length > 2 && decimal.TryParse(words[2], out sum);

                if (command == "order" && hasSum && words.Length <= 4 && number > 0)
                {
                    order = order ?? new Order { Number = number };
                    order.ResultSum = order.FullSum = sum;
                    if (words.Length == 4)
                    {
                        var client = new Client { Phones = new List<IPhone> { new Phone { Value = words[3], IsMain = true } } };
                        host.AddClient(client);
                        order.CustomerIds = new List<Guid> { client.Id };
                    }
                    Change(host, order);
                }
                else if (command == "pay" && hasSum && words.Length == 3 && order != null)
                {
                    order.Payments = order.Payments.Append(new PaymentItem { Sum = sum, Type = new PaymentType { Name = "Cash" } }).ToList();
                    Change(host, order);
                }
                else if (command == "delete" && words.Length == 2 && order != null)
                {
                    order.Status = OrderStatus.Deleted;
                    Change(host, order);
                }
                else if (command == "restart" && words.Length == 1)
                {
                    plugin.Dispose();
                    plugin = new EvbeNorPlugin();
                }
                else if (command == "quit" && words.Length == 1)
                    break;
                else if (command != null)
                    Console.WriteLine(Usage);
            }

            plugin.Dispose();
        }

        private static void Change(InMemoryHost host, Order order)
        {
            order.Revision++;
            host.ChangeOrder(order);
        }
    }
}
