/*
 * Keeps one WebSocket link to the ActionCable server, turns incoming traffic into Rx subject
 * events and builds outgoing JSON messages. Connect configures and opens the injected socket and
 * starts a background reconnect loop. OnOpen then subscribes to PluginMonitorChannel. Each
 * incoming frame passes through OnMessage into HandleCommand, which parses it and raises the
 * matching subject. The Send methods wrap actions and errors in the channel message envelope and
 * write them to the same socket. The flags _isConnectAvailable and _reconnect are shared by
 * Connect, Disconnect, OnClose and the reconnect loop.
 */
using Awesome.ActionCable;
using Awesome.ActionCable.Events;
using Awesome.ActionCable.Models;
using Clients.EvbeNor.Interfaces;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;

namespace Clients.EvbeNor.Clients
{
    public class ActionClient : IActionClient
    {
        #region Fields & Properties

        /// <summary>
        /// HandleCommand compares these values with the top-level type, the content command or the
        /// context command; outgoing messages use them as the action name, command or channel.
        /// </summary>
        private const string PingCommandName = "ping";
        private const string WelcomeCommandName = "welcome";
        private const string ConfirmSubscriptionCommandName = "confirm_subscription";
        private const string UpdatePosPropertiesCommandName = "update_pos_data";
        private const string CheckInCommandName = "check_in";
        private const string BonusesSpendCommandName = "bonuses_spend";
        private const string MessageCommandName = "message";
        private const string PluginMonitorChannelName = "PluginMonitorChannel";

        private readonly ILogger _logger;
        private readonly IWebSocket _webSocket;
        private readonly IEvbeNorSettings _settings;

        /// <summary>
        /// Base delay of the reconnect loop: 10 s between passes, plus 30 s more while the socket
        /// is alive.
        /// </summary>
        private readonly TimeSpan _reconnectTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Connect sets this flag and OnClose clears it on code 1000; OnReconnect starts no loop
        /// while it is false.
        /// </summary>
        private bool _isConnectAvailable;
        /// <summary>
        /// True while a reconnect loop runs, so the Task.Run(OnReconnect) in each Connect does not
        /// start a second loop; Disconnect clears it to end the loop.
        /// </summary>
        private bool _reconnect;

        /// <summary>
        /// HandleCommand calls OnNext on these subjects inline, so subscribers run during message
        /// handling, and an exception a subscriber throws is caught there.
        /// </summary>
        public Subject<CommandObject> OnPing { get; private set; }
        public Subject<CommandObject> OnWelcome { get; private set; }
        public Subject<CommandObject> OnConfirmSubscription { get; private set; }
        public Subject<DataObject> OnUpdatePosProperties { get; private set; }
        /// <summary>
        /// Check-in carries the transaction id, order id and guest phone from the inner data JSON;
        /// bonus spend carries only the first two.
        /// </summary>
        public Subject<(Guid transactionId, Guid orderId, string phone)> OnCheckIn { get; private set; }
        public Subject<(Guid transactionId, Guid orderId)> OnBonusesSpend { get; private set; }

        #endregion

        public ActionClient(ILogger logger, IWebSocket webSocket, IEvbeNorSettings settings)
        {
            _logger = logger;
            _webSocket = webSocket;
            _settings = settings;

            OnPing = new Subject<CommandObject>();
            OnWelcome = new Subject<CommandObject>();
            OnConfirmSubscription = new Subject<CommandObject>();
            OnUpdatePosProperties = new Subject<DataObject>();
            OnCheckIn = new Subject<(Guid, Guid, string)>();
            OnBonusesSpend = new Subject<(Guid, Guid)>();

            // The handlers are attached once here, so every later Connect on the same socket
            // reuses them.
            _webSocket.OnMessage += OnMessage;
            _webSocket.OnClose += OnClose;
            _webSocket.OnError += OnError;
            _webSocket.OnOpen += OnOpen;
        }

        #region Public methods

        public void Connect()
        {
            // Re-enables the reconnect loop that OnClose may have turned off.
            _isConnectAvailable = true;

            try
            {
                // An open socket is left as it is; only a dead one is configured and opened.
                if (_webSocket.IsAlive)
                    _logger.Information("WebSocket already connect:\nURL:'{Url}'\nOrigin:'{Origin}'",
                        _webSocket.Url, _webSocket.Origin);
                else
                {
                    _webSocket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls11 | SslProtocols.Tls12 | SslProtocols.Default;
                    _webSocket.Token = _settings.AuthToken;
                    // Origin is the base URI with its path emptied, which keeps the scheme, host
                    // and port.
                    _webSocket.Origin = new UriBuilder(_settings.BaseUri) {Path = ""}.Uri.AbsoluteUri;
                    _webSocket.ResetRetryCountForConnect();

                    _webSocket.Connect();

                    if (_webSocket.IsAlive)
                        _logger.Information("WebSocket connect:\nURL:'{Url}'\nOrigin:'{Origin}'",
                            _webSocket.Url, _webSocket.Origin);
                    else
                        _logger.Information("WebSocket not connect.", _webSocket.Url, _webSocket.Origin);

                    // Runs after every attempt, whether it succeeded or not. When a loop is
                    // already running, including when the loop itself called Connect, the new
                    // OnReconnect returns at once because _reconnect is true. An exception from
                    // Connect above skips this line.
                    Task.Run(OnReconnect);
                }
            }
            catch (Exception e)
            {
                // The error is logged and the socket closed; no exception reaches the caller.
                _logger.Error(e, "WebSocket connect error: {ErrorMessage}", e.Message);
                _webSocket.Close();
            }
        }

