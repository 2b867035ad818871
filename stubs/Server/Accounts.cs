// Stand-in for the user store behind the sign-in service (Firebase Authentication) and the game's
// backend: in-memory accounts and the opaque tokens issued to them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

public class Account
{
    public string LocalId;
    public string Email;
    public string Password;
    public string DisplayName;
    public bool IsStudent;
}

public class Grant
{
    public Account Account;
    public string IdToken;
    public string RefreshToken;
}

public class Accounts
{
    private readonly object gate = new object();
    private readonly Dictionary<string, Account> byEmail = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Grant> idTokens = new Dictionary<string, Grant>();
    private readonly Dictionary<string, Account> refreshTokens = new Dictionary<string, Account>();

    /// <summary>
    /// Returns null when the email already has an account.
    /// </summary>
    public Account Add(string email, string password, string displayName, bool isStudent)
    {
        lock (gate)
        {
            if (byEmail.ContainsKey(email))
            {
                return null;
            }
            string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            Account account = new Account
            {
                LocalId = RandomNumberGenerator.GetString(letters, 28),
                Email = email,
                Password = password,
                DisplayName = displayName,
                IsStudent = isStudent
            };
            byEmail[email] = account;
            return account;
        }
    }

    public Account Find(string email)
    {
        lock (gate)
        {
            Account account;
            byEmail.TryGetValue(email ?? "", out account);
            return account;
        }
    }

    public Account FindById(string localId)
    {
        lock (gate)
        {
            return byEmail.Values.FirstOrDefault(a => a.LocalId == localId);
        }
    }

    public void Delete(Account account)
    {
        lock (gate)
        {
            byEmail.Remove(account.Email);
            foreach (string token in idTokens.Where(p => p.Value.Account == account).Select(p => p.Key).ToList())
            {
                idTokens.Remove(token);
            }
            foreach (string token in refreshTokens.Where(p => p.Value == account).Select(p => p.Key).ToList())
            {
                refreshTokens.Remove(token);
            }
        }
    }

    /// <summary>
    /// Id and refresh tokens here are 48 lowercase hex characters from random bytes, and id tokens
    /// never lapse with time; only ExpireIdTokens or ExpireAllTokens removes them. Firebase
    /// Authentication issues id tokens as signed JWTs that expire after an hour.
    /// </summary>
    public Grant Issue(Account account)
    {
        lock (gate)
        {
            Grant grant = new Grant
            {
                Account = account,
                IdToken = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(24)),
                RefreshToken = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(24))
            };
            idTokens[grant.IdToken] = grant;
            refreshTokens[grant.RefreshToken] = account;
            return grant;
        }
    }

    /// <summary>
    /// Null unless the token is an id token issued here and not yet expired by /admin.
    /// </summary>
    public Grant FromIdToken(string idToken)
    {
        lock (gate)
        {
            Grant grant;
            idTokens.TryGetValue(idToken ?? "", out grant);
            return grant;
        }
    }

    /// <summary>
    /// A fresh pair for a refresh token issued here; null otherwise.
    /// </summary>
    public Grant Refresh(string refreshToken)
    {
        lock (gate)
        {
            Account account;
            if (!refreshTokens.TryGetValue(refreshToken ?? "", out account))
            {
                return null;
            }
            return Issue(account);
        }
    }

    public void ExpireIdTokens()
    {
        lock (gate)
        {
            idTokens.Clear();
        }
    }

    public void ExpireAllTokens()
    {
        lock (gate)
        {
            idTokens.Clear();
            refreshTokens.Clear();
        }
    }
}
