/*
 * A serializable struct with no fields, so it holds no data.
 */
using System;

[Serializable]
public struct Consumable
{
}
