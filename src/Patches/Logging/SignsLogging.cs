/*
 * Declares an empty internal class with no patches or members.
 */
using UnityEngine;
using HarmonyLib;
using VRPCore.Constants;

namespace VRPCore.Patches.Logging
{
    internal class SignsLogging
    {

	}
}
