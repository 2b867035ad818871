using System;

/// <summary>
/// The part of google-services.json that FirebaseManager reads: the first client's first API key.
/// </summary>
[Serializable]
public class GoogleServicesData
{
    public Client[] client;

    [Serializable]
    public class Client
    {
        public ApiKey[] api_key;
    }

    [Serializable]
    public class ApiKey
    {
        public string current_key;
    }
}
