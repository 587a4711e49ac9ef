// Replacement for the EvbeNor cloud, which can't be had here: the REST API and the ActionCable web socket
// that the clients in Clients.EvbeNor talk to, on one port, keeping what they send in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Clients.EvbeNor.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace EvbeNorServer
{
    public class EvbeNorServer
    {
        public const int DefaultPort = 5080;
        public const string DefaultToken = "evbenor-dev-token";
        private const string Identifier = "{\"channel\":\"PluginMonitorChannel\"}";

        private readonly HttpServer _http;
        private readonly string _token;
        private readonly ConcurrentDictionary<string, bool> _subscribed = new ConcurrentDictionary<string, bool>();

        /// <summary> Заказы по Id, как их прислал плагин. </summary>
        public ConcurrentDictionary<Guid, JObject> Orders { get; } = new ConcurrentDictionary<Guid, JObject>();

        /// <summary> Телефоны гостей по Id заказа. </summary>
        public ConcurrentDictionary<Guid, string> Phones { get; } = new ConcurrentDictionary<Guid, string>();

        /// <summary> Строки, напечатанные сервером: запросы, сообщения web-socket, заказы. </summary>
        public ConcurrentQueue<string> Log { get; } = new ConcurrentQueue<string>();

        /// <summary> Число подписанных подключений web-socket. </summary>
        public int Subscribed => _subscribed.Count;

        /// <summary> Команды message, полученные по web-socket (ответы плагина). </summary>
        public BlockingCollection<JObject> Answers { get; } = new BlockingCollection<JObject>();

        public EvbeNorServer(int port, string token)
        {
            _token = token;
            _http = new HttpServer(IPAddress.Loopback, port);
            _http.OnPost += (sender, e) => Handle(e.Request, e.Response);
            _http.OnPatch += (sender, e) => Handle(e.Request, e.Response);
            _http.AddWebSocketService<Cable>("/cable", cable => cable.Server = this);
        }

        public void Start() => _http.Start();

        public void Stop() => _http.Stop();

        /// <summary> Отправить команду check_in или bonuses_spend подписанным подключениям для заказа с этим номером. </summary>
        public Guid? SendCommand(string command, int orderNumber, string phone = null)
        {
            var order = Orders.Values.FirstOrDefault(o => (int?)o["Number"] == orderNumber);
            if (order == null)
            {
                Print($"no order number {orderNumber}");
                return null;
            }

            var transactionId = Guid.NewGuid();
            var data = new JObject { ["transaction_id"] = transactionId, ["args"] = new JObject { ["order_iiko_id"] = order["Id"] } };
            if (phone != null)
                data["args"]["guest_phone"] = phone;
            var frame = new JObject
            {
                ["identifier"] = Identifier,
                ["message"] = new JObject { ["command"] = command, ["data"] = data.ToString(Formatting.None) }
            }.ToString(Formatting.None);

            var sessions = _http.WebSocketServices["/cable"].Sessions;
            foreach (var id in _subscribed.Keys)
                sessions.SendTo(frame, id);
            Print($"WS -> {frame}");
            return transactionId;
        }

        private void Handle(WebSocketSharp.Net.HttpListenerRequest request, WebSocketSharp.Net.HttpListenerResponse response)
        {
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            var path = request.Url.AbsolutePath;
            Print($"{request.HttpMethod} {path} {body}");

            var (status, answer) = request.Headers["Authorization"] == _token
                ? Route(request.HttpMethod, path, string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body))
                : (401, Errors("Unauthorized: wrong token"));

            response.StatusCode = status;
            response.ContentType = "application/json";
            response.WriteContent(Encoding.UTF8.GetBytes(answer.ToString(Formatting.None)));
        }

        private (int, JToken) Route(string method, string path, JObject body)
        {
            var match = Regex.Match(path, "^/api/v1/plugins/orders/([^/]+)/(guest|status_delete)$");
            if (method == "PATCH" && match.Success)
            {
                if (!Guid.TryParse(match.Groups[1].Value, out var id) || !Orders.TryGetValue(id, out var order))
                    return (404, Errors($"Order {match.Groups[1].Value} not found"));
                if (match.Groups[2].Value == "guest")
                    Phones[id] = (string)body["phone"];
                else
                    order["Status"] = "Deleted";
                Print($"order {order["Number"]} {id}: {match.Groups[2].Value} {body["phone"]}");
                return (200, new JObject { ["success"] = true });
            }

            switch (path)
            {
                case "/api/v1/plugins/connect":
                    var (aesKey, aesIv) = (RandomString(32), RandomString(16));
                    var credentials = new JObject { ["login"] = body["pluginAddress"], ["password"] = RandomString(12) };
                    Print($"connect: login {credentials["login"]}, password {credentials["password"]}");
                    var encrypted = Cryptography.Encrypt(credentials.ToString(Formatting.None), aesKey, aesIv);
                    return (200, new JObject { ["success"] = true, ["key"] = aesKey + ":" + aesIv, ["credentials"] = encrypted });

                case "/api/v1/plugins/disconnect":
                    return (200, true);

                case "/api/v1/plugins/orders":
                    if (body["Id"] == null)
                        return (422, Errors("Order Id is missing"));
                    KeepOrder((JObject)body);
                    return (200, new JObject { ["success"] = true });

                case "/api/v2/plugins/bulk_orders":
                    var orders = body["orders"]?.Children<JObject>().ToList() ?? new List<JObject>();
                    orders.ForEach(KeepOrder);
                    foreach (var phone in body["phones"] ?? new JArray())
                        Phones[(Guid)phone["order_id"]] = (string)phone["phone"];
                    return (200, new JObject { ["success"] = true, ["total_orders"] = orders.Count });

                case "/api/v1/plugins/orders/max_sum":
                    if (!Orders.TryGetValue((Guid?)body["order_id"] ?? Guid.Empty, out var limited))
                        return (404, Errors($"Order {body["order_id"]} not found"));
                    limited["MaxSum"] = body["max_sum"];
                    Print($"order {limited["Number"]}: max_sum {body["max_sum"]}");
                    return (200, new JObject { ["success"] = true });
            }

            return (404, Errors($"No route {method} {path}"));
        }

        private void KeepOrder(JObject order)
        {
            Orders[(Guid)order["Id"]] = order;
            Print($"order {order["Number"]} {order["Id"]}: ResultSum {order["ResultSum"]}, Phone {order["Phone"]}, BillCode {order["BillCode"]}, " +
                  $"IsBonusesSpend {order["IsBonusesSpend"]}, PaymentLimit {order["PaymentLimit"]?.ToString(Formatting.None)}");
        }

        private void Print(string line)
        {
            Console.WriteLine(line);
            Log.Enqueue(line);
        }

        private static JObject Errors(string error) => new JObject { ["success"] = false, ["errors"] = new JArray(error) };

        private static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var bytes = new byte[length];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            return new string(bytes.Select(b => chars[b % chars.Length]).ToArray());
        }

        /// <summary> ActionCable-подключение плагина. </summary>
        private class Cable : WebSocketBehavior
        {
            public EvbeNorServer Server { get; set; }

            protected override void OnOpen()
            {
                if (Context.QueryString["token"] != Server._token)
                {
                    Server.Print("WS: wrong token, closed");
                    Context.WebSocket.Close(CloseStatusCode.Normal, "Unauthorized");
                    return;
                }

                Send("{\"type\":\"welcome\"}");
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                Server.Print($"WS <- {e.Data}");
                var frame = JObject.Parse(e.Data);
                if ((string)frame["command"] == "subscribe")
                {
                    Server._subscribed[ID] = true;
                    Send(new JObject { ["identifier"] = frame["identifier"], ["type"] = "confirm_subscription" }.ToString(Formatting.None));
                }
                else if ((string)frame["command"] == "message")
                {
                    var data = JObject.Parse((string)frame["data"]);
                    Server.Print($"WS answer: {data["action"]} {data["args"]?.ToString(Formatting.None)} {data["error_message"]}");
                    Server.Answers.Add(data);
                }
            }

            protected override void OnClose(CloseEventArgs e) => Server._subscribed.TryRemove(ID, out _);
        }
    }
}
