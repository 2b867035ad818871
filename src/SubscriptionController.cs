/*
 * Sells an annual subscription through Unity IAP and reports it to a backend. Start loads any
 * saved record, prefixes the product id with the lowercased app identifier and starts store
 * initialization. OnInitialized stores the controller that every price, purchase and subscription
 * check needs. A purchase runs through ProcessPurchase, receipt validation,
 * RetrieveInfoFromReceipt and then PostSubscriptionToBackend, which calls
 * PostAccountCreationFailureRequest when the response fails. The shared userInfo gathers account
 * details and the receipt token. The hasProcessed flag, set by UpdateResponseMessage, ends the
 * result popup's spinner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using System;
using UnityEngine.Purchasing.Security;
using TMPro;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

public class SubscriptionController : MonoBehaviour, IDetailedStoreListener
{
    // Unity IAP objects 
    private IStoreController m_StoreController;

    [SerializeField]
    private FirebaseManager firebaseManagerScript;
    [SerializeField]
    private ServerCommunication serverCommunicationScript;

    [SerializeField]
    private string packageName;
    /// <summary>
    /// Holds only the suffix until ProductSetup prepends the package name, and the inspector value
    /// is what gets prefixed.
    /// </summary>
    [SerializeField]
    public string annualSubscriptionProductId = ".annual_subscription";

    [SerializeField]
    private GameObject openSubscriptionPanelButton;

    [SerializeField]
    private GameObject subscriptionPanel;
    [SerializeField]
    private TextMeshProUGUI subscriptionRegisterPrice;
    [SerializeField]
    private TextMeshProUGUI subscriptionOnlyPrice;

    [Header("Result Popup")]
    [SerializeField]
    private GameObject resultPopup;
    [SerializeField]
    private TextMeshProUGUI resultMessage;
    [SerializeField]
    private GameObject resultSpinner;
    [SerializeField]
    private GameObject resultReturnButton;

    /// <summary>
    /// Cleared when a purchase starts and set by UpdateResponseMessage; SpawnResultPopup waits on
    /// it.
    /// </summary>
    private bool hasProcessed;

    [SerializeField]
    private TextMeshProUGUI debugText;
    /// <summary>
    /// Request data for the backend, filled from saved prefs, from SetUserInfo and from store
    /// receipts.
    /// </summary>
    private UserInfo userInfo = new UserInfo();


    void Start()
    {
        serverCommunicationScript = GameObject.Find("Server Communication Manager").GetComponent<ServerCommunication>();
        packageName = Application.identifier;

        // Reuses the saved subscription record whenever the isSubscribed key exists; otherwise
        // only the package name is known.
        if (PlayerPrefsHandler.HasValueSaved("isSubscribed"))
        {
            userInfo = PlayerPrefsHandler.GetSubcriptionData();
        }
        else
        {
            userInfo.package_name = packageName;
        }

        // The full product id must be built before it is registered with the store.
        ProductSetup();
        InitializePurchasing();
    }

    private void ProductSetup()
    {
        // For example, the identifier com.Example.Game becomes
        // com.example.game.annual_subscription.
        annualSubscriptionProductId = packageName.ToLower() + annualSubscriptionProductId;
    }

    void InitializePurchasing()
    {
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Registered as a subscription type, which IsSubscribed later reads through
        // SubscriptionManager.
        builder.AddProduct(annualSubscriptionProductId, ProductType.Subscription);

        // The result arrives later through OnInitialized or OnInitializeFailed on this object.
        UnityPurchasing.Initialize(this, builder);
    }

    public void SetSubscriptionPriceText()
    {
        // Needs OnInitialized to have run first, since m_StoreController is assigned only there.
        Product _subscriptionProduct = m_StoreController.products.WithStoreSpecificID(annualSubscriptionProductId);
        ProductMetadata productMetadata = _subscriptionProduct.metadata;

        string _localizedPriceString = productMetadata.localizedPriceString;
        string _isoCurrencyCode = productMetadata.isoCurrencyCode;

        // A price string of 4.99 with the code EUR shows as "4.99 EUR" on both labels.
        subscriptionRegisterPrice.text = _localizedPriceString + " " + _isoCurrencyCode;
        subscriptionOnlyPrice.text = _localizedPriceString + " " + _isoCurrencyCode;
    }

    public void BuySubscription()
    {
        // Reset before each purchase so the popup waits for this purchase's outcome.
        hasProcessed = false;
        m_StoreController.InitiatePurchase(annualSubscriptionProductId);

        // The popup opens at once and keeps spinning until a success, failure or error message
        // calls UpdateResponseMessage.
        StartCoroutine(SpawnResultPopup());

    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("In-App Purchasing successfully initialized");
        m_StoreController = controller;

        // Hides the subscribe button when the store already reports an active subscription.
        if (IsSubscribed(annualSubscriptionProductId))
        {
            openSubscriptionPanelButton.SetActive(false);
        }

        SetSubscriptionPriceText();
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Forwards to the overload that takes a message, passing none.
        OnInitializeFailed(error, null);
    }

    public void OnInitializeFailed(InitializationFailureReason error, string message)
    {
        var errorMessage = $"Purchasing failed to initialize. Reason: {error}.";

        if (message != null)
        {
            errorMessage += $" More details: {message}";
        }
        Debug.Log(errorMessage);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Product purchasedProduct = args.purchasedProduct;
        // Records the store's product id on the shared request data before validation.
        userInfo.subscription_id = purchasedProduct.definition.id;

        Debug.Log("Purchase Complete - Product: " + purchasedProduct.definition.id);

        // The validator is built from the tangle data and the app identifier. Validate throws on a
        // bad receipt, and the catch shows that as an error message.
        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);

        try
        {
            IPurchaseReceipt[] result = validator.Validate(args.purchasedProduct.receipt);
            RetrieveInfoFromReceipt(result);

            PostSubscriptionToBackend();
        }
        catch (Exception e)
        {
            UpdateResponseMessage("Error: " + e.Message);
        }

        // Returns Complete in every case, including when validation throws.
        return PurchaseProcessingResult.Complete;
    }

    private void RetrieveInfoFromReceipt(IPurchaseReceipt[] result)
    {
        Debug.Log("Receipt is valid. Contents:");
        foreach (IPurchaseReceipt productReceipt in result)
        {
            Debug.Log(productReceipt.productID);
            Debug.Log(productReceipt.purchaseDate);
            Debug.Log(productReceipt.transactionID);

            // A receipt that matches neither store type is only logged.
            GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
            if (null != google)
            {
                Debug.Log("PURCHASE TOKEN FROM GOOGLE: " + google.purchaseToken);
                userInfo.purchase_token = google.purchaseToken;
                userInfo.type = "Android";

                // Marks the user as subscribed and saves the record that Start reloads on the next
                // launch.
                PlayerPrefsHandler.SaveData("isSubscribed", true);
                PlayerPrefsHandler.SaveSubscriptionData(userInfo.type, userInfo.email, userInfo.display_name, packageName, annualSubscriptionProductId);
            }

            AppleInAppPurchaseReceipt apple = productReceipt as AppleInAppPurchaseReceipt;
            if (null != apple)
            {
                Debug.Log(apple.originalTransactionIdentifier);
                Debug.Log(apple.subscriptionExpirationDate);
                Debug.Log(apple.cancellationDate);
                Debug.Log(apple.quantity);

                // On iOS, the original transaction identifier goes into the purchase_token field.
                userInfo.purchase_token = apple.originalTransactionIdentifier;
                userInfo.type = "Ios";
                PlayerPrefsHandler.SaveData("isSubscribed", true);
                PlayerPrefsHandler.SaveSubscriptionData(userInfo.type, userInfo.email, userInfo.display_name, packageName, annualSubscriptionProductId);
            }
        }
    }

    /// Function for extracting purchase token 
    private UserInfo GetSubscriptionPurchaseToken()
    {
        // Validates the product's current receipt again, so userInfo holds the latest token and
        // platform; Validate can throw here.
        Product _consumableProduct = m_StoreController.products.WithStoreSpecificID(annualSubscriptionProductId);
        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);

        IPurchaseReceipt[] result = validator.Validate(_consumableProduct.receipt);
        RetrieveInfoFromReceipt(result);
        return userInfo;
    }

    ////////////////////////
    //// HANDLER METHOD ////
    ////////////////////////
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        string errorMessage = "Purchase failed - ";
        // Any reason not listed gets the "Unkown error." text.
        switch (failureReason)
        {
            case PurchaseFailureReason.UserCancelled:
                errorMessage += "Purchase cancelled by user.";
                break;
            case PurchaseFailureReason.PurchasingUnavailable:
                errorMessage += "Purchasing currently unnavailable.";
                break;
            case PurchaseFailureReason.ProductUnavailable:
                errorMessage += "Product currently unnavailable.";
                break;
            default:
                errorMessage += "Unkown error.";
                break;
        }
        Debug.Log(errorMessage);
        UpdateResponseMessage(errorMessage);
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureDescription failureDescription)
    {
        string errorMessage = "Purchase failed - ";
        // ExistingPurchasePending, SignatureInvalid and any reason not listed add no text, so only
        // the prefix is shown.
        switch (failureDescription.reason)
        {
            case PurchaseFailureReason.UserCancelled:
                errorMessage += "Purchase cancelled by user.";
                break;
            case PurchaseFailureReason.PurchasingUnavailable:
                errorMessage += "Purchasing currently unnavailable.";
                break;
            case PurchaseFailureReason.ProductUnavailable:
                errorMessage += "Product currently unnavailable.";
                break;
            case PurchaseFailureReason.Unknown:
                errorMessage += "Unkown error.";
                break;
            case PurchaseFailureReason.ExistingPurchasePending:
                break;
            case PurchaseFailureReason.SignatureInvalid:
                break;
        }

        Debug.Log(errorMessage);
        UpdateResponseMessage(errorMessage);
    }

    public bool IsSubscribed(string subscriptionID)
    {
        Product subProduct = m_StoreController.products.WithID(subscriptionID);
        // With no receipt there is nothing to check, so the user counts as not subscribed.
        if (subProduct.receipt == null)
        {
            return false;
        }
        // Only a definite True counts; False and Unsupported both return false.
        return new SubscriptionManager(subProduct, null).getSubscriptionInfo().isSubscribed() == Result.True;
    }


    /////////////////
    // UI METHODS //
    ///////////////
    public void UpdateResponseMessage(string message)
    {
        // Setting the flag lets SpawnResultPopup hide the spinner and show the return button.
        hasProcessed = true;
        resultMessage.text = message;
    }

    public void ToggleSubscriptionPanel()
    {
        SetSubscriptionPriceText();
        // Refreshes the price on every toggle, so the store must already be initialized.
        subscriptionPanel.SetActive(!subscriptionPanel.activeInHierarchy);
    }

    public void ToggleResultPopup()
    {
        // Puts the popup back into its processing state whichever way it is toggled.
        resultPopup.SetActive(!resultPopup.activeInHierarchy);
        resultSpinner.SetActive(true);
        resultMessage.text = "Processing request...";
        resultReturnButton.SetActive(false);
    }

    IEnumerator SpawnResultPopup()
    {
        resultPopup.SetActive(true);
        // Checks every frame until hasProcessed becomes true.
        yield return new WaitUntil(() => hasProcessed);
        resultSpinner.SetActive(false);
        resultReturnButton.SetActive(true);
    }

    //////////////////////////
    //// DATABASE METHODS ////
    //////////////////////////
    public void SetUserInfo(string email, string name, string password)
    {
        // Stores account details that PostSubscriptionToBackend later sends along with the receipt
        // token.
        userInfo.email = email;
        userInfo.display_name = name;
        userInfo.password = password;
    }

    /// <summary>
    /// Async request that posts the subscription and account data to the backend 
    /// </summary>
    public async void PostSubscriptionToBackend()
    {
        string baseURL = serverCommunicationScript.GetBaseURL();

        string endPoint = $"";

        // The token and platform come from a fresh receipt validation, and the app version is
        // added before serializing.
        UserInfo userInfo = GetSubscriptionPurchaseToken();
        userInfo.version = Application.version;
        // Uses Unity's JsonUtility, so only the fields it can serialize reach the body.
        string requestData = JsonUtility.ToJson(userInfo);

        try
        {
            using (HttpClient client = new HttpClient())
            {

                client.DefaultRequestHeaders.Clear();
                // The body's content type is also set by the StringContent passed to PostAsync.
                client.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");
                client.DefaultRequestHeaders.TryAddWithoutValidation("X-App-Version", Application.version);
                // Posts to the base URL plus endPoint, and the response body is read whether or
                // not the status is a success.
                HttpResponseMessage response = await client.PostAsync(baseURL + endPoint, new StringContent(requestData, Encoding.UTF8, "application/json"));

                string result = await response.Content.ReadAsStringAsync();

                // On success the account flow closes: the subscription panel if it is open,
                // otherwise the register panel.
                if (response.IsSuccessStatusCode)
                {
                    Debug.Log("POST SUBSCRIPTION API message: " + result);

                    UpdateResponseMessage("Success! Use your credentials to login.");

                    firebaseManagerScript.ClearGeneralOutput();
                    if (subscriptionPanel.activeInHierarchy)
                    {
                        ToggleSubscriptionPanel();
                    }
                    else
                    {
                        firebaseManagerScript.ToggleRegisterPanel();
                    }
                }
                else
                {
                    Debug.Log("FAILED TO CREATE ACCOUNT message: " + result);
                    // A failed status is reported through a second request instead of directly in
                    // the popup.
                    PostAccountCreationFailureRequest();
                }
            }

        }
        catch (Exception e)
        {
            Debug.LogError("Error: " + e.Message);
            UpdateResponseMessage("Error: " + e.Message);
        }
    }

    public async void PostAccountCreationFailureRequest(bool isDifferentSession = false)
    {
        if (isDifferentSession)
        {
            // When isDifferentSession is true, this call opens its own waiting popup; otherwise
            // the popup started by BuySubscription is reused.
            StartCoroutine(SpawnResultPopup());
        }

        string baseURL = serverCommunicationScript.GetBaseURL();
        string endPoint = "/subscription/create/failure";

        UserInfo userInfo = this.userInfo;
        // The password is cleared before the body is built.
        userInfo.password = "";
        string requestData = JsonUtility.ToJson(userInfo);

        Debug.Log("email data: " + requestData);

        try
        {
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");
                client.DefaultRequestHeaders.TryAddWithoutValidation("X-App-Version", Application.version);
                HttpResponseMessage response = await client.PostAsync(baseURL + endPoint, new StringContent(requestData, Encoding.UTF8, "application/json"));

                string result = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    Debug.Log("POST SUBSCRIPTION API message: " + result);
                    string _message = "Subscription purchased but account creation failed. An email was sent to the Numero support team.";
                    UpdateResponseMessage(_message);
                }
                else
                {
                    Debug.Log("FAILED TO SEND EMAIL - API message: " + result);
                    FailureMessage errorMessage = JsonUtility.FromJson<FailureMessage>(result);
                    UpdateResponseMessage("Failed to create account, please get in touch with our support team.");
                }
            }

        }
        catch (Exception e)
        {
            Debug.LogError("Error: " + e.Message);
        }
    }
}
