/*
 * Handles mouse and command actions for import tags. It tests rays against gizmo triangles, turns
 * drags into translation or rotation of a tag's localOffset, resets offset and scale, derives
 * Scale from a target size, records model bounds, and loads a dropped OBJ file into a new tag.
 * ActionDrag relies on ClickTagData, ClickPos, ClickPlane and manipulatorSelectMode, all set by
 * FirstHitTest. Move and Rotation start from oldLocalOffset captured at the click, so each frame
 * sets the total change since the drag began instead of adding to the previous frame.
 */
using System;
using PipelineLibrary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using Microsoft.Win32;

namespace DesignDoll
{
    partial class PropertyWindow_Import : TagPropertyWindow
    {
        /// <summary>
        /// Returns -1 when the bounding sphere is missed or no triangle is hit; otherwise returns
        /// the smallest hit distance along the ray. The ray must already be in the gizmo's local
        /// space. Positions are read as three floats at byte offsets 0, 4 and 8 of each vertex; for
        /// index 10, VertexOffset 0 and stride 32, they sit at bytes 320, 324 and 328.
        /// </summary>
        private static float HitMeshTest(ModelMesh mesh, Ray ray)
        {
            float maxLen = -1;
            if (mesh.BoundingSphere.Intersects(ray) != null)
            {
                ModelMeshPart part = (ModelMeshPart)mesh.MeshParts[0];

                Vector3 v1 = Vector3.Zero;
                Vector3 v2 = Vector3.Zero;
                Vector3 v3 = Vector3.Zero;
                int posDataPos = 4;

                int max = part.PrimitiveCount * 3;
                for (int i = 0; i < max; i += 3)
                {
                    int index1 = PropertyWindow_Import.hitIndexBuffer[i + part.StartIndex];
                    int index2 = PropertyWindow_Import.hitIndexBuffer[i + part.StartIndex + 1];
                    int index3 = PropertyWindow_Import.hitIndexBuffer[i + part.StartIndex + 2];

                    int stride = part.VertexBuffer.VertexDeclaration.VertexStride;
                    v1.X = BitConverter.ToSingle(PropertyWindow_Import.hitVertexBuffer, (index1 + part.VertexOffset) * stride + 0);
                    v1.Y = BitConverter.ToSingle(PropertyWindow_Import.hitVertexBuffer, (index1 + part.VertexOffset) * stride + posDataPos);
                    v1.Z = BitConverter.ToSingle(PropertyWindow_Import.hitVertexBuffer, (index1 + part.VertexOffset) * stride + posDataPos + posDataPos);

                    v2.X = BitConverter.ToSingle(PropertyWindow_Import.hitVertexBuffer, (index2 + part.VertexOffset) * stride + 0);
                    v2.Y = BitConverter.ToSingle(PropertyWindow_Import.hitVertexBuffer, (index2 + part.VertexOffset) * stride + posDataPos);
                    v2.Z = BitConverter.ToSingle(PropertyWindow_Import.hitVertexBuffer, (index2 + part.VertexOffset) * stride + posDataPos + posDataPos);

                    v3.X = BitConverter.ToSingle(PropertyWindow_Import.hitVertexBuffer, (index3 + part.VertexOffset) * stride + 0);
                    v3.Y = BitConverter.ToSingle(PropertyWindow_Import.hitVertexBuffer, (index3 + part.VertexOffset) * stride + posDataPos);
                    v3.Z = BitConverter.ToSingle(PropertyWindow_Import.hitVertexBuffer, (index3 + part.VertexOffset) * stride + posDataPos + posDataPos);

                    float? tmpHit = Collision.TomasMollerHit(ray, v1, v2, v3, true);
                    if (tmpHit != null)
                    {
                        if ((maxLen == -1) || ((float)tmpHit < maxLen))
                        {
                            maxLen = (float)tmpHit;
                        }
                    }
                }
            }
            return maxLen;
        }

        /// <summary>
        /// Does nothing without an active click or when the ray misses ClickPlane. The selected
        /// part maps to a local axis: X to Right, Y to Up, Z to Backward (+Z).
        /// </summary>
        public static void ActionDrag()
        {
            // 基本情報の取得
            if (ClickTagData == null) return;
            Ray nowRay = MouseInfo.ScreenRay;
            float? planeZero = nowRay.Intersects(ClickPlane);
            if (planeZero == null) return;
            Vector3 nowClickPos = nowRay.Position + (nowRay.Direction * (float)planeZero);
            Vector3 axis = Vector3.Right;
            switch (manipulatorSelectMode)
            {
                case ImportManipulatorSelectMode.Xaxis:
                case ImportManipulatorSelectMode.Xrotation:
                    axis = Vector3.Right;
                    break;
                case ImportManipulatorSelectMode.Yaxis:
                case ImportManipulatorSelectMode.Yrotation:
                    axis = Vector3.Up;
                    break;
                case ImportManipulatorSelectMode.Zaxis:
                case ImportManipulatorSelectMode.Zrotation:
                    axis = Vector3.Backward;
                    break;
            }

            switch (manipulatorSelectMode)
            {
                case ImportManipulatorSelectMode.Xaxis:
                case ImportManipulatorSelectMode.Yaxis:
                case ImportManipulatorSelectMode.Zaxis:
                    Move(nowClickPos, axis);
                    break;
                case ImportManipulatorSelectMode.Xrotation:
                case ImportManipulatorSelectMode.Yrotation:
                case ImportManipulatorSelectMode.Zrotation:
                    Rotation(nowClickPos, axis);
                    break;
            }
        }

