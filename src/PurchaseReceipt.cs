/// <summary>
/// Serializable receipt holding store name, transaction ID and raw payload string.
/// </summary>
[System.Serializable]
public class PurchaseReceipt
{
    public string Store;
    public string TransactionID;
    public string Payload;
}
