// Stand-in for the BezierSolution asset's namespace, which src imports without using any of its types.
namespace BezierSolution
{
    internal class Marker
    {
    }
}
