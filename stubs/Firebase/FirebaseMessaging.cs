// Stand-in for Firebase Messaging: topics are recorded as log lines; a registration token is handed to the
// listeners once token registration is enabled; a message arrives only when a test or a typed command hands
// one to Receive.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Messaging
{
    public class FirebaseNotification
    {
        public string Body { get; set; }
    }

    public class FirebaseMessage
    {
        public string From { get; set; }
        public string MessageId { get; set; }
        public FirebaseNotification Notification { get; set; }
    }

    public class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; private set; }
        public TokenReceivedEventArgs(string token) { Token = token; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; private set; }
        public MessageReceivedEventArgs(FirebaseMessage message) { Message = message; }
    }

    public static class FirebaseMessaging
    {
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        static bool _tokenRegistrationOnInitEnabled;

        public static bool TokenRegistrationOnInitEnabled
        {
            get { return _tokenRegistrationOnInitEnabled; }
            set
            {
                bool enabling = value && !_tokenRegistrationOnInitEnabled;
                _tokenRegistrationOnInitEnabled = value;
                Debug.Log("[Firebase Messaging] token registration on init " + (value ? "enabled" : "disabled"));
                var handler = TokenReceived;
                if (enabling && handler != null)
                {
                    Debug.Log("[Firebase Messaging] token received");
                    handler(null, new TokenReceivedEventArgs(Guid.NewGuid().ToString("N")));
                }
            }
        }

        public static Task Subscribe(string topic)
        {
            Debug.Log("[Firebase Messaging] subscribe " + topic);
            return Task.CompletedTask;
        }

        // For tests and typed commands: a message arrives. A body, when given, comes as its
        // notification.
        public static void Receive(string from, string messageId, string body)
        {
            var message = new FirebaseMessage
            {
                From = from,
                MessageId = messageId,
                Notification = body == null ? null : new FirebaseNotification { Body = body }
            };
            Debug.Log("[Firebase Messaging] message " + messageId + " from " + from);
            var handler = MessageReceived;
            if (handler != null) handler(null, new MessageReceivedEventArgs(message));
        }
    }
}
