using System;
using DesignDoll;
using Microsoft.Xna.Framework;
using Xunit;

namespace DesignDoll.Tests
{
    // The joint limits that keep a posed bone inside its natural range.
    public class ConstraintTests
    {
        [Fact]
        public void NeckTurnIsLimitedAndUnlimitedBonesPass()
        {
            Quaternion turn = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(120), 0, 0);

            Quaternion neck = NewConstraint.CheckQuaternion(turn, 12);
            Quaternion expected = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(100), 0, 0);
            Assert.True(Math.Abs(Quaternion.Dot(neck, expected)) > 0.9999f);

            Assert.Equal(turn, NewConstraint.CheckQuaternion(turn, 0));
        }
    }
}
