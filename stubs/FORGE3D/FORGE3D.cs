// Stand-in for FORGE3D (sci-fi effects asset), namespace FORGE3D: imported by SpectatorControllerLogic, no
// member used. Holds one small internal marker type only, so that the using directive resolves.
namespace FORGE3D
{
    internal static class Forge3DNamespaceMarker
    {
    }
}
