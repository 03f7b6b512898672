// Replacement for the remote settings server: Serve reads a JSON object of string values from a
// file on this machine and pushes them, as the server does when it has new values.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine.Events;

public static class RemoteConfig
{
    public static UnityEvent<Dictionary<string, string>> OnFetched = new UnityEvent<Dictionary<string, string>>();

    public static void Serve(string path)
    {
        OnFetched.Invoke(JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)));
    }
}