        public void Disconnect()
        {
            try
            {
                // Cleared before the close, so the loop ends after its current sleep instead of
                // reopening the socket.
                _reconnect = false;
                _webSocket.Close();
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Reports a finished bonus spend; the args hold only transaction_id, which SendAction
        /// adds.
        /// </summary>
        public void SendBonusesSpendInfo(Guid transactionId)
        {
            var args = new Dictionary<string, object>();
            SendAction(BonusesSpendCommandName, transactionId, args);
        }

        public void SendBonusesSpendException(Guid transactionId, Exception exception)
        {
            SendException(BonusesSpendCommandName, transactionId, exception);
        }

        /// <summary>
        /// Example: maxSum 150 gives args {"payment_limit":{"max":150,"min":0},"transaction_id":…}.
        /// </summary>
        public void SendCheckInInfo(Guid transactionId, decimal maxSum)
        {
            var args = new Dictionary<string, object>
            {
                {"payment_limit", new Dictionary<string, decimal> {{"max", maxSum}, {"min", 0}}}
            };
            SendAction(CheckInCommandName, transactionId, args);
        }

        public void SendCheckInException(Guid transactionId, Exception exception)
        {
            SendException(CheckInCommandName, transactionId, exception);
        }

        public void SendAction(string actionName, Guid transactionId, Dictionary<string, object> args)
        {
            // Adds to the caller's dictionary. The dictionary must not already hold
            // transaction_id, or Dictionary.Add throws ArgumentException.
            args.Add("transaction_id", transactionId);

            // data and identifier are serialized to strings first and then embedded as string
            // values. The frame is JSON text inside JSON, as in the ActionCable message format.
            var data = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                {"action", actionName},
                {"args", args},
            });

            var identifier = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                {"channel", PluginMonitorChannelName}
            });

            var msg = new Dictionary<string, string>
            {
                {"command", MessageCommandName},
                {"identifier", identifier},
                {"data", data},
            };

