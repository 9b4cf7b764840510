/*
 * Picks a random farmer-ward no-access message from the active misc config, with a fixed fallback
 * text.
 */
using System.Collections.Generic;

namespace VRPCore.Data;

public static class MessageData
{
    private static readonly System.Random _rng = new System.Random();

    public static MiscConfig ActiveMisc = new MiscConfig();

    public static string GetFarmerWardMessage()
    {
        List<string> messages = ActiveMisc.FarmerWardNoAccessMessages;
        if (messages == null || messages.Count == 0)
        {
            return "No access.";
        }
        // System.Random is not thread-safe, so every pick shares one lock on it.
        lock (_rng)
        {
            return messages[_rng.Next(messages.Count)];
        }
    }
}
