/*
 * Declares a serializable struct that holds no fields or data.
 */
using System;

[Serializable]
public struct BundleItem
{
}
