/*
 * VIP reply shapes: activation time with vehicles, a bare time, and a vp count.
 */
using UnityEngine;

public struct VipActivationResponse
{
    public ulong time;
    public PlayerVehicle[] vehicles;
}

public struct VipTime
{
    public ulong time;
}

public struct VipPoint
{
    public uint vp;
}
