/*
 * An entry of the balance file's WeaponValues table, which BalanceData only counts.
 */
namespace VRPCore.Data
{
    public struct WeaponStats
    {
    }
}
