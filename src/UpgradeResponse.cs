/*
 * Server replies for an upgrade, carrying the vehicle, currency and honor fields, and for an
 * updated vehicle with its status.
 */
using UnityEngine;

public struct UpgradeResponse
{
    public bool success;
    public PlayerVehicle upgradeObject;
    public CurrencyResponse virtualCurrency;
    public bool honorChanged;
    public GetHonorResponse honorResponse;
}

public struct UpdatedVehicleDataStruct
{
    public string status;
    public PlayerVehicle vehicle;
}
