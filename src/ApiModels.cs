/*
 * Plain reply shapes: a success flag with a currency object, a bare status string, and token
 * fields with an error slot.
 */
using UnityEngine;

public struct SimpleCurrencyRequest
{
    public bool success;
    public CurrencyResponse virtualCurrency;
}

public struct SimpleResponse
{
    public string status;
}

public struct TokenResponse
{
    public string access_token;
    public int expires_in;
    public string id_token;
    public string refresh_token;
    public string token_type;
    public string error;
}
