/*
 * A response shape with a single string field and nothing else.
 */
using UnityEngine;

public struct debugingResponse
{
    public string degub;
}
