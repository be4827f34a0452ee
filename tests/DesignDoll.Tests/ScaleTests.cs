using DesignDoll;
using Microsoft.Xna.Framework;
using PipelineLibrary;
using Xunit;

namespace DesignDoll.Tests
{
    // The scale tool lengthens a bone: its children move out along the bone by the scale and the offsets.
    public class ScaleTests
    {
        [Fact]
        public void ABoneScaleAndOffsetsMoveItsChildAlongTheBone()
        {
            QuatTransform[] bind = {
                new QuatTransform(Quaternion.Identity, new Vector3(0, 1, 0)),
                new QuatTransform(Quaternion.Identity, new Vector3(0, 0, 3)),
            };
            BoneData bone = new BoneData(bind, bind, new[] { -1, 0 });
            Vector3[] scale = { new Vector3(1, 1, 2), Vector3.One };
            Vector3[] start = { new Vector3(0, 0, 0.5f), Vector3.Zero };
            Vector3[] end = { new Vector3(0, 0, 0.25f), Vector3.Zero };

            QuatTransform[] scaled = ObjectListNodeMath.ScaledBindPose(bone, scale, start, end);

            Assert.Equal(new Vector3(0, 1, 0), scaled[0].Translation);
            Assert.Equal(new Vector3(0, 1, 6.75f), scaled[1].Translation);
        }
    }
}
