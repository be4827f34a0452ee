/*
 * Serializable settings for one background image: pixel size, offset, scale, alpha and a sort
 * flag, defaulting to full scale and opacity, with the image kept as bytes while the live texture
 * is excluded from serialization.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace DesignDoll
{
    [Serializable]
    public class BackGroundTextureNode
    {
        public int w, h;
        public Vector2 positionOffset;
        public float scale, alpha;
        public bool TextureSort;
        [NonSerialized]
        public Texture2D tex;        // 背景画像
        public Byte[] texData;

        public BackGroundTextureNode()
            : base()
        {
            scale = 1;
            alpha = 1;
            TextureSort = true;
        }
    }
}
