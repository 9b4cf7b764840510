/*
 * Culture-invariant, case-insensitive string checks; ContainsIgnoreCase gives false for a null
 * source, since null compared with zero is false.
 */
using System;

namespace VRPCore;

public static class StringExtensions
{
    public static bool ContainsIgnoreCase(this string source, string toCheck)
    {
        return source?.IndexOf(toCheck, StringComparison.InvariantCultureIgnoreCase) >= 0;
    }

    public static bool EqualsIgnoreCase(this string source, string toCheck)
    {
        return string.Equals(source, toCheck, StringComparison.InvariantCultureIgnoreCase);
    }
}
