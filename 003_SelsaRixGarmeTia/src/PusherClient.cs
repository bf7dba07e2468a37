/*
 * Connects a WebSocket to the Pusher endpoint for the given app key, sends channel subscriptions
 * as "pusher:subscribe" JSON messages, and routes each incoming message to the handler registered
 * for its event name. Callers construct the client, call Connect, then Subscribe, and may register
 * handlers with ListenForEvent at any time. Dispose clears the handlers and closes and releases
 * the socket.
 */
using Newtonsoft.Json.Linq;
using SelsaRix.InternalLogger;
using System;
using System.Collections.Generic;
using WebSocketSharp;

namespace SelsaRix.GarmeTia
{
    public class PusherClient : IDisposable
    {
        private const string pusherUrlTemplate = "wss://ws.pusherapp.com/app/{0}?protocol=7&client=websocket-sharp&encrypted=true";
        private WebSocket webSocket;
        /// <summary>
        /// Holds one handler per event name, so registering a name again replaces the earlier
        /// handler.
        /// </summary>
        private readonly Dictionary<string, Action<string>> eventHandlers = new Dictionary<string, Action<string>>();

        public PusherClient(string appKey, EventHandler<ErrorEventArgs> onError = null)
        {
            webSocket = new WebSocket(string.Format(pusherUrlTemplate, appKey));

            webSocket.OnMessage += OnMessage;
            webSocket.OnOpen += (sender, e) => Log.Info("PusherClient. WebSocket connection opened.");
            webSocket.OnClose += (sender, e) => Log.Info("PusherClient. WebSocket connection closed.");
            // A caller-supplied onError replaces the default logging handler rather than adding to
            // it.
            webSocket.OnError += onError ?? ((sender, e) => Log.Error(e.Exception, "PusherClient. WebSocket error: " + e.Message));
        }

        public bool IsConnected()
        {
            return webSocket.IsAlive;
        }

        public void Connect()
        {
            webSocket.Connect();
        }

        public void Subscribe(string channelName)
        {
            var subscribeMessage = new
            {
                @event = "pusher:subscribe",
                data = new { channel = channelName }
            };

            webSocket.Send(JObject.FromObject(subscribeMessage).ToString());
        }

        public void ListenForEvent(string eventName, Action<string> eventHandler)
        {
            this.eventHandlers[eventName] = eventHandler;
        }

        public void Dispose()
        {
            // Once the socket has been released, a second Dispose call returns here and does
            // nothing.
            if (this.webSocket == null)
            {
                return;
            }

            eventHandlers.Clear();
            this.webSocket.Close();
            this.webSocket = null;
        }

        private void OnMessage(object sender, MessageEventArgs e)
        {
            // Each frame is parsed as JSON with "event" and "data" members; for example
            // {"event":"trade","data":"x"} calls the "trade" handler with "x". Events with no
            // registered handler are dropped.
            var message = JObject.Parse(e.Data);
            var eventName = message["event"].ToString();
            var dataString = message["data"].ToString();

            if (eventHandlers.TryGetValue(eventName, out var eventHandler))
            {
                eventHandler.Invoke(dataString);
            }
        }
    }
}
