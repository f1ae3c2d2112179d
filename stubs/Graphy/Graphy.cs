// Stand-in for Graphy (Tayx.Graphy), namespace Tayx.Graphy.Graph_Management: imported by AIBrain, no member used.
// Holds one small internal marker type only, so that the using directive resolves.
namespace Tayx.Graphy.Graph_Management
{
    internal static class GraphManagementNamespaceMarker
    {
    }
}
