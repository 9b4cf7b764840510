/*
 * Restricts the console commands bind and alias to admins. The input is trimmed and lower-cased
 * before the test, so " BIND x" is caught, while longer words such as "binds" fall through to the
 * original method. For a non-admin the prefix prints a refusal and returns false, which stops the
 * command from running.
 */
using HarmonyLib;
using VRPCore.Constants;

namespace VRPCore.Patches.Client
{
    class TerminalDisabled
    {
        [HarmonyPatch(typeof(Terminal), nameof(Terminal.TryRunCommand))]
        class Terminal_TryRunCommand_Patch
        {
            // Return false if bind
            static bool Prefix(string text)
            {
                string input = text.Trim().ToLower();

                // Check for binds or aliases to whitelist Admins
                if (input.StartsWith("bind ") || input == "bind" ||
                    input.StartsWith("alias ") || input == "alias")
                {
                    // Use ClientState to verify admin access
                    if (ZNet.instance != null && ClientState.isAdmin())
                    {
                        return true; // Admins can use the terminal
                    }

                    // Standard client restriction message
                    Console.instance.Print("<color=red>Access Denied:</color> Only Admins can use bind commands.");
                    return false;
                }

                return true;
            }
        }
    }
}
