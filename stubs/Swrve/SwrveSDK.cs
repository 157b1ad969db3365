// Stand-in for the Swrve Unity SDK (global namespace): SwrveSDK records each call in a public list.
using System.Collections.Generic;

public class SwrveSDK
{
    /// <summary>The user the SDK was initialised for.</summary>
    public string UserId;

    public readonly List<(string name, Dictionary<string, string> payload)> NamedEvents = new List<(string, Dictionary<string, string>)>();
    public readonly List<Dictionary<string, string>> UserUpdates = new List<Dictionary<string, string>>();
    public readonly List<(string currency, double amount)> CurrenciesGiven = new List<(string, double)>();
    public readonly List<(string item, string currency, int cost, int quantity)> Purchases = new List<(string, string, int, int)>();
    public readonly List<(string productId, double price, string currency, int quantity, IapRewards rewards, string purchaseData, string signature)> Iaps =
        new List<(string, double, string, int, IapRewards, string, string)>();

    /// <summary>
    /// No call sends anything to Swrve; each only appends to the lists above, and payload
    /// dictionaries are copied so later caller edits leave the record unchanged.
    /// </summary>
    public void NamedEvent(string name, Dictionary<string, string> payload = null)
    {
        NamedEvents.Add((name, payload == null ? null : new Dictionary<string, string>(payload)));
    }

    public void UserUpdate(Dictionary<string, string> attributes)
    {
        UserUpdates.Add(attributes == null ? null : new Dictionary<string, string>(attributes));
    }

    public void CurrencyGiven(string givenCurrency, double amount)
    {
        CurrenciesGiven.Add((givenCurrency, amount));
    }

    public void Purchase(string item, string currency, int cost, int quantity)
    {
        Purchases.Add((item, currency, cost, quantity));
    }

    public void Iap(int quantity, string productId, double productPrice, string currency, IapRewards rewards)
    {
        Iaps.Add((productId, productPrice, currency, quantity, rewards, null, null));
    }

    public void IapGooglePlay(string productId, double productPrice, string currency, IapRewards rewards, string purchaseData, string dataSignature)
    {
        Iaps.Add((productId, productPrice, currency, 1, rewards, purchaseData, dataSignature));
    }
}
