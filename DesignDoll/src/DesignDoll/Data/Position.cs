/*
 * Holds a placement as a position plus a rotation quaternion and builds XNA matrices from them; a
 * new instance sits at the origin with no rotation.
 */
using Microsoft.Xna.Framework;

namespace DesignDoll
{
    [System.Serializable()]
    public class PositionTagData : Data
    {
        public float Pos_X { get; protected set; }
        public float Pos_Y { get; protected set; }
        public float Pos_Z { get; protected set; }
        public Quaternion RotQua { get; protected set; }

        public float oldPos_X { get; protected set; }
        public float oldPos_Y { get; protected set; }
        public float oldPos_Z { get; protected set; }
        public Quaternion oldRotQua { get; protected set; }

        public override void CheckOldVersion(int version) { }

        public PositionTagData()
            : base(PropertyWindowType.POSITION)
        {
            Pos_X = 0;
            Pos_Y = 0;
            Pos_Z = 0;
            RotQua = Quaternion.Identity;
        }

        /// <summary>
        /// Rotation comes first in the product, so under XNA's row-vector convention a point is
        /// rotated about the origin and then moved to (Pos_X, Pos_Y, Pos_Z).
        /// </summary>
        public Matrix GetWorldMatrix()
        {
            return Matrix.CreateFromQuaternion(RotQua)
                        * Matrix.CreateTranslation(Pos_X, Pos_Y, Pos_Z);
        }

        public Matrix GetRotationMatrix()
        {
            return Matrix.CreateFromQuaternion(RotQua);
        }

        public Matrix GetTranslationMatrix()
        {
            return Matrix.CreateTranslation(Pos_X, Pos_Y, Pos_Z);
        }
    }
}
