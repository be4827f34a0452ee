using DesignDoll;
using Microsoft.Xna.Framework;
using PipelineLibrary;
using Xunit;

namespace DesignDoll.Tests
{
    // Scenes, presets and undo copies are BinaryFormatter copies of classes that hold XNA values.
    public class SaveTests
    {
        [Fact]
        public void TagDataAndEffectKeepTheirXnaValuesWhenCopied()
        {
            PositionTagData tag = new PositionTagData();
            Quaternion turn = Quaternion.CreateFromYawPitchRoll(0.3f, 0.2f, 0.1f);
            // AllData.SetData writes tag values the same way, through reflection
            typeof(PositionTagData).GetProperty("RotQua").SetValue(tag, turn);
            typeof(PositionTagData).GetProperty("Pos_X").SetValue(tag, 12.5f);

            PositionTagData copy = tag.CloneDeep();
            Assert.NotSame(tag, copy);
            Assert.Equal(turn, copy.RotQua);
            Assert.Equal(12.5f, copy.Pos_X);

            EffectSetting effect = new EffectSetting();
            effect.RimColor = new Vector3(0.1f, 0.2f, 0.3f);
            Assert.Equal(new Vector3(0.1f, 0.2f, 0.3f), effect.CloneDeep().RimColor);
        }

        [Fact]
        public void ScenesAreStampedWithTheFourPartProgramVersion()
        {
            // Twd.SaveAction writes it into every .twd; files below 3950 get their cameras reset on loading
            Assert.Equal(3980, NetworkCheck.GetThisVer());
        }

        [Fact]
        public void QuatTransformAppliesTheLeftOneFirst()
        {
            QuatTransform local = new QuatTransform(Quaternion.Identity, new Vector3(1, 0, 0));
            QuatTransform parent = new QuatTransform(Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.PiOver2), new Vector3(0, 5, 0));

            // the child's offset is turned by the parent, then moved with it
            QuatTransform global = local * parent;
            Vector3 position = global.Translation;
            Assert.Equal(0, position.X, 4);
            Assert.Equal(5, position.Y, 4);
            Assert.Equal(-1, position.Z, 4);
        }
    }
}
