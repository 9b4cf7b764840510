/*
 * A projectile override for items whose name contains the key; null keeps the projectile's value.
 */
namespace VRPCore.Data
{
    public struct ProjectileStats
    {
        public bool? RespawnItemOnHit;
    }
}
