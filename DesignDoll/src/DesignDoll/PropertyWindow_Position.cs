/*
 * Drives the move/rotate gizmo for selected position tags on model and box-model nodes, and
 * provides commands that reset, align and turn those tags. On mouse-down, FirstHitTest may hand
 * control to the hand tag; otherwise ManipulatorHitTest picks the nearest gizmo part and stores
 * the selection mode, click point, drag plane, rotation center and clicked tag in static fields.
 * FirstHitTest then copies each selected tag's position and rotation into its old-value fields. On
 * each drag, ActionMove reads those statics and recomputes positions or rotations from the old
 * values, so FirstHitTest must run before any drag. BeforeDraw draws one gizmo per selected tag in
 * the scene, and AfterDraw draws a camera-aligned gizmo in a screen corner. AfterDraw also saves
 * the viewport and matrices that the hit test and drags later unproject the mouse through, and all
 * of this state is static, so every instance shares it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Interface;
using Interface.Properties;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace DesignDoll
{
    /// <summary>
    /// 移動タグプロパティウインドウ
    /// </summary>
    public class PropertyWindow_Position : TagPropertyWindow
    {
        /// <summary>移動ギズモ選択モード</summary>
        public enum PositionManipulatorSelectMode
        {
            /// <summary>X軸</summary>
            Normal_Xaxis,
            /// <summary>Y軸</summary>
            Normal_Yaxis,
            /// <summary>Z軸</summary>
            Normal_Zaxis,
            /// <summary>X回転</summary>
            Normal_Xrotation,
            /// <summary>Y回転</summary>
            Normal_Yrotation,
            /// <summary>Z回転</summary>
            Normal_Zrotation,
            /// <summary>XZ軸</summary>
            Normal_XZaxis,
            /// <summary>X軸</summary>
            Camera_Xaxis,
            /// <summary>Y軸</summary>
            Camera_Yaxis,
            /// <summary>Z軸</summary>
            Camera_Zaxis,
            /// <summary>X回転</summary>
            Camera_Xrotation,
            /// <summary>Y回転</summary>
            Camera_Yrotation,
            /// <summary>Z回転</summary>
            Camera_Zrotation,
            /// <summary>XZ軸</summary>
            Camera_XZaxis,
            /// <summary>選択なし</summary>
            None,
        }
        /// <summary>ギズモ選択モード</summary>           
        public static PositionManipulatorSelectMode manipulatorSelectMode;
        /// <summary>クリック位置</summary>
        public static Vector3 ClickPos;
        /// <summary>クリック時平面</summary>
        public static Plane ClickPlane;
        /// <summary>クリック時の基準タグ情報</summary>
        public static PositionTagData ClickTagData;
        /// <summary>回転中心</summary>
        public static Vector3 TempRotationCenter;
        /// <summary>移動ギズモ用のワールドマトリクス</summary>
        public static Matrix CameraManipulatorWorld;
        /// <summary>移動ギズモ用のビューマトリクス</summary>
        public static Matrix CameraManipulatorView;
        /// <summary>移動ギズモ用のプロジェクションマトリクス</summary>
        public static Matrix CameraManipulatorProjection;
        /// <summary>移動ギズモ用のポイントビュー</summary>
        public static Viewport CameraManipulatorViewport;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PropertyWindow_Position()
            : base(PropertyWindowType.POSITION)
        {
            // ライティングはギズモ側では行わない
            foreach (var mesh in Contents.PositionToolModel.Meshes)
            {
                // Only lights 1 and 2 are switched off, so light 0 still shades the gizmo. This
                // runs on every construction and changes the shared model's effects, not a
                // per-instance copy.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.DirectionalLight1.Enabled = false;
                    effect.DirectionalLight2.Enabled = false;
                }
            }
            // リソースデータを用いた判定処理をメイン側へ登録
            dynamic mainFunc = typeof(MainWindow).GetField("MainFunc").GetValue(null);
            // Installs a predicate in slot 17 of MainWindow's MainFunc; the field is found by
            // reflection and indexed through dynamic, so names and element types are resolved only
            // at run time. If GetField finds nothing, GetValue is called on null and the
            // constructor throws.
            mainFunc[17] = new Func<bool>(() =>
            {
                // ResourceData is read through reflection and dynamic each time the predicate
                // runs, not once at construction, so it sees the current contents.
                dynamic resourceData = typeof(XNAObject).GetField("ResourceData").GetValue(null);
                bool dateFlg = resourceData[1] > 2015 || (resourceData[1] == 2015 && resourceData[2] > 7);
                return !dateFlg || resourceData[10] == 101;
            });
        }

        /// <summary>
        /// ファーストヒットテスト
        /// </summary>
        public static void FirstHitTest()
        {
            // HitTestAll fills HitObj, HitParts and HitLength from the mouse ray. HitLength then
            // caps the scene-gizmo test below, so a gizmo part lying behind the hit model part is
            // not picked.
            Collision.HitTestAll(MouseInfo.ScreenRay);
            if (Collision.HitObj != null)
            {
                // A double-click on a hand part selects the hand tag and returns before any gizmo
                // test, so no old-value snapshot is taken for that click.
                if ((Collision.HitParts == ModelParts.ClickParts.L_Hand || Collision.HitParts == ModelParts.ClickParts.R_Hand)
                && PropertyWindow_Pose.CheckHandDoubleClick())
                {
                    // The true/false argument chooses the left or right hand tag to match the part
                    // that was hit.
                    if (Collision.HitParts == ModelParts.ClickParts.L_Hand)
                    {
                        PropertyWindow_Hand.SelectHnadTag(true);
                        return;
                    }
                    else if (Collision.HitParts == ModelParts.ClickParts.R_Hand)
                    {
                        PropertyWindow_Hand.SelectHnadTag(false);
                        return;
                    }
                }
            }

            // マニピュレータ
            ManipulatorHitTest(Collision.HitLength);

            // When a gizmo part was hit, the current position and rotation of every selected
            // position tag are copied into the old fields. The drag methods build new values as
            // old plus offset or rotation times old. Without this copy, they would start from
            // values left by an earlier drag and the tags would jump.
            if (manipulatorSelectMode != PositionManipulatorSelectMode.None)
            {
                foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
                {
                    if (node.type == PropertyWindowType.MODEL || node.type == PropertyWindowType.BOXMODEL)
                    {
                        foreach (UC_Tag tag in node.TagPanel.Children)
                        {
                            if (tag.type == PropertyWindowType.POSITION && tag.IsSelected)
                            {
                                // The same filter (model or box-model node, selected POSITION tag)
                                // is repeated in ActionAxisMove, ActionRotMove, ManipulatorHitTest
                                // and BeforeDraw. Changing which tags are editable means changing
                                // all of these filters.
                                PositionTagData data = (PositionTagData)AllData.GetData(tag.DataKey);
                                AllData.SetData(data, "oldPos_X", data.Pos_X, data._protect);
                                AllData.SetData(data, "oldPos_Y", data.Pos_Y, data._protect);
                                AllData.SetData(data, "oldPos_Z", data.Pos_Z, data._protect);
                                AllData.SetData(data, "oldRotQua", data.RotQua, data._protect);
                            }
                        }
                    }
                }
                // Returning here keeps the object selection unchanged while a gizmo drag is
                // starting.
                return;
            }

            // 判定無いならOBJ切り替え処理
            if (!PropertyWindow_Pose.ChangeOtherObjectTag(PropertyWindowType.POSITION, true, true))
            {
                // Runs only when switching to another object's position tag reports false; the
                // click then hit neither a gizmo nor an object with such a tag, so the selection
                // is cleared.
                TCObject.AllClearSelectObject(true, true);
            }
        }

        /// <summary>
        /// ムーブアクションの実行
        /// </summary>
        public static void ActionMove()
        {
            // Translation modes go to ActionAxisMove and rotation modes to ActionRotMove. None
            // matches no case and does nothing.
            switch (manipulatorSelectMode)
            {
                case PositionManipulatorSelectMode.Normal_Xaxis:
                case PositionManipulatorSelectMode.Normal_Yaxis:
                case PositionManipulatorSelectMode.Normal_Zaxis:
                case PositionManipulatorSelectMode.Normal_XZaxis:
                case PositionManipulatorSelectMode.Camera_Xaxis:
                case PositionManipulatorSelectMode.Camera_Yaxis:
                case PositionManipulatorSelectMode.Camera_Zaxis:
                case PositionManipulatorSelectMode.Camera_XZaxis:
                    ActionAxisMove();
                    break;
                case PositionManipulatorSelectMode.Normal_Xrotation:
                case PositionManipulatorSelectMode.Normal_Yrotation:
                case PositionManipulatorSelectMode.Normal_Zrotation:
                case PositionManipulatorSelectMode.Camera_Xrotation:
                case PositionManipulatorSelectMode.Camera_Yrotation:
                case PositionManipulatorSelectMode.Camera_Zrotation:
                    ActionRotMove();
                    break;
            }
        }

        /// <summary>
        /// 軸方向移動
        /// </summary>
        public static void ActionAxisMove()
        {
            // If the mode matches no case in the offset switch below, ray_vec stays zero and the
            // move block is skipped.
            Vector3 ray_vec = Vector3.Zero;
            Ray nowRay;
            switch (manipulatorSelectMode)
            {
                case PositionManipulatorSelectMode.Normal_Xaxis:
                case PositionManipulatorSelectMode.Normal_Yaxis:
                case PositionManipulatorSelectMode.Normal_Zaxis:
                case PositionManipulatorSelectMode.Normal_XZaxis:
                    // Scene-gizmo modes use the world-space mouse ray, matching the world-space
                    // ClickPos and ClickPlane stored by the hit test.
                    nowRay = MouseInfo.ScreenRay;
                    break;
                case PositionManipulatorSelectMode.Camera_Xaxis:
                case PositionManipulatorSelectMode.Camera_Yaxis:
                case PositionManipulatorSelectMode.Camera_Zaxis:
                case PositionManipulatorSelectMode.Camera_XZaxis:
                    {
                        // For the corner gizmo, the previous mouse position is unprojected at
                        // depth 1 (the far plane) through the viewport and matrices saved by
                        // AfterDraw. This gives a point in the gizmo's model space, the same space
                        // the hit test used for ClickPos.
                        Vector3 sor = new Vector3(MouseInfo.BeforeState.X, MouseInfo.BeforeState.Y, 1);
                        Vector3 sorVec = CameraManipulatorViewport.Unproject(sor,
                            CameraManipulatorProjection, CameraManipulatorView, CameraManipulatorWorld);

                        Matrix CameraMatrix = Camera.view;
                        // Clearing the translation leaves only the camera rotation, so inverting
                        // it and transforming Forward gives the camera's look direction.
                        CameraMatrix.Translation = Vector3.Zero;
                        Matrix cameraMtxInv = Matrix.Invert(CameraMatrix);
                        Vector3 cameraFaceVec = Vector3.Transform(Vector3.Forward, cameraMtxInv);

                        // The ray starts 10000 units back along the look direction from the
                        // far-plane point. Because the orthographic depth range is only 0 to 1000,
                        // this keeps every gizmo intersection at a positive distance.
                        nowRay = new Ray(sorVec - (cameraFaceVec * 10000.0f), cameraFaceVec);
                    }
                    break;
                default:
                    nowRay = MouseInfo.ScreenRay; break;
            }
            // Intersects returns null when the ray is parallel to the plane or the plane is behind
            // the ray; the frame then changes nothing.
            float? len = nowRay.Intersects(ClickPlane);


            if (!len.HasValue) return;

            // pos is the current mouse point on the drag plane, in the same space as ClickPos.
            Vector3 pos = nowRay.Position + (nowRay.Direction * len.Value);

            // Only the component along the chosen axis is kept. For example, with ClickPos (1,2,3)
            // and pos (4,5,6) in an X mode, ray_vec is (3,0,0). For Normal_XZaxis the plane normal
            // is Up, so the full difference has no Y part. Camera_XZaxis may use a tilted plane,
            // so Y can change too.
            switch (manipulatorSelectMode)
            {
                case PositionManipulatorSelectMode.Normal_Xaxis:
                case PositionManipulatorSelectMode.Camera_Xaxis:
                    ray_vec = new Vector3(pos.X - ClickPos.X, 0, 0); break;
                case PositionManipulatorSelectMode.Normal_Yaxis:
                case PositionManipulatorSelectMode.Camera_Yaxis:
                    ray_vec = new Vector3(0, pos.Y - ClickPos.Y, 0); break;
                case PositionManipulatorSelectMode.Normal_Zaxis:
                case PositionManipulatorSelectMode.Camera_Zaxis:
                    ray_vec = new Vector3(0, 0, pos.Z - ClickPos.Z); break;
                case PositionManipulatorSelectMode.Normal_XZaxis:
                case PositionManipulatorSelectMode.Camera_XZaxis:
                    ray_vec = pos - ClickPos; break;
            }

            // 移動
            if (ray_vec != Vector3.Zero)
            {
                // ToolActionFlg is raised only when there is a nonzero offset, so a press without
                // real movement does not count as a tool action.
                MouseInfo.ToolActionFlg = true;
                foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
                {
                    if (node.type == PropertyWindowType.MODEL || node.type == PropertyWindowType.BOXMODEL)
                    {
                        foreach (UC_Tag tag in node.TagPanel.Children)
                        {
                            if (tag.type == PropertyWindowType.POSITION && tag.IsSelected)
                            {
                                PositionTagData data = (PositionTagData)AllData.GetData(tag.DataKey);
                                // Each position is set to old value plus offset, not current value
                                // plus offset, so repeated drag frames never accumulate. With
                                // oldPos_X 5 and offset 3, every frame at that mouse point gives
                                // 8.
                                AllData.SetData(data, "Pos_X", data.oldPos_X + ray_vec.X, data._protect);
                                AllData.SetData(data, "Pos_Y", data.oldPos_Y + ray_vec.Y, data._protect);
                                AllData.SetData(data, "Pos_Z", data.oldPos_Z + ray_vec.Z, data._protect);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 回転アクションの実行
        /// </summary>
        public static void ActionRotMove()
        {
            // Scene-gizmo rotation modes use the world mouse ray; corner-gizmo rotation modes
            // build the same backed-off ray as ActionAxisMove.
            Ray nowRay;
            switch (manipulatorSelectMode)
            {
                case PositionManipulatorSelectMode.Normal_Xrotation:
                case PositionManipulatorSelectMode.Normal_Yrotation:
                case PositionManipulatorSelectMode.Normal_Zrotation:
                case PositionManipulatorSelectMode.Normal_XZaxis:
                case PositionManipulatorSelectMode.Camera_Xaxis:
                case PositionManipulatorSelectMode.Camera_Yaxis:
                case PositionManipulatorSelectMode.Camera_Zaxis:
                    nowRay = MouseInfo.ScreenRay;
                    break;
                case PositionManipulatorSelectMode.Camera_Xrotation:
                case PositionManipulatorSelectMode.Camera_Yrotation:
                case PositionManipulatorSelectMode.Camera_Zrotation:
                    {
                        // Same construction as in ActionAxisMove: far-plane point in the corner
                        // gizmo's model space, then a ray along the camera look direction starting
                        // well in front of it.
                        Vector3 sor = new Vector3(MouseInfo.BeforeState.X, MouseInfo.BeforeState.Y, 1);
                        Vector3 sorVec = CameraManipulatorViewport.Unproject(sor,
                            CameraManipulatorProjection, CameraManipulatorView, CameraManipulatorWorld);

                        Matrix CameraMatrix = Camera.view;
                        CameraMatrix.Translation = Vector3.Zero;
                        Matrix cameraMtxInv = Matrix.Invert(CameraMatrix);
                        Vector3 cameraFaceVec = Vector3.Transform(Vector3.Forward, cameraMtxInv);

                        nowRay = new Ray(sorVec - (cameraFaceVec * 10000.0f), cameraFaceVec);
                    }
                    break;
                default:
                    nowRay = MouseInfo.ScreenRay;
                    break;
            }
            // No intersection with the rotation plane leaves rotations unchanged for this frame.
            float? len = nowRay.Intersects(ClickPlane);

            if (!len.HasValue) return;

            // pos is the current mouse point on the plane. Together with ClickPos and
            // TempRotationCenter, it gives the start and end directions of the turn.
            Vector3 pos = nowRay.Position + (nowRay.Direction * len.Value);

            // 回転の開始ベクトル
            Vector3 startRotVec = Vector3.Normalize(ClickPos - TempRotationCenter);

            // 回転の終了ベクトル
            Vector3 endRotVec = Vector3.Normalize(pos - TempRotationCenter);

            // 開始ベクトルと終了ベクトルの内積で
            float rotAngle = -(float)Math.Acos(Vector3.Dot(startRotVec, endRotVec));

            // rotAngle is minus the angle between the unit vectors from TempRotationCenter to
            // ClickPos and to pos, so it lies in [-π, 0]. Below about 0.0005 rad nothing changes.
            // If rounding puts the dot product just past ±1, Acos yields NaN; the Abs comparison
            // is then false, and the NaN check after building the quaternion stops the frame.
            if (Math.Abs(rotAngle) < 0.0005f) return;
            
            // With Shift held, the angle snaps to the nearest 15 degrees, halves away from zero.
            // For example, -0.40 rad is about -22.9°, /15 is -1.53, rounds to -2, giving -30° or
            // about -0.524 rad. A turn under 7.5° snaps to 0, so the rotation falls back to the
            // old rotation.
            if (KeyboardInfo.shift)
            {
                double NewRotaAngle = 15.0d *
                    Math.Round((MathHelper.ToDegrees(rotAngle) / 15.0f), MidpointRounding.AwayFromZero);
                rotAngle = MathHelper.ToRadians((float)NewRotaAngle);
            }

            // Identity stays for any non-rotation mode, which would leave the rotation equal to
            // the old rotation.
            Quaternion rot = Quaternion.Identity;
            switch (manipulatorSelectMode)      // モードによって回転が変わる
            {
                case PositionManipulatorSelectMode.Normal_Xrotation:
                case PositionManipulatorSelectMode.Camera_Xrotation:
                    // The cross product of start and end points along the rotation axis when the
                    // drag turns counter-clockwise about that axis. In that case the negative
                    // angle is flipped positive, so the sign of rotAngle follows the drag
                    // direction. Vector3.Right, Up and Backward are +X, +Y and +Z.
                    if (Vector3.Dot(Vector3.Right, Vector3.Cross(startRotVec, endRotVec)) > 0)
                        rotAngle *= -1.0f;
                    rot = Quaternion.CreateFromAxisAngle(Vector3.Right, rotAngle);
                    break;
                case PositionManipulatorSelectMode.Normal_Yrotation:
                case PositionManipulatorSelectMode.Camera_Yrotation:
                    if (Vector3.Dot(Vector3.Up, Vector3.Cross(startRotVec, endRotVec)) > 0)
                        rotAngle *= -1.0f;
                    rot = Quaternion.CreateFromAxisAngle(Vector3.Up, rotAngle);
                    break;
                case PositionManipulatorSelectMode.Normal_Zrotation:
                case PositionManipulatorSelectMode.Camera_Zrotation:
                    if (Vector3.Dot(Vector3.Backward, Vector3.Cross(startRotVec, endRotVec)) > 0)
                        rotAngle *= -1.0f;
                    rot = Quaternion.CreateFromAxisAngle(Vector3.Backward, rotAngle);
                    break;
            }

            // NaN reaches the quaternion from Acos out of range or from normalizing a zero vector,
            // for example when the mouse point lands exactly on the rotation center; the frame is
            // skipped.
            if (float.IsNaN(rot.X)) return;


            // Reached only when a finite rotation exists, so a frame skipped above does not set
            // ToolActionFlg.
            MouseInfo.ToolActionFlg = true;
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                if (node.type == PropertyWindowType.MODEL || node.type == PropertyWindowType.BOXMODEL)
                {
                    foreach (UC_Tag tag in node.TagPanel.Children)
                    {
                        if (tag.type == PropertyWindowType.POSITION && tag.IsSelected)
                        {
                            // The new rotation is rot composed with the old rotation, so each
                            // frame replaces the rotation from the snapshot rather than stacking
                            // onto the last frame.
                            PositionTagData data = (PositionTagData)AllData.GetData(tag.DataKey);
                            // 回転
                            AllData.SetData(data, "RotQua", rot * data.oldRotQua, data._protect);

                            // クリックしたタグの座標が回転方向に影響を受けないように、
                            // 選択した対象のタグを回転方向分回して貼り付け
                            if (ClickTagData != null && data != ClickTagData)
                            {
                                // Other selected tags orbit the clicked tag's old position while
                                // the clicked tag stays in place. For example, with center
                                // (0,0,0), a tag at (1,0,0) and 90° about Up, the tag moves to
                                // (0,0,-1). ClickTagData is null unless a scene-gizmo part was hit
                                // in the last test; in that case every tag turns in place.
                                Vector3 CenterVec = new Vector3(ClickTagData.oldPos_X, ClickTagData.oldPos_Y, ClickTagData.oldPos_Z);
                                Vector3 PosVec = new Vector3(data.oldPos_X, data.oldPos_Y, data.oldPos_Z);
                                PosVec = Vector3.Transform(PosVec - CenterVec, rot) + CenterVec;
                                AllData.SetData(data, "Pos_X", PosVec.X, data._protect);
                                AllData.SetData(data, "Pos_Y", PosVec.Y, data._protect);
                                AllData.SetData(data, "Pos_Z", PosVec.Z, data._protect);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// マニピュレータの当たり判定
        /// </summary>
        /// <param name="MinLen">判定タグの距離</param>
        private static void ManipulatorHitTest(float MinLen)
        {
            // マニピュレータの当たり判定
            manipulatorSelectMode = PositionManipulatorSelectMode.None;
            // Both are cleared first, so a click that hits nothing leaves mode None and
            // FirstHitTest falls through to object switching.
            ClickTagData = null;

            // Scene-gizmo test. The vertex and index data of mesh 0, part 0 are read once.
            // HitMeshTest indexes these same arrays with each mesh's own part offsets, which
            // requires every mesh to share this buffer. The index data is read as 16-bit values.
            if (MainWindow.window.CheckBox_NormalManipurator.IsChecked)
            {
                int VertexStride = Contents.PositionToolModel.Meshes[0].MeshParts[0].VertexBuffer.VertexDeclaration.VertexStride;
                byte[] vb = new byte[VertexStride * Contents.PositionToolModel.Meshes[0].MeshParts[0].VertexBuffer.VertexCount];
                Contents.PositionToolModel.Meshes[0].MeshParts[0].VertexBuffer.GetData(vb);
                ushort[] ib = new ushort[Contents.PositionToolModel.Meshes[0].MeshParts[0].IndexBuffer.IndexCount];
                Contents.PositionToolModel.Meshes[0].MeshParts[0].IndexBuffer.GetData(ib);

                // Every selected position tag gets its own gizmo instance. All instances are
                // tested, and the nearest hit across tags wins.
                foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
                {
                    if (node.type == PropertyWindowType.MODEL || node.type == PropertyWindowType.BOXMODEL)
                    {
                        foreach (UC_Tag tag in node.TagPanel.Children)
                        {
                            if (tag.type == PropertyWindowType.POSITION && tag.IsSelected)
                            {
                                // 判定
                                //各座標を算出
                                PositionTagData tagData = (PositionTagData)AllData.GetData(tag.DataKey);
                                // 対象モデルに対するレイ
                                Ray sorRay = MouseInfo.ScreenRay;
                                // The gizmo's world matrix matches the one BeforeDraw uses. Only
                                // the ray origin is moved into gizmo model space; the direction is
                                // left as is, and the hit length is multiplied by the scale below
                                // before comparing it with MinLen.
                                Matrix worldMatrix = Matrix.CreateScale(node.PositionToolManipulatorScale) * tagData.GetTranslationMatrix();
                                Matrix worldInv = Matrix.Invert(worldMatrix);
                                sorRay.Position = Vector3.Transform(sorRay.Position, worldInv);

                                foreach (ModelMesh mesh in Contents.PositionToolModel.Meshes)
                                {
                                    // Mesh variants hidden by CheckSide_DrawMesh are skipped, so
                                    // only the parts actually drawn can be clicked.
                                    if (!CheckSide_DrawMesh(mesh.Name, worldMatrix.Translation.Y)) continue;

                                    float Meshlen = HitMeshTest(mesh, sorRay, vb, ib);
                                    // HitMeshTest returns -1 for no hit.
                                    if (Meshlen != -1)
                                    {
                                        float realMeshlen = Meshlen * node.PositionToolManipulatorScale;
                                        // MinLen starts at the model hit distance from
                                        // FirstHitTest and shrinks with each nearer gizmo hit, so
                                        // the final choice is the closest surface overall.
                                        if (realMeshlen < MinLen)       // 短くなったば判定更新
                                        {
                                            MinLen = realMeshlen;
                                            // The hit point is rebuilt in model space and moved
                                            // back to world space, so ClickPos and the drag plane
                                            // are in world coordinates.
                                            ClickPos = sorRay.Position + sorRay.Direction * (float)Meshlen;
                                            ClickPos = Vector3.Transform(ClickPos, worldMatrix);

                                            ClickTagData = tagData;
                                            // Side variants map to the same modes as their main
                                            // meshes. Only rotation parts set TempRotationCenter,
                                            // to the tag's current position; the drag rotates
                                            // around this point.
                                            switch (mesh.Name)
                                            {
                                                case "Xaxis":
                                                case "Xaxis_side":
                                                    manipulatorSelectMode = PositionManipulatorSelectMode.Normal_Xaxis;
                                                    break;
                                                case "Yaxis":
                                                    manipulatorSelectMode = PositionManipulatorSelectMode.Normal_Yaxis;
                                                    break;
                                                case "Zaxis":
                                                case "Zaxis_side":
                                                    manipulatorSelectMode = PositionManipulatorSelectMode.Normal_Zaxis;
                                                    break;
                                                case "XZaxis":
                                                    manipulatorSelectMode = PositionManipulatorSelectMode.Normal_XZaxis;
                                                    break;
                                                case "Xrotation":
                                                    manipulatorSelectMode = PositionManipulatorSelectMode.Normal_Xrotation;
                                                    TempRotationCenter = new Vector3(tagData.Pos_X, tagData.Pos_Y, tagData.Pos_Z);
                                                    break;
                                                case "Yrotation":
                                                case "Yrotation_side":
                                                    manipulatorSelectMode = PositionManipulatorSelectMode.Normal_Yrotation;
                                                    TempRotationCenter = new Vector3(tagData.Pos_X, tagData.Pos_Y, tagData.Pos_Z);
                                                    break;
                                                case "Zrotation":
                                                    manipulatorSelectMode = PositionManipulatorSelectMode.Normal_Zrotation;
                                                    TempRotationCenter = new Vector3(tagData.Pos_X, tagData.Pos_Y, tagData.Pos_Z);
                                                    break;
                                                default :
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // 平面の決め事
                Vector3 NoamalVec = Vector3.Zero;
                // The drag plane passes through ClickPos. For single-axis moves it faces the
                // camera; for XZ it is horizontal; for rotations it is perpendicular to the
                // rotation axis. eyeflg marks a camera lying within 15 units of the rotation plane
                // along its axis, where that plane is seen nearly edge-on.
                bool eyeflg = false;
                switch (manipulatorSelectMode)
                {
                    case PositionManipulatorSelectMode.Normal_Xaxis:
                    case PositionManipulatorSelectMode.Normal_Yaxis:
                    case PositionManipulatorSelectMode.Normal_Zaxis:
                        // In perspective, the normal points from TempRotationCenter to the camera
                        // position; otherwise it points from the eye to the camera position.
                        if (Camera.WorkingTagCamera._perspectiveType == Tag.TagSeeAtPerspectiveType.Perspective)
                            NoamalVec = Vector3.Normalize(Camera.cameraPos - TempRotationCenter);
                        else
                            NoamalVec = Vector3.Normalize(Camera.cameraPos - Camera.eye);
                        break;
                    case PositionManipulatorSelectMode.Normal_XZaxis:
                        NoamalVec = Vector3.Up;
                        break;
                    case PositionManipulatorSelectMode.Normal_Yrotation:
                        NoamalVec = Vector3.Up;
                        if (Camera.WorkingTagCamera._perspectiveType == Tag.TagSeeAtPerspectiveType.Perspective)
                        {
                            if (Math.Abs(Camera.cameraPos.Y - TempRotationCenter.Y) < 15.0f)
                                eyeflg = true;
                        }
                        else
                        {
                            if (Math.Abs(Camera.eye.Y - Camera.cameraPos.Y) < 15.0f)
                                eyeflg = true;
                        }
                        break;
                    case PositionManipulatorSelectMode.Normal_Xrotation:
                        NoamalVec = Vector3.Right;
                        if (Camera.WorkingTagCamera._perspectiveType == Tag.TagSeeAtPerspectiveType.Perspective)
                        {
                            if (Math.Abs(Camera.cameraPos.X - TempRotationCenter.X) < 15.0f)
                                eyeflg = true;
                        }
                        else
                        {
                            if (Math.Abs(Camera.eye.X - Camera.cameraPos.X) < 15.0f)
                                eyeflg = true;
                        }
                        break;
                    case PositionManipulatorSelectMode.Normal_Zrotation:
                        NoamalVec = Vector3.Backward;
                        if (Camera.WorkingTagCamera._perspectiveType == Tag.TagSeeAtPerspectiveType.Perspective)
                        {
                            if (Math.Abs(Camera.cameraPos.Z - TempRotationCenter.Z) < 15.0f)
                                eyeflg = true;
                        }
                        else
                        {
                            if (Math.Abs(Camera.eye.Z - Camera.cameraPos.Z) < 15.0f)
                                eyeflg = true;
                        }
                        break;
                }

                // A zero normal means no mode with a plane was chosen, and ClickPlane keeps its
                // previous value.
                if (NoamalVec != Vector3.Zero)
                {
                    // ビュー平面の場合は法線を足す
                    if (eyeflg)
                    {
                        // The axis normal is blended with the view direction to tilt the plane
                        // toward the camera. For example, Up plus a view direction of (0,0,1)
                        // normalizes to (0,0.707,0.707).
                        NoamalVec = Vector3.Normalize(NoamalVec + Vector3.Normalize(Camera.cameraPos - Camera.eye));
                    }
                    // Plane stores n·p + d = 0, so D = -n·ClickPos puts ClickPos on the plane.
                    // With n = (0,1,0) and ClickPos.Y = 2, D is -2.
                    float D = -Vector3.Dot(NoamalVec, ClickPos);
                    ClickPlane = new Plane(NoamalVec, D);
                }
            }

            // The corner-gizmo test runs after the scene test and does not consult MinLen. Any hit
            // here replaces the mode and ClickPos chosen above, but ClickTagData keeps whatever
            // the scene test set.
            if (MainWindow.window.CheckBox_CameraManipurator.IsChecked)
            {
                int VertexStride = Contents.CameraPositionToolModel.Meshes[0].MeshParts[0].VertexBuffer.VertexDeclaration.VertexStride;
                byte[] vb = new byte[VertexStride * Contents.CameraPositionToolModel.Meshes[0].MeshParts[0].VertexBuffer.VertexCount];
                Contents.CameraPositionToolModel.Meshes[0].MeshParts[0].VertexBuffer.GetData(vb);
                ushort[] ib = new ushort[Contents.CameraPositionToolModel.Meshes[0].MeshParts[0].IndexBuffer.IndexCount];
                Contents.CameraPositionToolModel.Meshes[0].MeshParts[0].IndexBuffer.GetData(ib);

                // Uses the viewport and matrices saved by the last AfterDraw. Before AfterDraw has
                // run, these statics hold their default values.
                Vector3 sor = new Vector3(MouseInfo.BeforeState.X, MouseInfo.BeforeState.Y, 1);
                Vector3 sorVec = CameraManipulatorViewport.Unproject(sor,
                    CameraManipulatorProjection, CameraManipulatorView, CameraManipulatorWorld);

                Matrix CameraMatrix = Camera.view;
                CameraMatrix.Translation = Vector3.Zero;
                Matrix cameraMtxInv = Matrix.Invert(CameraMatrix);
                Vector3 cameraFaceVec = Vector3.Transform(Vector3.Forward, cameraMtxInv);

                Ray nowRay = new Ray(sorVec - (cameraFaceVec * 10000.0f), cameraFaceVec);

                // A separate nearest-hit distance; corner-gizmo hits compete only with each other.
                float MinLenEx = float.MaxValue;
                foreach (ModelMesh mesh in Contents.CameraPositionToolModel.Meshes)
                {
                    float Meshlen = HitMeshTest(mesh, nowRay, vb, ib);
                    if (Meshlen != -1)
                    {
                        if (MinLenEx > Meshlen)
                        {
                            MinLenEx = Meshlen;
                            // ClickPos stays in the corner gizmo's model space, the same space the
                            // drag methods build their rays in for Camera modes.
                            ClickPos = nowRay.Position + nowRay.Direction * (float)Meshlen;
                            switch (mesh.Name)
                            {
                                case "Xaxis":
                                    manipulatorSelectMode = PositionManipulatorSelectMode.Camera_Xaxis;
                                    break;
                                case "Yaxis":
                                    manipulatorSelectMode = PositionManipulatorSelectMode.Camera_Yaxis;
                                    break;
                                case "Zaxis":
                                    manipulatorSelectMode = PositionManipulatorSelectMode.Camera_Zaxis;
                                    break;
                                case "XZaxis":
                                    manipulatorSelectMode = PositionManipulatorSelectMode.Camera_XZaxis;
                                    break;
                                case "Xrotation":
                                    manipulatorSelectMode = PositionManipulatorSelectMode.Camera_Xrotation;
                                    // The rotation center is the gizmo's own origin in its model
                                    // space.
                                    TempRotationCenter = Vector3.Zero;
                                    break;
                                case "Yrotation":
                                    manipulatorSelectMode = PositionManipulatorSelectMode.Camera_Yrotation;
                                    TempRotationCenter = Vector3.Zero;
                                    break;
                                case "Zrotation":
                                    manipulatorSelectMode = PositionManipulatorSelectMode.Camera_Zrotation;
                                    TempRotationCenter = Vector3.Zero;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                // 平面
                Vector3 NoamalVec = Vector3.Zero;
                bool eyeflg = false;
                switch (manipulatorSelectMode)
                {
                    case PositionManipulatorSelectMode.Camera_Xaxis:
                    case PositionManipulatorSelectMode.Camera_Yaxis:
                    case PositionManipulatorSelectMode.Camera_Zaxis:
                        // Single-axis moves use a plane facing the camera look direction.
                        NoamalVec = cameraFaceVec;
                        break;
                    case PositionManipulatorSelectMode.Camera_XZaxis:
                        NoamalVec = Vector3.Up;
                        // |dot| < 0.2 means the plane normal is more than about 78° from the look
                        // direction, so the plane is nearly edge-on. The normal is then tilted
                        // toward the view direction below.
                        if (Math.Abs(Vector3.Dot(cameraFaceVec, Vector3.Up)) < 0.2f)
                            eyeflg = true;
                        break;
                    case PositionManipulatorSelectMode.Camera_Xrotation:
                        NoamalVec = Vector3.Right;
                        if (Math.Abs(Vector3.Dot(cameraFaceVec, Vector3.Right)) < 0.2f)
                            eyeflg = true;
                        break;
                    case PositionManipulatorSelectMode.Camera_Yrotation:
                        NoamalVec = Vector3.Up;
                        if (Math.Abs(Vector3.Dot(cameraFaceVec, Vector3.Up)) < 0.2f)
                            eyeflg = true;
                        break;
                    case PositionManipulatorSelectMode.Camera_Zrotation:
                        NoamalVec = Vector3.Backward;
                        if (Math.Abs(Vector3.Dot(cameraFaceVec, Vector3.Backward)) < 0.2f)
                            eyeflg = true;
                        break;
                }

                if (NoamalVec != Vector3.Zero)
                {
                    // ビュー平面の場合は法線を足す
                    if (eyeflg)
                    {
                        // Same tilt as the scene gizmo, but using the look direction already
                        // computed for this ray.
                        NoamalVec = Vector3.Normalize(NoamalVec + cameraFaceVec);
                    }
                    float D = -Vector3.Dot(NoamalVec, ClickPos);
                    ClickPlane = new Plane(NoamalVec, D);
                }
            }
        }

        /// <summary>
        /// メッシュ判定
        /// </summary>
        private static float HitMeshTest(ModelMesh mesh, Ray ray, byte[] vb, ushort[] ib)
        {
            // -1 is the no-hit value; any real hit replaces it with a distance along the ray.
            float Meshlen = -1;
            // 球で判定
            if (mesh.BoundingSphere.Intersects(ray) != null)
            {
                // 板ポリで判定
                ModelMeshPart pt = mesh.MeshParts[0];
                // The bounding sphere test is a cheap early rejection; only meshes whose sphere
                // the ray touches get the per-triangle test.
                Vector3 p0 = Vector3.Zero;
                Vector3 p1 = Vector3.Zero;
                Vector3 p2 = Vector3.Zero;

                // オフセット値 4バイトは位置情報の各要素のサイズ
                int offset = 4;

                // Each primitive takes three indices, read starting at the part's StartIndex.
                int cnt = pt.PrimitiveCount * 3;
                for (int i = 0; i < cnt; i += 3)
                {
                    // インデックス順に頂点を取り出し
                    int i0 = ib[i + pt.StartIndex];
                    int i1 = ib[i + pt.StartIndex + 1];
                    int i2 = ib[i + pt.StartIndex + 2];

                    // インデックス順に頂点を取り出し
                    int VertexStride = pt.VertexBuffer.VertexDeclaration.VertexStride;
                    // Vertex position is read as three floats at the start of each vertex (X at
                    // +0, Y at +4, Z at +8 bytes). For example, with stride 32, index 5 and
                    // VertexOffset 0, X is at byte 160, Y at 164 and Z at 168.
                    p0.X = BitConverter.ToSingle(vb, (i0 + pt.VertexOffset) * VertexStride);
                    p0.Y = BitConverter.ToSingle(vb, (i0 + pt.VertexOffset) * VertexStride + offset);
                    p0.Z = BitConverter.ToSingle(vb, (i0 + pt.VertexOffset) * VertexStride + offset + offset);

                    p1.X = BitConverter.ToSingle(vb, (i1 + pt.VertexOffset) * VertexStride);
                    p1.Y = BitConverter.ToSingle(vb, (i1 + pt.VertexOffset) * VertexStride + offset);
                    p1.Z = BitConverter.ToSingle(vb, (i1 + pt.VertexOffset) * VertexStride + offset + offset);

                    p2.X = BitConverter.ToSingle(vb, (i2 + pt.VertexOffset) * VertexStride);
                    p2.Y = BitConverter.ToSingle(vb, (i2 + pt.VertexOffset) * VertexStride + offset);
                    p2.Z = BitConverter.ToSingle(vb, (i2 + pt.VertexOffset) * VertexStride + offset + offset);

                    // The last argument is passed as true. A non-null result is the hit distance
                    // along the ray.
                    float? len = DesignDoll.Collision.TomasMollerHit(ray, p0, p1, p2, true);
                    if (len != null)
                    {
                        // Keeps the smallest distance over all triangles, so the nearest face of
                        // the mesh counts.
                        if (Meshlen == -1 || (float)len < Meshlen) Meshlen = (float)len;
                    }
                }
            }
            return Meshlen;
        }
        
        /// <summary>
        /// ギズモのレンダリング
        /// </summary>
        /// <param name="drawType">描画タイプ</param>
        public override void BeforeDraw(XNAObject.MainGraphicDeviceDrawType drawType)
        {
            // The scene gizmo is drawn only in the normal draw pass, only while the position tool
            // is selected, and only when no tool action is in progress.
            if (drawType != XNAObject.MainGraphicDeviceDrawType.NORMAL)
                return;
            if (PropertyWindowAdmin.SelectedToolType != TOOLTYPE.POSITION)
                return;
            if(MouseInfo.toolStatus != MouseInfo.ToolStatus.Non)
                return;

            // Alpha blending lets the alpha setting show through, and culling is off so both sides
            // of the gizmo faces are drawn. The cull mode is restored at the end; the blend state
            // is not.
            MainWindow.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterNoneCullMode;

            if (MainWindow.window.CheckBox_NormalManipurator.IsChecked)
            {
                // The shared gizmo model is drawn once per selected position tag, with its effect
                // settings overwritten before each draw.
                foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
                {
                    if (node.type == PropertyWindowType.MODEL || node.type == PropertyWindowType.BOXMODEL)
                    {
                        foreach (UC_Tag tag in node.TagPanel.Children)
                        {
                            if (tag.type == PropertyWindowType.POSITION && tag.IsSelected)
                            {
                                PositionTagData tagData = (PositionTagData)AllData.GetData(tag.DataKey);
                                foreach (ModelMesh mesh in Contents.PositionToolModel.Meshes)
                                {
                                    bool flg = true;
                                    foreach (BasicEffect effect in mesh.Effects)
                                    {
                                        effect.Alpha = Settings.Default.PositionManipuratorAlpha;
                                        effect.View = Camera.view;
                                        effect.Projection = Camera.projection;
                                        // This world matrix must stay identical to the one in
                                        // ManipulatorHitTest, or the drawn gizmo and the clickable
                                        // gizmo would drift apart.
                                        effect.World = Matrix.CreateScale(node.PositionToolManipulatorScale) * tagData.GetTranslationMatrix();
                                        // flg is recomputed for each effect of the mesh and the
                                        // last value decides; the result depends only on the mesh
                                        // name and gizmo height, so all effects agree.
                                        flg = CheckSide_DrawMesh(mesh.Name, effect.World.Translation.Y);
                                        switch (mesh.Name)
                                        {
                                            case "Xaxis":
                                            case "Xrotation":
                                            case "Xaxis_side":
                                                effect.DiffuseColor = Info.MANIPULATOR_X_COLOR;
                                                break;
                                            case "Yaxis":
                                            case "Yrotation":
                                            case "Yrotation_side":
                                                effect.DiffuseColor = Info.MANIPULATOR_Y_COLOR;
                                                break;
                                            case "Zaxis":
                                            case "Zrotation":
                                            case "Zaxis_side":
                                                effect.DiffuseColor = Info.MANIPULATOR_Z_COLOR;
                                                break;
                                            case "XZaxis":
                                                effect.DiffuseColor = Info.MANIPULATOR_XZ_COLOR;
                                                break;
                                        }
                                    }
                                    // Hidden side or main variants are skipped, matching the hit
                                    // test.
                                    if (flg)
                                    {
                                        mesh.Draw();
                                    }
                                }

                            }
                        }
                    }
                }
            }
            MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullCounterClockwiseFaceMode;
        }

        /// <summary>
        /// Picks which variant set is shown. In perspective it compares the gizmo's Y with the
        /// camera position; otherwise it compares eye Y with camera Y. Within 15 units (the camera
        /// near the gizmo's height) the main Xaxis, Yrotation and Zaxis meshes are hidden and the
        /// _side ones shown; otherwise the reverse. For example, gizmo Y 0 and camera Y 10 shows
        /// the side variants. Other mesh names always return true.
        /// </summary>
        private static bool CheckSide_DrawMesh(string meshName, float y)
        {
            bool flg;
            if (Camera.WorkingTagCamera._perspectiveType == Tag.TagSeeAtPerspectiveType.Perspective)
                flg = (Math.Abs(y - Camera.cameraPos.Y) < 15.0f);
            else
                flg = (Math.Abs(Camera.eye.Y - Camera.cameraPos.Y) < 15.0f);
            if (flg)
            {
                switch (meshName)
                {
                    case "Xaxis":
                    case "Yrotation":
                    case "Zaxis":
                        return false;
                }
            }
            else
            {
                switch (meshName)
                {
                    case "Xaxis_side":
                    case "Yrotation_side":
                    case "Zaxis_side":
                        return false;
                }
            }
            return true;
        }
        /// <summary>
        /// ギズモのレンダリング
        /// </summary>
         public override void AfterDraw()
         {
             // Same tool and status guards as BeforeDraw, but there is no draw-type check.
             if (PropertyWindowAdmin.SelectedToolType != TOOLTYPE.POSITION)
                 return;
             if (MouseInfo.toolStatus != MouseInfo.ToolStatus.Non)
                 return;

             if (MainWindow.window.CheckBox_CameraManipurator.IsChecked)
             {
                 // vp spans the main camera area from the origin to its right and bottom edges. It
                 // is also the viewport restored after drawing.
                 Viewport vp = new Viewport(0, 0, ResolutionAdmin.MainCameraSourRect.Right, ResolutionAdmin.MainCameraSourRect.Bottom);

                 // The corner size in pixels scales with the range setting and inversely with
                 // MainCameraRange, then is clamped to the viewport. For example, range 30 and
                 // MainCameraRange 2 gives (int)(30*5*0.5) = 75.
                 int toolSize = (int)(Settings.Default.PositionManipuratorRange * 5 * (1.0f / ResolutionAdmin.MainCameraRange));
                 toolSize = Math.Min(vp.Width, toolSize);
                 toolSize = Math.Min(vp.Height, toolSize);
                 int PointPosX = 0;
                 int PointPosY = 0;
                 // Setting 0 and any unknown value place the gizmo bottom-right; 1 bottom-left, 2
                 // top-left, 3 top-right.
                 switch (Settings.Default.SliderPositionManipuratorScreenPos)
                 {
                     case 0: // 右下
                     default:
                         PointPosX = vp.Width - toolSize;
                         PointPosY = vp.Height - toolSize;
                         break;
                     case 1: // 左下
                         PointPosX = 0;
                         PointPosY = vp.Height - toolSize;
                         break;
                     case 2: // 左上
                         PointPosX = 0;
                         PointPosY = 0;
                         break;
                     case 3: // 右上
                         PointPosX = vp.Width - toolSize;
                         PointPosY = 0;
                         break;
                 }
                 // This viewport, and the matrices below, are stored statically because
                 // ManipulatorHitTest and the drag methods unproject the mouse through exactly
                 // these values.
                 CameraManipulatorViewport = new Viewport(PointPosX, PointPosY, toolSize, toolSize);

                 MainWindow.GraphicsDevice.Viewport = CameraManipulatorViewport;
                 Matrix viewMatrix = Camera.view;
                 viewMatrix.Translation = Vector3.Zero;
                 // The world matrix is the camera rotation (translation cleared) scaled by 2.5, so
                 // the corner gizmo turns with the view while staying centered.
                 CameraManipulatorWorld = Matrix.CreateScale(2.5f) * viewMatrix;
                 // A fixed orthographic camera on +Z looking at the origin, covering 100 by 100
                 // units with depth 0 to 1000, so the gizmo keeps a constant size.
                 CameraManipulatorView = Matrix.CreateLookAt(new Vector3(0, 0, 100), Vector3.Zero, Vector3.Up);
                 CameraManipulatorProjection = Matrix.CreateOrthographic(100, 100, 0, 1000);

                 MainWindow.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                 MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterNoneCullMode;


                 // Unlike the scene gizmo, every mesh of the corner model is drawn; there is no
                 // side-variant filter.
                 foreach (ModelMesh mesh in Contents.CameraPositionToolModel.Meshes)
                 {
                     foreach (BasicEffect effect in mesh.Effects)
                     {
                         effect.Alpha = Settings.Default.PositionManipuratorAlpha;
                         effect.View = CameraManipulatorView;
                         effect.Projection = CameraManipulatorProjection;
                         effect.World = CameraManipulatorWorld;
                         switch (mesh.Name)
                         {
                             case "Xaxis":
                             case "Xrotation":
                                 effect.DiffuseColor = Info.MANIPULATOR_X_COLOR;
                                 break;
                             case "Yaxis":
                             case "Yrotation":
                                 effect.DiffuseColor = Info.MANIPULATOR_Y_COLOR;
                                 break;
                             case "Zaxis":
                             case "Zrotation":
                                 effect.DiffuseColor = Info.MANIPULATOR_Z_COLOR;
                                 break;
                             case "XZaxis":
                                 effect.DiffuseColor = Info.MANIPULATOR_XZ_COLOR;
                                 break;
                         }

                     }
                     mesh.Draw();
                 }
                 // Culling and the full viewport are restored so later drawing covers the whole
                 // camera area again.
                 MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullCounterClockwiseFaceMode;

                 MainWindow.GraphicsDevice.Viewport = vp;
             }
         }

         /// <summary>
         /// RESETコマンド
         /// </summary>
         public static void Reset()
         {
             // Unlike the drag code, every node type is visited, and a tag is chosen by its data's
             // BaseDataType rather than by tag.type.
             foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
             {
                 foreach (UC_Tag tag in node.TagPanel.Children)
                 {
                     if (tag.IsSelected)
                     {
                         var data = AllData.GetData(tag.DataKey);
                         if (data.BaseDataType == PropertyWindowType.POSITION)
                             InitializeTag(tag);
                     }
                 }
             }
             // Property windows are refreshed once after all tags are reset, so they show the new
             // values.
             PropertyWindowAdmin.SelectPropertyWindowAllChanged();
         }

         /// <summary>
         /// 初期化
         /// </summary>
         /// <param name="tag"></param>
         public static void InitializeTag(UC_Tag tag)
         {
             // The as-cast yields null for non-position data, which would fail at data._protect;
             // Reset only passes tags whose data is POSITION.
             PositionTagData data = AllData.GetData(tag.DataKey) as PositionTagData;
             // The position goes to the origin and the rotation to identity; the old-value fields
             // are left as they were.
             AllData.SetData(data, "Pos_X", 0, data._protect);
             AllData.SetData(data, "Pos_Y", 0, data._protect);
             AllData.SetData(data, "Pos_Z", 0, data._protect);
             AllData.SetData(data, "RotQua", Quaternion.Identity, data._protect);
         }

         /// <summary>
         /// flg 1 zeroes only Pos_Y, and flg 2 resets only the rotation. Any other value changes
         /// nothing but still refreshes the property windows.
         /// </summary>
         public static void ResetEX(int flg = 1)
         {
             foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
             {
                 foreach (UC_Tag tag in node.TagPanel.Children)
                 {
                     if (tag.type == PropertyWindowType.POSITION && tag.IsSelected)
                     {
                         PositionTagData data = (PositionTagData)AllData.GetData(tag.DataKey);
                         if (flg == 1)
                             AllData.SetData(data, "Pos_Y", 0, data._protect);
                         else if (flg == 2)
                             AllData.SetData(data, "RotQua", Quaternion.Identity, data._protect);
                     }
                 }
             }
             PropertyWindowAdmin.SelectPropertyWindowAllChanged();
         }

         public static void Align(bool flg = true)
         {
             // The selected position tags are counted first, because the average needs the count
             // before summing.
             int selectCnt = 0;
             foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
             {
                 foreach (UC_Tag tag in node.TagPanel.Children)
                 {
                     if (tag.type == PropertyWindowType.POSITION && tag.IsSelected)
                     {
                         selectCnt++;
                     }
                 }
             }
             // With fewer than two selected tags there is nothing to align, and no value changes.
             if (selectCnt >= 2)
             {
                 // Each position is summed with weight 1/count, giving the mean. For example, X
                 // values 1, 2 and 6 give 3 for all three tags. flg true aligns X; false aligns Z.
                 float rat = 1.0f / (float)selectCnt;
                 float newpos = 0;

                 foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
                 {
                     foreach (UC_Tag tag in node.TagPanel.Children)
                     {
                         if (tag.type == PropertyWindowType.POSITION && tag.IsSelected)
                         {
                             PositionTagData data = (PositionTagData)AllData.GetData(tag.DataKey);
                             if (flg)
                                 newpos += data.Pos_X * rat;
                             else
                                 newpos += data.Pos_Z * rat;
                         }
                     }
                 }

                 // A second pass writes the mean, so every tag gets the same value and Y is left
                 // unchanged.
                 foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
                 {
                     foreach (UC_Tag tag in node.TagPanel.Children)
                     {
                         if (tag.type == PropertyWindowType.POSITION && tag.IsSelected)
                         {
                             PositionTagData data = (PositionTagData)AllData.GetData(tag.DataKey);
                             if (flg)
                                 AllData.SetData(data, "Pos_X", newpos, data._protect);
                             else
                                 AllData.SetData(data, "Pos_Z", newpos, data._protect);
                         }
                     }
                 }
             }
         }

         /// <summary>
         /// Turns every POSITION tag of each selected node, whether or not the tag itself is
         /// selected, by angle degrees about the world Up axis; for example, 90 becomes π/2 rad.
         /// </summary>
         public static void RotCommand(float angle)
         {
             // The start and end undo calls bracket all the tag changes, so each call forms one
             // undo step.
             UndoAdmin.StartUndo(UndoNodeType.Normal);
             foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
             {
                 if (node.IsSelected)
                 {
                     foreach (UC_Tag tag in node.TagPanel.Children)
                     {
                         if (tag.type == PropertyWindowType.POSITION)
                         {
                             PositionTagData data = AllData.GetData(tag.DataKey) as PositionTagData;
                             Quaternion rot = Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(angle));
                             // The turn is composed with the current rotation, not the old-value
                             // snapshot, so repeated calls add up: two calls of 45 give 90 degrees
                             // in total.
                             AllData.SetData(data, "RotQua", rot * data.RotQua, data._protect);
                         }
                     }
                 }
             }
             // The property windows are refreshed before the undo step is closed.
             PropertyWindowAdmin.SelectPropertyWindowAllChanged();
             UndoAdmin.EndUndo();
         }
    }
}
