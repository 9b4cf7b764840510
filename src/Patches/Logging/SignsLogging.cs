/*
 * Declares an empty internal class with no patches or members.
 */

namespace VRPCore.Patches.Logging
{
    internal class SignsLogging
    {

	}
}
