/*
 * Holds link parameters that Newtonsoft.Json maps to and from the keys deeplink, passthrough and
 * is_deferred.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class SingularLinkParams
{
    [JsonProperty(PropertyName = "deeplink")]
    public string Deeplink    
    {
        get { return _deeplink; }
        set { _deeplink = value; }
    }
    private string _deeplink = null;

    [JsonProperty(PropertyName = "passthrough")]
    public string Passthrough
    {
        get { return _passthrough; }
        set { _passthrough = value; }
    }
    private string _passthrough = null;

    [JsonProperty(PropertyName = "is_deferred")]
    public bool IsDeferred
    {
        get { return _isDeferred; }
        set { _isDeferred = value; }
    }
    /// <summary>
    /// Fields absent from the JSON keep their defaults: both strings stay null and IsDeferred stays
    /// false.
    /// </summary>
    private bool _isDeferred;
}
