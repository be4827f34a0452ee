using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using DesignDoll;
using Xunit;

namespace DesignDoll.Tests
{
    // CheckDefaultFile copies these to the user's folders on first start; the program then reads them back.
    public class DefaultFileTests
    {
        [Fact]
        public void EveryDefaultFileReadsBackAsTheClassItsReaderExpects()
        {
            foreach (PropertyInfo p in typeof(Resource_Default.Properties.Resources).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                if (p.PropertyType != typeof(byte[])) continue;
                object data;
                using (MemoryStream stream = new MemoryStream((byte[])p.GetValue(null)))
                {
                    data = new BinaryFormatter { SurrogateSelector = new XnaSurrogateSelector() }.Deserialize(stream);
                }

                string expected = p.Name == "keySetting" ? "KeyConfigNodeVer3_8_0"
                    : p.Name == "layoutSetting" ? "LayoutNodeVer3_9_8"
                    : p.Name.StartsWith("HandPreset") ? "HandLibraryNode"
                    : p.Name.StartsWith("FootPreset") ? "FootLibraryNode"
                    : "EffectSetting";
                Assert.Equal(expected, data.GetType().Name);

                if (expected.EndsWith("LibraryNode"))
                {
                    // the library icon shows a 200x200 BGRA thumbnail and names the file after the preset
                    Assert.Equal(200 * 200 * 4, ((byte[])data.GetType().GetField("thumbnail").GetValue(data)).Length);
                    Assert.StartsWith(p.Name + ".", (string)data.GetType().GetField("fileName").GetValue(data));
                }
            }
        }
    }
}
