/*
 * Converts older stored import data, draws the manipulator gizmo and a simple shadow for import
 * tags, and runs the first hit test of a manipulator drag. Draw calls changeNewTagData to rebuild
 * positionList and polyList from older vertex and index arrays. AfterDraw renders the gizmo at
 * each selected tag's ManipulatorDrawMat. FirstHitTest casts the mouse ray at the gizmo meshes of
 * the selected tags, stores the nearest hit in ClickPos, ClickTagData and manipulatorSelectMode,
 * and builds ClickPlane for ActionDrag to use during the drag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PipelineLibrary;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Win32;

namespace DesignDoll
{
    partial class PropertyWindow_Import : TagPropertyWindow
    {
        /// <summary>
        /// Returns false when either array is missing. UpdateStopFlg is held true during the
        /// conversion and cleared on both the success and failure paths. Indices are walked three
        /// at a time and each triangle's second and third entries are swapped. A triangle whose
        /// first two indices reappear reversed at i+3 and i+4 is merged with the next one into a
        /// quad. For example [0,1,2, 1,0,3] gives the quad [0,2,1,3] and i advances past both
        /// triangles.
        /// </summary>
        public static bool changeNewTagData(ImportTagData tagData)
        {
            //XNBフォーマットを変更したことによる後付けの変換
            if (tagData.iList == null) { return false; }
            if (tagData.vList == null) { return false; }
            Interface.MainWindow.UpdateStopFlg = true;
            try
            {
                List<Vector3> positionList = new List<Vector3>();
                for (int i = 0; i < tagData.vList.Length; i++)
                {
                    positionList.Add(tagData.vList[i].Position);
                }

                Dictionary<int, List<int>> polyList = new Dictionary<int, List<int>>();
                for (int i = 0; i < tagData.iList.Length; i += 3)
                {
                    List<int> addPolyList = new List<int>();
                    int faceCount = 3;
                    // The last triangle has no following triangle to pair with, so it is always
                    // kept as a triangle.
                    if (i + 3 >= tagData.iList.Length)
                    {
                        addPolyList.Add(tagData.iList[i]);
                        addPolyList.Add(tagData.iList[i + 2]);
                        addPolyList.Add(tagData.iList[i + 1]);
                    }
                    else if ((tagData.iList[i + 1] == tagData.iList[i + 3]) && (tagData.iList[i] == tagData.iList[i + 4]))
                    {
                        addPolyList.Add(tagData.iList[i]);
                        addPolyList.Add(tagData.iList[i + 2]);
                        addPolyList.Add(tagData.iList[i + 1]);
                        addPolyList.Add(tagData.iList[i + 5]);
                        faceCount = 4;
                        i += 3;
                    }
                    else
                    {
                        addPolyList.Add(tagData.iList[i]);
                        addPolyList.Add(tagData.iList[i + 2]);
                        addPolyList.Add(tagData.iList[i + 1]);
                    }

                    if (polyList.ContainsKey(faceCount))
                    {
                        polyList[faceCount].AddRange(addPolyList);
                    }
                    else
                    {
                        polyList.Add(faceCount, addPolyList);
                    }
                }

                // Clearing vList and iList marks the tag as converted, so Draw does not convert it
                // again.
                tagData.positionList = positionList;
                tagData.polyList = polyList;
                tagData.tempSmoothVB = null;
                makeLength(tagData);
                tagData.vList = null;
                tagData.iList = null;
                MakeVertexData(tagData);
            }
            catch
            {
                Interface.MainWindow.UpdateStopFlg = false;
                return false;
            }
            Interface.MainWindow.UpdateStopFlg = false;
            return true;
        }

        /// <summary>
        /// center is half the extent, not the midpoint. The result is true when the whole range
        /// lies more than half its own width away from the origin. For example min 10, max 14 gives
        /// 2 &lt; 10, which is true; min -2, max 2 is false on both tests.
        /// </summary>
        private static bool checkModelCenterHelper(float min, float max)
        {
            float center = (max - min) * 0.5f;
            if (center < min) return true;
            if (max < -center) return true;
            return false;
        }

        /// <summary>
        /// Runs only with the import tool active and not at the start of a 3D-view drag. Alpha,
        /// view and projection are set once for all gizmo effects. Then every gizmo mesh is drawn
        /// at each selected import tag that has a vertex buffer, coloured by mesh name; meshes with
        /// other names keep their current colour.
        /// </summary>
        public override void AfterDraw()
        {
            // ツールウィンドウ表示チェック
            if (PropertyWindowAdmin.SelectedToolType != TOOLTYPE.IMPORT)
            {
                return;
            }

            // マニピュレータ表示設定
            if (MouseInfo.toolStatus != MouseInfo.ToolStatus.Drag_3DViewStart)
            {
                // マニピュレータの表示設定
                Interface.MainWindow.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                foreach (ModelMesh mesh in Contents.ImportToolModel.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.Alpha = Interface.Properties.Settings.Default.ImportManipuratorAlpha;
                        effect.View = Camera.view;
                        effect.Projection = Camera.projection;
                    }
                }

                // オブジェクトリスト
                foreach (UC_ObjectListNode objNode in TCObject.ObjListPanel.Children)
                {
                    foreach (UC_Tag tag in objNode.TagPanel.Children)
                    {
                        if ((tag.type == PropertyWindowType.IMPORT) && (tag.IsSelected == true))
                        {
                            ImportTagData tagData = (ImportTagData)AllData.GetData(tag.DataKey);
                            if (tagData.tempSmoothVB != null)
                            {

                                foreach (ModelMesh mesh in Contents.ImportToolModel.Meshes)
                                {
                                    foreach (BasicEffect effect in mesh.Effects)
                                    {
                                        effect.World = tagData.ManipulatorDrawMat;
                                        switch (mesh.Name)
                                        {
                                            case "Xaxis":
                                            case "Xrotation":
                                                effect.DiffuseColor = Interface.Properties.Settings.Default.ImportManipuratorXColor;
                                                break;
                                            case "Yaxis":
                                            case "Yrotation":
                                                effect.DiffuseColor = Interface.Properties.Settings.Default.ImportManipuratorYColor;
                                                break;
                                            case "Zaxis":
                                            case "Zrotation":
                                                effect.DiffuseColor = Interface.Properties.Settings.Default.ImportManipuratorZColor;
                                                break;
                                        }
                                    }
                                    mesh.Draw();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Skipped for custom-camera drawing with ShaderChangeFlg, and also when the directional
        /// shadow is on while LightReverseFlg is set. Unlike Draw, it neither builds buffers nor
        /// splits opaque and transparent nodes, so only tags already uploaded by Draw get a shadow.
        /// </summary>
        public static void EasyShadowDraw(XNAObject.MainGraphicDeviceDrawType drawType)
        {
            if ((drawType == XNAObject.MainGraphicDeviceDrawType.CUSTOMCAMERA) && (CustomCamera.ShaderChangeFlg == true))
            {
                return;
            }

            // 初期設定
            if (Interface.Properties.Settings.Default.EasyShadowDirFlg)
            {
                if (Interface.MainWindow.window.LightReverseFlg) return;
                Contents.boxEffect.CurrentTechnique = Contents.boxEffect.Techniques["EasyLightShadow"];
            }
            else
            {
                Contents.boxEffect.CurrentTechnique = Contents.boxEffect.Techniques["EasyShadow"];
            }

            // オブジェクトリスト
            foreach (UC_ObjectListNode objNode in TCObject.ObjListPanel.Children)
            {
                if ((objNode.ObjectDrawFlg == true) &&
                    (drawType != XNAObject.MainGraphicDeviceDrawType.UPLOADTEXTURE)&&
                    (drawType != XNAObject.MainGraphicDeviceDrawType.HANDICON) &&
                    (drawType != XNAObject.MainGraphicDeviceDrawType.FOOTICON))
                {
                    Interface.MainWindow.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                    EffectParameterAdmin.SetImportModelEffect(Interface.Properties.Settings.Default.ImportModelColor, Interface.Properties.Settings.Default.ImportModelShadowColor);
                    // タグ毎
                    foreach (UC_Tag tag in objNode.TagPanel.Children)
                    {
                        if (tag.type == PropertyWindowType.IMPORT)
                        {
                            ImportTagData tagData = (ImportTagData)AllData.GetData(tag.DataKey);
                            if (tagData.tempSmoothVB != null)
                            {
                                EffectParameterAdmin.SetBoxEffect(tagData.DrawMat, false);

                                Interface.MainWindow.GraphicsDevice.SetVertexBuffer(tagData.tempSmoothVB);
                                Contents.boxEffect.CurrentTechnique.Passes[0].Apply();
                                Interface.MainWindow.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, Math.Min(65535, tagData.tempSmoothVB.VertexCount / 3));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether any manipulator of a selected import tag was hit; the nearest hit over
        /// all such tags wins.
        /// </summary>
        public static bool FirstHitTest()
        {
            ClickTagData = null;
            float maxLen = float.MaxValue;
            foreach (UC_ObjectListNode objNode in TCObject.ObjListPanel.Children)
            {
                foreach (UC_Tag tag in objNode.TagPanel.Children)
                {
                    if ((tag.type == PropertyWindowType.IMPORT) && (tag.IsSelected == true))
                    {
                        ImportTagData tagData = (ImportTagData)AllData.GetData(tag.DataKey);
                        if (tagData.tempSmoothVB != null)
                        {
                            // 基本情報のセット
                            tagData.oldLocalOffset = tagData.localOffset;
                            // The ray is moved into gizmo-local space. Its position uses the full
                            // inverse matrix, and its direction uses the inverse of the matrix
                            // with translation removed, so the direction is not shifted.
                            Matrix iMatrix = Matrix.Invert(tagData.ManipulatorDrawMat);
                            Matrix toAxisMatrix = tagData.ManipulatorDrawMat;
                            toAxisMatrix.Translation = Vector3.Zero;
                            Matrix toAxisiMatrix = Matrix.Invert(toAxisMatrix);
                            Ray useRay = MouseInfo.ScreenRay;
                            useRay.Position = Vector3.Transform(useRay.Position, iMatrix);
                            useRay.Direction = Vector3.Transform(useRay.Direction, toAxisiMatrix);

                            // マニピュレータとのヒットテスト
                            foreach (ModelMesh mesh in Contents.ImportToolModel.Meshes)
                            {
                                float maxLen2 = HitMeshTest(mesh, useRay);
                                if (maxLen2 != -1)
                                {
                                    // Local hit distances are scaled by ImportManipuratorRange /
                                    // 100 for the comparison, but ClickPos below uses the unscaled
                                    // distance.
                                    float nowMaxLen = maxLen2 * (Interface.Properties.Settings.Default.ImportManipuratorRange / 100.0f);
                                    if (nowMaxLen < maxLen)
                                    {
                                        maxLen = nowMaxLen;
                                        ClickPos = useRay.Position + (useRay.Direction * (float)maxLen2);
                                        // The hit point is found in local space and then
                                        // transformed back to world space.
                                        ClickPos = Vector3.Transform(ClickPos, tagData.ManipulatorDrawMat);
                                        ClickTagData = tagData;
                                        switch (mesh.Name)
                                        {
                                            case "Xaxis":
                                                manipulatorSelectMode = ImportManipulatorSelectMode.Xaxis;
                                                break;
                                            case "Yaxis":
                                                manipulatorSelectMode = ImportManipulatorSelectMode.Yaxis;
                                                break;
                                            case "Zaxis":
                                                manipulatorSelectMode = ImportManipulatorSelectMode.Zaxis;
                                                break;

                                            case "Xrotation":
                                                manipulatorSelectMode = ImportManipulatorSelectMode.Xrotation;
                                                break;
                                            case "Yrotation":
                                                manipulatorSelectMode = ImportManipulatorSelectMode.Yrotation;
                                                break;
                                            case "Zrotation":
                                                manipulatorSelectMode = ImportManipulatorSelectMode.Zrotation;
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Builds the drag plane through ClickPos. For moves it faces along the camera
            // direction, and for rotations its normal is the gizmo's rotated axis.
            if (ClickTagData != null)
            {
                Matrix toAxisMatrix = ClickTagData.ManipulatorDrawMat;
                toAxisMatrix.Translation = Vector3.Zero;
                Vector3 planeVector = Vector3.Zero;
                switch (manipulatorSelectMode)
                {
                    case ImportManipulatorSelectMode.Xaxis:
                    case ImportManipulatorSelectMode.Yaxis:
                    case ImportManipulatorSelectMode.Zaxis:
                        planeVector = Vector3.Normalize(Camera.cameraPos - Camera.eye);
                        break;
                    case ImportManipulatorSelectMode.Yrotation:
                        planeVector = Vector3.Normalize( Vector3.Transform(Vector3.Up, toAxisMatrix));
                        break;
                    case ImportManipulatorSelectMode.Xrotation:
                        planeVector = Vector3.Normalize(Vector3.Transform(Vector3.Right, toAxisMatrix));
                        break;
                    case ImportManipulatorSelectMode.Zrotation:
                        planeVector = Vector3.Normalize(Vector3.Transform(Vector3.Backward, toAxisMatrix));
                        break;
                }
                if (planeVector != Vector3.Zero)
                {
                    //奥上手前下の補正
                    switch (manipulatorSelectMode)
                    {
                        case ImportManipulatorSelectMode.Xrotation:
                        case ImportManipulatorSelectMode.Yrotation:
                        case ImportManipulatorSelectMode.Zrotation:
                            Vector3 checkPlaneVector = Vector3.Zero;
                            if (Camera.WorkingTagCamera._perspectiveType == 0)
                            {
                                checkPlaneVector = Vector3.Normalize(ClickTagData.ManipulatorDrawMat.Translation - Camera.cameraPos);
                            }
                            else
                            {
                                checkPlaneVector = Vector3.Normalize(Camera.eye - Camera.cameraPos);
                            }

                            float checkPlaneAngle = Vector3.Dot(checkPlaneVector, planeVector);
                            if (Math.Abs(checkPlaneAngle) < 0.2f)
                            {
                                if(0 < checkPlaneAngle)
                                planeVector = Vector3.Normalize(planeVector + checkPlaneVector);
                                else
                                planeVector = Vector3.Normalize(planeVector - checkPlaneVector);
                            }
                            break;
                    }
                    // D = -n·ClickPos makes n·ClickPos + D = 0, so the plane passes exactly
                    // through the click point.
                    float D = -Vector3.Dot(planeVector, ClickPos);
                    ClickPlane = new Plane(planeVector, D);
                }
            }
            return (ClickTagData != null);
        }
    }
}
