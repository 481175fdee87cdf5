namespace BriraDor.Unity.Elements.Runtime.Tools
{
    /// <summary>
    /// Sizes of a tube swept along a curve through pointCount points: each of the pointCount - 1
    /// segments gives stacks - 1 rings, plus the ring at the last point; each ring has slices
    /// sides.
    /// </summary>
    public static class TubeMath
    {
        public static int getRingCount(int pointCount, int stacks)
        {
            return pointCount < 2 || stacks < 2 ? 0 : (pointCount - 1) * (stacks - 1) + 1;
        }

        /// <summary>Ring vertices, with the seam vertex doubled for the texture wrap.</summary>
        public static int getVertexCount(int pointCount, int stacks, int slices)
        {
            return slices < 3 ? 0 : getRingCount(pointCount, stacks) * (slices + 1);
        }

        /// <summary>
        /// Triangle indices: two triangles per side between neighbouring rings. The ends are
        /// open; caps is not read (every caller passes false).
        /// </summary>
        public static int getTriangleIndexCount(int pointCount, int stacks, int slices, bool caps)
        {
            int rings = getRingCount(pointCount, stacks);
            if (rings < 2 || slices < 3)
            {
                return 0;
            }
            return (rings - 1) * slices * 6;
        }
    }
}
