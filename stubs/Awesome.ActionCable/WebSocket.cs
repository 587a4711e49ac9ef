// Replacement for Awesome.ActionCable, the web-socket client that ActionClient is written against and that no registry serves:
// only the members ActionClient calls, handing the work on to websocket-sharp (WebSocketSharp-netstandard).
using System;
using System.Security.Authentication;
using Awesome.ActionCable.Events;

namespace Awesome.ActionCable
{
    public interface IWebSocket
    {
        event EventHandler<MessageEventArgs> OnMessage;
        event EventHandler<CloseEventArgs> OnClose;
        event EventHandler<ErrorEventArgs> OnError;
        event EventHandler OnOpen;

        bool IsAlive { get; }
        Uri Url { get; }
        string Origin { get; set; }
        string Token { get; set; }
        SslConfiguration SslConfiguration { get; }

        void ResetRetryCountForConnect();
        void Connect();
        void Close();
        void Send(string data);
    }

    public class SslConfiguration
    {
        public SslProtocols EnabledSslProtocols { get; set; }
    }

    /// <summary> Web-socket поверх websocket-sharp; токен передаётся параметром token адреса. </summary>
    public class WebSocket : IWebSocket
    {
        private readonly string _url;
        private WebSocketSharp.WebSocket _socket;

        public WebSocket(string url)
        {
            _url = url;
        }

        public event EventHandler<MessageEventArgs> OnMessage;
        public event EventHandler<CloseEventArgs> OnClose;
        public event EventHandler<ErrorEventArgs> OnError;
        public event EventHandler OnOpen;

        public bool IsAlive => _socket?.IsAlive ?? false;
        public Uri Url => _socket?.Url ?? new Uri(_url);
        public string Origin { get; set; }
        public string Token { get; set; }
        public SslConfiguration SslConfiguration { get; } = new SslConfiguration();

        /// <summary> Следующий Connect начнёт с нового сокета (websocket-sharp ограничивает число переподключений сокета). </summary>
        public void ResetRetryCountForConnect()
        {
            _socket = null;
        }

        public void Connect()
        {
            if (_socket == null)
            {
                var url = string.IsNullOrEmpty(Token) ? _url : $"{_url}{(_url.Contains("?") ? "&" : "?")}token={Uri.EscapeDataString(Token)}";
                var socket = new WebSocketSharp.WebSocket(url) { Origin = Origin };
                if (socket.IsSecure)
                    socket.SslConfiguration.EnabledSslProtocols = SslConfiguration.EnabledSslProtocols;

                socket.OnMessage += (sender, e) => OnMessage?.Invoke(this, new MessageEventArgs(e.Data));
                socket.OnClose += (sender, e) => OnClose?.Invoke(this, new CloseEventArgs(e.Code, e.Reason));
                socket.OnError += (sender, e) => OnError?.Invoke(this, new ErrorEventArgs(e.Message, e.Exception));
                socket.OnOpen += (sender, e) => OnOpen?.Invoke(this, e);
                _socket = socket;
            }

            _socket.Connect();
        }

        public void Close()
        {
            _socket?.Close();
        }

        public void Send(string data)
        {
            _socket.Send(data);
        }
    }
}

namespace Awesome.ActionCable.Events
{
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string data) => Data = data;

        public string Data { get; }
    }

    public class CloseEventArgs : EventArgs
    {
        public CloseEventArgs(ushort code, string reason)
        {
            Code = code;
            Reason = reason;
        }

        public ushort Code { get; }
        public string Reason { get; }
    }

    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; }
        public Exception Exception { get; }
    }
}
