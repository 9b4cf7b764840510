/*
 * A weight override for items whose name contains the key; MaxStack is written only when set.
 */
namespace VRPCore.Data
{
    public struct ItemWeight
    {
        public float Weight;
        public int? MaxStack;
    }
}
