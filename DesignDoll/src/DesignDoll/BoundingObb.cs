/*
 * Models an oriented box as a center, an orientation matrix and three half lengths, and tests it
 * against other oriented boxes, spheres, rays and swept segments. MoveObb sets the pose and caches
 * the inverse orientation, and SetAABB resizes the box and rebuilds the origin-centered local box
 * used by the ray tests, so queries see a new pose or size only after those calls. The box test
 * uses separating axes, the sphere test measures how far the sphere center lies outside each face
 * slab, and the segment test chains sphere tests. A static helper draws the bounds of model nodes
 * as translucent red boxes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace DesignDoll
{
    /// <summary>
    /// Oriented box whose state lives in private fields; other code changes it only through the
    /// constructor, SetAABB and MoveObb.
    /// </summary>
    [Serializable]
    /// <summary>
    /// OBB同士の当たり判定
    /// </summary>
    public class BoundingObb
    {
        /// <summary>
        /// World-space center, set by MoveObb and subtracted before every local-space test.
        /// </summary>
        public Vector3 c;
        /// <summary>
        /// Orientation whose Right, Up and Backward vectors serve as the box's local X, Y and Z
        /// axes in every test.
        /// </summary>
        Matrix rotMatrix;
        /// <summary>
        /// Half lengths along the local X, Y and Z axes, indexed 0 to 2 to match Right, Up and
        /// Backward.
        /// </summary>
        float[] halfLen;

        /// <summary>
        /// Cached inverse of rotMatrix, reassigned whenever rotMatrix changes, used to bring rays
        /// into local space.
        /// </summary>
        Matrix inverseMatrix;

        /// <summary>
        /// Local-space box spanning -halfLen to +halfLen around the origin, kept in step with
        /// halfLen so the ray tests match the other tests.
        /// </summary>
        BoundingBox aabb;

        /// <summary>
        /// The vector is taken as half lengths, so the local box spans -len to len; the pose starts
        /// at the origin with identity orientation.
        /// </summary>
        public BoundingObb(Vector3 len)
        {
            this.c = Vector3.Zero;
            halfLen = new float[3];
            halfLen[0] = len.X;
            halfLen[1] = len.Y;
            halfLen[2] = len.Z;
            rotMatrix = Matrix.Identity;
            inverseMatrix = Matrix.Invert(rotMatrix);
            aabb = new BoundingBox(-len, len);
        }

        /// <summary>
        /// Changes only the size; center and orientation stay as they are.
        /// </summary>
        public void SetAABB(Vector3 len)
        {
            halfLen[0] = len.X;
            halfLen[1] = len.Y;
            halfLen[2] = len.Z;
            aabb = new BoundingBox(-len, len);
        }

        /// <summary>
        /// Stores the new pose and recomputes the inverse here so the ray methods need not invert
        /// the matrix on each query.
        /// </summary>
        public void MoveObb(Vector3 center, Matrix mat)
        {
            this.c = center;
            rotMatrix = mat;
            inverseMatrix = Matrix.Invert(rotMatrix);
        }

        /// <summary>
        /// Separating-axis test over 15 candidate axes: the three axes of each box and the nine
        /// cross products between them. On each axis, the boxes are apart if the projected center
        /// distance exceeds the sum of the two projected radii, and the method returns false at the
        /// first such axis.
        /// </summary>
        public bool Intersects(BoundingObb obb)
        {
            Vector3 ObbARight = rotMatrix.Right;
            Vector3 ObbAUp = rotMatrix.Up;
            Vector3 ObbABackward = rotMatrix.Backward;

            // Axis vectors scaled by half length; projecting these gives each box's radius on any
            // candidate axis.
            Vector3 ALSep1 = ObbARight * halfLen[0];
            Vector3 ALSep2 = ObbAUp * halfLen[1];
            Vector3 ALSep3 = ObbABackward * halfLen[2];

            Vector3 ObbBRight = obb.rotMatrix.Right;
            Vector3 ObbBUp = obb.rotMatrix.Up;
            Vector3 ObbBBackward = obb.rotMatrix.Backward;

            Vector3 BLSep1 = ObbBRight * obb.halfLen[0];
            Vector3 BLSep2 = ObbBUp * obb.halfLen[1];
            Vector3 BLSep3 = ObbBBackward * obb.halfLen[2];

            Vector3 centerDistance = this.c - obb.c;

            // On one of this box's own axes, its radius is its own extent on that axis, and the
            // other box's radius is the sum of its three projected half axes.
            float r1 = ALSep1.Length();
            float r2 = LenSegOnSeparateAxis(ObbARight, BLSep1, BLSep2, BLSep3);
            float r = Math.Abs(Vector3.Dot(centerDistance, ObbARight));
            if (r > r1 + r2) return false;

            r1 = ALSep2.Length();
            r2 = LenSegOnSeparateAxis(ObbAUp, BLSep1, BLSep2, BLSep3);
            r = Math.Abs(Vector3.Dot(centerDistance, ObbAUp));
            if (r > r1 + r2) return false;

            r1 = ALSep3.Length();
            r2 = LenSegOnSeparateAxis(ObbABackward, BLSep1, BLSep2, BLSep3);
            r = Math.Abs(Vector3.Dot(centerDistance, ObbABackward));
            if (r > r1 + r2) return false;

            r1 = LenSegOnSeparateAxis(ObbBRight, ALSep1, ALSep2, ALSep3);
            r2 = BLSep1.Length();
            r = Math.Abs(Vector3.Dot(centerDistance, ObbBRight));
            if (r > r1 + r2) return false;

            r1 = LenSegOnSeparateAxis(ObbBUp, ALSep1, ALSep2, ALSep3);
            r2 = BLSep2.Length();
            r = Math.Abs(Vector3.Dot(centerDistance, ObbBUp));
            if (r > r1 + r2) return false;

            r1 = LenSegOnSeparateAxis(ObbBBackward, ALSep1, ALSep2, ALSep3);
            r2 = BLSep3.Length();
            r = Math.Abs(Vector3.Dot(centerDistance, ObbBBackward));
            if (r > r1 + r2) return false;


            // For a cross-product axis, the half axis used in the cross is perpendicular to it and
            // projects to zero, so only the other two half axes of each box are summed. The axis
            // is left unnormalized: both sides of the comparison scale by its length. When the two
            // axes are parallel the cross is zero, giving 0 > 0, which never separates.
            Vector3 Sep = Vector3.Cross(ObbARight, ObbBRight);
            r1 = LenSegOnSeparateAxis(Sep, ALSep2, ALSep3);
            r2 = LenSegOnSeparateAxis(Sep, BLSep2, BLSep3);
            r = Math.Abs(Vector3.Dot(centerDistance, Sep));
            if (r > r1 + r2) return false;

            Sep = Vector3.Cross(ObbARight, ObbBUp);
            r1 = LenSegOnSeparateAxis(Sep, ALSep2, ALSep3);
            r2 = LenSegOnSeparateAxis(Sep, BLSep1, BLSep3);
            r = Math.Abs(Vector3.Dot(centerDistance, Sep));
            if (r > r1 + r2) return false;

            Sep = Vector3.Cross(ObbARight, ObbBBackward);
            r1 = LenSegOnSeparateAxis(Sep, ALSep2, ALSep3);
            r2 = LenSegOnSeparateAxis(Sep, BLSep1, BLSep2);
            r = Math.Abs(Vector3.Dot(centerDistance, Sep));
            if (r > r1 + r2) return false;

            Sep = Vector3.Cross(ObbAUp, ObbBRight);
            r1 = LenSegOnSeparateAxis(Sep, ALSep1, ALSep3);
            r2 = LenSegOnSeparateAxis(Sep, BLSep2, BLSep3);
            r = Math.Abs(Vector3.Dot(centerDistance, Sep));
            if (r > r1 + r2) return false;

            Sep = Vector3.Cross(ObbAUp, ObbBUp);
            r1 = LenSegOnSeparateAxis(Sep, ALSep1, ALSep3);
            r2 = LenSegOnSeparateAxis(Sep, BLSep1, BLSep3);
            r = Math.Abs(Vector3.Dot(centerDistance, Sep));
            if (r > r1 + r2) return false;

            Sep = Vector3.Cross(ObbAUp, ObbBBackward);
            r1 = LenSegOnSeparateAxis(Sep, ALSep1, ALSep3);
            r2 = LenSegOnSeparateAxis(Sep, BLSep1, BLSep2);
            r = Math.Abs(Vector3.Dot(centerDistance, Sep));
            if (r > r1 + r2) return false;

            Sep = Vector3.Cross(ObbABackward, ObbBRight);
            r1 = LenSegOnSeparateAxis(Sep, ALSep1, ALSep2);
            r2 = LenSegOnSeparateAxis(Sep, BLSep2, BLSep3);
            r = Math.Abs(Vector3.Dot(centerDistance, Sep));
            if (r > r1 + r2) return false;

            Sep = Vector3.Cross(ObbABackward, ObbBUp);
            r1 = LenSegOnSeparateAxis(Sep, ALSep1, ALSep2);
            r2 = LenSegOnSeparateAxis(Sep, BLSep1, BLSep3);
            r = Math.Abs(Vector3.Dot(centerDistance, Sep));
            if (r > r1 + r2) return false;

            Sep = Vector3.Cross(ObbABackward, ObbBBackward);
            r1 = LenSegOnSeparateAxis(Sep, ALSep1, ALSep2);
            r2 = LenSegOnSeparateAxis(Sep, BLSep1, BLSep2);
            r = Math.Abs(Vector3.Dot(centerDistance, Sep));
            if (r > r1 + r2) return false;

            return true;
        }

        /// <summary>
        /// Sums, over each local axis, how far the sphere center lies beyond that axis's face slab,
        /// then compares the length of that vector with the radius.
        /// </summary>
        public bool Intersects(BoundingSphere sphere)
        {
            var pushVec = Vector3.Zero;

            for (int i = 0; i < 3; i++)
            {
                float len = halfLen[i];
                // An axis with zero or negative half length adds nothing to the push, so the
                // center's offset along that axis is ignored.
                if (len <= 0)
                    continue;
                Vector3 dir = Vector3.Zero;
                switch (i)
                {
                    case 0:
                        dir = rotMatrix.Right;
                        break;
                    case 1:
                        dir = rotMatrix.Up;
                        break;
                    case 2:
                        dir = rotMatrix.Backward;
                        break;
                }


                // Offset of the center along the axis, as a fraction of the half length; values
                // above 1 lie outside the slab.
                float l = Math.Abs(Vector3.Dot(sphere.Center - c, dir) / len);

                if (l > 1)
                {
                    // The added length is the distance past the face. Example: half length 2,
                    // center 5 along Right, gives l = 2.5 and a term of length (2.5 - 1) * 2 = 3.
                    pushVec += (1 - l) * len * dir;
                }

            }
            return pushVec.Length() <= sphere.Radius;
        }
        /// <summary>
        /// Moves the ray into the box's local frame by subtracting the center and applying the
        /// inverse orientation, then tests it against the local box; returns the hit distance or
        /// null.
        /// </summary>
        public float? Intersects(Ray ray)
        {
            // Ray is a struct, so these assignments change only the local copy, not the caller's
            // ray.
            ray.Direction = Vector3.Transform(ray.Direction, inverseMatrix);
            ray.Position -= c;
            ray.Position = Vector3.Transform(ray.Position, inverseMatrix);

            //回転が加えられた レイとのあたり判定を行う
            return aabb.Intersects(ray);
        }
        /// <summary>
        /// Same as the plain ray test, and also reports which half of the box along local Z the hit
        /// point lies in. On a miss, flg is left unchanged.
        /// </summary>
        public float? Intersects(Ray ray, ref bool flg)
        {
            ray.Direction = Vector3.Transform(ray.Direction, inverseMatrix);
            ray.Position -= c;
            ray.Position = Vector3.Transform(ray.Position, inverseMatrix);

            float? res = aabb.Intersects(ray);
            if (res == null)
                return null;

            // Hit point in local space, found by walking the local ray by the returned distance.
            Vector3 v = ray.Position + ray.Direction * (float)res;
            if (v.Z > 0)
                flg = true;
            else
                flg = false;

            return res;
        }
        /// <summary>
        /// True only when the ray hits the local box at a distance no greater than len; a miss
        /// gives false.
        /// </summary>
        public bool Intersects(Ray ray, float len)
        {
            ray.Direction = Vector3.Transform(ray.Direction, inverseMatrix);
            ray.Position -= c;
            ray.Position = Vector3.Transform(ray.Position, inverseMatrix);

            float? res = aabb.Intersects(ray);
            if (res == null)
                return false;

            return res <= len ? true : false;
        }

        /// <summary>
        /// Approximates a swept sphere of radius r from start to end by sphere tests spaced r
        /// apart, plus a final sphere at end. Example: start 0, end 10 on X, r 3 tests centers 0,
        /// 3, 6, 9 and then 10.
        /// </summary>
        public bool Intersects(Vector3 start, Vector3 end, float r)
        {
            Vector3 dec = Vector3.Normalize(end - start) * r;

            float max = (end - start).Length();
            Vector3 temp = start;

            // When start equals end, max is 0 and the loop is skipped, so only the end sphere is
            // tested.
            while ((temp - start).Length() < max)
            {
                BoundingSphere sp = new BoundingSphere(temp, r);
                if (Intersects(sp))
                {
                    return true;
                }

                temp += dec;
            }

            var spere = new BoundingSphere(end, r);
            if (Intersects(spere))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 分離軸に射影された軸成分から射影線分の長さを求める
        /// </summary>
        /// <param name="Sep">分割軸</param>
        /// <param name="e1">座標軸１</param>
        /// <param name="e2">座標軸２</param>
        /// <param name="e3">座標軸３</param>
        /// <returns></returns>
        float LenSegOnSeparateAxis(Vector3 Sep, Vector3 e1, Vector3 e2, Vector3 e3)
        {
            float r1 = Math.Abs(Vector3.Dot(Sep, e1));
            float r2 = Math.Abs(Vector3.Dot(Sep, e2));
            float r3 = Math.Abs(Vector3.Dot(Sep, e3));
            return r1 + r2 + r3;
        }

        /// <summary>
        /// Two-axis form used for cross-product axes, where the third half axis projects to zero.
        /// </summary>
        float LenSegOnSeparateAxis(Vector3 Sep, Vector3 e1, Vector3 e2)
        {
            float r1 = Math.Abs(Vector3.Dot(Sep, e1));
            float r2 = Math.Abs(Vector3.Dot(Sep, e2));

            return r1 + r2;
        }

        /// <summary>
        /// Draws every model node's meshBounding as a translucent red box with the camera's view
        /// and projection; it uses no BoundingObb instance.
        /// </summary>
        public static void DebugDraw()
        {
            BasicEffect effect = new BasicEffect(Interface.MainWindow.GraphicsDevice);
            Color col = new Color(1, 0, 0);
            col.A = 125;
            effect.View = Camera.view;
            effect.Projection = Camera.projection;

            // Twelve triangles indexing the eight corners below.
            short[] indexArray = {
            2, 0, 1,  1, 3, 2, //0 + 1
            4, 0, 2,  2, 6, 4, //2 + 3

            5, 1, 0,  0, 4, 5, //4 + 5
            7, 3, 1,  1, 5, 7, //6 + 7

            6, 2, 3,  3, 7, 6, //8 + 9
            4, 6, 7,  7, 5, 4  //10+ 11
            };

            var ib = new IndexBuffer(Interface.MainWindow.GraphicsDevice,
            IndexElementSize.SixteenBits, indexArray.Length, BufferUsage.None);

            VertexPositionColor[] vert = new VertexPositionColor[8];

            ib.SetData<short>(indexArray);
            Interface.MainWindow.GraphicsDevice.Indices = ib;

            foreach (UC_ObjectListNode ucode in TCObject.ObjListPanel.Children)
            {
                if (ucode.type == PropertyWindowType.MODEL)
                {
                    var aabb = ucode.meshBounding;
                    // Corner index bits select max over min: bit 0 picks Y, bit 1 picks Z, bit 2
                    // picks X.
                    vert[0] = new VertexPositionColor(new Vector3(aabb.Min.X, aabb.Min.Y, aabb.Min.Z), col);
                    vert[1] = new VertexPositionColor(new Vector3(aabb.Min.X, aabb.Max.Y, aabb.Min.Z), col);
                    vert[2] = new VertexPositionColor(new Vector3(aabb.Min.X, aabb.Min.Y, aabb.Max.Z), col);
                    vert[3] = new VertexPositionColor(new Vector3(aabb.Min.X, aabb.Max.Y, aabb.Max.Z), col);
                    vert[4] = new VertexPositionColor(new Vector3(aabb.Max.X, aabb.Min.Y, aabb.Min.Z), col);
                    vert[5] = new VertexPositionColor(new Vector3(aabb.Max.X, aabb.Max.Y, aabb.Min.Z), col);
                    vert[6] = new VertexPositionColor(new Vector3(aabb.Max.X, aabb.Min.Y, aabb.Max.Z), col);
                    vert[7] = new VertexPositionColor(new Vector3(aabb.Max.X, aabb.Max.Y, aabb.Max.Z), col);

                    var vb = new VertexBuffer(Interface.MainWindow.GraphicsDevice, typeof(VertexPositionColor), vert.Length, BufferUsage.None);
                    vb.SetData<VertexPositionColor>(vert);
                    Interface.MainWindow.GraphicsDevice.SetVertexBuffer(vb);

                    foreach (var pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        // Draws 12 triangles over the 8 vertices with the shared index buffer.
                        Interface.MainWindow.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 8, 0, 12);
                    }
                }
            }
        }
    }
}
