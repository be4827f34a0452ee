/*
 * Two fixed byte layouts for a skinned model vertex, one without and one with a texture
 * coordinate. Each field is pinned by FieldOffset, so the struct can be handed to the graphics
 * device as raw vertex data. Both layouts start with position, four bone indices, blend weights
 * and normal. The UV layout adds a texture coordinate before the color. In both, the Color field
 * and four single-byte channel fields overlap the same four bytes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DesignDoll
{
    /// <summary>
    /// FxCommon
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public struct VertexC4D_baseModel
    {
        /// <summary>
        /// Position takes bytes 0–11 (three floats), and each later offset follows from the size of
        /// the field before it.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffset(0)]
        public Vector3 Position;
        /// <summary>
        /// The four bone indices are single bytes packed into bytes 12–15, so a vertex refers to at
        /// most four bones, each numbered 0–255.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffset(12)]
        public byte BlendIndices_0;
        [System.Runtime.InteropServices.FieldOffset(13)]
        public byte BlendIndices_1;
        [System.Runtime.InteropServices.FieldOffset(14)]
        public byte BlendIndices_2;
        [System.Runtime.InteropServices.FieldOffset(15)]
        public byte BlendIndices_3;
        /// <summary>
        /// Bytes 16–31 hold four floats, one weight for each of the four indices above.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffset(16)]
        public Vector4 BlendWeight;
        [System.Runtime.InteropServices.FieldOffset(32)]
        public Vector3 Normal;
        /// <summary>
        /// Color and the byte fields Color_R..Color_A share bytes 44–47, so writing one channel
        /// byte changes Color and the reverse; the struct ends at 48 bytes.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffset(44)]
        public Color Color;
        [System.Runtime.InteropServices.FieldOffset(44)]
        public byte Color_R;
        [System.Runtime.InteropServices.FieldOffset(45)]
        public byte Color_G;
        [System.Runtime.InteropServices.FieldOffset(46)]
        public byte Color_B;
        [System.Runtime.InteropServices.FieldOffset(47)]
        public byte Color_A;
        
        
    };

    /// <summary>
    /// Matches the base layout up to Normal, then inserts two floats of texture coordinate at
    /// 44–51, which pushes the color to 52 and makes the vertex 56 bytes.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public struct VertexC4D_uvModel
    {
        [System.Runtime.InteropServices.FieldOffset(0)]
        public Vector3 Position;
        [System.Runtime.InteropServices.FieldOffset(12)]
        public byte BlendIndices_0;
        [System.Runtime.InteropServices.FieldOffset(13)]
        public byte BlendIndices_1;
        [System.Runtime.InteropServices.FieldOffset(14)]
        public byte BlendIndices_2;
        [System.Runtime.InteropServices.FieldOffset(15)]
        public byte BlendIndices_3;
        [System.Runtime.InteropServices.FieldOffset(16)]
        public Vector4 BlendWeight;
        [System.Runtime.InteropServices.FieldOffset(32)]
        public Vector3 Normal;
        [System.Runtime.InteropServices.FieldOffset(44)]
        public Vector2 TextureCoordinate;
        /// <summary>
        /// Color and the four channel bytes again overlap, here at bytes 52–55.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffset(52)]
        public Color Color;
        [System.Runtime.InteropServices.FieldOffset(52)]
        public byte Color_R;
        [System.Runtime.InteropServices.FieldOffset(53)]
        public byte Color_G;
        [System.Runtime.InteropServices.FieldOffset(54)]
        public byte Color_B;
        [System.Runtime.InteropServices.FieldOffset(55)]
        public byte Color_A;
    };
}
