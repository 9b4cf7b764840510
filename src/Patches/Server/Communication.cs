/*
 * Server side of "ServerBroadcast": shows the text in the middle of every player's screen.
 */
namespace VRPCore.Patches.Server;

public static class Communication
{
    public static void RPC_Broadcast(long sender, string text)
    {
        if (ZNet.instance == null || !ZNet.instance.IsServer()) return;

        ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "ShowMessage", (int)MessageHud.MessageType.Center, text);
    }
}
