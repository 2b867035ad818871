using System;
using Newtonsoft.Json;


[Serializable]
public class GoogleReceiptPayload
{
    public GooglePlayReceiptJson GooglePlayReceiptJson;
}

/// <summary>
/// Field names must match the Google Play receipt keys exactly for JSON mapping.
/// </summary>
[Serializable]
public class GooglePlayReceiptJson
{
    public string orderId;
    public string packageName;
    public string productId;
    public long purchaseTime;
    /// <summary>
    /// An integer state code as the store reports it.
    /// </summary>
    public int purchaseState;
    public string purchaseToken;
    public bool acknowledged;
    public string signature;
    public SkuDetails skuDetails;

    //skuDetails is a string that gets converted into json hence the need to create an sub object inside this schema
}


/// <summary>
/// Mapped with Newtonsoft attributes, since skuDetails arrives as a nested JSON string.
/// </summary>
public class SkuDetails
{
    [JsonProperty("productId")]
    public string productId { get; set; }

    [JsonProperty("type")]
    public string type { get; set; }  // "subs" or "inapp"

    [JsonProperty("title")]
    public string title { get; set; }

    [JsonProperty("name")]
    public string name { get; set; }

    [JsonProperty("price")]
    public string price { get; set; }  // Formatted price string, e.g., "$2.49"

    /// <summary>
    /// Price in millionths of the currency unit: "$2.49" arrives as 2490000. Being an int, it
    /// cannot hold prices above about 2147 units.
    /// </summary>
    [JsonProperty("price_amount_micros")]
    public int price_amount_micros { get; set; }

    [JsonProperty("price_currency_code")]
    public string price_currency_code { get; set; }

    [JsonProperty("description")]
    public string description { get; set; }

    [JsonProperty("skuDetailsToken")]
    public string skuDetailsToken { get; set; }  // Token used for additional processing
}
