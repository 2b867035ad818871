/*
 * Serializable account record: credentials, subscription identifiers, purchase token, package and
 * version.
 */
using System;

[Serializable]
public class UserInfo
{
    public string email;
    public string display_name;
    public string password;

    public string type;
    public string subscription_id;
    public string purchase_token;
    public string package_name;
    public string version;
}
