/*
 * Drives the box tool. Each box tag holds up to 50 oriented boxes, each stored in its object's
 * local space as a base corner, three axes and a length vector, and the tool draws, hit-tests and
 * edits them. Update runs every frame; while the mouse is idle it ray-tests the used boxes of the
 * selected box tags, so the static MouseUnder_* fields name the nearest face, and it averages the
 * selected boxes into a center. On a press, FirstHitTest reads that state to pick
 * selectBoxToolAction and store the press point and plane. ActionDrag then writes data through
 * AllData and sets BoxRemakeFlg, and Draw rebuilds an object's buffers only when its box count
 * changes or that flag is set.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace DesignDoll
{
    // ボックスツールのクラスのファイルです
    class PropertyWindow_Box : TagPropertyWindow
    {
        // ボックスの作成を開始した点
        public static Vector3 ClickPos;
        // ボックスを作成中のプレーン
        public static Plane ClickPlane;
        // ボックスを作成するのに使用する情報
        public static System.Collections.Generic.List<UC_ObjectListNode> CreateTargeNode;
        /// <summary>
        /// CreateTargeNode, CreateTargeTag and CreateNum are parallel lists: entry i names the
        /// object, the box tag and the slot index that PenFirstHitTest reserved for one new box,
        /// and ActionDrag walks all three by the same index. They are replaced with new lists on
        /// each pen press that does not land on a box, so they only hold entries for selected box
        /// tags that still had a free slot.
        /// </summary>
        public static System.Collections.Generic.List<BoxTagData> CreateTargeTag;
        public static System.Collections.Generic.List<int> CreateNum;

        /// <summary>
        /// Which drag is in progress. Create and Remake come from the pen tool: a new box drawn
        /// from the ground, or a resize of the hovered face. Move_XZ, Move_Axis and Rotation come
        /// from the move tool: the center handle, a face and an edge of a selected box. ActionDrag
        /// does nothing for NONE.
        /// </summary>
        public enum BoxToolActionType
        {
            Create,
            Remake,
            Move_XZ,
            Move_Axis,
            Rotation,
            NONE
        }
        /// <summary>
        /// Chosen in FirstHitTest, read by ActionDrag and AfterDraw, and put back to NONE by Update
        /// on every frame in which the mouse is idle.
        /// </summary>
        public static BoxToolActionType selectBoxToolAction = BoxToolActionType.NONE;

        // ボックスツールの一時保存データ
        // ↓マウスのクリックされた状態に依存  MouseInfo.action変更時に計算しても間に合わないのでローカルで更新
        private static float MouseUnder_HitTestMin;
        /// <summary>
        /// Axis normal to the hovered face, in the object's local space (the box's axisX, axisY or
        /// axisZ), and the only direction a Remake or Move_Axis drag may move along.
        /// MouseUnder_HitTestMin above is the distance along the mouse ray to that face.
        /// </summary>
        private static Vector3 MouseUnder_MoveAxis;
        /// <summary>
        /// True when the hovered face is one of the three faces through the base corner. A resize
        /// of such a face must move basePositionData as well, so that the opposite face stays where
        /// it is.
        /// </summary>
        private static bool MouseUnder_MoveBaseFlg;
        /// <summary>
        /// Object, tag and slot of the hovered box. A null HitTag and a HitBox of -1 mean nothing
        /// is under the cursor. They are refreshed only while the mouse is idle, so during a drag
        /// they still name the box that was under the cursor at the press.
        /// </summary>
        private static UC_ObjectListNode MouseUnder_HitObj;
        private static BoxTagData MouseUnder_HitTag;
        private static int MouseUnder_HitBox;
        /// <summary>
        /// Eight local-space outline vertices of the hovered face. Slots 0 to 3 are its corners a,
        /// b, c, d pushed slightly along the face normal, and slots 4 to 7 are the same corners
        /// pushed the other way. Update allocates a fresh zeroed array every frame and only the
        /// idle hover search fills it.
        /// </summary>
        private static VertexPositionColor[] MouseUnder_HitVertex;
        /// <summary>
        /// Which edge of the hovered face the cursor is near. The letters name the face corners a,
        /// b, c, d held in MouseUnder_HitVertex[0..3]. The face is split into triangles (a,b,c) and
        /// (c,b,d), so AB/CD and AC/BD are pairs of opposite edges. NONE means the cursor is on the
        /// face interior.
        /// </summary>
        private enum BoxEdgeClickType
        {
            AB,
            AC,
            CD,
            BD,
            NONE
        };
        /// <summary>
        /// Set in Update only for the move tool while it hovers a selected box. Draw uses it to
        /// outline one edge instead of the whole face, and LineCheck turns it into a rotation axis.
        /// </summary>
        private static BoxEdgeClickType MouseUnder_HitEdge;
        // ↓ギズモの状態に依存  ギズモをドラッグしたときに計算しても間に合わないのでローカルで更新
        private static Vector3 MoveTool_MoveAxis;
        /// <summary>
        /// MoveTool_* has the same meaning as the MouseUnder_* fields, but MoveEditHitTest fills it
        /// at the press from visible objects only and builds no outline vertices.
        /// </summary>
        private static bool MoveTool_MoveBaseFlg;
        private static UC_ObjectListNode MoveTool_HitObj;
        private static BoxTagData MoveTool_HitTag;
        private static int MoveTool_HitBox;

        /// <summary>
        /// Local-space direction of the edge clicked to start a Rotation, as returned by LineCheck.
        /// A zero vector means no edge was near the cursor, and the press becomes a Move_Axis
        /// instead.
        /// </summary>
        private static Vector3 MoveTool_HitEdgeAxis;

        // ボックスの長さを操作時に使用するデータ  マウスをクリックした時点でのボックスの長さ
        private static Vector3 TempLengthData;
        /// <summary>
        /// Base corner of the box at the press (Remake) or of the newest created box (Create). A
        /// base-side resize computes the new base from this value and from how much the length
        /// changed.
        /// </summary>
        private static Vector3 TempBasePositionData;

        private static int selectBoxCount = 0;  //現在選ばれているボックスの数
        private static Vector3 selectBoxCenter; //現在選ばれているボックスの中心
        /// <summary>
        /// Screen position in pixels of selectBoxCenter on the main render target. AfterDraw draws
        /// the move handle here, and MoveEditHitTest accepts a press within 10 pixels of it.
        /// </summary>
        private static Vector2 selectBoxCenter2D;

        /// <summary>
        /// Total snapped displacement already applied in the current move drag. Each frame only the
        /// difference from it is added to the boxes, so snapped grid steps are applied once each
        /// and never pile up. It is reset to zero when a move starts.
        /// </summary>
        private static Vector3 TempBeforeMoveVec = new Vector3();
        /// <summary>
        /// Total angle in radians already applied in the current rotation drag, used like
        /// TempBeforeMoveVec so each frame rotates only by the new part.
        /// </summary>
        private static float TempBeforeAngle = 0.0f;


        /// <summary>
        /// Selects the LineShader technique of the shared box effect when the window is built, so a
        /// technique is already set before the first Draw call.
        /// </summary>
        public PropertyWindow_Box()
            : base(PropertyWindowType.BOX)
        {
            // ボックスのエフェクトを初期化
            Contents.boxEffect.CurrentTechnique = Contents.boxEffect.Techniques["LineShader"];

            dynamic mainFunc = typeof(Interface.MainWindow).GetField("MainFunc").GetValue(null);
            mainFunc[19] = new System.Func<bool>(() =>
            {
                dynamic resourceData = typeof(XNAObject).GetField("ResourceData").GetValue(null);
                bool isLater = resourceData[1] > 2015
                                || resourceData[1] == 2015 && resourceData[2] > 7;
                return !isLater || resourceData[0] >= 3;
            });
        }

        #region 描画処理

        /// <summary>
        /// Draws each visible box-model object's boxes for one render pass: solid faces, grid lines
        /// and, in the normal pass, the hover outline. AlphaDraw selects the pass, so each object
        /// is drawn in exactly the pass that matches its AlphaDrawFlg. Buffers are rebuilt lazily
        /// here, which means MakeBoxBuffer runs during drawing and creates GPU buffers on the main
        /// graphics device.
        /// </summary>
        public static void Draw(RenderTargetAdmin.RenderTargetType renderType, XNAObject.MainGraphicDeviceDrawType drawType, bool AlphaDraw)
        {
            // Texture upload and the hand and foot icon passes never show boxes.
            if (drawType == XNAObject.MainGraphicDeviceDrawType.UPLOADTEXTURE
                    || drawType == XNAObject.MainGraphicDeviceDrawType.HANDICON
                    || drawType == XNAObject.MainGraphicDeviceDrawType.FOOTICON)
            {
                return;
            }
            // The toolbar check box hides all boxes, including the hover outline, without touching
            // any box data.
            if (Interface.MainWindow.window.DrawBoxCheckBox.IsChecked == false)
            {
                return;
            }
            int boxCount;
            // The custom camera can ask for the LengthRangeShader technique. Every other pass, and
            // the custom camera without ShaderChangeFlg, uses LineShader. The technique is chosen
            // once before the object loop, so every object in this pass shares it.
            if (drawType == XNAObject.MainGraphicDeviceDrawType.CUSTOMCAMERA
                && CustomCamera.ShaderChangeFlg)
            {
                Contents.boxEffect.CurrentTechnique = Contents.boxEffect.Techniques["LengthRangeShader"];
            }
            else
            {
                Contents.boxEffect.CurrentTechnique = Contents.boxEffect.Techniques["LineShader"];
            }

            // Only box models with ObjectDrawFlg set are handled, so hidden ones are neither drawn
            // nor rebuilt here.
            foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
            {
                if (o.type == PropertyWindowType.BOXMODEL && o.ObjectDrawFlg)
                {
                    if (AlphaDraw)
                    {
                        if (!o.AlphaDrawFlg)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (o.AlphaDrawFlg)
                        {
                            continue;
                        }
                    }

                    // Counts used slots over all box tags of the object, whether the tag is
                    // selected or not.
                    boxCount = GetBoxCount(o);

                    //作りなおさなければいけない時に作りなおす
                    if (o.BoxbeforeCount != boxCount || o.BoxRemakeFlg)
                    {
                        // The new count is stored before rebuilding, so a count change triggers
                        // one rebuild. BoxRemakeFlg is cleared inside MakeBoxBuffer, except when
                        // the count is zero: that call returns first and the flag stays set.
                        o.BoxbeforeCount = boxCount;
                        MakeBoxBuffer(o, boxCount);
                    }

                    // With no used boxes nothing is drawn, and buffers from an earlier rebuild are
                    // left as they were.
                    if (boxCount == 0)
                    {
                        continue;
                    }

                    // Box vertices are kept in object-local space, so the object's world matrix
                    // goes to the effect instead of transforming each vertex.
                    EffectParameterAdmin.SetBoxEffect(o.worldMatrix, false);

                    Interface.MainWindow.GraphicsDevice.BlendState = EffectAdmin.swithAlphaBlend(drawType);
                    // Culling is switched off so faces stay visible from both sides, for example
                    // from inside a box. Counter-clockwise culling is restored after the loop.
                    Interface.MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterNoneCullMode;

                    // The BoxWireframeFlg setting skips the solid faces and leaves only the grid
                    // lines and the hover outline.
                    if (!Interface.Properties.Settings.Default.BoxWireframeFlg)
                    {
                        // Under the custom camera with the Fake, Lens or Real perspective, the
                        // grid-subdivided faces (the Ex buffers) are drawn. Every other case uses
                        // the eight-corner boxes, whose faces are two triangles each.
                        if (EffectAdmin.GetUseCustomCameraFlg(drawType)
                            && (CustomCamera.SelectPerspectiveType == CameraTagData.PerspectiveType.Fake
                                || CustomCamera.SelectPerspectiveType == CameraTagData.PerspectiveType.Lens
                                || CustomCamera.SelectPerspectiveType == CameraTagData.PerspectiveType.Real))
                        {
                            if (o.BoxVerticesDataEx != null && o.BoxVerticesDataEx.Count > 0)
                            {
                                Interface.MainWindow.GraphicsDevice.SetVertexBuffer(o.BoxVertexBufferEx);
                                Interface.MainWindow.GraphicsDevice.Indices = o.BoxIndexBufferEx;
                                Contents.boxEffect.CurrentTechnique.Passes[0].Apply();
                                // Each grid cell adds six indices, so the triangle count is the
                                // index count divided by three. For example, a face of 3 by 2
                                // cells adds 36 indices, which is 12 triangles.
                                Interface.MainWindow.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, o.BoxVerticesDataEx.Count, 0, System.Math.Min(0xffff, o.BoxIndicesDataEx.Count / 3));   //PShader4.0では1つの図形に0xffffが上限らしい
                            }
                        }
                        else
                        {
                            if (o.BoxVerticesData != null && o.BoxVerticesData.Length > 0)
                            {
                                Interface.MainWindow.GraphicsDevice.SetVertexBuffer(o.BoxVertexBuffer);
                                Interface.MainWindow.GraphicsDevice.Indices = o.BoxIndexBuffer;
                                Contents.boxEffect.CurrentTechnique.Passes[0].Apply();
                                // Every box owns 8 vertices and 36 indices, so boxCount * 12
                                // triangles covers all of them. For example, 3 boxes give 24
                                // vertices and 36 triangles.
                                Interface.MainWindow.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, o.BoxVerticesData.Length, 0, boxCount * 12);
                            }
                        }
                    }

                    // Grid lines are a line list of two vertices per segment, drawn with the same
                    // effect pass as the faces.
                    if (o.BoxLineList.Count > 0)
                    {
                        Interface.MainWindow.GraphicsDevice.SetVertexBuffer(o.BoxLineVertexBuffer);
                        Contents.boxEffect.CurrentTechnique.Passes[0].Apply();
                        Interface.MainWindow.GraphicsDevice.DrawPrimitives(PrimitiveType.LineList, 0, System.Math.Min(0xffff, o.BoxLineVertexBuffer.VertexCount / 2));   //PShader4.0では1つの図形に0xffffが上限らしい

                        // The hover outline appears only in the normal pass, only while no mouse
                        // action runs and only while the box property window is the selected one.
                        if (drawType == XNAObject.MainGraphicDeviceDrawType.NORMAL)
                        {
                            if (MouseInfo.toolStatus == MouseInfo.ToolStatus.Non)
                            {
                                if (PropertyWindowAdmin.SelectPropertyWindow == (int)PropertyWindowType.BOX)
                                {
                                    // MouseUnder_HitObj == o limits the outline to the object
                                    // under the cursor. The Length check guards the eight entries
                                    // indexed below.
                                    if (MouseUnder_HitObj == o && MouseUnder_HitVertex.Length == 8)
                                    {
                                        // Pen and delete outline any hovered box. The move tool
                                        // outlines only a box that is already selected, since only
                                        // those start a drag or rotation.
                                        if (PropertyWindowAdmin.SelectedToolType == TOOLTYPE.BOXTOOL_PEN
                                            || PropertyWindowAdmin.SelectedToolType == TOOLTYPE.BOXTOOL_DEL
                                            || (PropertyWindowAdmin.SelectedToolType == TOOLTYPE.BOXTOOL_MOVE
                                                    && MouseUnder_HitTag != null
                                                    && MouseUnder_HitTag.GetSelectBoxFlg(MouseUnder_HitBox)))
                                        {
                                            // Each edge outline is a thin loop through the two
                                            // corners of that edge, taken from both the
                                            // front-offset copy (indices 0 to 3) and the
                                            // back-offset copy (4 to 7); AB, for example, runs a,
                                            // b, then their back copies 5 and 4. NONE draws the
                                            // front quad a-b-d-c and the back quad, joined by one
                                            // segment, as a strip of 10 indices and 9 lines.
                                            switch (MouseUnder_HitEdge)
                                            {
                                                case BoxEdgeClickType.AB:
                                                    Interface.MainWindow.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionColor>(PrimitiveType.LineStrip, MouseUnder_HitVertex, 0, 8, new short[] { 0, 1, 5, 4, 0 }, 0, 4);
                                                    break;
                                                case BoxEdgeClickType.AC:
                                                    Interface.MainWindow.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionColor>(PrimitiveType.LineStrip, MouseUnder_HitVertex, 0, 8, new short[] { 2, 0, 4, 6, 2 }, 0, 4);
                                                    break;
                                                case BoxEdgeClickType.BD:
                                                    Interface.MainWindow.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionColor>(PrimitiveType.LineStrip, MouseUnder_HitVertex, 0, 8, new short[] { 1, 3, 7, 5, 1 }, 0, 4);
                                                    break;
                                                case BoxEdgeClickType.CD:
                                                    Interface.MainWindow.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionColor>(PrimitiveType.LineStrip, MouseUnder_HitVertex, 0, 8, new short[] { 3, 2, 6, 7, 3 }, 0, 4);
                                                    break;
                                                case BoxEdgeClickType.NONE:
                                                default:
                                                    Interface.MainWindow.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionColor>(PrimitiveType.LineStrip, MouseUnder_HitVertex, 0, 8, new short[] { 0, 1, 3, 2, 0, 4, 5, 7, 6, 4 }, 0, 9);
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }

            // Restores the cull mode the rest of the scene is drawn with.
            Interface.MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullCounterClockwiseFaceMode;
        }

        /// <summary>
        /// Draws 2D overlays after the 3D scene: size labels while a box is created or resized, and
        /// the blue handle at the selection center for the move tool. Both use MySpriteBatch and
        /// then reset the depth-stencil state, since SpriteBatch.Begin replaces the device's render
        /// states.
        /// </summary>
        public override void AfterDraw()
        {
            if (selectBoxToolAction == BoxToolActionType.Remake
                || selectBoxToolAction == BoxToolActionType.Create)
            {
                UC_ObjectListNode HitObj = null;
                BoxTagData HitTag = null;
                int HitBox = -1;
                // Create labels only the first reserved box, so with several selected tags the
                // other new boxes get the same drag but no labels. Remake labels the box that was
                // under the cursor at the press.
                if (selectBoxToolAction == BoxToolActionType.Create)
                {
                    HitObj = CreateTargeNode[0];
                    HitTag = CreateTargeTag[0];
                    HitBox = CreateNum[0];
                }
                else
                {
                    HitObj = MouseUnder_HitObj;
                    HitTag = MouseUnder_HitTag;
                    HitBox = MouseUnder_HitBox;
                }
                // A missing object or tag, or a slot of -1, leaves nothing to measure.
                if (HitObj != null && HitTag != null && HitBox != -1)
                {
                    //大きさを表す
                    Vector3 axisXLen = HitTag.axisX[HitBox] * Vector3.Dot(HitTag.lengthData[HitBox], HitTag.axisX[HitBox]);
                    Vector3 axisYLen = HitTag.axisY[HitBox] * Vector3.Dot(HitTag.lengthData[HitBox], HitTag.axisY[HitBox]);
                    Vector3 axisZLen = HitTag.axisZ[HitBox] * Vector3.Dot(HitTag.lengthData[HitBox], HitTag.axisZ[HitBox]);

                    //3次元のボックスの座標
                    Vector3[] boxVertices = new Vector3[8];
                    // Corners follow MakeBoxBuffer's numbering: 0 base, 1 +X, 2 +Y, 3 +Z, 4 +X+Y,
                    // 5 +X+Z, 6 +Y+Z, 7 all three. Each step is an axis scaled by the length
                    // vector's component along it. All corners are taken to world space for the
                    // camera distance and the projection.
                    boxVertices[0] = Vector3.Transform(HitTag.basePositionData[HitBox], HitObj.worldMatrix);
                    boxVertices[1] = Vector3.Transform(HitTag.basePositionData[HitBox] + axisXLen, HitObj.worldMatrix);
                    boxVertices[2] = Vector3.Transform(HitTag.basePositionData[HitBox] + axisYLen, HitObj.worldMatrix);
                    boxVertices[3] = Vector3.Transform(HitTag.basePositionData[HitBox] + axisZLen, HitObj.worldMatrix);
                    boxVertices[4] = Vector3.Transform(HitTag.basePositionData[HitBox] + axisXLen + axisYLen, HitObj.worldMatrix);
                    boxVertices[5] = Vector3.Transform(HitTag.basePositionData[HitBox] + axisXLen + axisZLen, HitObj.worldMatrix);
                    boxVertices[6] = Vector3.Transform(HitTag.basePositionData[HitBox] + axisYLen + axisZLen, HitObj.worldMatrix);
                    boxVertices[7] = Vector3.Transform(HitTag.basePositionData[HitBox] + axisXLen + axisYLen + axisZLen, HitObj.worldMatrix);

                    //カメラに一番近い頂点で線を出す
                    float LengthMin = float.MaxValue;
                    int VecIndex = -1;
                    // Picks the corner nearest the camera. Only a strictly shorter distance
                    // replaces the best, so ties keep the lower index. If every distance were NaN,
                    // VecIndex would stay -1, no case would match and no label would be drawn.
                    for (int i = 0; i < 8; i++)
                    {
                        float cLen = (Camera.cameraPos - boxVertices[i]).Length();
                        if (LengthMin > cLen)
                        {
                            LengthMin = cLen;
                            VecIndex = i;
                        }
                    }


                    XNAObject.MySpriteBatch.Begin();
                    // Each case labels the three edges that leave the chosen corner. For example,
                    // corner 3 (+Z) connects to 0, 5 (+X+Z) and 6 (+Y+Z). DrawLength must run
                    // between the Begin and End calls around this switch.
                    switch (VecIndex)
                    {
                        case 0:
                            DrawLength(boxVertices[VecIndex], boxVertices[1]);  //x
                            DrawLength(boxVertices[VecIndex], boxVertices[2]);  //y
                            DrawLength(boxVertices[VecIndex], boxVertices[3]);  //z

                            break;
                        case 1:
                            DrawLength(boxVertices[VecIndex], boxVertices[0]);  //x
                            DrawLength(boxVertices[VecIndex], boxVertices[4]);  //y
                            DrawLength(boxVertices[VecIndex], boxVertices[5]);  //z

                            break;
                        case 2:
                            DrawLength(boxVertices[VecIndex], boxVertices[0]);  //x
                            DrawLength(boxVertices[VecIndex], boxVertices[4]);  //y
                            DrawLength(boxVertices[VecIndex], boxVertices[6]);  //z

                            break;
                        case 3:
                            DrawLength(boxVertices[VecIndex], boxVertices[0]);  //x
                            DrawLength(boxVertices[VecIndex], boxVertices[5]);  //y
                            DrawLength(boxVertices[VecIndex], boxVertices[6]);  //z

                            break;
                        case 4:
                            DrawLength(boxVertices[VecIndex], boxVertices[1]);  //x
                            DrawLength(boxVertices[VecIndex], boxVertices[2]);  //y
                            DrawLength(boxVertices[VecIndex], boxVertices[7]);  //z

                            break;
                        case 5:
                            DrawLength(boxVertices[VecIndex], boxVertices[1]);  //x
                            DrawLength(boxVertices[VecIndex], boxVertices[3]);  //y
                            DrawLength(boxVertices[VecIndex], boxVertices[7]);  //z

                            break;
                        case 6:
                            DrawLength(boxVertices[VecIndex], boxVertices[2]);  //x
                            DrawLength(boxVertices[VecIndex], boxVertices[3]);  //y
                            DrawLength(boxVertices[VecIndex], boxVertices[7]);  //z

                            break;
                        case 7:
                            DrawLength(boxVertices[VecIndex], boxVertices[4]);  //x
                            DrawLength(boxVertices[VecIndex], boxVertices[5]);  //y
                            DrawLength(boxVertices[VecIndex], boxVertices[6]);  //z

                            break;
                    }
                    XNAObject.MySpriteBatch.End();
                    Interface.MainWindow.setDefaultDepthStencilState();
                }
            }


            // The handle shows only for the move tool with a selection, and not while the camera
            // is being moved.
            if (PropertyWindowAdmin.SelectedToolType == TOOLTYPE.BOXTOOL_MOVE && selectBoxCount > 0)
            {
                if (Camera.mode == Camera.CameraMode.None)
                {
                    XNAObject.MySpriteBatch.Begin();
                    // The 20 by 20 circle is offset by half its size so it is centered on
                    // selectBoxCenter2D. Its 10-pixel radius matches the distance MoveEditHitTest
                    // accepts for starting Move_XZ.
                    XNAObject.MySpriteBatch.Draw(Contents.circle20x20
                                                    , selectBoxCenter2D - new Vector2(10, 10)
                                                    , null
                                                    , new Color(80, 90, 255)
                                                    , 0.0f
                                                    , Vector2.Zero
                                                    , 1.0f
                                                    , SpriteEffects.None
                                                    , 0.0f);
                    XNAObject.MySpriteBatch.End();
                    Interface.MainWindow.setDefaultDepthStencilState();
                }
            }
        }

        // 毎フレーム
        public void Update()
        {
            // Runs every frame. It first clears the selection count, so whenever the method
            // returns early (another tool, or the camera moving), AfterDraw, MakeBoxBuffer,
            // MoveEditHitTest and the drags all see an empty selection. Then it recomputes the
            // selection center and, while the mouse is idle, the hovered face and edge that the
            // press and drag handlers read.
            selectBoxCount = 0;

            //ボックスツールじゃなければ抜ける
            if (PropertyWindowAdmin.SelectedToolType != TOOLTYPE.BOXTOOL_PEN
                && PropertyWindowAdmin.SelectedToolType != TOOLTYPE.BOXTOOL_MOVE
                && PropertyWindowAdmin.SelectedToolType != TOOLTYPE.BOXTOOL_DEL)
            {
                return;
            }

            //カメラが操作中
            if (Camera.mode != Camera.CameraMode.None)
            {
                // While the camera is moving, the hover fields keep their last values because the
                // search below is skipped.
                return;
            }

            //選択中のボックスの中心を出す
            selectBoxCenter = Vector3.Zero;
            // Averages the world-space centers of the selected boxes in selected box tags of
            // visible box models. One box's center is its base plus half of its three scaled axes;
            // for example, base (0,0,0) with extents 10, 4 and 6 along X, Y and Z gives (5,2,3)
            // before the world transform. Slots are tested with GetSelectBoxFlg only, not useData.
            foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
            {
                if (o.type == PropertyWindowType.BOXMODEL && o.ObjectDrawFlg)//非表示になっていなければ処理
                {
                    foreach (UC_Tag t in o.TagPanel.Children)
                    {
                        if (t.type == PropertyWindowType.BOX && t.IsSelected)//選択中のタグなら
                        {
                            BoxTagData b = (BoxTagData)AllData.GetData(t.DataKey);
                            for (int i = 0; i < 50; i++)
                            {
                                if (b.GetSelectBoxFlg(i))
                                {
                                    ++selectBoxCount;

                                    Vector3 axisXLen = b.axisX[i] * Vector3.Dot(b.lengthData[i], b.axisX[i]);
                                    Vector3 axisYLen = b.axisY[i] * Vector3.Dot(b.lengthData[i], b.axisY[i]);
                                    Vector3 axisZLen = b.axisZ[i] * Vector3.Dot(b.lengthData[i], b.axisZ[i]);
                                    Vector3 boxCenter = b.basePositionData[i] + (axisXLen + axisYLen + axisZLen) * 0.5f;

                                    boxCenter = Vector3.Transform(boxCenter, o.worldMatrix);
                                    selectBoxCenter += boxCenter;
                                }
                            }
                        }
                    }
                }
            }

            // Projects the average onto the main render target with the current camera. With no
            // selection, both centers keep the values from an earlier frame.
            if (selectBoxCount != 0)
            {
                selectBoxCenter /= (float)selectBoxCount;
                Vector3 selBoxCent = RenderTargetAdmin.GetRenderTargetNode(RenderTargetAdmin.RenderTargetType.Main).viewport.Project(selectBoxCenter, Camera.projection, Camera.view, Matrix.Identity);
                selectBoxCenter2D = new Vector2(selBoxCent.X, selBoxCent.Y);
            }

            // Each frame starts from a new zeroed array, which the idle search below fills only
            // when it hits a face.
            MouseUnder_HitVertex = new VertexPositionColor[8];

            // マウスが操作されていない
            if (MouseInfo.toolStatus == MouseInfo.ToolStatus.Non)
            {
                // Hover is recomputed only while idle. During a mouse action the MouseUnder_*
                // fields keep what was under the cursor at the press, and ActionDrag reads them as
                // the target of the drag.
                MouseUnder_HitTag = null;
                MouseUnder_HitBox = -1;
                selectBoxToolAction = BoxToolActionType.NONE;
                // MaxValue marks that nothing has been hit yet. Each face hit closer than the
                // current minimum replaces all hover fields.
                MouseUnder_HitTestMin = float.MaxValue;

                // 全てのボックスのサーチ   当たった面の情報を取得
                foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
                {
                    // Unlike the selection pass above, hidden box models are searched here too.
                    if (o.type == PropertyWindowType.BOXMODEL)
                    {
                        foreach (UC_Tag t in o.TagPanel.Children)
                        {
                            if (t.type == PropertyWindowType.BOX && t.IsSelected)
                            {
                                BoxTagData b = (BoxTagData)AllData.GetData(t.DataKey);

                                // The mouse ray is taken into the object's local space instead of
                                // taking every box into world space. Its position goes through the
                                // full inverse world matrix, and its direction through the
                                // rotation-and-scale part only, because directions must not be
                                // translated. As this map is affine, a hit distance along the
                                // local ray equals the distance along the world ray, which lets
                                // later code rebuild world hit points from MouseUnder_HitTestMin.
                                Ray screenRay = MouseInfo.ScreenRay;

                                screenRay.Position = Vector3.Transform(screenRay.Position, o.InvertWorldMatrix);
                                Matrix invWorld = o.InvertWorldMatrix;
                                invWorld.Translation = Vector3.Zero;
                                screenRay.Direction = Vector3.Transform(screenRay.Direction, invWorld);

                                for (int i = 0; i < 50; i++)
                                {
                                    if (b.useData[i] == true)
                                    {
                                        Vector3 axisXLen = b.axisX[i] * Vector3.Dot(b.lengthData[i], b.axisX[i]);
                                        Vector3 axisYLen = b.axisY[i] * Vector3.Dot(b.lengthData[i], b.axisY[i]);
                                        Vector3 axisZLen = b.axisZ[i] * Vector3.Dot(b.lengthData[i], b.axisZ[i]);

                                        Vector3 v_0 = b.basePositionData[i];
                                        Vector3 v_x = b.basePositionData[i] + axisXLen;
                                        Vector3 v_y = b.basePositionData[i] + axisYLen;
                                        Vector3 v_z = b.basePositionData[i] + axisZLen;
                                        Vector3 v_xy = b.basePositionData[i] + axisXLen + axisYLen;
                                        Vector3 v_xz = b.basePositionData[i] + axisXLen + axisZLen;
                                        Vector3 v_yz = b.basePositionData[i] + axisYLen + axisZLen;
                                        Vector3 v_xyz = b.basePositionData[i] + axisXLen + axisYLen + axisZLen;

                                        // The eight corners use MakeBoxBuffer's numbering, and the
                                        // instance CheckHit tests the six faces built from them.
                                        CheckHit(v_0, v_x, v_y, v_z, v_xy, v_xz, v_yz, v_xyz, o, b, i, screenRay);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The edge test runs only for the move tool on a hovered box that is already selected,
            // so a press near an edge can start a rotation. rayHit rebuilds the world hit point
            // from the stored distance.
            MouseUnder_HitEdge = BoxEdgeClickType.NONE;
            if (PropertyWindowAdmin.SelectedToolType == TOOLTYPE.BOXTOOL_MOVE
                     && MouseUnder_HitVertex != null
                     && MouseUnder_HitTag != null
                     && MouseUnder_HitVertex.Count() == 8
                     && MouseUnder_HitTag.GetSelectBoxFlg(MouseUnder_HitBox))
            {
                Ray ray = MouseInfo.ScreenRay;
                Vector3 rayHit = ray.Position + ray.Direction * (float)MouseUnder_HitTestMin;
                Vector3 vertex_AWorld = Vector3.Transform(MouseUnder_HitVertex[0].Position, MouseUnder_HitObj.worldMatrix);
                Vector3 vertex_BWorld = Vector3.Transform(MouseUnder_HitVertex[1].Position, MouseUnder_HitObj.worldMatrix);
                Vector3 vertex_CWorld = Vector3.Transform(MouseUnder_HitVertex[2].Position, MouseUnder_HitObj.worldMatrix);
                Vector3 vertex_DWorld = Vector3.Transform(MouseUnder_HitVertex[3].Position, MouseUnder_HitObj.worldMatrix);


                // Each test projects the hit-to-corner vector on a unit direction across the face.
                // The result is the hit's distance from the edge through that corner, so a value
                // under 1.5 world units means the cursor is within 1.5 of that edge. The first
                // test, for example, measures along A→C from A, which is the distance to edge AB.
                // Near a corner, where two tests pass, the later one wins in the order AB, CD, BD,
                // AC.
                if (System.Math.Abs(Vector3.Dot(Vector3.Normalize((vertex_CWorld - vertex_AWorld)), (vertex_AWorld - rayHit))) < 1.5f)
                {
                    MouseUnder_HitEdge = BoxEdgeClickType.AB;
                }
                if (System.Math.Abs(Vector3.Dot(Vector3.Normalize((vertex_BWorld - vertex_DWorld)), (vertex_DWorld - rayHit))) < 1.5f)
                {
                    MouseUnder_HitEdge = BoxEdgeClickType.CD;
                }
                if (System.Math.Abs(Vector3.Dot(Vector3.Normalize((vertex_AWorld - vertex_BWorld)), (vertex_BWorld - rayHit))) < 1.5f)
                {
                    MouseUnder_HitEdge = BoxEdgeClickType.BD;
                }
                if (System.Math.Abs(Vector3.Dot(Vector3.Normalize((vertex_DWorld - vertex_CWorld)), (vertex_CWorld - rayHit))) < 1.5f)
                {
                    MouseUnder_HitEdge = BoxEdgeClickType.AC;
                }
            }

        }

        /// <summary>
        /// Writes one edge's length at the screen projection of its midpoint, centered on the text.
        /// The world length is scaled by UserUnitRange, rounded by Math.Round's default to-even
        /// rule and followed by the unit from the settings. With UserUnitRange 1, an edge of 2.5
        /// shows 2 and one of 3.5 shows 4. A shadow copy is drawn 2 pixels right and down first, so
        /// the main text lands on top of it.
        /// </summary>
        private void DrawLength(Vector3 start, Vector3 end)
        {
            float len = (end - start).Length();
            string lenStr = System.Math.Round((System.Math.Abs(len) * PropertyWindow_Scale.UserUnitRange)).ToString() + Interface.Properties.Settings.Default.BaseModelHeightUnit;
            Vector2 strSize = Contents.infoFont.MeasureString(lenStr) * new Vector2(0.5f);

            Vector3 startEnd = start + (end - start) * 0.5f;
            Vector3 startEnd2 = RenderTargetAdmin.GetRenderTargetNode(RenderTargetAdmin.RenderTargetType.Main).viewport.Project(startEnd, Camera.projection, Camera.view, Matrix.Identity);
            Vector2 drawPos2D = new Vector2(startEnd2.X, startEnd2.Y) - strSize;

            XNAObject.MySpriteBatch.DrawString(Contents.infoFont, lenStr, drawPos2D + new Vector2(2.0f), XNAObject.FontShaowColor);
            XNAObject.MySpriteBatch.DrawString(Contents.infoFont, lenStr, drawPos2D, XNAObject.FontColor);
        }

        #endregion

        #region ボックスバッファ処理

        /// <summary>
        /// Counts used slots across every box tag of the object, selected or not. Draw compares it
        /// with BoxbeforeCount to notice added or deleted boxes. An object without box tags gives
        /// 0.
        /// </summary>
        public static int GetBoxCount(UC_ObjectListNode o)
        {
            int BoxCount = 0;
            foreach (UC_Tag t in o.TagPanel.Children)
            {
                if (t.type == PropertyWindowType.BOX)
                {
                    BoxTagData b = (BoxTagData)AllData.GetData(t.DataKey);
                    foreach (bool flg in b.useData)
                    {
                        if (flg)
                        {
                            ++BoxCount;
                        }
                    }
                }
            }
            return BoxCount;
        }

        /// <summary>
        /// Rebuilds all box geometry of one object from its box tags: 8 corner vertices and 36 face
        /// indices per used box, grid lines on every face, and grid-subdivided faces in the Ex
        /// lists. It then uploads each non-empty set into new GPU buffers. BoxCount must equal the
        /// number of used slots, because the arrays are sized from it and filled by walking the
        /// same tags.
        /// </summary>
        private static void MakeBoxBuffer(UC_ObjectListNode o, int BoxCount)
        {
            // With no boxes, the old lists and buffers stay as they were and BoxRemakeFlg is not
            // cleared.
            if (BoxCount == 0)
            {
                return;
            }

            o.BoxVerticesDataEx = new System.Collections.Generic.List<VertexPositionColor>();
            o.BoxIndicesDataEx = new System.Collections.Generic.List<short>();
            o.BoxLineList = new System.Collections.Generic.List<VertexPositionColor>();
            // The sizes come from BoxCount; for example, 3 boxes need 24 vertices and 108 indices.
            o.BoxVerticesData = new VertexPositionColor[BoxCount * 8];
            o.BoxIndicesData = new short[BoxCount * 6 * 6];

            // 初期化  小さすぎて見えない状態にしておく
            VertexPositionColor v = new VertexPositionColor(Vector3.Zero, Interface.Properties.Settings.Default.BoxColor);
            for (int i = 0; i < o.BoxVerticesData.Length; ++i)
            {
                o.BoxVerticesData[i] = v;
            }

            // ボックスの各頂点を設定する
            int index = 0;
            // index counts vertices and indicicesIndex counts indices written so far. Both advance
            // only for used slots, so boxes are packed without gaps and each box's indices point
            // at its own 8 vertices.
            int indicicesIndex = 0;
            foreach (UC_Tag t in o.TagPanel.Children)
            {
                if (t.type == PropertyWindowType.BOX)
                {
                    BoxTagData b = (BoxTagData)AllData.GetData(t.DataKey);
                    for (int i = 0; i < 50; i++)
                    {
                        if (b.useData[i] == true)
                        {
                            // ローカルでのボックスのサイズ
                            Vector3 axisXLen = b.axisX[i] * Vector3.Dot(b.lengthData[i], b.axisX[i]);
                            Vector3 axisYLen = b.axisY[i] * Vector3.Dot(b.lengthData[i], b.axisY[i]);
                            Vector3 axisZLen = b.axisZ[i] * Vector3.Dot(b.lengthData[i], b.axisZ[i]);

                            // Indices are 16-bit, so vertex numbers are cast to short.
                            short ind0 = (short)index;
                            short ind1 = (short)(index + 1);
                            short ind2 = (short)(index + 2);
                            short ind3 = (short)(index + 3);
                            short ind4 = (short)(index + 4);
                            short ind5 = (short)(index + 5);
                            short ind6 = (short)(index + 6);
                            short ind7 = (short)(index + 7);


                            // ツールや選ばれているかによって色を変更する
                            if (PropertyWindowAdmin.SelectedToolType == TOOLTYPE.BOXTOOL_PEN
                                && MouseUnder_HitTag != null
                                && MouseUnder_HitTag == b
                                && MouseUnder_HitBox == i)
                            {
                                // The pen tool highlights the box under the cursor, by comparing
                                // the tag instance and slot with the hover fields from Update. The
                                // move tool highlights selected boxes of selected tags. Otherwise,
                                // while the box window is active, boxes of unselected tags are
                                // dimmed. Colors are baked into the vertex buffer, so they change
                                // on screen only after the next rebuild.
                                o.BoxVerticesData[ind0].Color = Interface.Properties.Settings.Default.SelectBoxColor;
                                o.BoxVerticesData[ind1].Color = Interface.Properties.Settings.Default.SelectBoxColor;
                                o.BoxVerticesData[ind2].Color = Interface.Properties.Settings.Default.SelectBoxColor;
                                o.BoxVerticesData[ind3].Color = Interface.Properties.Settings.Default.SelectBoxColor;
                                o.BoxVerticesData[ind4].Color = Interface.Properties.Settings.Default.SelectBoxColor;
                                o.BoxVerticesData[ind5].Color = Interface.Properties.Settings.Default.SelectBoxColor;
                                o.BoxVerticesData[ind6].Color = Interface.Properties.Settings.Default.SelectBoxColor;
                                o.BoxVerticesData[ind7].Color = Interface.Properties.Settings.Default.SelectBoxColor;
                            }
                            else if (PropertyWindowAdmin.SelectedToolType == TOOLTYPE.BOXTOOL_MOVE
                                        && selectBoxCount > 0
                                        && t.IsSelected
                                        && b.GetSelectBoxFlg(i))
                            {
                                o.BoxVerticesData[ind0].Color = Interface.Properties.Settings.Default.SelectBoxColor;
                                o.BoxVerticesData[ind1].Color = Interface.Properties.Settings.Default.SelectBoxColor;
                                o.BoxVerticesData[ind2].Color = Interface.Properties.Settings.Default.SelectBoxColor;
                                o.BoxVerticesData[ind3].Color = Interface.Properties.Settings.Default.SelectBoxColor;
                                o.BoxVerticesData[ind4].Color = Interface.Properties.Settings.Default.SelectBoxColor;
                                o.BoxVerticesData[ind5].Color = Interface.Properties.Settings.Default.SelectBoxColor;
                                o.BoxVerticesData[ind6].Color = Interface.Properties.Settings.Default.SelectBoxColor;
                                o.BoxVerticesData[ind7].Color = Interface.Properties.Settings.Default.SelectBoxColor;
                            }
                            else if (PropertyWindowAdmin.SelectPropertyWindow == (int)PropertyWindowType.BOX)
                            {
                                if (!t.IsSelected)
                                {
                                    o.BoxVerticesData[ind0].Color = Interface.Properties.Settings.Default.DisableBoxColor;
                                    o.BoxVerticesData[ind1].Color = Interface.Properties.Settings.Default.DisableBoxColor;
                                    o.BoxVerticesData[ind2].Color = Interface.Properties.Settings.Default.DisableBoxColor;
                                    o.BoxVerticesData[ind3].Color = Interface.Properties.Settings.Default.DisableBoxColor;
                                    o.BoxVerticesData[ind4].Color = Interface.Properties.Settings.Default.DisableBoxColor;
                                    o.BoxVerticesData[ind5].Color = Interface.Properties.Settings.Default.DisableBoxColor;
                                    o.BoxVerticesData[ind6].Color = Interface.Properties.Settings.Default.DisableBoxColor;
                                    o.BoxVerticesData[ind7].Color = Interface.Properties.Settings.Default.DisableBoxColor;
                                }
                            }

                            Vector3 v_0 = b.basePositionData[i];
                            Vector3 v_x = b.basePositionData[i] + axisXLen;
                            Vector3 v_y = b.basePositionData[i] + axisYLen;
                            Vector3 v_z = b.basePositionData[i] + axisZLen;
                            Vector3 v_xy = b.basePositionData[i] + axisXLen + axisYLen;
                            Vector3 v_xz = b.basePositionData[i] + axisXLen + axisZLen;
                            Vector3 v_yz = b.basePositionData[i] + axisYLen + axisZLen;
                            Vector3 v_xyz = b.basePositionData[i] + axisXLen + axisYLen + axisZLen;

                            // Vertex order inside a box is 0 base, 1 +X, 2 +Y, 3 +Z, 4 +X+Y, 5
                            // +X+Z, 6 +Y+Z, 7 +X+Y+Z. The index list below and AfterDraw's corner
                            // numbering rely on it.
                            o.BoxVerticesData[ind0].Position = v_0;
                            o.BoxVerticesData[ind1].Position = v_x;
                            o.BoxVerticesData[ind2].Position = v_y;
                            o.BoxVerticesData[ind3].Position = v_z;
                            o.BoxVerticesData[ind4].Position = v_xy;
                            o.BoxVerticesData[ind5].Position = v_xz;
                            o.BoxVerticesData[ind6].Position = v_yz;
                            o.BoxVerticesData[ind7].Position = v_xyz;

                            index += 8;

                            //0,1,2,  2,1,4,  1,5,4,  4,5,7,  3,0,6,  6,0,2,  2,4,6,  6,4,7,  5,3,7,  7,3,6,  3,5,0,  0,5,1

                            o.BoxIndicesData[indicicesIndex] = ind0;
                            // Two triangles per face, six faces: (0,1,2)(2,1,4) is the X-Y face at
                            // the base, (1,5,4)(4,5,7) the far X face, (3,0,6)(6,0,2) the base X
                            // face, (2,4,6)(6,4,7) the far Y face, (5,3,7)(7,3,6) the far Z face
                            // and (3,5,0)(0,5,1) the base Y face.
                            o.BoxIndicesData[indicicesIndex + 1] = ind1;
                            o.BoxIndicesData[indicicesIndex + 2] = ind2;
                            o.BoxIndicesData[indicicesIndex + 3] = ind2;
                            o.BoxIndicesData[indicicesIndex + 4] = ind1;
                            o.BoxIndicesData[indicicesIndex + 5] = ind4;
                            o.BoxIndicesData[indicicesIndex + 6] = ind1;
                            o.BoxIndicesData[indicicesIndex + 7] = ind5;
                            o.BoxIndicesData[indicicesIndex + 8] = ind4;
                            o.BoxIndicesData[indicicesIndex + 9] = ind4;
                            o.BoxIndicesData[indicicesIndex + 10] = ind5;
                            o.BoxIndicesData[indicicesIndex + 11] = ind7;
                            o.BoxIndicesData[indicicesIndex + 12] = ind3;
                            o.BoxIndicesData[indicicesIndex + 13] = ind0;
                            o.BoxIndicesData[indicicesIndex + 14] = ind6;
                            o.BoxIndicesData[indicicesIndex + 15] = ind6;
                            o.BoxIndicesData[indicicesIndex + 16] = ind0;
                            o.BoxIndicesData[indicicesIndex + 17] = ind2;
                            o.BoxIndicesData[indicicesIndex + 18] = ind2;
                            o.BoxIndicesData[indicicesIndex + 19] = ind4;
                            o.BoxIndicesData[indicicesIndex + 20] = ind6;
                            o.BoxIndicesData[indicicesIndex + 21] = ind6;
                            o.BoxIndicesData[indicicesIndex + 22] = ind4;
                            o.BoxIndicesData[indicicesIndex + 23] = ind7;
                            o.BoxIndicesData[indicicesIndex + 24] = ind5;
                            o.BoxIndicesData[indicicesIndex + 25] = ind3;
                            o.BoxIndicesData[indicicesIndex + 26] = ind7;
                            o.BoxIndicesData[indicicesIndex + 27] = ind7;
                            o.BoxIndicesData[indicicesIndex + 28] = ind3;
                            o.BoxIndicesData[indicicesIndex + 29] = ind6;
                            o.BoxIndicesData[indicicesIndex + 30] = ind3;
                            o.BoxIndicesData[indicicesIndex + 31] = ind5;
                            o.BoxIndicesData[indicicesIndex + 32] = ind0;
                            o.BoxIndicesData[indicicesIndex + 33] = ind0;
                            o.BoxIndicesData[indicicesIndex + 34] = ind5;
                            o.BoxIndicesData[indicicesIndex + 35] = ind1;
                            indicicesIndex += 36;
                        }
                    }
                }
            }
            // クリック判定用のボックスの作成
            foreach (UC_Tag t in o.TagPanel.Children)
            {
                if (t.type == PropertyWindowType.BOX)
                {

                    BoxTagData b = (BoxTagData)AllData.GetData(t.DataKey);
                    for (int i = 0; i < 50; i++)
                    {
                        if (b.useData[i] == true)
                        {
                            // Splits each edge into whole grid cells: Count = max(1, floor((length
                            // + 0.001 * groundUnit) / groundUnit)), and the cell size is length /
                            // Count. With groundUnit 10, a length of 25 gives 2 cells of 12.5. A
                            // length stored as 29.9999 still gives 3 cells thanks to the small
                            // tolerance. A length of 4 gives 1 cell of 4.
                            Vector3 Length_x = b.axisX[i] * Vector3.Dot(b.lengthData[i], b.axisX[i]);
                            Vector3 Length_y = b.axisY[i] * Vector3.Dot(b.lengthData[i], b.axisY[i]);
                            Vector3 Length_z = b.axisZ[i] * Vector3.Dot(b.lengthData[i], b.axisZ[i]);



                            Vector3 axisX = Vector3.Normalize(Length_x);
                            Vector3 axisY = Vector3.Normalize(Length_y);
                            Vector3 axisZ = Vector3.Normalize(Length_z);

                            float gridLen = Ground.groundUnit * 0.001f;
                            float Count_X = (float)System.Math.Max(1.0f, System.Math.Floor((Length_x.Length() + gridLen) / (Ground.groundUnit)));
                            float Count_Y = (float)System.Math.Max(1.0f, System.Math.Floor((Length_y.Length() + gridLen) / (Ground.groundUnit)));
                            float Count_Z = (float)System.Math.Max(1.0f, System.Math.Floor((Length_z.Length() + gridLen) / (Ground.groundUnit)));

                            float LenX = Length_x.Length() / Count_X;
                            float LenY = Length_y.Length() / Count_Y;
                            float LenZ = Length_z.Length() / Count_Z;

                            Vector3 basePos = b.basePositionData[i];

                            // Three faces start from the base corner and step along the positive
                            // axes, and three start from the opposite corner and step along the
                            // negated axes, which together cover all six faces.
                            MakeBoxBufferHelper(o, basePos, axisX * LenX, (int)Count_X, axisY * LenY, (int)Count_Y);
                            MakeBoxBufferHelper(o, basePos, axisX * LenX, (int)Count_X, axisZ * LenZ, (int)Count_Z);
                            MakeBoxBufferHelper(o, basePos, axisY * LenY, (int)Count_Y, axisZ * LenZ, (int)Count_Z);

                            MakeBoxBufferHelper(o, basePos + Length_x + Length_y + Length_z, -axisX * LenX, (int)Count_X, -axisY * LenY, (int)Count_Y);
                            MakeBoxBufferHelper(o, basePos + Length_x + Length_y + Length_z, -axisX * LenX, (int)Count_X, -axisZ * LenZ, (int)Count_Z);
                            MakeBoxBufferHelper(o, basePos + Length_x + Length_y + Length_z, -axisY * LenY, (int)Count_Y, -axisZ * LenZ, (int)Count_Z);
                        }
                    }
                }
            }


            //有効なボックスがなければ抜ける
            if (o.BoxVerticesData.Length > 0)
            {
                // Each GPU buffer is recreated and filled only when its CPU-side data is
                // non-empty. The CPU copies stay on the object, where GetCameraLenHelper reads the
                // corner vertices later.
                o.BoxVertexBuffer = new VertexBuffer(Interface.MainWindow.GraphicsDevice, typeof(VertexPositionColor), o.BoxVerticesData.Length, BufferUsage.None);
                o.BoxVertexBuffer.SetData(o.BoxVerticesData);
                o.BoxIndexBuffer = new IndexBuffer(Interface.MainWindow.GraphicsDevice, IndexElementSize.SixteenBits, o.BoxIndicesData.Length, BufferUsage.None);
                o.BoxIndexBuffer.SetData(o.BoxIndicesData);
            }
            //有効なボックスがなければ抜ける
            if (o.BoxLineList.Count > 0)
            {
                o.BoxLineVertexBuffer = new VertexBuffer(Interface.MainWindow.GraphicsDevice, typeof(VertexPositionColor), o.BoxLineList.Count, BufferUsage.None);
                o.BoxLineVertexBuffer.SetData(o.BoxLineList.ToArray());
            }
            //有効なボックスがなければ抜ける
            if (o.BoxVerticesDataEx.Count > 0)
            {
                o.BoxVertexBufferEx = new VertexBuffer(Interface.MainWindow.GraphicsDevice, typeof(VertexPositionColor), o.BoxVerticesDataEx.Count, BufferUsage.None);
                o.BoxVertexBufferEx.SetData(o.BoxVerticesDataEx.ToArray());
                o.BoxIndexBufferEx = new IndexBuffer(Interface.MainWindow.GraphicsDevice, IndexElementSize.SixteenBits, o.BoxIndicesDataEx.Count, BufferUsage.None);
                o.BoxIndexBufferEx.SetData(o.BoxIndicesDataEx.ToArray());
            }

            // Cleared last, after all buffers exist, so Draw does not rebuild again until the
            // count changes or a new remake request arrives.
            o.BoxRemakeFlg = false; //もう作り直さなくていい
        }

        /// <summary>
        /// Adds one face of one box as a Count1 by Count2 grid, starting at basePosition with cell
        /// steps addVec1 and addVec2. Lines: Count2 + 1 rows of Count1 segments along addVec1, and
        /// Count1 + 1 columns of Count2 segments along addVec2, in ViewBackBorderColor at alpha
        /// 120. Faces: (Count1 + 1) * (Count2 + 1) vertices in BoxColor and two triangles per cell.
        /// For Count1 = 2 and Count2 = 1, that is 7 segments (14 line vertices), 6 face vertices
        /// and 12 indices.
        /// </summary>
        private static void MakeBoxBufferHelper(UC_ObjectListNode o, Vector3 basePosition, Vector3 addVec1, int Count1, Vector3 addVec2, int Count2)
        {
            Color c = Interface.Properties.Settings.Default.ViewBackBorderColor;
            c.A = 120;
            Vector3 basePos = basePosition;
            Vector3 addVec = Vector3.Zero;
            for (int y = 0; y < Count2 + 1; y++)
            {
                for (int x = 0; x < Count1; x++)
                {
                    o.BoxLineList.Add(new VertexPositionColor(basePos + addVec, c));
                    o.BoxLineList.Add(new VertexPositionColor(basePos + addVec + addVec1, c));
                    addVec += addVec1;
                }
                addVec = Vector3.Zero;
                basePos = basePos + addVec2;
            }

            basePos = basePosition;
            addVec = Vector3.Zero;
            for (int x = 0; x < Count1 + 1; x++)
            {
                for (int y = 0; y < Count2; y++)
                {
                    o.BoxLineList.Add(new VertexPositionColor(basePos + addVec, c));
                    o.BoxLineList.Add(new VertexPositionColor(basePos + addVec + addVec2, c));
                    addVec += addVec2;
                }
                addVec = Vector3.Zero;
                basePos = basePos + addVec1;
            }



            // Indices are offset by the Ex vertices already added, since all faces of all boxes
            // share one vertex list.
            int index = o.BoxVerticesDataEx.Count;
            c = Interface.Properties.Settings.Default.BoxColor;

            basePos = basePosition;
            addVec = Vector3.Zero;
            for (int y = 0; y < Count2 + 1; y++)
            {
                for (int x = 0; x < Count1 + 1; x++)
                {
                    o.BoxVerticesDataEx.Add(new VertexPositionColor(basePos + addVec, c));
                    addVec += addVec1;
                }
                addVec = Vector3.Zero;
                basePos = basePos + addVec2;
            }

            // Grid vertex (x, y) sits at y * side + x, so cell (x, y) uses the vertices at that
            // index, +1, +side and +side+1. With side 3, cell (1, 0) uses vertices 1, 2, 4 and 5
            // relative to index.
            int side = Count1 + 1;
            for (int y = 0; y < Count2; y++)
            {
                int tmp = side * y;
                for (int x = 0; x < Count1; x++)
                {
                    o.BoxIndicesDataEx.Add((short)(index + tmp + x));
                    o.BoxIndicesDataEx.Add((short)(index + tmp + x + 1));
                    o.BoxIndicesDataEx.Add((short)(index + tmp + 1 * side + x));

                    o.BoxIndicesDataEx.Add((short)(index + tmp + x + 1));
                    o.BoxIndicesDataEx.Add((short)(index + tmp + 1 * side + x));
                    o.BoxIndicesDataEx.Add((short)(index + tmp + 1 * side + x + 1));
                }
            }
        }

        #endregion

        #region マウスからの操作のメソッド

        /// <summary>
        /// Deletes the hovered box by clearing its useData and SelectFlg slots inside one undo
        /// step, so a single undo restores both. It does nothing when no box is under the cursor.
        /// The cleared slot becomes the lowest free slot candidate for the next box created in that
        /// tag.
        /// </summary>
        public static void DelFirstHitTest()
        {
            if (MouseUnder_HitTag != null)
            {
                UndoAdmin.StartUndo(UndoNodeType.Normal);
                // Each Ready call picks a tag and names one of its per-slot lists. The
                // SpeedSettingList calls that follow write elements of the list named by the
                // latest Ready, so each Ready must come before its writes.
                AllData.SpeedSettingListReady(MouseUnder_HitTag, "_useData");
                AllData.SpeedSettingList(MouseUnder_HitBox, false);
                AllData.SpeedSettingListReady(MouseUnder_HitTag, "_SelectFlg");
                AllData.SpeedSettingList(MouseUnder_HitBox, false);
                UndoAdmin.EndUndo();
            }
        }

        /// <summary>
        /// Handles a mouse press for the pen and move tools, reading the hover state that Update
        /// left in the MouseUnder_* fields. The delete tool falls through with no action here.
        /// </summary>
        public static void FirstHitTest()
        {
            switch (PropertyWindowAdmin.SelectedToolType)
            {
                case TOOLTYPE.BOXTOOL_PEN:
                    PenFirstHitTest();
                    return;
                case TOOLTYPE.BOXTOOL_MOVE:
                    MoveEditHitTest();
                    return;
                case TOOLTYPE.BOXTOOL_DEL:
                    break;
            }
        }

        /// <summary>
        /// A press on a box starts Remake of that box. A press elsewhere starts Create, which at
        /// once claims a free slot in every selected box tag and fills it with a base at the ground
        /// point and world-aligned axes. The action stays NONE when the ray misses the ground
        /// plane, for example when it points away from it or runs parallel to it.
        /// </summary>
        private static void PenFirstHitTest()
        {
            selectBoxToolAction = BoxToolActionType.NONE;
            Ray ray = MouseInfo.ScreenRay;

            // ボックスをクリックしている場合
            if (MouseUnder_HitTag != null)
            {
                // ClickPos becomes the world point where the press met the hovered face, rebuilt
                // from the hover distance.
                selectBoxToolAction = BoxToolActionType.Remake;

                //平面上へ移動
                ClickPos = ray.Position + ray.Direction * (float)MouseUnder_HitTestMin;

                //垂直平面
                Vector3 PlaneNormal = Vector3.Normalize(Camera.cameraPos - Camera.eye);
                // The plane passes through ClickPos, with its normal along the line from
                // Camera.eye to Camera.cameraPos. d = -dot(n, ClickPos) makes ClickPos satisfy
                // dot(n, p) + d = 0.
                float d = -Vector3.Dot(PlaneNormal, ClickPos);

                ClickPlane = new Plane(PlaneNormal, d);

                // Size and base at the press. ActionDrag measures the whole drag against these
                // rather than adding per-frame steps.
                TempLengthData = MouseUnder_HitTag.lengthData[MouseUnder_HitBox];
                TempBasePositionData = MouseUnder_HitTag.basePositionData[MouseUnder_HitBox];
                return;
            }

            // New lists for each create attempt, so reservations from an earlier creation are
            // dropped.
            CreateTargeNode = new System.Collections.Generic.List<UC_ObjectListNode>();
            CreateTargeTag = new System.Collections.Generic.List<BoxTagData>();
            CreateNum = new System.Collections.Generic.List<int>();

            //XZ平面
            Plane UnderPlane = new Plane(Vector3.Up, 0.0f);
            // Plane(Up, 0) is the ground y = 0, and Intersects returns null when the ray does not
            // meet it.
            float? hit = ray.Intersects(UnderPlane);
            if (hit.HasValue)   // ボックスを作成する
            {
                // 地面を直線が指しているなら
                selectBoxToolAction = BoxToolActionType.Create;

                // ボックス作成の基準の点
                ClickPos = ray.Position + ray.Direction * (float)hit.Value;

                foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
                {
                    if (o.type == PropertyWindowType.BOXMODEL)
                    {
                        foreach (UC_Tag t in o.TagPanel.Children)
                        {
                            //選択中のボックスタグなら
                            if (t.type == PropertyWindowType.BOX && t.IsSelected)
                            {
                                BoxTagData b = (BoxTagData)AllData.GetData(t.DataKey);

                                // 　使用状態になっていないインデックスを取得  ボックスの上限の確認
                                int useIndex = -1;
                                // Takes the lowest free slot. When all 50 slots are used, an error
                                // message is shown and this tag is skipped, while other selected
                                // tags still get their box.
                                for (int i = 0; i < 50; i++)
                                {
                                    if (b.useData[i] == false)
                                    {
                                        useIndex = i;
                                        break;
                                    }
                                }
                                if (useIndex == -1)
                                {
                                    Interface.MyMessageBox.Show(Interface.MainWindow.window, string.Format(Interface.Properties.Resources.message_error, Interface.Properties.Resources.string_boxTag), false);
                                    continue;
                                }

                                CreateNum.Add(useIndex);
                                CreateTargeTag.Add(b);
                                CreateTargeNode.Add(o);

                                //選択中のボックスをデフォルト値で設定
                                AllData.SpeedSettingListReady(b, "_useData");
                                AllData.SpeedSettingList(useIndex, true);
                                AllData.SpeedSettingListReady(b, "_basePositionData");
                                // The base is stored in the object's local space. The axes are
                                // world right, up and backward, expressed in local space through
                                // the rotation-and-scale part of the inverse world matrix, so a
                                // new box starts aligned with the world grid whatever the object's
                                // rotation.
                                TempBasePositionData = Vector3.Transform(ClickPos, o.InvertWorldMatrix);
                                AllData.SpeedSettingList(useIndex, TempBasePositionData);
                                {
                                    Matrix invWorld = o.InvertWorldMatrix;
                                    invWorld.Translation = Vector3.Zero;
                                    AllData.SpeedSettingListReady(b, "_axisX");
                                    AllData.SpeedSettingList(useIndex, Vector3.Transform(Vector3.Right, invWorld));
                                    AllData.SpeedSettingListReady(b, "_axisY");
                                    AllData.SpeedSettingList(useIndex, Vector3.Transform(Vector3.Up, invWorld));
                                    AllData.SpeedSettingListReady(b, "_axisZ");
                                    AllData.SpeedSettingList(useIndex, Vector3.Transform(Vector3.Backward, invWorld));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses what a move-tool press does. A press within 10 pixels of the selection handle
        /// starts Move_XZ. Otherwise the nearest face of a used box in the selected tags of visible
        /// box models is found. A hit on a selected box starts Rotation near an edge and Move_Axis
        /// elsewhere. A hit on an unselected box changes the selection, and a miss clears it.
        /// Objects whose selection changed are marked for a rebuild so their colors update.
        /// </summary>
        private static void MoveEditHitTest()
        {
            //選択中のボックスの中心との距離判定で移動ツールを判定
            if (selectBoxCount > 0)
            {
                // Uses the press position from MouseInfo.BeforeState, in the same pixel space as
                // selectBoxCenter2D. A press 6 pixels right and 8 down from the handle is exactly
                // 10 away and does not count.
                if ((selectBoxCenter2D - new Vector2(MouseInfo.BeforeState.X, MouseInfo.BeforeState.Y)).Length() < 10.0f)
                {
                    selectBoxToolAction = BoxToolActionType.Move_XZ;
                    ClickPos = selectBoxCenter;
                    // Plane(Up, -Y) is the horizontal plane y = ClickPos.Y, so every drag vector
                    // measured on it has Y = 0.
                    ClickPlane = new Plane(Vector3.Up, -ClickPos.Y);
                    TempBeforeMoveVec = Vector3.Zero;
                }
            }


            //ボックス判定
            if (selectBoxToolAction == BoxToolActionType.NONE)
            {
                // Unlike Update's hover search, hidden box models are skipped, and vertexTmp stays
                // null, so no outline vertices are built.
                float min = float.MaxValue;
                MoveTool_HitObj = null;
                MoveTool_HitTag = null;
                MoveTool_HitBox = -1;

                // 全てのボックスのサーチ   当たった面の情報を取得
                foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
                {
                    if (o.type == PropertyWindowType.BOXMODEL && o.ObjectDrawFlg)//非表示になっていなければ処理
                    {
                        // マウスのレイをローカル座標へ移動させる
                        Ray screenRay = MouseInfo.ScreenRay;
                        screenRay.Position = Vector3.Transform(screenRay.Position, o.InvertWorldMatrix);
                        Matrix invWorld = o.InvertWorldMatrix;
                        invWorld.Translation = Vector3.Zero;
                        screenRay.Direction = Vector3.Transform(screenRay.Direction, invWorld);

                        foreach (UC_Tag t in o.TagPanel.Children)
                        {
                            if (t.type == PropertyWindowType.BOX && t.IsSelected)
                            {
                                // ボックスタグ
                                BoxTagData b = (BoxTagData)AllData.GetData(t.DataKey);

                                for (int i = 0; i < 50; i++)
                                {
                                    if (b.useData[i])
                                    {
                                        // それぞれの大きさ
                                        Vector3 axisXLen = b.axisX[i] * Vector3.Dot(b.lengthData[i], b.axisX[i]);
                                        Vector3 axisYLen = b.axisY[i] * Vector3.Dot(b.lengthData[i], b.axisY[i]);
                                        Vector3 axisZLen = b.axisZ[i] * Vector3.Dot(b.lengthData[i], b.axisZ[i]);

                                        // ボックスを作る8つの頂点の座標
                                        Vector3 v_0 = b.basePositionData[i];
                                        Vector3 v_x = b.basePositionData[i] + axisXLen;
                                        Vector3 v_y = b.basePositionData[i] + axisYLen;
                                        Vector3 v_z = b.basePositionData[i] + axisZLen;
                                        Vector3 v_xy = b.basePositionData[i] + axisXLen + axisYLen;
                                        Vector3 v_xz = b.basePositionData[i] + axisXLen + axisZLen;
                                        Vector3 v_yz = b.basePositionData[i] + axisYLen + axisZLen;
                                        Vector3 v_xyz = b.basePositionData[i] + axisXLen + axisYLen + axisZLen;

                                        VertexPositionColor[] vertexTmp = null;
                                        {
                                            // 第1グループ ボックスの背面
                                            CheckHit(ref min, ref MoveTool_MoveAxis, ref MoveTool_MoveBaseFlg, ref MoveTool_HitObj, ref MoveTool_HitTag, ref MoveTool_HitBox, ref vertexTmp, v_0, v_x, v_y, v_xy, b.axisZ[i], true, o, b, i, screenRay);

                                            //第2グループ ボックスの左面
                                            CheckHit(ref min, ref MoveTool_MoveAxis, ref MoveTool_MoveBaseFlg, ref MoveTool_HitObj, ref MoveTool_HitTag, ref MoveTool_HitBox, ref vertexTmp, v_x, v_xz, v_xy, v_xyz, b.axisX[i], false, o, b, i, screenRay);

                                            //第3グループ ボックスの右面
                                            CheckHit(ref min, ref MoveTool_MoveAxis, ref MoveTool_MoveBaseFlg, ref MoveTool_HitObj, ref MoveTool_HitTag, ref MoveTool_HitBox, ref vertexTmp, v_z, v_0, v_yz, v_y, b.axisX[i], true, o, b, i, screenRay);

                                            //第4グループ ボックスの上面
                                            CheckHit(ref min, ref MoveTool_MoveAxis, ref MoveTool_MoveBaseFlg, ref MoveTool_HitObj, ref MoveTool_HitTag, ref MoveTool_HitBox, ref vertexTmp, v_y, v_xy, v_yz, v_xyz, b.axisY[i], false, o, b, i, screenRay);

                                            //第5グループ ボックスの下面
                                            CheckHit(ref min, ref MoveTool_MoveAxis, ref MoveTool_MoveBaseFlg, ref MoveTool_HitObj, ref MoveTool_HitTag, ref MoveTool_HitBox, ref vertexTmp, v_yz, v_z, v_xyz, v_xz, b.axisZ[i], false, o, b, i, screenRay);

                                            //第6グループ ボックスの前面
                                            CheckHit(ref min, ref MoveTool_MoveAxis, ref MoveTool_MoveBaseFlg, ref MoveTool_HitObj, ref MoveTool_HitTag, ref MoveTool_HitBox, ref vertexTmp, v_yz, v_xz, v_0, v_x, b.axisY[i], true, o, b, i, screenRay);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // ボックスをクリックした場合
                if (min != float.MaxValue)
                {
                    // ClickPos becomes the world point of the nearest hit, rebuilt from the
                    // local-ray distance.
                    Ray ray = MouseInfo.ScreenRay;
                    ClickPos = ray.Position + ray.Direction * (float)min;
                }
                if (MoveTool_HitTag != null)
                {
                    // Whether a drag starts is decided by the hover state from Update
                    // (MouseUnder_*), not by the MoveTool_* hit just found.
                    if (MouseUnder_HitBox != -1 && MouseUnder_HitTag.GetSelectBoxFlg(MouseUnder_HitBox))
                    {
                        // LineCheck gives a zero vector when the hover is not near an edge.
                        MoveTool_HitEdgeAxis = LineCheck(MoveTool_HitObj, MoveTool_HitTag, MoveTool_HitBox, ClickPos, MoveTool_MoveAxis);
                        if (MoveTool_HitEdgeAxis != Vector3.Zero)
                        {
                            // For a rotation, the camera-facing plane goes through the selection
                            // center, which is the pivot the angle is measured around.
                            Vector3 PlaneNormal = Vector3.Normalize(Camera.cameraPos - Camera.eye);
                            float d = -Vector3.Dot(PlaneNormal, selectBoxCenter);

                            ClickPlane = new Plane(PlaneNormal, d);

                            Ray screenRay = MouseInfo.ScreenRay;
                            // If the ray does not meet the plane, no action starts and
                            // selectBoxToolAction stays NONE.
                            float? dis = screenRay.Intersects(ClickPlane);
                            if (dis.HasValue)
                            {
                                ClickPos = screenRay.Position + screenRay.Direction * (float)dis.Value;
                                selectBoxToolAction = BoxToolActionType.Rotation;
                                TempBeforeAngle = 0.0f;
                            }
                        }
                        else
                        {
                            // For an axis move, the camera-facing plane goes through the clicked
                            // point instead.
                            Vector3 PlaneNormal = Vector3.Normalize(Camera.cameraPos - Camera.eye);
                            float d = -Vector3.Dot(PlaneNormal, ClickPos);

                            ClickPlane = new Plane(PlaneNormal, d);

                            Ray screenRay = MouseInfo.ScreenRay;
                            float? dis = screenRay.Intersects(ClickPlane);
                            if (dis.HasValue)
                            {
                                ClickPos = screenRay.Position + screenRay.Direction * (float)dis.Value;
                                selectBoxToolAction = BoxToolActionType.Move_Axis;
                                TempBeforeMoveVec = Vector3.Zero;
                            }
                        }
                    }
                    else
                    {
                        // Ctrl toggles the clicked box and Shift adds it. Both leave the other
                        // boxes' selection as it was. When SetSelectFlg returns false under Shift,
                        // the method ends with no rebuild requested.
                        if (Interface.KeyboardInfo.ctrl)
                        {
                            MoveTool_HitTag.ChangeSelectFlg(MoveTool_HitBox);
                            MouseInfo.ToolActionFlg = true;
                            MoveTool_HitObj.OnBoxRemakeFlg();
                            return;
                        }
                        else if (Interface.KeyboardInfo.shift)
                        {
                            if (MoveTool_HitTag.SetSelectFlg(MoveTool_HitBox, true))
                            {
                                MouseInfo.ToolActionFlg = true;
                                MoveTool_HitObj.OnBoxRemakeFlg();
                                return;
                            }
                        }
                        else
                        {
                            // With no modifier, the clicked box becomes the only selected one
                            // across the selected tags of all visible box models. flg records, per
                            // object, whether any SetSelectFlg call returned true, and only those
                            // objects are rebuilt.
                            foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
                            {
                                if (o.type == PropertyWindowType.BOXMODEL && o.ObjectDrawFlg)//非表示になっていなければ処理
                                {
                                    bool flg = false;
                                    foreach (UC_Tag t in o.TagPanel.Children)
                                    {
                                        if (t.type == PropertyWindowType.BOX && t.IsSelected)
                                        {
                                            BoxTagData b = AllData.GetData(t.DataKey) as BoxTagData;

                                            for (int i = 0; i < 50; i++)
                                            {
                                                if (b == MoveTool_HitTag && i == MoveTool_HitBox)
                                                {
                                                    if (b.SetSelectFlg(i, true))
                                                    {
                                                        flg = true;
                                                    }
                                                }
                                                else
                                                {
                                                    if (b.SetSelectFlg(i, false))
                                                    {
                                                        flg = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (flg)
                                    {
                                        MouseInfo.ToolActionFlg = true;
                                        o.OnBoxRemakeFlg();
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A miss clears every selection in visible box models, rebuilding only objects
                    // where some SetSelectFlg call returned true.
                    foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
                    {
                        if (o.type == PropertyWindowType.BOXMODEL && o.ObjectDrawFlg)//非表示になっていなければ処理
                        {
                            bool flg = false;
                            foreach (UC_Tag t in o.TagPanel.Children)
                            {
                                if (t.type == PropertyWindowType.BOX && t.IsSelected)
                                {
                                    BoxTagData b = AllData.GetData(t.DataKey) as BoxTagData;

                                    for (int i = 0; i < 50; i++)
                                    {
                                        if (b.SetSelectFlg(i, false))
                                        {
                                            flg = true;
                                        }
                                    }
                                }
                            }
                            if (flg)
                            {
                                MouseInfo.ToolActionFlg = true;
                                o.OnBoxRemakeFlg();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns MouseUnder_HitEdge into a local-space unit direction along that edge of the
        /// hovered face, using its corners a, b, c, d in MouseUnder_HitVertex[0..3]. The direction
        /// is negated when, in world space, it points along the mouse ray, so its sign depends on
        /// the view. For NONE the vector stays zero, which the caller reads as no edge.
        /// </summary>
        private static Vector3 LineCheck(UC_ObjectListNode o, BoxTagData tagData, int boxNum, Vector3 facePosition, Vector3 normalVector)
        {
            Vector3 ret = Vector3.Zero;
            switch (MouseUnder_HitEdge)
            {
                case BoxEdgeClickType.AB:
                    ret = Vector3.Normalize(MouseUnder_HitVertex[0].Position - MouseUnder_HitVertex[1].Position);
                    break;
                case BoxEdgeClickType.BD:
                    ret = Vector3.Normalize(MouseUnder_HitVertex[1].Position - MouseUnder_HitVertex[3].Position);
                    break;
                case BoxEdgeClickType.CD:
                    ret = Vector3.Normalize(MouseUnder_HitVertex[3].Position - MouseUnder_HitVertex[2].Position);
                    break;
                case BoxEdgeClickType.AC:
                    ret = Vector3.Normalize(MouseUnder_HitVertex[2].Position - MouseUnder_HitVertex[0].Position);
                    break;
                case BoxEdgeClickType.NONE:
                default:
                    break;
            }

            Matrix world = o.worldMatrix;
            world.Translation = Vector3.Zero;
            // Translation is removed because a direction must only be rotated and scaled.
            Vector3 crossNorm = Vector3.Normalize(Vector3.Transform(ret, world));

            if (Vector3.Dot(crossNorm, MouseInfo.ScreenRay.Direction) > 0)
            {
                ret = -ret;
            }

            return ret;
        }


        /// <summary>
        /// Applies one frame of the current drag to the box data through AllData, and marks each
        /// touched object with BoxRemakeFlg so Draw rebuilds it. Each branch measures the whole
        /// drag from the press state (ClickPos, ClickPlane, TempLengthData, TempBasePositionData).
        /// Moves and rotations then write only the change since the previous frame.
        /// </summary>
        public static void ActionDrag()
        {
            switch (selectBoxToolAction)
            {
                case BoxToolActionType.Create:
                    #region 新規作成

                    // Create runs only when the press was not on a box, matching PenFirstHitTest,
                    // and only if at least one slot was reserved.
                    if (MouseUnder_HitTag == null)
                    {
                        if (CreateTargeTag != null && CreateTargeTag.Count != 0)
                        {
                            Ray ray = MouseInfo.ScreenRay;
                            // XNA's Plane keeps the points where dot(normal, p) + D = 0, so
                            // Plane(Up, -9.5f) is the horizontal plane y = 9.5, and with grid
                            // snapping y = groundUnit. The drag end is taken on that plane while
                            // ClickPos lies on y = 0, so the new box gets a height as well as a
                            // footprint.
                            float height = -9.5f;
                            if (Interface.KeyboardInfo.shift
                                || (bool)Interface.MainWindow.window.CheckBox_BoxGridSnap.IsChecked)
                            {
                                height = -Ground.groundUnit;
                            }
                            Plane UnderPlane = new Plane(Vector3.Up, height);
                            float? hit = ray.Intersects(UnderPlane);
                            if (hit.HasValue)
                            {
                                MouseInfo.ToolActionFlg = true;
                                // The same drag is applied to every reserved slot, each converted
                                // into its own object's local space.
                                for (int i = 0; i < CreateTargeTag.Count; ++i)
                                {
                                    Matrix invWorld = CreateTargeNode[i].InvertWorldMatrix;
                                    invWorld.Translation = Vector3.Zero;

                                    // len is the world vector from the press point to the current
                                    // point, taken into local space by the inverse rotation and
                                    // scale only. basePos is the press point in local space.
                                    Vector3 len = Vector3.Transform((ray.Position + ray.Direction * (float)hit.Value - ClickPos), invWorld);
                                    Vector3 basePos = Vector3.Transform(ClickPos, CreateTargeNode[i].InvertWorldMatrix);
                                    int useIndex = CreateNum[i];

                                    // グリッドにそって設定する
                                    if (Interface.KeyboardInfo.shift
                                        || (bool)Interface.MainWindow.window.CheckBox_BoxGridSnap.IsChecked)
                                    {
                                        // Snapping rounds the base in world space to the nearest
                                        // grid point and converts it back. With groundUnit 10, a
                                        // base at world x = 23 becomes 20, and one at 25 also
                                        // becomes 20, since Math.Round rounds halves to even. The
                                        // length is snapped along the box axes by CheckGrid.
                                        basePos = Vector3.Transform(basePos, CreateTargeNode[i].worldMatrix);
                                        float X = (float)(Ground.groundUnit * System.Math.Round((double)(basePos.X / Ground.groundUnit)));
                                        float Y = (float)(Ground.groundUnit * System.Math.Round((double)(basePos.Y / Ground.groundUnit)));
                                        float Z = (float)(Ground.groundUnit * System.Math.Round((double)(basePos.Z / Ground.groundUnit)));
                                        basePos = Vector3.Transform(new Vector3(X, Y, Z), CreateTargeNode[i].InvertWorldMatrix);
                                        len = CheckGrid(len, CreateTargeTag[i], useIndex);
                                    }

                                    // 長さは0でもデータの更新をはさむことにした  マウスの座標でこの更新や追加がされないと操作しているボックスより手前にあるボックスが動いてしまう
                                    if (len.Length() > float.MinValue)
                                    {
                                        // float.MinValue is the most negative float, so the test
                                        // above passes for any length that is not NaN. Even a
                                        // zero-length drag rewrites length and base, as the
                                        // comment above requires.
                                        AllData.SpeedSettingListReady(CreateTargeTag[i], "_lengthData");
                                        AllData.SpeedSettingList(useIndex, len);
                                        AllData.SpeedSettingListReady(CreateTargeTag[i], "_basePositionData");
                                        AllData.SpeedSettingList(useIndex, basePos);
                                    }
                                }
                                // Every object holding a reserved slot is flagged for rebuild,
                                // once per entry, even when several entries share one object.
                                foreach (UC_ObjectListNode o in CreateTargeNode)
                                {
                                    o.BoxRemakeFlg = true;
                                }
                            }
                        }
                        return;
                    }

                    #endregion
                    break;
                case BoxToolActionType.Remake:
                    #region 平面上での作りなおし

                    if (MouseUnder_HitTag == null)
                    {
                        return;
                    }
                    // Remake: the drag point on the camera-facing plane through ClickPos is
                    // compared with ClickPos, taken into local space and projected on the hovered
                    // face's axis, so only that face moves.
                    Ray screenRay = MouseInfo.ScreenRay;
                    float? dis = screenRay.Intersects(ClickPlane);
                    if (dis.HasValue)
                    {
                        MouseInfo.ToolActionFlg = true;
                        //平面上での移動ベクトル
                        Matrix mtx = MouseUnder_HitObj.InvertWorldMatrix;
                        mtx.Translation = Vector3.Zero;
                        Vector3 MoveVec = Vector3.Transform(screenRay.Position + screenRay.Direction * (float)dis.Value - ClickPos, mtx);
                        // For a far face, the length grows by the projection. For a base face, the
                        // length shrinks by it and the base moves by the same amount, so the far
                        // face stays put. For example, a length of 10 along X and a drag of +3 on
                        // the base X face give a length of 7 and a base moved +3, which keeps the
                        // far face at 10.
                        Vector3 AxisMoveVec = MouseUnder_MoveAxis * Vector3.Dot(MouseUnder_MoveAxis, MoveVec);
                        //ボックスの長さを更新
                        Vector3 lengthData = TempLengthData + AxisMoveVec;
                        if (MouseUnder_MoveBaseFlg)
                        {
                            lengthData = TempLengthData - AxisMoveVec;
                        }

                        // Snapping rounds the whole length vector along all three box axes, not
                        // only the dragged one, and keeps each at least one grid unit in size.
                        if (Interface.KeyboardInfo.shift
                            || (bool)Interface.MainWindow.window.CheckBox_BoxGridSnap.IsChecked)
                        {
                            lengthData = CheckGrid(lengthData, MouseUnder_HitTag, MouseUnder_HitBox);
                        }

                        // Nothing is written while the drag has no component along the axis; this
                        // check uses the unsnapped projection.
                        if (AxisMoveVec != Vector3.Zero)
                        {
                            if (MouseUnder_MoveBaseFlg)
                            {
                                AllData.SpeedSettingListReady(MouseUnder_HitTag, "_basePositionData");
                                // The base is the starting base minus the length change, so even
                                // after snapping the far face stays where it was.
                                AllData.SpeedSettingList(MouseUnder_HitBox, TempBasePositionData - (lengthData - TempLengthData));
                                AllData.SpeedSettingListReady(MouseUnder_HitTag, "_lengthData");
                                AllData.SpeedSettingList(MouseUnder_HitBox, lengthData);
                            }
                            else
                            {
                                AllData.SpeedSettingListReady(MouseUnder_HitTag, "_lengthData");
                                AllData.SpeedSettingList(MouseUnder_HitBox, lengthData);
                            }

                            MouseUnder_HitObj.BoxRemakeFlg = true;
                        }
                    }

                    #endregion
                    break;
                case BoxToolActionType.Move_XZ:
                    #region XZ平面での移動

                    {
                        // Move_XZ: the total displacement on the horizontal plane through the
                        // selection center is snapped per component to the grid, and only its
                        // change since the last frame is added to each selected box. With
                        // groundUnit 10, moving the cursor 13 and then 17 units gives totals of 10
                        // and 20, so each frame adds 10. Moving 13 and then 14 adds nothing the
                        // second time.
                        Ray ray = MouseInfo.ScreenRay;
                        float? hit = ray.Intersects(ClickPlane);
                        if (hit.HasValue)
                        {
                            Vector3 MoveVec = ray.Position + ray.Direction * (float)hit.Value - ClickPos;
                            if (Interface.KeyboardInfo.shift
                            || (bool)Interface.MainWindow.window.CheckBox_BoxGridSnap.IsChecked)
                            {
                                float X = (float)(Ground.groundUnit * System.Math.Round((double)(MoveVec.X / Ground.groundUnit)));
                                float Y = (float)(Ground.groundUnit * System.Math.Round((double)(MoveVec.Y / Ground.groundUnit)));
                                float Z = (float)(Ground.groundUnit * System.Math.Round((double)(MoveVec.Z / Ground.groundUnit)));
                                MoveVec = new Vector3(X, Y, Z);
                            }
                            Vector3 diff = MoveVec - TempBeforeMoveVec;
                            TempBeforeMoveVec = MoveVec;
                            // Boxes change only when the step is nonzero and a selection exists.
                            if ((diff != Vector3.Zero 
                                || float.IsNaN(diff.X))
                                && selectBoxCount > 0
                                && diff != Vector3.Zero)
                            {
                                MouseInfo.ToolActionFlg = true;
                                foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
                                {
                                    if (o.type == PropertyWindowType.BOXMODEL && o.ObjectDrawFlg)//非表示になっていなければ処理
                                    {
                                        foreach (UC_Tag t in o.TagPanel.Children)
                                        {
                                            if (t.type == PropertyWindowType.BOX && t.IsSelected)
                                            {
                                                BoxTagData b = (BoxTagData)AllData.GetData(t.DataKey);

                                                for (int i = 0; i < 50; i++)
                                                {
                                                    if (b.GetSelectBoxFlg(i))
                                                    {
                                                        Matrix invWorld = o.InvertWorldMatrix;
                                                        invWorld.Translation = Vector3.Zero;
                                                        AllData.SpeedSettingListReady(b, "_basePositionData");
                                                        // The world step is taken into each object's local
                                                        // space by that object's own inverse rotation and
                                                        // scale, so boxes of differently oriented objects
                                                        // all move the same way in the world.
                                                        AllData.SpeedSettingList(i, b.basePositionData[i] + Vector3.Transform(diff, invWorld));
                                                        o.BoxRemakeFlg = true;
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }

                    #endregion
                    break;
                case BoxToolActionType.Move_Axis:
                    #region XYZ軸での移動

                    {
                        if (MouseUnder_HitTag == null)
                        {
                            return;
                        }
                        // Move_Axis: the face axis from the press hover is taken to world space,
                        // and the drag on the camera-facing plane is projected on it. dot is the
                        // signed travel, rounded to whole grid units when snapping. As in Move_XZ,
                        // only the change from TempBeforeMoveVec is applied.
                        Ray ray = MouseInfo.ScreenRay;
                        float? hit = ray.Intersects(ClickPlane);
                        if (hit.HasValue)
                        {
                            Matrix mtx = MouseUnder_HitObj.worldMatrix;
                            mtx.Translation = Vector3.Zero;

                            Vector3 MoveAxis = Vector3.Transform(MouseUnder_MoveAxis, mtx);

                            float dot = Vector3.Dot(MoveAxis, (ray.Position + ray.Direction * (float)hit.Value - ClickPos));
                            if (Interface.KeyboardInfo.shift
                            || (bool)Interface.MainWindow.window.CheckBox_BoxGridSnap.IsChecked)
                            {
                                // With groundUnit 10, a travel of 14 snaps to 10 and one of 16
                                // snaps to 20.
                                dot = (float)(Ground.groundUnit * System.Math.Round(dot / Ground.groundUnit));
                            }

                            Vector3 MoveVec = MoveAxis * dot;
                            Vector3 diff = MoveVec - TempBeforeMoveVec;
                            TempBeforeMoveVec = MoveVec;
                            if (selectBoxCount > 0
                                && diff != Vector3.Zero)
                            {
                                MouseInfo.ToolActionFlg = true;
                                foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
                                {
                                    if (o.type == PropertyWindowType.BOXMODEL && o.ObjectDrawFlg)//非表示になっていなければ処理
                                    {
                                        foreach (UC_Tag t in o.TagPanel.Children)
                                        {
                                            if (t.type == PropertyWindowType.BOX && t.IsSelected)
                                            {
                                                BoxTagData b = (BoxTagData)AllData.GetData(t.DataKey);

                                                for (int i = 0; i < 50; i++)
                                                {
                                                    Matrix invWorld = o.InvertWorldMatrix;
                                                    invWorld.Translation = Vector3.Zero;

                                                    if (b.GetSelectBoxFlg(i))
                                                    {
                                                        AllData.SpeedSettingListReady(b, "_basePositionData");
                                                        AllData.SpeedSettingList(i, b.basePositionData[i] + Vector3.Transform(diff, invWorld));
                                                        o.BoxRemakeFlg = true;
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }

                    #endregion
                    break;
                case BoxToolActionType.Rotation:
                    #region 回転
                    if (MouseUnder_HitTag == null)
                    {
                        return;
                    }
                    {
                        // Rotation: the press point and the current point both lie on the
                        // camera-facing plane through the selection center. The angle between
                        // their directions from the center comes from acos, and its sign from the
                        // side of the plane their cross product points to.
                        Ray ray = MouseInfo.ScreenRay;
                        float? hit = ray.Intersects(ClickPlane);
                        if (hit.HasValue)
                        {
                            Ray screenRay2 = MouseInfo.ScreenRay;
                            Matrix mtx = MouseUnder_HitObj.worldMatrix;
                            mtx.Translation = Vector3.Zero;

                            // The clicked edge's direction from LineCheck is taken to world space
                            // and normalized, and serves as the rotation axis for all selected
                            // boxes.
                            Vector3 RotateVec = Vector3.Normalize(Vector3.Transform(MoveTool_HitEdgeAxis, mtx));
                            Vector3 afterHitPos = screenRay2.Position + screenRay2.Direction * (float)hit.Value;
                            Vector3 VecA = Vector3.Normalize(ClickPos - selectBoxCenter);
                            Vector3 VecB = Vector3.Normalize(afterHitPos - selectBoxCenter);
                            // The acos of the dot of two unit vectors lies between 0 and pi.
                            // Negating it, then flipping it by the cross product's side, gives a
                            // signed angle, so a quarter turn yields plus or minus pi/2 depending
                            // on the turning direction relative to the plane normal.
                            float angle = -(float)(System.Math.Acos(Vector3.Dot(VecA, VecB)));
                            Vector3 angleVec = Vector3.Cross(VecA, VecB);
                            if (Vector3.Dot(ClickPlane.Normal, angleVec) > 0)
                            {
                                angle = -angle;
                            }
                            // Tiny angles below 0.0005 radians leave the switch early, without
                            // touching TempBeforeAngle.
                            if (System.Math.Abs(angle) < 0.0005f)
                            {
                                break;
                            }


                            // Shift snaps the angle to 15-degree steps, with halves rounded away
                            // from zero: 22 degrees gives 15, 23 gives 30 and 7.5 gives 15.
                            if (Interface.KeyboardInfo.shift)
                            {
                                double i = 15.0 * System.Math.Round(MathHelper.ToDegrees(angle) / 15.0f, System.MidpointRounding.AwayFromZero);
                                angle = MathHelper.ToRadians((float)i);
                            }

                            // Only the change since the last applied angle is used, so each frame
                            // rotates by a step rather than by the total.
                            float diff = angle - TempBeforeAngle;
                            TempBeforeAngle = angle;
                            if (selectBoxCount > 0
                                && System.Math.Abs(diff) > 0.0005f)
                            {
                                MouseInfo.ToolActionFlg = true;
                                foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
                                {
                                    if (o.type == PropertyWindowType.BOXMODEL && o.ObjectDrawFlg)//非表示になっていなければ処理
                                    {
                                        foreach (UC_Tag t in o.TagPanel.Children)
                                        {
                                            if (t.type == PropertyWindowType.BOX && t.IsSelected)
                                            {
                                                BoxTagData b = (BoxTagData)AllData.GetData(t.DataKey);

                                                for (int i = 0; i < 50; i++)
                                                {
                                                    if (b.GetSelectBoxFlg(i))
                                                    {
                                                        Matrix invWorld = o.InvertWorldMatrix;
                                                        invWorld.Translation = Vector3.Zero;

                                                        // Each selected box turns about the selection
                                                        // center. Its axes and length vector are rotated by
                                                        // q, and its base moves to center - q(center -
                                                        // base), written as base + diffVector -
                                                        // q(diffVector). A base 10 units from the center
                                                        // therefore stays 10 units from it. The world axis
                                                        // is taken into each object's local space first.
                                                        Quaternion q = Quaternion.CreateFromAxisAngle(Vector3.Transform(RotateVec, invWorld), diff);
                                                        Vector3 BoxWorldPos = b.basePositionData[i];
                                                        Vector3 diffVector = Vector3.Transform(selectBoxCenter, o.InvertWorldMatrix) - BoxWorldPos;
                                                        Vector3 diffPos = diffVector - Vector3.Transform(diffVector, q);

                                                        AllData.SpeedSettingListReady(b, "_axisX");
                                                        AllData.SpeedSettingList(i, Vector3.Transform(b.axisX[i], q));
                                                        AllData.SpeedSettingListReady(b, "_axisY");
                                                        AllData.SpeedSettingList(i, Vector3.Transform(b.axisY[i], q));
                                                        AllData.SpeedSettingListReady(b, "_axisZ");
                                                        AllData.SpeedSettingList(i, Vector3.Transform(b.axisZ[i], q));
                                                        AllData.SpeedSettingListReady(b, "_lengthData");
                                                        AllData.SpeedSettingList(i, Vector3.Transform(b.lengthData[i], q));
                                                        AllData.SpeedSettingListReady(b, "_basePositionData");
                                                        AllData.SpeedSettingList(i, b.basePositionData[i] + diffPos);



                                                        o.BoxRemakeFlg = true;
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }

                    #endregion
                    break;
                case BoxToolActionType.NONE:
                default:
                    break;
            }
        }

        /**<summary>グリッド状に設定する</summary>*/
        private static Vector3 CheckGrid(Vector3 lengthData, BoxTagData tagData, int BoxIndex)
        {
            // Snaps a length vector to the grid along the box's own axes. Each component along
            // axisX, axisY and axisZ is rounded to a multiple of groundUnit (Math.Round, halves to
            // even), then forced to at least one unit in size while keeping its sign. With
            // groundUnit 10, 27 becomes 30, 25 becomes 20 and 6 becomes 10. Both 3 and -4 round to
            // 0 and become -10, because zero takes the negative branch. The result is rebuilt from
            // the three axes.
            float Xlen = (float)(Ground.groundUnit * System.Math.Round(Vector3.Dot(lengthData, tagData.axisX[BoxIndex]) / Ground.groundUnit));
            float Ylen = (float)(Ground.groundUnit * System.Math.Round(Vector3.Dot(lengthData, tagData.axisY[BoxIndex]) / Ground.groundUnit));
            float Zlen = (float)(Ground.groundUnit * System.Math.Round(Vector3.Dot(lengthData, tagData.axisZ[BoxIndex]) / Ground.groundUnit));

            if (Xlen > 0)
            {
                if (Xlen < Ground.groundUnit)
                {
                    Xlen = Ground.groundUnit;
                }
            }
            else
            {
                if (Xlen > -Ground.groundUnit)
                {
                    Xlen = -Ground.groundUnit;
                }
            }

            if (Ylen > 0)
            {
                if (Ylen < Ground.groundUnit)
                {
                    Ylen = Ground.groundUnit;
                }
            }
            else
            {
                if (Ylen > -Ground.groundUnit)
                {
                    Ylen = -Ground.groundUnit;
                }
            }

            if (Zlen > 0)
            {
                if (Zlen < Ground.groundUnit)
                {
                    Zlen = Ground.groundUnit;
                }
            }
            else
            {
                if (Zlen > -Ground.groundUnit)
                {
                    Zlen = -Ground.groundUnit;
                }
            }

            return tagData.axisX[BoxIndex] * Xlen + tagData.axisY[BoxIndex] * Ylen + tagData.axisZ[BoxIndex] * Zlen;
        }


        /// <summary>
        /// Tests the six faces of one box, given its eight local corners in MakeBoxBuffer order,
        /// against the local mouse ray, and keeps the nearest hit with outline vertices in the
        /// MouseUnder_* fields. Each face is paired with the box axis normal to it and with whether
        /// it passes through the base corner. (v0,v1,v2,v4) is the base X-Y face on axisZ,
        /// (v1,v5,v4,v7) the far X face, (v3,v0,v6,v2) the base X face, (v2,v4,v6,v7) the far Y
        /// face, (v5,v3,v7,v6) the far Z face and (v3,v5,v0,v1) the base Y face.
        /// </summary>
        private void CheckHit(Vector3 v0, Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4, Vector3 v5, Vector3 v6, Vector3 v7, UC_ObjectListNode obj, BoxTagData tag, int num, Ray ray)
        {
            CheckHit(ref MouseUnder_HitTestMin, ref MouseUnder_MoveAxis, ref MouseUnder_MoveBaseFlg, ref MouseUnder_HitObj, ref MouseUnder_HitTag, ref MouseUnder_HitBox, ref MouseUnder_HitVertex, v0, v1, v2, v4, tag.axisZ[num], true, obj, tag, num, ray);
            CheckHit(ref MouseUnder_HitTestMin, ref MouseUnder_MoveAxis, ref MouseUnder_MoveBaseFlg, ref MouseUnder_HitObj, ref MouseUnder_HitTag, ref MouseUnder_HitBox, ref MouseUnder_HitVertex, v1, v5, v4, v7, tag.axisX[num], false, obj, tag, num, ray);
            CheckHit(ref MouseUnder_HitTestMin, ref MouseUnder_MoveAxis, ref MouseUnder_MoveBaseFlg, ref MouseUnder_HitObj, ref MouseUnder_HitTag, ref MouseUnder_HitBox, ref MouseUnder_HitVertex, v3, v0, v6, v2, tag.axisX[num], true, obj, tag, num, ray);
            CheckHit(ref MouseUnder_HitTestMin, ref MouseUnder_MoveAxis, ref MouseUnder_MoveBaseFlg, ref MouseUnder_HitObj, ref MouseUnder_HitTag, ref MouseUnder_HitBox, ref MouseUnder_HitVertex, v2, v4, v6, v7, tag.axisY[num], false, obj, tag, num, ray);
            CheckHit(ref MouseUnder_HitTestMin, ref MouseUnder_MoveAxis, ref MouseUnder_MoveBaseFlg, ref MouseUnder_HitObj, ref MouseUnder_HitTag, ref MouseUnder_HitBox, ref MouseUnder_HitVertex, v5, v3, v7, v6, tag.axisZ[num], false, obj, tag, num, ray);
            CheckHit(ref MouseUnder_HitTestMin, ref MouseUnder_MoveAxis, ref MouseUnder_MoveBaseFlg, ref MouseUnder_HitObj, ref MouseUnder_HitTag, ref MouseUnder_HitBox, ref MouseUnder_HitVertex, v3, v5, v0, v1, tag.axisY[num], true, obj, tag, num, ray);
        }

        /// <summary>
        /// Tests one quad a, b, c, d as the triangles (a,b,c) and (c,b,d) with
        /// Collision.TomasMollerHit, which yields a nullable ray distance per triangle. If either
        /// triangle is hit nearer than min, every ref output is overwritten with this face's data;
        /// an equal distance keeps the earlier face. When vertex is not null, its eight entries are
        /// filled with outline corners.
        /// </summary>
        private static void CheckHit(ref float min, ref Vector3 axis, ref bool baseFlg, ref UC_ObjectListNode obj, ref BoxTagData tag, ref int box, ref VertexPositionColor[] vertex, Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 setAxis, bool setMoveBase, UC_ObjectListNode setObj, BoxTagData setTag, int setBox, Ray ray)
        {
            float? hit_1 = Collision.TomasMollerHit(ray, a, b, c, true); ;
            float? hit_2 = Collision.TomasMollerHit(ray, c, b, d, true);

            if (!hit_1.HasValue && !hit_2.HasValue)
            {
                return;
            }
            if (!hit_1.HasValue)
            {
                hit_1 = new float?(float.MaxValue);
            }
            if (!hit_2.HasValue)
            {
                hit_2 = new float?(float.MaxValue);
            }
            float hit_min = System.Math.Min((float)hit_1, (float)hit_2); ;
            if (min > hit_min)
            {
                min = hit_min;
                axis = setAxis;
                baseFlg = setMoveBase;
                tag = setTag;
                obj = setObj;
                box = setBox;

                if (vertex != null)
                {
                    // Corners are pushed both ways along the face normal by 0.0005 times their
                    // distance from the camera position, so the outline copies lie just in front
                    // of and behind the face, with a gap that grows with distance. At a distance
                    // of 200, each offset is 0.1.
                    Vector3 normal = Vector3.Normalize(Vector3.Cross(b - a, c - a));

                    Vector3 aTmp = normal * (a - Camera.cameraPos).Length() * 0.0005f;
                    Vector3 bTmp = normal * (b - Camera.cameraPos).Length() * 0.0005f;
                    Vector3 cTmp = normal * (c - Camera.cameraPos).Length() * 0.0005f;
                    Vector3 dTmp = normal * (d - Camera.cameraPos).Length() * 0.0005f;

                    vertex[0] = new VertexPositionColor(a + aTmp, Interface.Properties.Settings.Default.ViewBackBorderColor);
                    vertex[1] = new VertexPositionColor(b + bTmp, Interface.Properties.Settings.Default.ViewBackBorderColor);
                    vertex[2] = new VertexPositionColor(c + cTmp, Interface.Properties.Settings.Default.ViewBackBorderColor);
                    vertex[3] = new VertexPositionColor(d + dTmp, Interface.Properties.Settings.Default.ViewBackBorderColor);
                    vertex[4] = new VertexPositionColor(a - aTmp, Interface.Properties.Settings.Default.ViewBackBorderColor);
                    vertex[5] = new VertexPositionColor(b - bTmp, Interface.Properties.Settings.Default.ViewBackBorderColor);
                    vertex[6] = new VertexPositionColor(c - cTmp, Interface.Properties.Settings.Default.ViewBackBorderColor);
                    vertex[7] = new VertexPositionColor(d - dTmp, Interface.Properties.Settings.Default.ViewBackBorderColor);
                }
            }
        }

        /// <summary>
        /// Empties every selected box tag of every object: all 50 slots lose useData and SelectFlg,
        /// and the property windows are told to refresh. Box tags are recognized here by their
        /// data's BaseDataType, not by the tag's type field.
        /// </summary>
        public static void Reset()
        {
            foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
            {
                foreach (UC_Tag t in o.TagPanel.Children)
                {
                    if (t.IsSelected)
                    {
                        Data d = AllData.GetData(t.DataKey);
                        if (d.BaseDataType == PropertyWindowType.BOX)
                        {
                            InitializeTag(t);
                        }
                    }
                }
            }
            PropertyWindowAdmin.SelectPropertyWindowAllChanged();
        }

        /// <summary>
        /// Clears all 50 use and selection flags of one box tag. The other per-slot arrays keep
        /// their values.
        /// </summary>
        public static void InitializeTag(UC_Tag tag)
        {
            BoxTagData b = AllData.GetData(tag.DataKey) as BoxTagData;
            AllData.SpeedSettingListReady(b, "_useData");
            for (int i = 0; i < 50; ++i)
            {
                AllData.SpeedSettingList(i, false);
            }
            AllData.SpeedSettingListReady(b, "_SelectFlg");
            for (int i = 0; i < 50; ++i)
            {
                AllData.SpeedSettingList(i, false);
            }
        }

        /// <summary>
        /// Moves all boxes of each selected box-model object vertically, so their lowest world
        /// point reaches a target height. For an unscaled object, the target is y = 0 for
        /// MoveControlFlg values other than 1 and 2, and the object's world origin height for 1 and
        /// 2. The lowest point comes from the world bounding box of every corner of every used box.
        /// With 2, the object's selected position tags move by the opposite world vector, so the
        /// boxes keep their world place while the object origin shifts.
        /// </summary>
        public static void MoveGround(int MoveControlFlg)
        {
            foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
            {
                if (o.type == PropertyWindowType.BOXMODEL
                    && o.IsSelected
                    && o.TagCount[(int)PropertyWindowType.BOX] > 0)
                {
                    o.BoxRemakeFlg = true;
                    // The same remake action is registered for undo and redo, so the buffers are
                    // rebuilt whichever way the step is replayed.
                    UndoAdmin.AddActionData(new System.Action(o.OnBoxRemakeFlg), new System.Action(o.OnBoxRemakeFlg));

                    int BoxCount = 0;
                    foreach (UC_Tag t in o.TagPanel.Children)
                    {
                        if (t.type == PropertyWindowType.BOX)
                        {
                            BoxTagData b = (BoxTagData)AllData.GetData(t.DataKey);
                            foreach (bool flg in b.useData)
                            {
                                if (flg)
                                {
                                    ++BoxCount;
                                }
                            }
                        }
                    }

                    // ボックスが存在しているなら
                    if (BoxCount != 0)
                    {
                        Vector3 max = new Vector3(float.MinValue);
                        Vector3 min = new Vector3(float.MaxValue);
                        foreach (UC_Tag t in o.TagPanel.Children)
                        {
                            // ボックスタグなら
                            if (t.type == PropertyWindowType.BOX)
                            {
                                BoxTagData b = (BoxTagData)AllData.GetData(t.DataKey);
                                for (int i = 0; i < 50; i++)
                                {
                                    if (b.useData[i])
                                    {
                                        //局所でのボックスのサイズ
                                        Vector3 axisXLen = b.axisX[i] * Vector3.Dot(b.lengthData[i], b.axisX[i]);
                                        Vector3 axisYLen = b.axisY[i] * Vector3.Dot(b.lengthData[i], b.axisY[i]);
                                        Vector3 axisZLen = b.axisZ[i] * Vector3.Dot(b.lengthData[i], b.axisZ[i]);

                                        CheckMaxMin(o.worldMatrix, b.basePositionData[i], ref max, ref min);
                                        CheckMaxMin(o.worldMatrix, b.basePositionData[i] + axisXLen, ref max, ref min);
                                        CheckMaxMin(o.worldMatrix, b.basePositionData[i] + axisYLen, ref max, ref min);
                                        CheckMaxMin(o.worldMatrix, b.basePositionData[i] + axisZLen, ref max, ref min);
                                        CheckMaxMin(o.worldMatrix, b.basePositionData[i] + axisXLen + axisYLen, ref max, ref min);
                                        CheckMaxMin(o.worldMatrix, b.basePositionData[i] + axisXLen + axisZLen, ref max, ref min);
                                        CheckMaxMin(o.worldMatrix, b.basePositionData[i] + axisYLen + axisZLen, ref max, ref min);
                                        CheckMaxMin(o.worldMatrix, b.basePositionData[i] + axisXLen + axisYLen + axisZLen, ref max, ref min);
                                    }
                                }
                            }
                        }
                        Matrix invWorld = o.InvertWorldMatrix;
                        invWorld.Translation = Vector3.Zero;

                        if (MoveControlFlg == 1 || MoveControlFlg == 2)
                        {
                            // Makes min.Y relative to the object's origin; a lowest point at 12
                            // with the origin at 10 gives 2.
                            min.Y = min.Y - o.worldMatrix.Translation.Y;
                        }
                        // moveVec is the unit local direction of world down, times min.Y. For an
                        // unscaled object, a lowest point at world y = 5 yields a shift of 5 units
                        // down, and one at y = -3 a shift of 3 units up.
                        Vector3 moveVec = Vector3.Normalize(Vector3.Transform(Vector3.Down, invWorld)) * min.Y;

                        //ボックスの座標をずらす
                        foreach (UC_Tag t in o.TagPanel.Children)
                        {
                            if (t.type == PropertyWindowType.BOX)
                            {
                                BoxTagData b = (BoxTagData)AllData.GetData(t.DataKey);
                                AllData.SpeedSettingListReady(b, "_basePositionData");
                                for (int i = 0; i < 50; i++)
                                {
                                    if (b.useData[i])
                                    {
                                        AllData.SpeedSettingList(i, b.basePositionData[i] + moveVec);
                                    }
                                }
                            }
                        }
                        //ボックスを中心においたオブジェクトの座標をずらす
                        if (MoveControlFlg == 2)
                        {
                            Matrix world = o.worldMatrix;
                            world.Translation = Vector3.Zero;
                            // The opposite shift in world space, applied to the selected position
                            // tags with their protect flag passed along.
                            Vector3 negMove = Vector3.Transform(-moveVec, world);
                            foreach (UC_Tag t in o.TagPanel.Children)
                            {
                                if (t.type == PropertyWindowType.POSITION && t.IsSelected)
                                {
                                    PositionTagData p = AllData.GetData(t.DataKey) as PositionTagData;
                                    AllData.SetData(p, "Pos_X", p.Pos_X + negMove.X, p._protect);
                                    AllData.SetData(p, "Pos_Y", p.Pos_Y + negMove.Y, p._protect);
                                    AllData.SetData(p, "Pos_Z", p.Pos_Z + negMove.Z, p._protect);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shifts all boxes of each selected box-model object so the center of their world bounding
        /// box meets the object's origin: in X and Z only when MoveYFlg is false, in all three axes
        /// when it is true. With MoveControlFlg, the object's selected position tags move the
        /// opposite way, so the boxes keep their world position.
        /// </summary>
        public static void MoveCenter(bool MoveYFlg, bool MoveControlFlg)
        {
            foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
            {
                if (o.type == PropertyWindowType.BOXMODEL
                    && o.IsSelected
                    && o.TagCount[(int)PropertyWindowType.BOX] > 0)
                {
                    o.BoxRemakeFlg = true;
                    UndoAdmin.AddActionData(new System.Action(o.OnBoxRemakeFlg), new System.Action(o.OnBoxRemakeFlg));

                    int BoxCount = 0;
                    foreach (UC_Tag t in o.TagPanel.Children)
                    {
                        if (t.type == PropertyWindowType.BOX)
                        {
                            BoxTagData b = (BoxTagData)AllData.GetData(t.DataKey);
                            foreach (bool flg in b.useData)
                            {
                                if (flg)
                                {
                                    ++BoxCount;
                                }
                            }
                        }
                    }

                    // ボックスが存在しているなら
                    if (BoxCount != 0)
                    {
                        Vector3 max = new Vector3(float.MinValue);
                        Vector3 min = new Vector3(float.MaxValue);
                        foreach (UC_Tag t in o.TagPanel.Children)
                        {
                            // ボックスタグなら
                            if (t.type == PropertyWindowType.BOX)
                            {
                                BoxTagData b = (BoxTagData)AllData.GetData(t.DataKey);
                                for (int i = 0; i < 50; i++)
                                {
                                    if (b.useData[i])
                                    {
                                        //局所でのボックスのサイズ
                                        Vector3 axisXLen = b.axisX[i] * Vector3.Dot(b.lengthData[i], b.axisX[i]);
                                        Vector3 axisYLen = b.axisY[i] * Vector3.Dot(b.lengthData[i], b.axisY[i]);
                                        Vector3 axisZLen = b.axisZ[i] * Vector3.Dot(b.lengthData[i], b.axisZ[i]);

                                        CheckMaxMin(o.worldMatrix, b.basePositionData[i], ref max, ref min);
                                        CheckMaxMin(o.worldMatrix, b.basePositionData[i] + axisXLen, ref max, ref min);
                                        CheckMaxMin(o.worldMatrix, b.basePositionData[i] + axisYLen, ref max, ref min);
                                        CheckMaxMin(o.worldMatrix, b.basePositionData[i] + axisZLen, ref max, ref min);
                                        CheckMaxMin(o.worldMatrix, b.basePositionData[i] + axisXLen + axisYLen, ref max, ref min);
                                        CheckMaxMin(o.worldMatrix, b.basePositionData[i] + axisXLen + axisZLen, ref max, ref min);
                                        CheckMaxMin(o.worldMatrix, b.basePositionData[i] + axisYLen + axisZLen, ref max, ref min);
                                        CheckMaxMin(o.worldMatrix, b.basePositionData[i] + axisXLen + axisYLen + axisZLen, ref max, ref min);
                                    }
                                }
                            }
                        }
                        Vector3 center = (max + min) * 0.5f;
                        Vector3 moveVec = Vector3.Zero;
                        Matrix invWorld = o.InvertWorldMatrix;
                        invWorld.Translation = Vector3.Zero;
                        if (!MoveYFlg)
                        {
                            // Left and Forward are -X and -Z in XNA, so a center 4 units toward +X
                            // of the origin shifts the boxes 4 units toward -X. Both directions
                            // are normalized in local space, which matches world distances for an
                            // unscaled object.
                            moveVec = Vector3.Normalize(Vector3.Transform(Vector3.Left, invWorld)) * (center.X - o.worldMatrix.Translation.X)
                                                + Vector3.Normalize(Vector3.Transform(Vector3.Forward, invWorld)) * (center.Z - o.worldMatrix.Translation.Z);
                        }
                        else
                        {
                            // With MoveYFlg, the whole origin-minus-center vector is taken into
                            // local space, so Y is centered too.
                            moveVec = Vector3.Transform(o.worldMatrix.Translation - center, invWorld);
                        }


                        //ボックスの座標をずらす
                        foreach (UC_Tag t in o.TagPanel.Children)
                        {
                            if (t.type == PropertyWindowType.BOX)
                            {
                                BoxTagData b = (BoxTagData)AllData.GetData(t.DataKey);
                                AllData.SpeedSettingListReady(b, "_basePositionData");
                                for (int i = 0; i < 50; i++)
                                {
                                    if (b.useData[i])
                                    {
                                        AllData.SpeedSettingList(i, b.basePositionData[i] + moveVec);
                                    }
                                }
                            }
                        }
                        //ボックスを中心においたオブジェクトの座標をずらす
                        if (MoveControlFlg)
                        {
                            Matrix world = o.worldMatrix;
                            world.Translation = Vector3.Zero;
                            Vector3 negMove = Vector3.Transform(-moveVec, world);
                            foreach (UC_Tag t in o.TagPanel.Children)
                            {
                                if (t.type == PropertyWindowType.POSITION && t.IsSelected)
                                {
                                    PositionTagData p = AllData.GetData(t.DataKey) as PositionTagData;
                                    AllData.SetData(p, "Pos_X", p.Pos_X + negMove.X, p._protect);
                                    AllData.SetData(p, "Pos_Y", p.Pos_Y + negMove.Y, p._protect);
                                    AllData.SetData(p, "Pos_Z", p.Pos_Z + negMove.Z, p._protect);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Raises Radius to the largest world distance from center to any box corner of the object.
        /// Radius is left unchanged when every corner is closer, or when no corners have been
        /// built. Only the eight corners per box in BoxVerticesData are read; they bound each box,
        /// so the grid vertices add nothing.
        /// </summary>
        public static void GetCameraLenHelper(UC_ObjectListNode o, Vector3 center, ref float Radius)
        {
            //有効なボックスがあれば
            if (o.BoxVerticesData != null && o.BoxVerticesData.Length > 0)
            {
                foreach (VertexPositionColor v in o.BoxVerticesData)
                {
                    float currentLen = (center - Vector3.Transform(v.Position, o.worldMatrix)).Length();
                    if (currentLen > Radius)
                    {
                        Radius = currentLen;
                    }
                }
            }
        }

        /// <summary>
        /// Offers a camera focus for the box tool: the hovered face for pen and delete, the whole
        /// selection for the move tool. It writes a world-space target and a camera distance and
        /// returns true, or returns false and leaves both refs untouched.
        /// </summary>
        public static bool CheckTargetEye(ref Vector3 target, ref float cameraLen)
        {
            //ターゲットの候補を探す
            if (PropertyWindowAdmin.SelectedToolType == TOOLTYPE.BOXTOOL_PEN
                    || PropertyWindowAdmin.SelectedToolType == TOOLTYPE.BOXTOOL_DEL)
            {
                if (MouseUnder_HitTag != null && MouseUnder_HitVertex.Length == 8)
                {
                    // The eight outline vertices are averaged, each weighted 1/8. Since they are
                    // the face's four corners offset both ways, this gives the hovered face's
                    // center. The distance is twice the farthest corner's distance from it, and at
                    // least 0.002.
                    Vector3 boxPos = Vector3.Zero;
                    float Radius = 0.001f;
                    foreach (VertexPositionColor v in MouseUnder_HitVertex)
                    {
                        boxPos += v.Position * 0.125f;
                    }
                    foreach (VertexPositionColor v in MouseUnder_HitVertex)
                    {
                        float currentLen = (boxPos - v.Position).Length();
                        if (currentLen > Radius)
                        {
                            Radius = currentLen;
                        }
                    }

                    target = Vector3.Transform(boxPos, MouseUnder_HitObj.worldMatrix);
                    cameraLen = Radius * 2.0f;
                    return true;
                }
            }
            else
            {
                if (PropertyWindowAdmin.SelectedToolType == TOOLTYPE.BOXTOOL_MOVE
                    && selectBoxCount > 0)
                {
                    // For the move tool, each selected box contributes the distance from the
                    // selection center to its center plus half its diagonal. The largest value is
                    // turned into a distance by Camera.Radius2WorkingCameraLen.
                    target = selectBoxCenter;
                    //選択したボックスを全て内包する球体の半径を求める
                    float Radius = 0.0f;
                    foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
                    {
                        if (o.type == PropertyWindowType.BOXMODEL
                            && o.ObjectDrawFlg)//非表示になっていなければ処理
                        {
                            foreach (UC_Tag t in o.TagPanel.Children)
                            {
                                if (t.type == PropertyWindowType.BOX
                                    && t.IsSelected) //選択中のタグなら
                                {
                                    BoxTagData b = (BoxTagData)AllData.GetData(t.DataKey);
                                    for (int i = 0; i < 50; i++)
                                    {
                                        if (b.GetSelectBoxFlg(i))
                                        {
                                            Vector3 axisXLen = b.axisX[i] * Vector3.Dot(b.lengthData[i], b.axisX[i]);
                                            Vector3 axisYLen = b.axisY[i] * Vector3.Dot(b.lengthData[i], b.axisY[i]);
                                            Vector3 axisZLen = b.axisZ[i] * Vector3.Dot(b.lengthData[i], b.axisZ[i]);
                                            Vector3 boxCenter = (axisXLen + axisYLen + axisZLen) * 0.5f;
                                            Vector3 boxPos = b.basePositionData[i] + boxCenter;
                                            boxPos = Vector3.Transform(boxPos, o.worldMatrix);
                                            float currentLen = (selectBoxCenter - boxPos).Length() + boxCenter.Length();
                                            if (currentLen > Radius)
                                            {
                                                Radius = currentLen;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    cameraLen = Camera.Radius2WorkingCameraLen(Radius);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes a local point to world space and grows the axis-aligned box max/min to include it.
        /// Starting from max = MinValue and min = MaxValue, the first point sets both.
        /// </summary>
        private static void CheckMaxMin(Matrix world, Vector3 v, ref Vector3 max, ref Vector3 min)
        {
            v = Vector3.Transform(v, world);
            if (max.X < v.X) { max.X = v.X; }
            if (max.Y < v.Y) { max.Y = v.Y; }
            if (max.Z < v.Z) { max.Z = v.Z; }
            if (min.X > v.X) { min.X = v.X; }
            if (min.Y > v.Y) { min.Y = v.Y; }
            if (min.Z > v.Z) { min.Z = v.Z; }
        }


        /// <summary>
        /// Requests a rebuild of every box-model object, hidden or not, through OnBoxRemakeFlg.
        /// </summary>
        public static void AllRemakeBox()
        {
            //全てのボックスモデルを作りなおす
            foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
            {
                if (o.type == PropertyWindowType.BOXMODEL)
                {
                    o.OnBoxRemakeFlg();
                }
            }
        }

    }
}
