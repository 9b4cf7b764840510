/*
 * Fills a routed RPC message from a network package and resets a message for reuse.
 * DeserializeFrom reads the header fields in a fixed order, then hands the remaining
 * length-prefixed parameter bytes to ReadPackageTo, which overwrites the message's own parameter
 * package. Clear zeroes the same fields and empties that package.
 */

namespace VRPCore.Handlers
{
    /// <summary>
    /// Provides extension methods for ZRoutedRpc.RoutedRPCData to support deserialization
    /// and cleanup operations. Includes methods for deserializing RPC data from a ZPackage and clearing
    /// all fields for pooling purposes.
    /// </summary>
    public static class RoutedRPCDataExtensions
    {
        /// <summary>
        /// Deserializes a ZPackage into a ZRoutedRpc.RoutedRPCData instance.
        /// </summary>
        /// <param name="routedRpcData">The RoutedRPCData instance to populate.</param>
        /// <param name="sourcePackage">The ZPackage containing serialized data.</param>
        public static void DeserializeFrom(this ZRoutedRpc.RoutedRPCData routedRpcData, ref ZPackage sourcePackage)
        {
            // Read data properties from package
            routedRpcData.m_msgID = sourcePackage.ReadLong();
            // The read order must match the sender's layout: message ID, sender, target peer,
            // target ZDO, method hash, then parameters. Reading in any other order shifts every
            // later field.
            routedRpcData.m_senderPeerID = sourcePackage.ReadLong();
            routedRpcData.m_targetPeerID = sourcePackage.ReadLong();
            routedRpcData.m_targetZDO = sourcePackage.ReadZDOID();
            routedRpcData.m_methodHash = sourcePackage.ReadInt();

            // Copy package data to data's package instance
            sourcePackage.ReadPackageTo(ref routedRpcData.m_parameters);
        }

        /// <summary>
        /// Clears all fields in the ZRoutedRpc.RoutedRPCData instance for object pooling.
        /// </summary>
        /// <param name="routedRpcData">The instance to clear.</param>
        public static void Clear(this ZRoutedRpc.RoutedRPCData routedRpcData)
        {
            routedRpcData.m_msgID = 0;
            routedRpcData.m_senderPeerID = 0;
            routedRpcData.m_targetPeerID = 0;
            routedRpcData.m_targetZDO = new ZDOID();
            routedRpcData.m_methodHash = 0;

            // The parameter package is emptied rather than replaced, so ReadPackageTo can refill
            // the same instance. A null package is skipped.
            routedRpcData.m_parameters?.Clear();            
        }
    }
}
