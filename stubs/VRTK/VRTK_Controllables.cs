// Stand-in for VRTK 3.x (VR Toolkit), namespace VRTK.Controllables: imported by EnableOnSDKLoad, no member used.
// Holds one small internal marker type only, so that the using directive resolves.
namespace VRTK.Controllables
{
    internal static class ControllablesNamespaceMarker
    {
    }
}