            Send(msg);
        }

        /// <summary>
        /// Uses the same envelope as SendAction, with the exception's HResult as error_code and its
        /// Message as error_message; args carry only transaction_id.
        /// </summary>
        public void SendException(string actionName, Guid transactionId, Exception exception)
        {
            var argsData = new Dictionary<string, object>
            {
                {"transaction_id", transactionId},
            };

            var data = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                {"action", actionName},
                {"error_code", exception.HResult},
                {"error_message", exception.Message},
                {"args", argsData},
            });

            var identifier = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                {"channel", PluginMonitorChannelName}
            });

            var msg = new Dictionary<string, string>
            {
                {"command", MessageCommandName},
                {"identifier", identifier},
                {"data", data}
            };

            Send(msg);
        }

        public void Send(object msg)
        {
            // Serializes any object, such as the dictionaries built above, and sends the resulting
            // text.
            Send(JsonConvert.SerializeObject(msg));
        }

        public void Send(string msg)
        {
            if (_webSocket != null)
            {
                _logger.Information("Send WS-message: {Msg}", msg);
                _webSocket.Send(msg);
            }
            else
                _logger.Warning("WS-message not send: {Msg}", msg);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Sends an ActionCable subscribe command; the server answers with confirm_subscription,
        /// which HandleCommand forwards to OnConfirmSubscription.
        /// </summary>
        private void SubscribeOnChannel(string name)
        {
            var identifier = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                {"channel", name}
            });
            Send(new Dictionary<string, string>
            {
                {"command", "subscribe"},
                {"identifier", identifier}
            });
        }

        /// <summary>
        /// Parses one frame in three stages: the top-level type, then the command inside context
        /// content, then the context command with its data string. Each stage has its own guard, so
        /// a missing part moves parsing on to the next stage. The first match raises its subject
        /// and returns.
        /// </summary>
        private void HandleCommand(string data)
        {
            try
            {
                // Renames the message object to context so that it deserializes into
                // CommandObject.Context.
                data = ClearRawData(data);

                // Any frame whose text contains get_orders anywhere is logged and dropped before
                // parsing.
                if (data.Contains("get_orders"))
                {
                    _logger.Information("Команда была намеренно проигнорирована. {Data}", data);
                    return;
                }

                var serverCommand = JsonConvert.DeserializeObject<CommandObject>(data);

                try
                {
                    // Stage one handles the control messages identified by the top-level type;
                    // every other type falls through.
                    switch (serverCommand.Type)
                    {
                        case PingCommandName:
                            OnPing.OnNext(serverCommand);
                            return;

                        case WelcomeCommandName:
                            OnWelcome.OnNext(serverCommand);
                            return;

                        case ConfirmSubscriptionCommandName:
                            _logger.Information("WebSocket confirm subscription.");
                            OnConfirmSubscription.OnNext(serverCommand);
                            return;
                    }
                }
                catch (NullReferenceException)
                {
                    // ignore
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Other command error. {@Data}", data);
                }


                try
                {
                    // Stage two: a NullReferenceException here, raised when context or its content
                    // is missing, is swallowed and stage three runs.
                    var type = serverCommand.Context.Content.Command;

                    switch (type)
                    {
                        case UpdatePosPropertiesCommandName:
                            OnUpdatePosProperties.OnNext(serverCommand.Context.Content.Data);
                            return;
                    }
                }
                catch (NullReferenceException)
                {
                    // ignore
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Other command error. {@Data}", data);
                }

                try
                {
                    // Stage three: the context data is itself a JSON string and is parsed again
                    // into DataObject before the command is matched.
                    var type = serverCommand.Context.Command;
                    var rawData = serverCommand.Context.Data;
                    var dataJson = JsonConvert.DeserializeObject<DataObject>(rawData);
                    Log.Information("Get WS-command {Command} : {@Data}", type, data);

                    switch (type)
                    {
                        case CheckInCommandName:
                            OnCheckIn.OnNext((dataJson.TransactionId, dataJson.Args.OrderIikoId, dataJson.Args.GuestPhone));
                            return;

                        case BonusesSpendCommandName:
                            OnBonusesSpend.OnNext((dataJson.TransactionId, dataJson.Args.OrderIikoId));
                            return;

                        default:
                            // An unmatched command is only logged; no subject is raised.
                            _logger.Warning("Unknown command: {Data}", rawData);
                            return;
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Other command error. {@Data}", data);
                }
            }
            catch (Exception e)
            {
                // Catches failures outside the stages, for example null data reaching ClearRawData
                // or a frame that fails the first deserialization.
                _logger.Error(e, "Other command error. {@Data}", data);
            }
        }

        private void OnMessage(object sender, MessageEventArgs e)
        {
            HandleCommand(e.Data);
        }

        private void OnClose(object sender, CloseEventArgs e)
        {
            // Code 1006, abnormal closure in the WebSocket standard, returns without logging; the
            // running reconnect loop reopens such drops.
            if (e.Code == 1006)
                return;

            _logger.Information("WebSocket close:\nReason:{Reason}\nCode:{Code}", e.Reason, e.Code);

            // Normal closure, code 1000, clears _isConnectAvailable, so a later OnReconnect call
            // starts no loop.
            if (e.Code == 1000)
            {
                _isConnectAvailable = false;
                _logger.Information("WebSocket reconnect was disabled due to an authorization error");
            }
        }

        private void OnError(object sender, ErrorEventArgs e)
        {
            _logger.Error(e.Exception, "WebSocket. OnError: {Message}", e.Message);
        }

        private void OnOpen(object sender, EventArgs e)
        {
            _logger.Information("WebSocket open connection.");
            // Subscribing on every open means each reconnect rejoins the channel.
            SubscribeOnChannel(PluginMonitorChannelName);
        }

        /// <summary>
        /// Runs on a pool thread. While the socket is dead it calls Connect and then sleeps 10 s.
        /// While the socket is alive it sleeps 30 s plus 10 s, so it checks the link every 40 s.
        /// The loop ends only when _reconnect turns false.
        /// </summary>
        private void OnReconnect()
        {
            if (!_isConnectAvailable)
                return;

            if (!_reconnect)
            {
                _reconnect = true;
                while (_reconnect)
                {
                    if (!_webSocket.IsAlive)
                    {
                        _logger.Information("WebSocket reconnect.");
                        Connect();
                    }
                    else
                    {
                        Thread.Sleep(_reconnectTimeout + _reconnectTimeout + _reconnectTimeout);
                    }

                    Thread.Sleep(_reconnectTimeout);
                }
            }
        }

        /// <summary>
        /// Plain text replacement, with and without a space after the colon; it also renames a
        /// message object nested deeper in the frame.
        /// </summary>
        private string ClearRawData(string data)
        {
            return data.
                Replace("\"message\":{", "\"context\":{").
                Replace("\"message\": {", "\"context\": {");
        }

        #endregion
    }
}
