using System;

/// <summary>
/// Reply of the backend's account posts. Error starts empty, so a success reply without the key
/// still reads as no errors.
/// </summary>
[Serializable]
public class PublicApiRequestResponse
{
    public string[] Error = new string[0];
}

/// <summary>
/// Reply of /token/login: the signed-in user in Data, or the reasons it failed in Error.
/// </summary>
[Serializable]
public class SignInWithBackendResponse
{
    public string[] Error = new string[0];
    public LoginResponseData Data;
}

/// <summary>
/// Body of the account posts sent by ServerCommunication.PostRequestWithHeader.
/// </summary>
[Serializable]
public class CancelSubscriptionRequestData
{
    public string player_id;
}

/// <summary>
/// Body of /account/game-version.
/// </summary>
[Serializable]
public class SetGameVersionRequestData
{
    public string email;
}

/// <summary>
/// Error reply of /subscription/create/failure. SubscriptionController parses it but reads
/// nothing from it, so it has no fields.
/// </summary>
[Serializable]
public class FailureMessage
{
}
