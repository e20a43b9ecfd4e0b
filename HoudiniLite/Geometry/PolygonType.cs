/*
 * Enumerates five polygon kinds: triangles, quads, and their strip and fan variants.
 */
namespace HoudiniLite
{
    public enum PolygonType
    {
        Triangle,
        Quad,
        TriangleStrip,
        QuadStrip,
        TriangleFan,
    }
}
