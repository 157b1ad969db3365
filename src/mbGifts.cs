/*
 * Wraps an array of mailbox gifts in a single field.
 */
using UnityEngine;

public struct mbGifts
{
    public MailBoxGifts[] gifts;
}
