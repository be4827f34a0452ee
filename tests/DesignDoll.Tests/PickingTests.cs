using DesignDoll;
using Microsoft.Xna.Framework;
using Xunit;

namespace DesignDoll.Tests
{
    // Picking bones and boxes in the 3D view tests rays and boxes against oriented boxes.
    public class PickingTests
    {
        [Fact]
        public void RotatedBoxesCollideOnlyWhenNoAxisSeparatesThem()
        {
            BoundingObb a = new BoundingObb(new Vector3(1, 1, 1));
            BoundingObb b = new BoundingObb(new Vector3(1, 1, 1));

            // turned 45°, the edge of b reaches 1.414 towards a: centres 2.3 apart touch
            b.MoveObb(new Vector3(2.3f, 0, 0), Matrix.CreateRotationZ(MathHelper.PiOver4));
            Assert.True(a.Intersects(b));

            b.MoveObb(new Vector3(2.3f, 0, 0), Matrix.Identity);
            Assert.False(a.Intersects(b));
        }

        [Fact]
        public void ARayIsTestedInTheBoxOwnFrame()
        {
            BoundingObb box = new BoundingObb(new Vector3(1, 0.1f, 1));
            box.MoveObb(new Vector3(0, 5, 0), Matrix.CreateRotationX(MathHelper.PiOver2));

            // stood upright, the thin slab is 1 high: a ray at y = 5.5 hits it, one at 6.5 passes over
            Assert.NotNull(box.Intersects(new Ray(new Vector3(0, 5.5f, -10), Vector3.Backward)));
            Assert.Null(box.Intersects(new Ray(new Vector3(0, 6.5f, -10), Vector3.Backward)));
        }

        // Drawing hides, by degenerate triangles, the base mesh triangles that picking skips.
        [Fact]
        public void DrawnIndicesDropTheTrianglesPickingSkips()
        {
            // vertices 0-2 body, 3 left hand, 4 right foot, 5 face; triangles body, body+hand, body+foot, body+face
            bool[] hand = { false, false, false, true, false, false };
            bool[] foot = { false, false, false, false, true, false };
            ModelParts.DrawParts[] parts = { ModelParts.DrawParts.Body, ModelParts.DrawParts.Body, ModelParts.DrawParts.Body,
                ModelParts.DrawParts.L_Hand, ModelParts.DrawParts.R_Foot, ModelParts.DrawParts.Face };
            ushort[] indices = { 0, 1, 2, 0, 1, 3, 0, 2, 4, 1, 2, 5 };
            bool[] allParts = { true, true, true, true, true, true, true, true, true, true, true, true, true, true, true };
            bool[] noFace = (bool[])allParts.Clone();
            noFace[(int)ModelParts.DrawParts.Face] = false;

            // a hand tag hides the doll's own hand, a foot tag its own foot, an unticked part its triangles
            Assert.Equal(new ushort[] { 0, 1, 2, 0, 0, 0, 0, 2, 4, 1, 2, 5 }, ObjectListNodeMath.VisibleIndices(indices, true, false, allParts, hand, foot, parts));
            Assert.Equal(new ushort[] { 0, 1, 2, 0, 1, 3, 0, 0, 0, 1, 2, 5 }, ObjectListNodeMath.VisibleIndices(indices, false, true, allParts, hand, foot, parts));
            Assert.Equal(new ushort[] { 0, 1, 2, 0, 1, 3, 0, 2, 4, 1, 1, 1 }, ObjectListNodeMath.VisibleIndices(indices, false, false, noFace, hand, foot, parts));
        }
    }
}
