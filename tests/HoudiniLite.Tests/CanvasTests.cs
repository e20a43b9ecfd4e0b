/*
 * Checks a canvas end to end: two boxes get unique titles, viewing the second and traversing
 * yields its cube mesh of eight points and six quads, and deleting it clears the result and frees
 * its name.
 */
using HoudiniLite;
using NodeEditorFramework;
using Xunit;

namespace HoudiniLite.Tests
{
    public class CanvasTests
    {
        [Fact]
        public void NodesGetUniqueNamesTheViewNodeGivesTheResultAndDeletingFreesTheName()
        {
            var canvas = Graph.NewCanvas();
            var box = canvas.Add<NodePrimitiveBox>();
            var box1 = canvas.Add<NodePrimitiveBox>();
            // The second node of a type gets the type's title with a numeric suffix, while the
            // first keeps the plain title.
            Assert.Equal("Box", box.Title);
            Assert.Equal("Box1", box1.Title);

            NodeEditorCallbacks.OnSetViewNode(box1);
            canvas.TraverseAll();
            var mesh = Assert.IsType<MeshData>(canvas.GetResult());
            Assert.Equal(8, mesh.GetVertices().Length);
            Assert.Equal(6, mesh.GetPolygons().Length);
            Assert.All(mesh.GetPolygons(), p => Assert.Equal(4, p.Indices.Count));

            // Deleting the view node leaves the canvas with no result, while the other box is
            // still found under its own name.
            box1.Delete();
            Assert.Null(canvas.GetResult());
            Assert.Null(canvas.GetNode("Box1"));
            Assert.True(canvas.IsNameValid("Box1"));
            Assert.Same(box, canvas.GetNode("Box"));
        }
    }
}
