using Interface.Properties;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PipelineLibrary;
using System;

namespace DesignDoll
{
    /// <summary>
    /// 選択中のFKコントローラーの骨を3軸の輪(FKmanipulator)で回す
    /// </summary>
    static class FKManipulator
    {
        //ドラッグ中の対象と軸
        private static ControlListIndexPair target;
        private static int axis = -1;
        private static Vector3 center, axisVec, startVec;
        private static Quaternion startUser, startGlobal;

        //選択中の最初のFKコントローラー
        private static ControlListIndexPair GetTarget()
        {
            foreach (ControlListIndexPair p in PropertyWindow_Pose.TempSelectedList)
            {
                if (p.poseTagData.ControlList[p.ControlIndex].controlType == ControlObject.ControlType.FK
                    && p.ObjectNode.AfterScaleOffsetReverseTransform != null)
                {
                    return p;
                }
            }
            return null;
        }

        private static int GetBone(ControlListIndexPair p)
        {
            return p.poseTagData.ControlList[p.ControlIndex].RootBone;
        }

        //骨の位置と向きに置いたマニピュレータのワールド行列
        private static Matrix GetWorld(ControlListIndexPair p)
        {
            QuatTransform bone = p.ObjectNode.AfterScaleOffsetReverseTransform[GetBone(p)];
            return Matrix.CreateScale(Settings.Default.FKControlerRange / 10f) * Matrix.CreateFromQuaternion(bone.Rotation)
                * Matrix.CreateTranslation(bone.Translation) * p.ObjectNode.worldMatrix;
        }

        //メッシュ名の頭文字(Xrotation等)から軸
        private static int GetAxis(ModelMesh mesh)
        {
            return string.IsNullOrEmpty(mesh.Name) ? -1 : "XYZ".IndexOf(char.ToUpper(mesh.Name[0]));
        }

        /// <summary>
        /// 輪をクリックしたか
        /// </summary>
        public static bool HitTest()
        {
            axis = -1;
            target = GetTarget();
            if (target == null) return false;

            Matrix world = GetWorld(target);
            Ray ray = MouseInfo.ScreenRay;
            float nearest = float.MaxValue;
            foreach (ModelMesh mesh in Contents.ManipulatorFKModel.Meshes)
            {
                int a = GetAxis(mesh);
                if (a < 0) continue;
                Vector3 normal = Vector3.Normalize(Vector3.TransformNormal(a == 0 ? Vector3.UnitX : a == 1 ? Vector3.UnitY : Vector3.UnitZ, world));
                float? t = ray.Intersects(new Plane(normal, -Vector3.Dot(normal, world.Translation)));
                if (!t.HasValue || t.Value >= nearest) continue;

                //輪の半径付近をクリックしたら当たり
                Vector3 hit = ray.Position + ray.Direction * t.Value;
                float radius = mesh.BoundingSphere.Radius * world.Right.Length();
                if (Math.Abs((hit - world.Translation).Length() - radius) > radius * 0.15f) continue;

                nearest = t.Value;
                axis = a;
                axisVec = normal;
                center = world.Translation;
                startVec = hit - center;
            }
            if (axis < 0) return false;

            startUser = target.poseTagData.userTransform[GetBone(target)].Rotation;
            startGlobal = target.poseTagData.reverseTransform[GetBone(target)].Rotation;
            return true;
        }

        /// <summary>
        /// クリックした輪の軸まわりに骨を回す
        /// </summary>
        public static void Drag()
        {
            if (target == null || axis < 0) return;

            Ray ray = MouseInfo.ScreenRay;
            float? t = ray.Intersects(new Plane(axisVec, -Vector3.Dot(axisVec, center)));
            if (!t.HasValue) return;
            Vector3 vec = ray.Position + ray.Direction * t.Value - center;
            float angle = (float)Math.Atan2(Vector3.Dot(axisVec, Vector3.Cross(startVec, vec)), Vector3.Dot(startVec, vec));
            if (float.IsNaN(angle)) return;

            //ワールドの軸をオブジェクトのローカルへ
            Matrix invWorld = target.ObjectNode.InvertWorldMatrix;
            invWorld.Translation = Vector3.Zero;
            Quaternion rot = Quaternion.CreateFromAxisAngle(Vector3.Normalize(Vector3.Transform(axisVec, invWorld)), angle);

            //親 * バインドポーズ の回転はクリック時から変わらない
            Quaternion baseRot = startGlobal * Quaternion.Inverse(startUser);
            PropertyWindow_Pose.SetUserTransformRot(target.poseTagData, GetBone(target), Quaternion.Inverse(baseRot) * rot * startGlobal);
            PropertyWindow_Pose.RecalculationReverse(target.ObjectNode, target.poseTagData);
            MouseInfo.ToolActionFlg = true;
        }

        /// <summary>
        /// 輪の描画
        /// </summary>
        public static void Draw()
        {
            ControlListIndexPair p = GetTarget();
            if (p == null || !p.ObjectNode.ObjectDrawFlg) return;

            Matrix world = GetWorld(p);
            Interface.MainWindow.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            Interface.MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterNoneCullMode;
            foreach (ModelMesh mesh in Contents.ManipulatorFKModel.Meshes)
            {
                int a = GetAxis(mesh);
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.World = world;
                    effect.View = Camera.view;
                    effect.Projection = Camera.projection;
                    effect.Alpha = Settings.Default.FKControlerAlpha;
                    effect.DiffuseColor = a == 0 ? Settings.Default.FKControlerXColor
                        : a == 1 ? Settings.Default.FKControlerYColor : Settings.Default.FKControlerZColor;
                }
                mesh.Draw();
            }
            Interface.MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullCounterClockwiseFaceMode;
        }
    }
}
