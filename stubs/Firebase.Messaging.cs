// Stand-in for Firebase Cloud Messaging: a handler added to TokenReceived gets this device's
// registration token, and a message sent through Send comes back through MessageReceived, as if
// the server had pushed it.
using System;
using UnityEngine;

namespace Firebase.Messaging
{
    public class FirebaseMessage
    {
        public string From { get; set; }
    }

    public class TokenReceivedEventArgs : EventArgs
    {
        public TokenReceivedEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(FirebaseMessage message)
        {
            Message = message;
        }

        public FirebaseMessage Message { get; }
    }

    public static class FirebaseMessaging
    {
        private static string registrationToken;
        private static EventHandler<TokenReceivedEventArgs> tokenReceived;

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add
            {
                tokenReceived += value;
                // Every handler gets this one token. Firebase raises TokenReceived again when it
                // refreshes the token.
                registrationToken = registrationToken ?? "fcm-" + Guid.NewGuid().ToString("N");
                string token = registrationToken;
                Engine.Post(() =>
                {
                    if (tokenReceived != null && Array.IndexOf(tokenReceived.GetInvocationList(), value) >= 0)
                    {
                        value(null, new TokenReceivedEventArgs(token));
                    }
                });
            }
            remove
            {
                tokenReceived -= value;
            }
        }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        public static void Send(FirebaseMessage message)
        {
            // Firebase's Send delivers an upstream message to the app server and does not raise
            // MessageReceived on this device.
            Engine.Post(() => MessageReceived?.Invoke(null, new MessageReceivedEventArgs(message)));
        }

        internal static void Reset()
        {
            registrationToken = null;
            tokenReceived = null;
            MessageReceived = null;
        }
    }
}
