using System;
using Interface;
using Microsoft.Xna.Framework;
using Xunit;

namespace DesignDoll.Tests
{
    // "Fit the camera to the selection" sizes the view from the box of the selected objects.
    public class CameraTests
    {
        [Fact]
        public void AFaceOnBoxNeedsLessRoomThanAnEdgeOnOne()
        {
            Vector3 center = Vector3.Zero;
            float faceOn = 0;
            CameraFit.GetCameraFitRange(new Vector3(-1), new Vector3(1), 0, 0, 0, ref center, ref faceOn);
            Assert.Equal(Vector3.Zero, center);
            Assert.Equal(Math.Sqrt(2), faceOn, 3); // the circle round the square face

            float turned = 0;
            CameraFit.GetCameraFitRange(new Vector3(-1), new Vector3(1), 45, 30, 0, ref center, ref turned);
            Assert.True(turned > faceOn);
            Assert.True(turned <= Math.Sqrt(3) + 1e-4); // never more than the box's own sphere
        }
    }
}
