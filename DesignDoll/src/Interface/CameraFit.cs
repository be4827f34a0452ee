/*
 * Computes how far a bounding sphere around an axis-aligned box can shrink while the box still
 * fills the view for a camera at a given yaw, pitch and roll. It builds the box's eight corners
 * and the sphere through them. It then places an orthographic camera on that sphere, projects the
 * corners into a unit viewport and scales the radius by the largest distance from the viewport
 * centre, doubled.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;

namespace Interface
{
    class CameraFit
    {
        /// <summary>
        /// 特定の横と縦のアングルのカメラを任意のロールで回転させた場合に、フィットさせる想定の矩形が十分に収まる球の情報を取得する
        /// </summary>
        /// <param name="min">想定矩形の最小値</param>
        /// <param name="max">想定矩形の最大値</param>
        /// <param name="angleW">横アングル(度)</param>
        /// <param name="angleH">縦アングル(度)</param>
        /// <param name="roll">カメラ回転(度)</param>
        /// <param name="center">望む球の中心</param>
        /// <param name="radius">描写したい球が入った状態でradiusを返す</param>
        public static void GetCameraFitRange(Vector3 min, Vector3 max, float angleW, float angleH, float roll,
                                    ref Vector3 center, ref float radius)
        {
            //----矩形の8つ頂点
            Vector3[] positions = new Vector3[8];
            // Corners 0–3 are min with one axis swapped to max, and corners 4–7 are max with one
            // axis swapped to min.
            positions[0] = min;
            positions[1] = min;
            positions[2] = min;
            positions[3] = min;
            positions[4] = max;
            positions[5] = max;
            positions[6] = max;
            positions[7] = max;
            positions[1].X = max.X;
            positions[2].Y = max.Y;
            positions[3].Z = max.Z;
            positions[5].X = min.X;
            positions[6].Y = min.Y;
            positions[7].Z = min.Z;

            //----矩形全体が入る理想球を作る
            center = (min + max) / 2.0f;
            radius = (min - center).Length();

            //----Viewもどき
            Viewport view = new Viewport(0, 0, 1, 1);
            float k = float.MinValue;
            Vector2 center2D = new Vector2(0.5f);

            //カメラ位置作って、向きからVP変換用Matrix作って、さらに回転。
            Vector3 vector = Vector3.Transform(Vector3.Backward, Matrix.CreateRotationY(MathHelper.ToRadians(angleW)));
            // The pitch axis is taken from the yaw-only direction, which is horizontal, so the
            // cross product with Up is never zero.
            Vector3 side = Vector3.Cross(vector, Vector3.Up);
            vector = Vector3.Transform(vector, Matrix.CreateFromAxisAngle(side, MathHelper.ToRadians(angleH)));
            Vector3 eye = center + vector * radius;
            Quaternion quaternion = Quaternion.CreateFromAxisAngle(vector, MathHelper.ToRadians(roll));
            // The up vector is perpendicular to the view direction and is rotated by the roll
            // about that direction.
            Matrix viewMatrix = Matrix.CreateLookAt(eye, center, Vector3.Transform(Vector3.Cross(side, vector), quaternion));

            //理想何方体でProject
            //この時点でRadiusは理想行動体サイズの半分なので、アスペクトを考えないなら*2.0fで平行投影作る思想で。
            Matrix projectionMatrix = Matrix.CreateOrthographic(radius * 2, radius * 2, 0.001f, 10000);

            //理想球もどきのViewPortで2D座標にして、中央からのずれで比較。
            for (int i = 0; i < 8; i++)
            {
                Vector3 pos = view.Project(positions[i], projectionMatrix, viewMatrix, Matrix.Identity);
                float tmp = (new Vector2(pos.X, pos.Y) - center2D).Length();
                if (tmp > k)
                    k = tmp;
            }
            k *= 2.0f;
            // For a unit cube (−1..1) at yaw 0, pitch 0 and roll 0, r = 1.732, the corners project
            // to an offset of 1.414 / 3.464 = 0.408, so k = 0.816 and the radius becomes 1.414.
            // The clamp means the radius never grows and never drops below 0.1% of the original.
            radius = radius * Math.Min(1.0f, Math.Max(0.001f, k));
            return;
        }
    }
}
