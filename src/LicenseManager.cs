using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Offline school activation. A signed token binds a name, and the verified token is stored
/// encrypted in the app's persistent data folder.
/// </summary>
public static class LicenseManager
{
    // Hard‑coded RSA public key (XML format)
    private const string PublicKeyXml = 
        "<RSAKeyValue>"
      +   "<Modulus>seURddkbgnUa81DGMj7wcok2G8d5G/YTtW6m3dh72ewIY282shaCz0D0zHieGFpz83uLUq5ziHSYegzf1gfNsTkiWfqMCTGvOKxdQJXK+8d5Qj03QKdjkq8SZNiX3PWV6e+3zK3jLLwQRwbhUw7TdeGiq8VrGe7nvyhEUwgfjla36ayUTLLfABexrXH5ZwieOw/s6CZpFrbBz1Ig6xzVxEFfaQlqlk9v5EPouf4leURZiPowrKONW0GGLe1BEV0YppLJRlFHyUtB6mYoQuIIOWJXTE1A5cHbBq/cbRIy2HMYYfx2X8YcC+5ya3etlCSm0e53VD+w5P0CuN3I5/5dHQ==</Modulus>"
      +   "<Exponent>AQAB</Exponent>"
      + "</RSAKeyValue>";


    // Where we store the activation on disk:
    private static readonly string LicenseFilePath = Path.Combine(
        Application.persistentDataPath,
        "activation.dat"
    );

    // AES key & IV for encrypting/decrypting that file
    private static readonly byte[] AesKey = Encoding.UTF8.GetBytes("16bytekey1234567");  
    /// <summary>
    /// The key is 16 bytes, so AES uses its 128-bit size.
    /// </summary>
    private static readonly byte[] AesIV  = new byte[16];  // zeros

    // Data carried inside the signed license (version, name):
    [Serializable]
    public class LicensePayload
    {
        public string version;
        public string name;
    }

    // Record written to the activation file:
    [Serializable]
    private class ActivationRecord
    {
        public string license;
        public string name;
        public string activatedAt;
    }

    // Activation status values:
    public enum ActivationStatus
    {
        NotActivated,
        ActivatedValid,
        ActivatedInvalid
    }

