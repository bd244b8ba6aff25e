// Stand-in for Firebase Dynamic Links: a link arrives only when a test or a typed command hands one
// to Receive.
using System;
using UnityEngine;

namespace Firebase.DynamicLinks
{
    public class ReceivedDynamicLink
    {
        public Uri Url { get; set; }
    }

    public class ReceivedDynamicLinkEventArgs : EventArgs
    {
        public ReceivedDynamicLink ReceivedDynamicLink { get; private set; }
        public ReceivedDynamicLinkEventArgs(ReceivedDynamicLink link) { ReceivedDynamicLink = link; }
    }

    public static class DynamicLinks
    {
        public static event EventHandler<ReceivedDynamicLinkEventArgs> DynamicLinkReceived;

        // For tests and typed commands: a dynamic link is opened.
        public static void Receive(string url)
        {
            Debug.Log("[Firebase Dynamic Links] link " + url);
            var link = new ReceivedDynamicLink { Url = new Uri(url, UriKind.RelativeOrAbsolute) };
            var handler = DynamicLinkReceived;
            if (handler != null) handler(null, new ReceivedDynamicLinkEventArgs(link));
        }
    }
}
