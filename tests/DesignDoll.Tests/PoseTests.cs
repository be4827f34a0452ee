using DesignDoll;
using Microsoft.Xna.Framework;
using Xunit;

namespace DesignDoll.Tests
{
    // The arm and leg controllers solve a two-bone chain (shoulder, elbow, wrist).
    public class PoseTests
    {
        [Fact]
        public void TheWristLandsOnAReachableTargetAndStretchesTowardsAFarOne()
        {
            Vector3 end, normal, center, axis;
            Vector3 elbow = AngleIKObject.Solve(Vector3.Zero, new Vector3(1.2f, 0, 0), 1, 1, Vector3.Down, 0,
                out end, out normal, out center, out axis);

            Assert.True(Vector3.Distance(end, new Vector3(1.2f, 0, 0)) < 1e-4f);
            Assert.Equal(1, Vector3.Distance(Vector3.Zero, elbow), 4);
            Assert.Equal(1, Vector3.Distance(elbow, end), 4);
            Assert.True(elbow.Y < 0); // bent towards the swivel direction

            AngleIKObject.Solve(Vector3.Zero, new Vector3(3, 0, 0), 1, 1, Vector3.Down, 0,
                out end, out normal, out center, out axis);
            Assert.True(Vector3.Distance(end, new Vector3(2, 0, 0)) < 1e-4f);
        }
    }
}
