/*
 * PieceLogging imports the VRPCore.Managers namespace but calls nothing from it; this keeps the
 * namespace declared.
 */
namespace VRPCore.Managers
{
    internal static class ManagersNamespace
    {
    }
}
