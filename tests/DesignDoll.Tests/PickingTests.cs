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
    }
}
