/*
 * Pairs a list of vertex integers with a single weight value.
 */
namespace Ascend
{
    using System.Collections.Generic;

    public struct VertexInfluence
    {
        public List<int> Vertices;

        public double Weight;
    }
}
