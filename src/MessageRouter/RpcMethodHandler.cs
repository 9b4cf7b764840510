/*
 * Base type for objects that take one routed RPC message and return a bool from Process. What that
 * result means is left to the subclasses and their caller.
 */

namespace VRPCore.MessageRouter
{
    /// <summary>
    /// Abstract base class for RPC method handlers in the VRP Core mod.
    /// Provides a common interface for processing routed RPC messages.
    /// Derived classes implement Process to handle specific RPC method hashes.
    /// </summary>
    public abstract class RpcMethodHandler
    {
        public abstract bool Process(ZRoutedRpc.RoutedRPCData routedRpcData);
    }
}