        /// <summary>
        /// Projects the drag vector from ClickPos onto the axis direction under the gizmo's
        /// rotation and scale, then moves the saved offset by that amount along the axis rotated by
        /// oldLocalOffset.Rotation. Dragging 0.5 along the axis adds 0.5 along it. A zero result
        /// writes nothing.
        /// </summary>
        public static void Move(Vector3 nowClickPos, Vector3 axis)
        {
            // 回転行列の作成
            Matrix offsetMatrix = ClickTagData.ManipulatorDrawMat;
            offsetMatrix.Translation = Vector3.Zero;
            float offset = Vector3.Dot(nowClickPos - ClickPos, Vector3.Normalize(Vector3.Transform(axis, offsetMatrix)));
            Vector3 moveVec = Vector3.Transform(axis, ClickTagData.oldLocalOffset.Rotation) * offset;
            if (moveVec != Vector3.Zero)
            {
                MouseInfo.ToolActionFlg = true;
                QuatTransform editLocalOffset = ClickTagData.oldLocalOffset;
                editLocalOffset.Translation += moveVec;
                AllData.SetData(ClickTagData, "localOffset", editLocalOffset, ClickTagData._protect);
            }
        }

        /// <summary>
        /// OrginPos is the gizmo centre projected onto ClickPlane. The angle between the vectors
        /// from it to the start and current points comes from acos of their dot product, and its
        /// sign is positive when their cross product points along the plane normal. Turns under
        /// 0.0005 radians are ignored.
        /// </summary>
        public static void Rotation(Vector3 nowClickPos, Vector3 axis)
        {
            Vector3 OrginPos = ClickTagData.ManipulatorDrawMat.Translation + ClickPlane.Normal * Vector3.Dot(ClickPos - ClickTagData.ManipulatorDrawMat.Translation, ClickPlane.Normal);
            Vector3 oldVec1 = Vector3.Normalize(ClickPos - OrginPos);
            Vector3 nowVec1 = Vector3.Normalize(nowClickPos - OrginPos);
            float rotOffset = (float)-Math.Acos(Vector3.Dot(oldVec1, nowVec1));
            if (Vector3.Dot(ClickPlane.Normal, Vector3.Cross(oldVec1, nowVec1)) > 0)
            {
                rotOffset = -rotOffset;
            }

            if (Math.Abs(rotOffset) < 0.0005f)
            {
                return;
            }

            if (Interface.KeyboardInfo.shift)
            {
                // Shift snaps to 15° steps with halves rounded away from zero: 22° becomes 15° and
                // 23° becomes 30°.
                double another = 15.0 * Math.Round(MathHelper.ToDegrees(rotOffset) / 15, MidpointRounding.AwayFromZero);
                rotOffset = MathHelper.ToRadians((float)another);
            }

            Quaternion nowQuaternion = Quaternion.CreateFromAxisAngle(Vector3.Transform(axis, ClickTagData.oldLocalOffset.Rotation), rotOffset);
            // A NaN quaternion, for example from zero-length vectors, is dropped without changing
            // the tag.
            if (float.IsNaN(nowQuaternion.X))
            {
                return;
            }

            MouseInfo.ToolActionFlg = true;
            QuatTransform editLocalOffset = ClickTagData.oldLocalOffset;
            // The drag rotation is applied on top of the rotation saved at click time, not the
            // current one.
            editLocalOffset.Rotation = nowQuaternion * editLocalOffset.Rotation;
            AllData.SetData(ClickTagData, "localOffset", editLocalOffset, ClickTagData._protect);
        }



        /// <summary>
        /// Applies InitializeTag to every selected tag whose data is an import tag, then refreshes
        /// the property windows.
        /// </summary>
        public static void Reset(int flg)
        {
            foreach (UC_ObjectListNode objNode in TCObject.ObjListPanel.Children)
            {
                foreach (UC_Tag tag in objNode.TagPanel.Children)
                {
                    if (tag.IsSelected == true)
                    {
                        Data tagData = AllData.GetData(tag.DataKey);
                        if (tagData.BaseDataType == PropertyWindowType.IMPORT)
                        {
                            InitializeTag(tag, flg);
                        }
                    }
                }
            }
            PropertyWindowAdmin.SelectPropertyWindowAllChanged();
        }

