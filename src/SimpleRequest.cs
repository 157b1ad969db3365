/*
 * Minimal reply shape that carries only a boolean success flag.
 */
using UnityEngine;

public struct SimpleRequest
{
    public bool success;
}