    /// <summary>
    /// Steps:
    /// 1) If no file → NotActivated
    /// 2) Read & decrypt
    /// 3) Parse ActivationRecord
    /// 4) Base64Url‐decode signature & payload, verify with public key
    /// 5) Compare payload.name to enteredName (lowercase)
    /// </summary>
    public static ActivationStatus CheckActivationWithName(
        string enteredName,
        out LicensePayload payload)
    {
        payload = null;

        // 1) If no file yet → not activated
        if (!File.Exists(LicenseFilePath))
            return ActivationStatus.NotActivated;

        // Any read, decrypt or parse failure is reported as ActivatedInvalid, not NotActivated.
        // Only a missing file counts as never activated.
        try
        {
            // 2) Read encrypted bytes → decrypt → UTF8 text
            byte[] encryptedBytes = File.ReadAllBytes(LicenseFilePath);
            byte[] plainBytes   = AesDecrypt(encryptedBytes);
            string recordJson   = Encoding.UTF8.GetString(plainBytes);

            // 3) Parse the JSON → ActivationRecord
            var record = JsonUtility.FromJson<ActivationRecord>(recordJson);
            if (record == null || string.IsNullOrEmpty(record.license))
            {
                // Corrupted or incomplete JSON
                return ActivationStatus.ActivatedInvalid;
            }

            // 4) Try to verify the signature + payload.name == enteredName.ToLower()
            if (TryVerifyLicense(record.license, enteredName, out payload))
            {
                return ActivationStatus.ActivatedValid;
            }
            else
            {
                return ActivationStatus.ActivatedInvalid;
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("CheckActivation failed: " + ex);
            return ActivationStatus.ActivatedInvalid;
        }
    }

    /// <summary>
    /// Verifies the license for the entered name and, if valid, writes the encrypted activation file.
    /// </summary>
    public static bool TryActivateFromNameAndLicense(
        string enteredName,
        string licenseToken,
        out LicensePayload payload)
    {
        payload = null;

        // 1) Validate signature and payload.name == enteredName.ToLower()
        if (!TryVerifyLicense(licenseToken, enteredName, out payload))
            return false;

        try
        {
            // 2) If valid → create ActivationRecord and write encrypted JSON to disk
            var record = new ActivationRecord
            {
                license     = licenseToken.Trim(),
                name        = enteredName.Trim(),
                activatedAt = DateTime.UtcNow.ToString("o")
            };

            string json        = JsonUtility.ToJson(record);             // “{ \"license\": \"…\", \"name\": \"…\", \"activatedAt\": \"…\" }”
            byte[] plainBytes  = Encoding.UTF8.GetBytes(json);
            byte[] cipherBytes = AesEncrypt(plainBytes);

            File.WriteAllBytes(LicenseFilePath, cipherBytes);
            return true;
        }
        catch (Exception ex)
        {
            Debug.LogError("TryActivate failed: " + ex);
            return false;
        }
    }

    /// <summary>
    /// Method TryVerifyLicense:
    /// - Split licenseToken into [payloadPart, sigPart]
    /// - Base64Url‐decode both
    /// - Verify signature with hard‑coded public key XML
    /// - Check JSON.name == enteredName.ToLowerInvariant()
    /// </summary>
    private static bool TryVerifyLicense(
        string licenseToken,
        string enteredName,
        out LicensePayload payload)
    {
        // Token format is "payload.signature". Both parts are Base64Url, and the signature is RSA
        // with SHA-256 over the raw payload bytes.
        payload = null;
        if (string.IsNullOrWhiteSpace(enteredName) || string.IsNullOrWhiteSpace(licenseToken))
            return false;

        string normalized = enteredName.Trim().ToLowerInvariant();
        string[] parts    = licenseToken.Trim().Split('.');
        // An extra dot or a missing dot rejects the token before any decoding.
        if (parts.Length != 2)
            return false;

        try
        {
            byte[] dataBytes = Base64UrlDecode(parts[0]);
            byte[] sigBytes  = Base64UrlDecode(parts[1]);

            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(PublicKeyXml);
                using (var sha = new SHA256CryptoServiceProvider())
                {
                    // The signature is checked before the JSON is parsed, so unsigned content is
                    // never read into the payload.
                    bool okay = rsa.VerifyData(dataBytes, sha, sigBytes);
                    if (!okay)
                        return false;
                }
            }

            // Signature OK → decode JSON
            string jsonStr = Encoding.UTF8.GetString(dataBytes);
            payload        = JsonUtility.FromJson<LicensePayload>(jsonStr);

            if (payload == null)
                return false;

            // A signed payload still fails if its name or version is blank.
            if (string.IsNullOrWhiteSpace(payload.name) ||
                string.IsNullOrWhiteSpace(payload.version))
            {
                return false;
            }

            // Compare payload.name (trim+lower) to the normalized string
            return payload.name.Trim().ToLowerInvariant() == normalized;
        }
        catch (Exception ex)
        {
            Debug.LogError("License verification failed: " + ex);
            return false;
        }
    }

    /// <summary>
    /// Convert a Base64Url string back into a normal byte[].
    /// </summary>
    private static byte[] Base64UrlDecode(string s)
    {
        s = s.Replace('-', '+').Replace('_', '/');
        // Restores the stripped padding. For example, a length of 22 gives 22 % 4 = 2, so "==" is
        // added. A remainder of 1 is not valid Base64, and the call below throws; callers catch
        // this and return false.
        switch (s.Length % 4)
        {
            case 2: s += "=="; break;
            case 3: s += "=";  break;
        }
        return Convert.FromBase64String(s);
    }

    /// <summary>
    /// AES‑CBC encrypt with fixed Key/IV.
    /// </summary>
    private static byte[] AesEncrypt(byte[] plainBytes)
    {
        // Aes.Create defaults to CBC with PKCS7 padding, so the output length is always a multiple
        // of 16.
        using (Aes aes = Aes.Create())
        {
            aes.Key = AesKey;
            aes.IV  = AesIV;
            using (var enc = aes.CreateEncryptor())
            {
                return enc.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
            }
        }
    }

    /// <summary>
    /// AES‑CBC decrypt with fixed Key/IV.
    /// </summary>
    private static byte[] AesDecrypt(byte[] cipherBytes)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = AesKey;
            aes.IV  = AesIV;
            using (var dec = aes.CreateDecryptor())
            {
                return dec.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
            }
        }
    }
}
