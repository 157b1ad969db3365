/*
 * Payment kinds for an offer, with none last at value 3.
 */
using UnityEngine;

public enum SpecialOfferPayment
{
    dm,
    mn,
    rm,
    none
}
