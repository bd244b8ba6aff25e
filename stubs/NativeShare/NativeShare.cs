// Stand-in for the native share and alert plugin: a share is recorded as a log line; an alert is
// logged and waits until a test or a typed command presses its button (PressAlertButton).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class NativeShare
{
    class Alert
    {
        public string Button;
        public Action<string> Callback;
    }

    static readonly List<Alert> _openAlerts = new List<Alert>();

    public static void Share(string body, string filePath, string url, string subject, string mimeType, bool chooser, string chooserText)
    {
        Debug.Log("[Share] " + mimeType + (string.IsNullOrEmpty(subject) ? "" : " \"" + subject + "\"") + ": " + body
            + (string.IsNullOrEmpty(url) ? "" : " " + url) + (string.IsNullOrEmpty(filePath) ? "" : " file " + filePath));
    }

    public static void ShowNativeAlertMessage(string title, string message, string button, string gameObjectName, Action<string> callback)
    {
        Debug.Log("[Alert] " + title + ": " + message + " [" + button + "]");
        lock (_openAlerts) _openAlerts.Add(new Alert { Button = button, Callback = callback });
    }

    // For tests and typed commands: presses the button of the oldest open alert; false when none is open.
    public static bool PressAlertButton()
    {
        Alert alert;
        lock (_openAlerts)
        {
            if (_openAlerts.Count == 0) return false;
            alert = _openAlerts[0];
            _openAlerts.RemoveAt(0);
        }
        Debug.Log("[Alert] pressed " + alert.Button);
        if (alert.Callback != null) alert.Callback(alert.Button);
        return true;
    }
}
