using System;

/// <summary>
/// Reply of the sign-in service's signInWithPassword, and of the backend's /token/login as its
/// Data. Field names are the service's JSON keys.
/// </summary>
[Serializable]
public class LoginResponseData
{
    public string localId;
    public string email;
    public string displayName;
    public string idToken;
    public string refreshToken;
}

/// <summary>
/// Body of the signInWithPassword request.
/// </summary>
[Serializable]
public class LoginRegisterRequestData
{
    public string email;
    public string password;
    public bool returnSecureToken;
}

/// <summary>
/// Body of the sendOobCode request; requestType "PASSWORD_RESET" asks for the reset email.
/// </summary>
[Serializable]
public class ResetPasswordRequestData
{
    public string email;
    public string requestType;
}

/// <summary>
/// Reply of the securetoken service when a refresh token is exchanged for a new id token.
/// </summary>
[Serializable]
public class ExchangeRefreshTokenData
{
    public string id_token;
    public string refresh_token;
}