        /// <summary>
        /// flg 1 resets only the offset, 2 only the scale, and 0 or any other value resets both.
        /// </summary>
        public static void InitializeTag(UC_Tag tag, int flg)
        {
            ImportTagData tagData = AllData.GetData(tag.DataKey) as ImportTagData;
            switch (flg)
            {
                default:
                case 0:
                    AllData.SetData(tagData, "localOffset", new QuatTransform(Quaternion.Identity, Vector3.Zero), tagData._protect);
                    AllData.SetData(tagData, "Scale", "1", tagData._protect);
                    break;
                case 1:
                    AllData.SetData(tagData, "localOffset", new QuatTransform(Quaternion.Identity, Vector3.Zero), tagData._protect);
                    break;
                case 2:
                    AllData.SetData(tagData, "Scale", "1", tagData._protect);
                    break;
            }
        }

        /// <summary>
        /// Current size is the bounds extent on the chosen axis times UserUnitRange, and the target
        /// comes from the dialog text, defaulting to 1. Scale is stored as target / current; for
        /// example extent 2, UserUnitRange 100 and target 50 give 0.25.
        /// </summary>
        public static void ScaleToolAction(Interface.ImportScaleDialog m, ImportTagData tagData)
        {
            if (tagData.polyList == null) return;

            float nowModelsize = 0;
            float destModelSize = DeepCopy.floatParse(m.ImportScaleRangeTextBox.BindText, 1f);
            switch (m.ImportScaleAxisComboXox.SelectedIndex)
            {
                default:
                case 0:
                    nowModelsize = (tagData.MaxLen.X - tagData.MinLen.X) * PropertyWindow_Scale.UserUnitRange;
                    break;
                case 1:
                    nowModelsize = (tagData.MaxLen.Y - tagData.MinLen.Y) * PropertyWindow_Scale.UserUnitRange;
                    break;
                case 2:
                    nowModelsize = (tagData.MaxLen.Z - tagData.MinLen.Z) * PropertyWindow_Scale.UserUnitRange;
                    break;
            }

            float rate = destModelSize / nowModelsize;
            AllData.SetData(tagData, "Scale", rate.ToString(), tagData._protect);
        }

        /// <summary>
        /// Bounds start at the opposite float extremes, so any position replaces them. A model
        /// whose bounding-box diagonal is under 0.1 triggers a warning; for example a 0.05 cube has
        /// a diagonal of about 0.087.
        /// </summary>
        private static void makeLength(ImportTagData tagData)
        {
            Vector3 MaxLen = new Vector3(float.MinValue);
            Vector3 MinLen = new Vector3(float.MaxValue);
            foreach (Vector3 pos in tagData.positionList)
            {
                if (MinLen.X > pos.X) { MinLen.X = pos.X; }
                if (MaxLen.X < pos.X) { MaxLen.X = pos.X; }
                if (MinLen.Y > pos.Y) { MinLen.Y = pos.Y; }
                if (MaxLen.Y < pos.Y) { MaxLen.Y = pos.Y; }
                if (MinLen.Z > pos.Z) { MinLen.Z = pos.Z; }
                if (MaxLen.Z < pos.Z) { MaxLen.Z = pos.Z; }
            }
            AllData.SetData_NoProtect(tagData, "MinLen", MinLen, CameraHistoryTitle.CameraHistoryType.Etc);
            AllData.SetData_NoProtect(tagData, "MaxLen", MaxLen, CameraHistoryTitle.CameraHistoryType.Etc);

            if ((MinLen - MaxLen).Length() < 0.1f)
            {
                Interface.MyMessageBox.Show(Interface.MainWindow.window, Interface.Properties.Resources.message_smallModel);
            }
        }

        /// <summary>
        /// Needs exactly one selected object. The new import tag goes onto the first selected node,
        /// or index 0 if none is found, and the file is read straight into it. An undo step is
        /// recorded afterwards, with RemoveConect and Repair as its two actions.
        /// </summary>
        public static void ObjFileDropAction(string path)
        {
            // アクティブオブジェクトのチェック
            if (TCObject.SelectedObjCount != 1)
            {
                Interface.MyMessageBox.Show(Interface.MainWindow.window, string.Format(Interface.Properties.Resources.message_isNotActive, Interface.Properties.Resources.string_object));
                return;
            }

            // ファイルが存在しない
            if (!File.Exists(path))
            {
                Interface.MyMessageBox.Show(Interface.MainWindow.window, string.Format(Interface.Properties.Resources.message_error, Interface.Properties.Resources.string_fileAccess));
                return;
            }

            // 追加箇所の指定
            int selectindex = 0;
            for (int i = 0; i < TCObject.ObjListPanel.Children.Count; i++)
            {
                UC_ObjectListNode tmp = TCObject.ObjListPanel.Children[i] as UC_ObjectListNode;
                if (tmp == null) continue;
                if (tmp.IsSelected == true)
                {
                    selectindex = i;
                    break;
                }
            }

            UC_Tag setTag = TCObject.AddTag(selectindex, new UC_Tag(PropertyWindowType.IMPORT), true);
            ReadWavefrontFile(path, setTag);
            UndoAdmin.StartUndo(UndoNodeType.Normal);
            UndoAdmin.AddActionData(new System.Action(setTag.RemoveConect), new System.Action(setTag.Repair));
            UndoAdmin.EndUndo();
        }
    }
}
