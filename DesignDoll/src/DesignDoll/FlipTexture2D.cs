using Microsoft.Xna.Framework.Graphics;

namespace DesignDoll
{
    /// <summary>
    /// 同じ大きさのテクスチャを複数持ち、書き換えるたびに切り替えて使うクラス
    /// (描画に使用中のテクスチャへSetDataしないため)
    /// </summary>
    public class FlipTexture2D
    {
        private Texture2D[] textures;
        private int index;

        public FlipTexture2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat format, int count)
        {
            textures = new Texture2D[count];
            for (int i = 0; i < count; i++)
            {
                textures[i] = new Texture2D(graphicsDevice, width, height, mipMap, format);
            }
        }

        /// <summary>現在のテクスチャ</summary>
        public Texture2D Texture
        {
            get { return textures[index]; }
        }

        /// <summary>次のテクスチャに切り替える</summary>
        public void Flip()
        {
            index = (index + 1) % textures.Length;
        }
    }
}
