/*
 * Extends GameSparks' DeviceAuthenticationRequest with fluent setters that write deviceId and
 * deviceOS directly into the request's JSON data.
 */
using System.Collections.Generic;
using GameSparks.Api;
using GameSparks.Core;
using GameSparks.Api.Requests;

public class ExDeviceAuthentication : DeviceAuthenticationRequest //: GSTypedRequest
{
    public ExDeviceAuthentication () : base ()
    {
    }

    public ExDeviceAuthentication SetDeviceId(string id)
    {
        var json = (Dictionary<string, object>)JSONData;
        // Dictionary.Add throws on an existing key, so the old entry is removed first; this lets a
        // setter be called more than once.
        json.Remove("deviceId");
        json.Add("deviceId", id);
        return this;
    }
    public ExDeviceAuthentication SetDeviceOS(string os)
    {
        var json = (Dictionary<string, object>)JSONData;
        json.Remove("deviceOS");
        json.Add("deviceOS", os);
        return this;
    }
}
