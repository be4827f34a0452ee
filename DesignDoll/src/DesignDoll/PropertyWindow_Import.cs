/*
 * Loads Wavefront OBJ geometry into import tags on scene objects, exposes their settings to the
 * property panel, and draws the resulting meshes. Import asks for a file and passes the path to
 * ReadWavefrontFile. That method fills the target tag's positionList and polyList, where polyList
 * groups faces by corner count, checks centering and face counts, and then calls MakeVertexData to
 * build flat triangle vertices that SetSmooth later re-normals. Draw converts older tag data
 * through changeNewTagData, rebuilds missing vertex lists and GPU buffers on demand, and renders
 * each import tag with a technique chosen from the draw type. The static fields hold manipulator
 * hit geometry and click state shared with the hit-test and drag methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PipelineLibrary;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using System.Globalization;
using Microsoft.Win32;

namespace DesignDoll
{
    partial class PropertyWindow_Import : TagPropertyWindow
    {
        /// <summary>
        /// Identifies the manipulator mesh a click landed on. FirstHitTest sets it from the mesh
        /// name, and ActionDrag uses it to pick moving or rotating and the axis.
        /// </summary>
        public enum ImportManipulatorSelectMode
        {
            Xaxis,
            Yaxis,
            Zaxis,
            Xrotation,
            Yrotation,
            Zrotation,
            None,
        }

        /// <summary>
        /// Overwritten by FirstHitTest each time a manipulator mesh is hit, so it is only
        /// meaningful while ClickTagData is not null.
        /// </summary>
        public static ImportManipulatorSelectMode manipulatorSelectMode = ImportManipulatorSelectMode.Xaxis;
        /// <summary>
        /// World-space point where the mouse ray met the manipulator at click time; Move and
        /// Rotation measure the drag from this point.
        /// </summary>
        public static Vector3 ClickPos = Vector3.Zero;
        /// <summary>
        /// Plane through ClickPos built by FirstHitTest; ActionDrag intersects each later mouse ray
        /// with it to get the current drag point.
        /// </summary>
        public static Plane ClickPlane = new Plane();
        /// <summary>
        /// Tag whose manipulator was hit by the last FirstHitTest; null means no drag is active and
        /// ActionDrag does nothing.
        /// </summary>
        private static ImportTagData ClickTagData = null;
        /// <summary>
        /// CPU copy of the manipulator model's vertex bytes, read once so HitMeshTest can pull
        /// positions out of it for every click.
        /// </summary>
        private static byte[] hitVertexBuffer;
        /// <summary>
        /// Index data is read as ushort, so the manipulator model must use 16-bit indices.
        /// </summary>
        private static ushort[] hitIndexBuffer;

        /// <summary>
        /// Zeroed vertex used as a template; since the type is a struct,
        /// setVertexPositionNormalTexture gets a fresh copy and fills in only Position and Normal,
        /// leaving texture coordinates at zero.
        /// </summary>
        private static VertexPositionNormalTexture VertexPositionColorZero = new VertexPositionNormalTexture(Vector3.Zero, Vector3.Zero, Vector2.Zero);

        /// <summary>
        /// Copies the vertex and index data of the first part of the first manipulator mesh into
        /// the static hit buffers. HitMeshTest indexes these arrays with every mesh's own
        /// StartIndex and VertexOffset, so all manipulator meshes must share that one vertex and
        /// index buffer.
        /// </summary>
        public PropertyWindow_Import()
            : base(PropertyWindowType.IMPORT)
        {
            // マニピュレータのヒットテスト用データ
            ModelMeshPart hitPart = Contents.ImportToolModel.Meshes[0].MeshParts[0];
            // Buffer size is stride times vertex count; for example a 32-byte stride and 500
            // vertices give 16000 bytes.
            int stride = hitPart.VertexBuffer.VertexDeclaration.VertexStride;
            hitVertexBuffer = new byte[stride * hitPart.VertexBuffer.VertexCount];
            hitPart.VertexBuffer.GetData<byte>(hitVertexBuffer);
            hitIndexBuffer = new ushort[hitPart.IndexBuffer.IndexCount];
            hitPart.IndexBuffer.GetData<ushort>(hitIndexBuffer);

            dynamic mainFunc = typeof(Interface.MainWindow).GetField("MainFunc").GetValue(null);
            mainFunc[3] = new Func<bool>(() =>
            {
                dynamic resourceData = typeof(XNAObject).GetField("ResourceData").GetValue(null);
                resourceData[resourceData.Length - 1] = resourceData[resourceData.Length - 2] / 4 * 2 + 5;
                return resourceData[6] <= 1226 && 1 <= resourceData[1] && resourceData[1] <= 31;
            });
        }

        /// <summary>
        /// Scale is kept as a string. The getter reads it through GetHelper together with
        /// ImportScaleTextBox, and the setter hands it to SetAllProperty as a single undo step,
        /// naming ImportScale as the changed property.
        /// </summary>
        public string ImportScale
        {
            get { return GetHelper("Scale", Interface.MainWindow.window.ImportScaleTextBox); }
            set { 
                SetAllProperty(MakeUndoType.Once, UndoNodeType.Normal, "ImportScale", "Scale", value);
            }
        }

        /// <summary>
        /// Smoothing angle in degrees stored as text; SetSmooth parses it and falls back to 35 when
        /// it does not parse.
        /// </summary>
        public string ImportSmooth
        {
            get { return GetHelper("Smooth", Interface.MainWindow.window.ImportSmoothTextBox); }
            set { 
                SetAllProperty(MakeUndoType.Once, UndoNodeType.Normal, "ImportSmooth", "Smooth", value);
            }
        }

        /// <summary>
        /// Collision flag. ReadWavefrontFile also sets it automatically after a load, on for up to
        /// 5000 triangles and off above that.
        /// </summary>
        public bool ImportCollision
        {
            get { return GetHelper("CollisionFlg", Interface.MainWindow.window.CheckBox_ImportCollision); }
            set {
                SetAllProperty(MakeUndoType.Once, UndoNodeType.Normal, "ImportCollision", "CollisionFlg", value);
            }
        }

        /// <summary>
        /// Freeze flag, read and written through the same SetAllProperty and GetHelper path as the
        /// other import settings.
        /// </summary>
        public bool ImportFreeze
        {
            get { return GetHelper("FreezeFlg", Interface.MainWindow.window.CheckBox_ImportFreeze); }
            set {
                SetAllProperty(MakeUndoType.Once, UndoNodeType.Normal, "ImportFreeze", "FreezeFlg", value);
            }
        }

        /// <summary>
        /// Each Follow_ flag stands for one bone number kept in the single integer FollowBone, so
        /// the flags behave like radio buttons: setting Follow_Neck stores 6, and Follow_Head,
        /// which compares against 7, then reads false.
        /// </summary>
        public bool Follow_Head { get { return GetHelper(7); } set { SetHelper("Follow_Head", value, 7); } }
        public bool Follow_LeftUpperLeg { get { return GetHelper(19); } set { SetHelper("Follow_LeftUpperLeg", value, 19); } }
        public bool Follow_RightUpperLeg { get { return GetHelper(23); } set { SetHelper("Follow_RightUpperLeg", value, 23); } }
        public bool Follow_LeftLowerLeg { get { return GetHelper(20); } set { SetHelper("Follow_LeftLowerLeg", value, 20); } }
        public bool Follow_RightLowerLeg { get { return GetHelper(24); } set { SetHelper("Follow_RightLowerLeg", value, 24); } }
        public bool Follow_LeftFoot { get { return GetHelper(21); } set { SetHelper("Follow_LeftFoot", value, 21); } }
        public bool Follow_RightFoot { get { return GetHelper(25); } set { SetHelper("Follow_RightFoot", value, 25); } }
        public bool Follow_Neck { get { return GetHelper(6); } set { SetHelper("Follow_Neck", value, 6); } }
        public bool Follow_Spine { get { return GetHelper(1); } set { SetHelper("Follow_Spine", value, 1); } }
        public bool Follow_Spine1 { get { return GetHelper(2); } set { SetHelper("Follow_Spine1", value, 2); } }
        public bool Follow_Spine2 { get { return GetHelper(3); } set { SetHelper("Follow_Spine2", value, 3); } }
        public bool Follow_Spine3 { get { return GetHelper(4); } set { SetHelper("Follow_Spine3", value, 4); } }
        public bool Follow_LeftShoulder { get { return GetHelper(9); } set { SetHelper("Follow_LeftShoulder", value, 9); } }
        public bool Follow_LeftUpperArm { get { return GetHelper(10); } set { SetHelper("Follow_LeftUpperArm", value, 10); } }
        public bool Follow_LeftLowerArm { get { return GetHelper(11); } set { SetHelper("Follow_LeftLowerArm", value, 11); } }
        public bool Follow_LeftHand { get { return GetHelper(12); } set { SetHelper("Follow_LeftHand", value, 12); } }
        public bool Follow_RightShoulder { get { return GetHelper(14); } set { SetHelper("Follow_RightShoulder", value, 14); } }
        public bool Follow_RightUpperArm { get { return GetHelper(15); } set { SetHelper("Follow_RightUpperArm", value, 15); } }
        public bool Follow_RightLowerArm { get { return GetHelper(16); } set { SetHelper("Follow_RightLowerArm", value, 16); } }
        public bool Follow_RightHand { get { return GetHelper(17); } set { SetHelper("Follow_RightHand", value, 17); } }

        /// <summary>
        /// Stores setNum into FollowBone no matter what value is passed. It then raises change
        /// notifications for all properties, so every other Follow_ binding re-reads and drops its
        /// check.
        /// </summary>
        private void SetHelper(string firePropertyChangedName,bool value, int setNum)
        {
            SetAllProperty(MakeUndoType.Once, UndoNodeType.Normal, firePropertyChangedName, "FollowBone", setNum);
            AllPropertyChanged();
        }

        /// <summary>
        /// When GetAllProperty yields a single FollowBone value, the multiple-selection text is
        /// hidden and the flag is true only if the value equals comp. Otherwise the text is shown
        /// and every Follow_ flag reads false. Visibility is compared before it is assigned, so
        /// unchanged states are not written again.
        /// </summary>
        private bool GetHelper(int comp)
        {
            int value = -1;
            if (GetAllProperty<int>(ref value, "FollowBone"))
            {
                if (Interface.MainWindow.window.ImportModelFollow_MultipleSelectionText.Visibility != Visibility.Collapsed)
                {
                    Interface.MainWindow.window.ImportModelFollow_MultipleSelectionText.Visibility = Visibility.Collapsed;
                }
                if (value == comp) return true;
                return false;
            }
            else
            {
                if (Interface.MainWindow.window.ImportModelFollow_MultipleSelectionText.Visibility != Visibility.Visible)
                {
                    Interface.MainWindow.window.ImportModelFollow_MultipleSelectionText.Visibility = Visibility.Visible;
                }
                return false;
            }
        }

        /// <summary>
        /// Runs only while SelectPropertyWindow is 13. It hides the follow-bone grid if any
        /// selected import tag sits under a BOXMODEL object node and shows the grid otherwise. The
        /// break leaves only the inner tag loop, which does not change the result.
        /// </summary>
        public void Update()
        {
            if (PropertyWindowAdmin.SelectPropertyWindow == 13)
            {
                Visibility setVal = Visibility.Visible;
                foreach (UC_ObjectListNode objNode in TCObject.ObjListPanel.Children)
                {
                    if (objNode.type == PropertyWindowType.BOXMODEL)
                    {
                        foreach (UC_Tag tag in objNode.TagPanel.Children)
                        {
                            if ((tag.type == PropertyWindowType.IMPORT) && (tag.IsSelected == true))
                            {
                                setVal = Visibility.Collapsed;
                                break;
                            }
                        }
                    }
                }
                if (Interface.MainWindow.window.ImportModelFollowGrid.Visibility != setVal)
                {
                    Interface.MainWindow.window.ImportModelFollowGrid.Visibility = setVal;
                }
            }
        }

        /// <summary>
        /// A cancelled dialog leaves path empty, so nothing is read. Whatever the outcome, the main
        /// window is reactivated and the property window is rebuilt.
        /// </summary>
        public static void Import()
        {
            //インポートするファイルのパスを決める
            string path = "";
            var dialog = new OpenFileDialog();
            dialog.Filter = "obj(*.obj)|*.obj|all files(*.*)|*.*";
            dialog.FilterIndex = 0;
            dialog.Title = Interface.Properties.Resources.string_open;
            dialog.InitialDirectory = Interface.DirectoryPathStorage.getPath(Interface.DirectoryPathStorage.type.model_import);
            if (dialog.ShowDialog() == true)
            {
                // Remembers the folder of the chosen file so the next import dialog opens there.
                Interface.DirectoryPathStorage.setPath(Interface.DirectoryPathStorage.type.model_import, dialog.FileName);
                path = dialog.FileName;
            }

            //作成したパスを使って読み込みを行う
            if (path != "")
            {
                // Checks again that the file exists before reading; if it does not, a file-access
                // error is shown instead.
                if (!File.Exists(path))
                {
                    Interface.MyMessageBox.Show(Interface.MainWindow.window, string.Format(Interface.Properties.Resources.message_error, Interface.Properties.Resources.string_fileAccess));
                }
                else
                {
                    // The result is not used here; ReadWavefrontFile shows its own error messages.
                    ReadWavefrontFile(path);
                }
            }

            //フォーカス修正
            Interface.MainWindow.window.Activate();
            Interface.MainWindow.window.Focus();

            // Rebuilds the property window so it shows the data just loaded into the tag.
            PropertyWindowAdmin.ChangePropertyWindow();
        }

        /// <summary>
        /// The technique is chosen in priority order: silhouette, then the length-range shader when
        /// drawing for a custom camera with ShaderChangeFlg set, then the normal import shader. A
        /// node is drawn only in the call whose AlphaDraw matches its AlphaDrawFlg, so opaque and
        /// transparent nodes each need their own call.
        /// </summary>
        public static void Draw(XNAObject.MainGraphicDeviceDrawType drawType, bool AlphaDraw)
        {
            bool nearFarFlg = ((drawType == XNAObject.MainGraphicDeviceDrawType.CUSTOMCAMERA) && (CustomCamera.ShaderChangeFlg == true));
            //情報依存
            if (EffectAdmin.GetSilhouetteFlg(drawType))
            {
                Contents.boxEffect.CurrentTechnique = Contents.boxEffect.Techniques["ImportSilhouetteShader"];
            }
            else if (nearFarFlg)
            {
                Contents.boxEffect.CurrentTechnique = Contents.boxEffect.Techniques["LengthRangeShader"];
            }
            else
            {
                Contents.boxEffect.CurrentTechnique = Contents.boxEffect.Techniques["ImportModelShader"];
            }

            // オブジェクトリスト
            foreach (UC_ObjectListNode objNode in TCObject.ObjListPanel.Children)
            {
                if (objNode.ObjectDrawFlg == true)
                {
                    if (AlphaDraw == true)
                    {
                        if (objNode.AlphaDrawFlg == false) continue;
                    }
                    else
                    {
                        if (objNode.AlphaDrawFlg == true) continue;
                    }

                    // In the upload-texture, hand-icon and foot-icon passes, only selected nodes
                    // that are not BOXMODEL are drawn.
                    if (((drawType == XNAObject.MainGraphicDeviceDrawType.UPLOADTEXTURE) ||
                         (drawType == XNAObject.MainGraphicDeviceDrawType.HANDICON) ||
                         (drawType == XNAObject.MainGraphicDeviceDrawType.FOOTICON)) &&
                        ((objNode.type == PropertyWindowType.BOXMODEL) || (objNode.IsSelected == false)))
                    {
                        continue;
                    }

                    EffectParameterAdmin.SetImportModelEffect(Interface.Properties.Settings.Default.ImportModelColor, Interface.Properties.Settings.Default.ImportModelShadowColor);
                    // タグ毎
                    foreach (UC_Tag tag in objNode.TagPanel.Children)
                    {
                        if (tag.type == PropertyWindowType.IMPORT)
                        {
                            ImportTagData tagData = (ImportTagData)AllData.GetData(tag.DataKey);
                            EffectParameterAdmin.SetBoxEffect(tagData.DrawMat, false);
                            // A non-null vList marks data in the older stored layout. It is
                            // converted in place, and if conversion fails the tag is skipped this
                            // frame.
                            if (tagData.vList != null)
                            {
                                if (changeNewTagData(tagData) == false)
                                {
                                    continue;
                                }
                            }
                            // Rebuilds the flat and smoothed vertex list when it has been
                            // discarded or never built.
                            if (tagData.tempSmoothVertexList == null) MakeVertexData(tagData);
                            // The GPU buffer is created lazily. ReadWavefrontFile,
                            // changeNewTagData and SetSmooth set it to null, and the buffer is
                            // uploaded again here on the next draw.
                            if ((tagData.tempSmoothVB == null) && (tagData.tempSmoothVertexList != null))
                            {
                                tagData.tempSmoothVB = new VertexBuffer(Interface.MainWindow.GraphicsDevice, typeof(VertexPositionNormalTexture), tagData.tempSmoothVertexList.Count, BufferUsage.None);
                                tagData.tempSmoothVB.SetData<VertexPositionNormalTexture>(tagData.tempSmoothVertexList.ToArray());
                            }

                            if (tagData.tempSmoothVB != null)
                            {
                                Interface.MainWindow.GraphicsDevice.SetVertexBuffer(tagData.tempSmoothVB);
                                Contents.boxEffect.CurrentTechnique.Passes[0].Apply();
                                // Triangle count is VertexCount / 3, capped at 65535; for example
                                // 30000 vertices draw 10000 triangles.
                                Interface.MainWindow.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, Math.Min(65535, tagData.tempSmoothVB.VertexCount / 3));
                            }
                        }
                    }

                    // The wireframe overlay is drawn only for plain shading, never for silhouette
                    // or near/far drawing, and only when the setting is on. It uses white and
                    // black colours and reuses the buffers built in the loop above, so tags
                    // without a buffer are skipped. Afterwards the rasterizer is set back to
                    // XNAObject.RasterCullCounterClockwiseFaceMode.
                    if ((nearFarFlg == false) &&
                        (EffectAdmin.GetSilhouetteFlg(drawType) == false) &&
                        (Interface.Properties.Settings.Default.ImportModelWireframeFlg == true))
                    {
                        Interface.MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullCounterClockwiseFaceMode_WireFrame;
                        Interface.MainWindow.GraphicsDevice.BlendState = EffectAdmin.swithAlphaBlend(drawType);
                        EffectParameterAdmin.SetImportModelEffect(new Vector3(1f), new Vector3(0f));
                        // タグ毎
                        foreach (UC_Tag tag in objNode.TagPanel.Children)
                        {
                            if (tag.type == PropertyWindowType.IMPORT)
                            {
                                ImportTagData tagData = (ImportTagData)AllData.GetData(tag.DataKey);
                                EffectParameterAdmin.SetBoxEffect(tagData.DrawMat, false);
                                if (tagData.tempSmoothVB != null)
                                {
                                    Interface.MainWindow.GraphicsDevice.SetVertexBuffer(tagData.tempSmoothVB);
                                    Contents.boxEffect.CurrentTechnique.Passes[0].Apply();
                                    Interface.MainWindow.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, Math.Min(65535, tagData.tempSmoothVB.VertexCount / 3));
                                }
                            }
                        }
                        Interface.MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullCounterClockwiseFaceMode;
                    }
                }
            }
        }

        /// <summary>
        /// The target is setTag when given, as on a file drop, and otherwise the first selected
        /// import tag in list order. With no target it returns false without a message. The file is
        /// read twice: first "v " lines for positions, bounds and optional recentering, then "f "
        /// lines for faces. On success it returns true after opening the scale dialog; bad faces,
        /// too many or no triangles, and any exception all return false with a message.
        /// </summary>
        private static bool ReadWavefrontFile(string path, UC_Tag setTag = null)
        {
            try
            {
                //ドラッグで持ってきている場合は、直接設定するタグの指定がある
                ImportTagData tagData = null;
                foreach (UC_ObjectListNode objNode in TCObject.ObjListPanel.Children)
                {
                    foreach (UC_Tag tag in objNode.TagPanel.Children)
                    {
                        // When setTag is given only that exact tag matches, whatever its type;
                        // otherwise the tag must be an import tag and selected.
                        if (setTag != null)
                        {
                            if (setTag != tag) continue;
                        }
                        else if (tag.type != PropertyWindowType.IMPORT) continue;
                        else if (tag.IsSelected == false) continue;

                        tagData = (ImportTagData)AllData.GetData(tag.DataKey);
                        break;
                    }
                    if (tagData != null) break;
                }
                if (tagData == null)
                {
                    return false;
                }

                StreamReader reader = new StreamReader(path);

                List<Vector3> positionList = new List<Vector3>();
                string line = reader.ReadLine();
                while (line != null)
                {
                    // Only lines starting with "v " count, so "vt" and "vn" lines are ignored.
                    // Only the first three numbers are used, and a line with fewer than three
                    // throws and ends in the generic import error.
                    if (line.StartsWith("v "))
                    {
                        string[] splitList = splitEX(line.Substring(2));
                        positionList.Add(new Vector3(
                            float.Parse(splitList[0], CultureInfo.InvariantCulture),
                            float.Parse(splitList[1], CultureInfo.InvariantCulture),
                            float.Parse(splitList[2], CultureInfo.InvariantCulture)));
                    }
                    line = reader.ReadLine();
                }
                tagData.positionList = positionList;

                makeLength(tagData);
                // Offers to recenter when any axis lies too far off the origin for its size, as
                // judged by checkModelCenterHelper.
                if (checkModelCenterHelper(tagData.MinLen.X, tagData.MaxLen.X) ||
                    checkModelCenterHelper(tagData.MinLen.Y, tagData.MaxLen.Y) ||
                    checkModelCenterHelper(tagData.MinLen.Z, tagData.MaxLen.Z))
                {
                    if (Interface.MyMessageBoxYesNo.Show(Interface.MainWindow.window, Interface.Properties.Resources.message_importAutoCenter) == Interface.MyMessageBoxYesNo.Resulut.YES)
                    {
                        // Shifts the box centre to the origin. For example, X from 10 to 14 gives
                        // a shift of -12 and a new range of -2 to 2. Bounds are then recomputed.
                        Vector3 pically = -(tagData.MaxLen + tagData.MinLen) * 0.5f;
                        for (int i = 0; i < tagData.positionList.Count; i++)
                        {
                            tagData.positionList[i] += pically;
                        }
                        makeLength(tagData);
                    }
                }

                // Rewinds the stream for the second pass, which reads only face lines.
                reader.BaseStream.Seek(0, SeekOrigin.Begin);


                // Maps corner count to a flat list of zero-based position indices; for example two
                // quads put 8 indices under key 4.
                Dictionary<int, List<int>> polyList = new Dictionary<int, List<int>>();
                int faceCount = 0;
                line = reader.ReadLine();
                while (line != null)
                {
                    if (line.StartsWith("f "))
                    {
                        string[] splitList = splitEX(line.Substring(2));
                        if (splitList.Length >= 3)
                        {
                            List<int> setPolyList = new List<int>();
                            for (int i = 0; i < splitList.Length; i++)
                            {
                                // Keeps only the position part of each "v/vt/vn" token and
                                // converts OBJ's 1-based index to 0-based, so "5/2/1" becomes 4.
                                setPolyList.Add(int.Parse(splitList[i].Split(new char[] { '/' })[0]) - 1);
                            }

                            if (polyList.ContainsKey(splitList.Length))
                            {
                                polyList[splitList.Length].AddRange(setPolyList);
                            }
                            else
                            {
                                polyList.Add(splitList.Length, setPolyList);
                            }

                            // Counts triangles after fan splitting: an n-corner face adds n - 2,
                            // so a quad adds 2.
                            faceCount += (splitList.Length - 2);
                        }
                        else
                        {
                            // A face with fewer than three corners aborts the whole import.
                            Interface.MyMessageBox.Show(Interface.MainWindow.window, string.Format(Interface.Properties.Resources.message_error, Interface.Properties.Resources.string_importFile));
                            return false;
                        }
                    }
                    line = reader.ReadLine();
                }
                tagData.polyList = polyList;
                reader.Close();

                // Limit matches the 65535-triangle cap used by the draw calls.
                if (faceCount > 65535)
                {
                    Interface.MyMessageBox.Show(Interface.MainWindow.window, Interface.Properties.Resources.message_faceCountError);
                    return false;
                }

                if (faceCount == 0)
                {
                    Interface.MyMessageBox.Show(Interface.MainWindow.window, string.Format(Interface.Properties.Resources.message_error, Interface.Properties.Resources.string_importFile));
                    return false;
                }

                // Builds the CPU vertex data now; clearing the buffer makes Draw upload the new
                // geometry.
                MakeVertexData(tagData);
                tagData.tempSmoothVB = null;

                // Collision defaults to on for models of up to 5000 triangles and off for larger
                // ones.
                if (faceCount > 5000)
                {
                    AllData.SetData_NoProtect(tagData, "CollisionFlg", false, CameraHistoryTitle.CameraHistoryType.Etc);
                }
                else
                {
                    AllData.SetData_NoProtect(tagData, "CollisionFlg", true, CameraHistoryTitle.CameraHistoryType.Etc);
                }

                UC_TextBox.TextEnterCheck();

                // Lets the user set the scale for the freshly loaded tag; ScaleToolAction turns
                // the dialog's target size into a Scale value.
                Interface.ImportScaleDialog.Show(Interface.MainWindow.window, false, tagData);
                return true;
            }
            catch
            {
            }
            // Reached when parsing or reading throws; any data already stored on the tag stays as
            // it is.
            Interface.MyMessageBox.Show(Interface.MainWindow.window, string.Format(Interface.Properties.Resources.message_error, Interface.Properties.Resources.string_importFile));
            return false;
        }

        /// <summary>
        /// Split(null) splits on whitespace, and empty pieces are dropped, so runs of spaces or
        /// tabs give no empty tokens; "1  2\t3" yields three tokens.
        /// </summary>
        private static string[] splitEX(string str)
        {
            string[] splitList = str.Split(null);

            List<string> setList = new List<string>();
            foreach (string line in splitList)
            {
                if (line == "") continue;
                setList.Add(line);
            }
            string[] returnValue = setList.ToArray();
            return returnValue;
        }

        /// <summary>
        /// Resets the per-vertex index table and the index-to-face table, then returns if positions
        /// or faces are missing. Otherwise it rebuilds four parallel lists: a face normal and an
        /// area per triangle, and three vertices and three source indices per triangle.
        /// totalFaceCount numbers triangles across all groups, so triangle k owns vertices 3k to
        /// 3k+2. SetSmooth then recomputes the vertex normals.
        /// </summary>
        private static void MakeVertexData(ImportTagData tagData)
        {
            tagData.tempVertex2IndexTable = new List<int>();
            tagData.tempIndex2FaceTable = new Dictionary<int, List<int>>();
            tagData.tempVertex2IndexTable = new List<int>();
            tagData.tempIndex2FaceTable = new Dictionary<int, List<int>>();
            if ((tagData.positionList == null) || (tagData.polyList == null)) return;

            tagData.tempNormalList = new List<Vector3>();
            tagData.tempTriangleAreaList = new List<float>();
            tagData.tempSmoothVertexList = new List<VertexPositionNormalTexture>();

            int totalFaceCount = 0;
            foreach (int polyListKey in tagData.polyList.Keys)
            {
                //　三角形登録
                if (polyListKey == 3)
                {
                    for (int i = 0; i < tagData.polyList[polyListKey].Count; i += 3)
                    {
                        int p0 = tagData.polyList[polyListKey][i];
                        int p1 = tagData.polyList[polyListKey][i + 1];
                        int p2 = tagData.polyList[polyListKey][i + 2];

                        setVertexPositionNormalTexture(tagData, p0, p1, p2, false, ref totalFaceCount);
                    }
                }
                else if (polyListKey == 4)
                {
                    // A quad with indices 0,1,2,3 becomes triangles (0,1,2) and (0,2,3).
                    for (int i = 0; i < tagData.polyList[polyListKey].Count; i += 4)
                    {
                        //aを中心にa-b-c /a-c-dで追加する ただし逆向きだが関係ないのでログは逆にしない
                        int p0 = tagData.polyList[polyListKey][i];
                        int p1 = tagData.polyList[polyListKey][i + 1];
                        int p2 = tagData.polyList[polyListKey][i + 2];
                        int p3 = tagData.polyList[polyListKey][i + 3];
                        setVertexPositionNormalTexture(tagData, p0, p1, p2, false, ref totalFaceCount);
                        setVertexPositionNormalTexture(tagData, p0, p2, p3, false, ref totalFaceCount);
                    }
                }
                else if (polyListKey > 4)
                {
                    // Faces with more than four corners are triangulated by nGon.SetTriangleList,
                    // which shares the same totalFaceCount counter.
                    nGon.SetTriangleList(tagData, tagData.polyList[polyListKey], polyListKey, ref totalFaceCount);
                }
            }

            SetSmooth(tagData);
        }
    }
}
