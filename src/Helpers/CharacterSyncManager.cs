/*
 * DeathPatch imports this class statically but calls none of its members; the death effects it
 * creates come from Player.CreateDeathEffects.
 */
namespace VRPCore.CharacterSync;

public static class CharacterSyncManager
{
}
