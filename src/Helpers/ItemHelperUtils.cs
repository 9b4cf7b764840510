/*
 * DeathPatch imports this class statically but calls none of its members.
 */
namespace VRPCore;

public static class ItemHelperUtils
{
}
