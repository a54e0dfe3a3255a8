/*
 * Hashes a string to 32 bits in FNV-1a style: XOR each UTF-16 char in, then multiply, wrapping
 * modulo 2^32.
 */
#pragma warning disable
using System;

internal sealed class Fnv1aHasher
{
    internal static UInt32 ComputeHash(string str)
    {
        UInt32 hash = 0;

        // Null gives 0.
        if (str != null)
        {
            hash = 2166136261;
            for (int i = 0; i < str.Length; i++)
                hash = (str[i] ^ hash) * 16777619;
        }
        return hash;
    }
}
