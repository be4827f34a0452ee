/*
 * Implements a bone scale tool for models. Each frame it draws a grey pyramid per bone segment of
 * every selected scale tag, a text readout for the hovered bone, and a gizmo placed at that bone.
 * It turns mouse drags on the gizmo into edits of the tag's per-bone scale, start offset and end
 * offset lists. A press goes through FirstHitTest, which picks a gizmo part or a bone and copies
 * the tag's current lists into the Temp arrays; ActionScale then runs during the drag and rebuilds
 * every value from those copies, so it depends on a FirstHitTest that hit something. The hovered
 * tag, object and bone, the chosen action and the click point live in static fields shared by
 * every method here, and all data writes go through AllData's SpeedSettingListReady and
 * SpeedSettingList pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DesignDoll
{
    /// <summary>
    /// Property window of type SCALE. Its constructor also builds the shared effect, the drag
    /// snapshot arrays and the CPU copies of the gizmo mesh that the static drawing and picking
    /// methods read, so one instance has to exist before those methods run.
    /// </summary>
    public class PropertyWindow_Scale : TagPropertyWindow
    {
        /// <summary>
        /// The gizmo part or bone grabbed by the current press. FirstHitTest maps a hit mesh name
        /// to one of the SCALE_ and OFFSET values, the sphere around the model origin to SCALE_ALL,
        /// and a bone box to CHANGE_BONE. NONE means nothing was hit.
        /// </summary>
        private enum ScaleToolActionType
        {
            SCALE_X,
            SCALE_Y,
            SCALE_Z,
            SCALE_XYZ,
            SCALE_ALL,
            START_OFFSET_X,
            START_OFFSET_Y,
            START_OFFSET_Z,
            END_OFFSET_Z,
            CHANGE_BONE,
            NONE
        }

        // MouseOver情報
        public static UC_Tag MouseUnderTag = null;
        /// <summary>
        /// Object and tag that own the hovered bone; FirstHitTest sets them together with
        /// UnderMouseBone when it picks a bone. When a later press hits nothing they keep their old
        /// values, while UnderMouseBone drops to -1.
        /// </summary>
        public static UC_ObjectListNode MouseUnderObj = null;
        /// <summary>
        /// Index of the hovered bone, or -1 for none. The gizmo and its hit test need a value above
        /// 0, while the text readout appears for any value of 0 or more.
        /// </summary>
        public static int UnderMouseBone = -1;

        // 1Unit : 2cmの謎数値 
        private const float SCALE_RANGE = 0.002f;
        /// <summary>
        /// Uniform size of the gizmo. AfterDraw resets it to 1 each frame, and FirstHitTest uses it
        /// both in the gizmo world matrix and to turn local hit distances back into world
        /// distances.
        /// </summary>
        private static float DrawScale = 1.0f;
        /// <summary>
        /// Drag-start copies of the hovered tag's scale, start offset and end offset lists, one
        /// entry per bone. FirstHitTest fills them and the helpers build each new value from them,
        /// so a drag sets values relative to its start instead of compounding every frame.
        /// </summary>
        public static Vector3[] TempScale;
        public static Vector3[] TempStratOffset;
        public static Vector3[] TempEndOffset;

        /// <summary>
        /// Vertex-colored effect used only for the bone pyramids; the gizmo draws with its model's
        /// own effects.
        /// </summary>
        private static BasicEffect ef3D;

        /// <summary>
        /// Action chosen by the last FirstHitTest and read by ActionScale and every helper, which
        /// branch on it.
        /// </summary>
        private static ScaleToolActionType selectToolType = ScaleToolActionType.NONE;
        /// <summary>
        /// World point where the gizmo was hit. ClickPlane passes through it facing along the
        /// camera axis, and ActionScale measures an axis drag as the distance along the bone axis
        /// between ClickPos and the mouse ray's hit on that plane.
        /// </summary>
        public static Vector3 ClickPos;
        public static Plane ClickPlane;
        /// <summary>
        /// Mouse position at the press; the screen-space drag modes compare the current mouse
        /// position against it.
        /// </summary>
        public static Vector2 TempMousePos;

        // PickingとModel表示用
        private static byte[] ScaleToolModelVB;
        /// <summary>
        /// 16-bit index copy of the same mesh part; HitMeshTest reads triangles from it starting at
        /// each part's StartIndex.
        /// </summary>
        private static ushort[] ScaleToolModelIB;

        public PropertyWindow_Scale()
            : base(PropertyWindowType.SCALE)
        {
            // One effect is shared by every PropertyWindow_Scale because the field is static; a
            // later constructor replaces it.
            ef3D = new BasicEffect(Interface.MainWindow.GraphicsDevice);
            ef3D.VertexColorEnabled = true;

            // Snapshot arrays are sized to the bone count so the CopyTo calls in FirstHitTest fit
            // lists of exactly that length.
            TempScale = new Vector3[Contents.baseBoneData.BoneCount];
            TempStratOffset = new Vector3[Contents.baseBoneData.BoneCount];
            TempEndOffset = new Vector3[Contents.baseBoneData.BoneCount];

            // 逆射影用の保持用データの作成
            int vertexStride = Contents.ScaleToolModel.Meshes[0].MeshParts[0].VertexBuffer.VertexDeclaration.VertexStride;
            // The byte array holds the whole vertex buffer of the first mesh part (stride times
            // vertex count). HitMeshTest reads every mesh's triangles from these copies using each
            // part's StartIndex and VertexOffset, so it relies on all gizmo parts sharing these
            // buffers.
            ScaleToolModelVB = new byte[vertexStride * Contents.ScaleToolModel.Meshes[0].MeshParts[0].VertexBuffer.VertexCount];
            Contents.ScaleToolModel.Meshes[0].MeshParts[0].VertexBuffer.GetData(ScaleToolModelVB);
            ScaleToolModelIB = new ushort[Contents.ScaleToolModel.Meshes[0].MeshParts[0].IndexBuffer.IndexCount];
            Contents.ScaleToolModel.Meshes[0].MeshParts[0].IndexBuffer.GetData(ScaleToolModelIB);
        }

        /// <summary>
        /// Factor from model units to the user's chosen height unit: BaseModelHeight divided by a
        /// fixed model-unit height, so a model whose allHeight equals 76.57755 reads as exactly
        /// BaseModelHeight. For example, BaseModelHeight 150 gives about 1.959, and an allHeight of
        /// 80 then shows as 156.7.
        /// </summary>
        public static float UserUnitRange
        {
            get
            {
                return((float)Interface.Properties.Settings.Default.BaseModelHeight / 76.57755f);
            }
        }

        // 3D描画後処理
        public override void AfterDraw()
        {
            // Camera rectangle whose bottom-right corner anchors the text readout.
            Rectangle pos = Interface.ResolutionAdmin.MainCameraSourRect;
            // Nothing is drawn unless the scale tool is the active tool.
            if(PropertyWindowAdmin.SelectedToolType != TOOLTYPE.SCALE) return;

            // モデルにのみ骨モデルを表示
            foreach(UC_ObjectListNode o in TCObject.ObjListPanel.Children)
            {
                // Bone pyramids are built only for model nodes, and only for their selected scale
                // tags. Each tag gets its own vertex list and its own draw call.
                if(o.type != PropertyWindowType.MODEL) continue;
                foreach(UC_Tag tag in o.TagPanel.Children)
                {
                    if(tag.type != PropertyWindowType.SCALE) continue;
                    if(!tag.IsSelected) continue;
                    ScaleTagData sData = AllData.GetData(tag.DataKey) as ScaleTagData;

                    List<VertexPositionColor> vertexList = new List<VertexPositionColor>();
                    List<short> indexList = new List<short>();
                    // The counters are shorts because the index buffer uses 16-bit indices.
                    // AddModelBone advances them by 5 vertices and 6 triangles for every segment
                    // it emits.
                    short totalVertexCount = 0;
                    short totalPolygonCount = 0;
                    AddModelBone(o, tag, ref totalVertexCount, ref totalPolygonCount, vertexList, indexList);

                    // マウスオーバー情報
                    if(UnderMouseBone >= 0 && tag == MouseUnderTag)
                    {
                        // The readout appears only for the tag that owns the hovered bone. Scale Z
                        // is shown as length and X and Y as thickness; offsets Z, X and Y are
                        // converted to the user's unit through UserUnitRange.
                        Vector3 mScale = sData.scaleData[UnderMouseBone];
                        Vector3 mStart = sData.startOffsetData[UnderMouseBone];
                        Vector3 mEnd = sData.endOffsetData[UnderMouseBone];
                        // Height uses modelSize.allHeight as last computed elsewhere; it is not
                        // recalculated here. Heads Tall is shown without unit conversion.
                        string heightText = "Height :  " + Math.Round(o.modelSize.allHeight * UserUnitRange,1).ToString("0.0") + Interface.Properties.Settings.Default.BaseModelHeightUnit;
                        string headText = "Heads Tall :  " + Math.Round(o.modelSize.headsHigh, 1).ToString("0.0");
                        string nameText1 = "Length :  " + Math.Round(mScale.Z, 2).ToString("0.00");
                        string nameText2 = "Thickness X : " + Math.Round(mScale.X, 2).ToString("0.00");
                        string nameText3 = "Thickness Y : " + Math.Round(mScale.Y, 2).ToString("0.00");
                        string nameText4 = "Start Offset : " + Math.Round(mStart.Z * UserUnitRange,1).ToString("0.0") + Interface.Properties.Settings.Default.BaseModelHeightUnit;
                        string nameText5 = "End Offset : " + Math.Round(mEnd.Z * UserUnitRange,1).ToString("0.0") + Interface.Properties.Settings.Default.BaseModelHeightUnit;
                        string nameText6 = "Side Offset X : " + Math.Round(mStart.X * UserUnitRange, 1).ToString("0.0") + Interface.Properties.Settings.Default.BaseModelHeightUnit;
                        string nameText7 = "Side Offset Y : " + Math.Round(mStart.Y * UserUnitRange, 1).ToString("0.0") + Interface.Properties.Settings.Default.BaseModelHeightUnit;
                        string nameText8 = "Bone :  " + UnderMouseBone.ToString();
                        string boader = "---------------------------";

                        // The text scale is the inverse of MainCameraRange, so text stays the same
                        // on-screen size as the camera view scales. Every measurement is
                        // multiplied by it, making height2 the pixel height of one scaled line.
                        float height = 1.0f / Interface.ResolutionAdmin.MainCameraRange;
                        Vector2 size1 = Contents.infoFont.MeasureString(heightText) * height;
                        Vector2 size2 = Contents.infoFont.MeasureString(headText) * height;
                        Vector2 size3 = Contents.infoFont.MeasureString(nameText1) * height;
                        Vector2 size4 = Contents.infoFont.MeasureString(nameText2) * height;
                        Vector2 size5 = Contents.infoFont.MeasureString(nameText3) * height;
                        Vector2 size6 = Contents.infoFont.MeasureString(nameText4) * height;
                        Vector2 size7 = Contents.infoFont.MeasureString(nameText5) * height;
                        Vector2 size8 = Contents.infoFont.MeasureString(nameText6) * height;
                        Vector2 size9 = Contents.infoFont.MeasureString(nameText7) * height;
                        Vector2 sizeA = Contents.infoFont.MeasureString(nameText8) * height;
                        Vector2 sizeB = Contents.infoFont.MeasureString(boader) * height;
                        int height2 = (int)size1.Y;
                        float maxWidth = Math.Max(sizeB.X, Math.Max(sizeA.X, Math.Max(size9.X, Math.Max(size8.X, Math.Max(size7.X, Math.Max(size6.X, Math.Max(size5.X,
                            Math.Max(size4.X, Math.Max(size3.X, Math.Max(size2.X, size1.X))))))))));

                        XNAObject.MySpriteBatch.Begin();
                        // Each line is right-aligned 5 pixels from the camera rectangle's right
                        // edge and placed height2 times a row number above its bottom. Row 11
                        // (height) is the top line and row 1 the last. Row 5 is skipped, leaving a
                        // blank gap between the thickness lines and the offset lines.
                        XNAObject.MySpriteBatch.DrawString(Contents.infoFont, heightText, new Vector2(pos.Right - size1.X - 5.0f, pos.Bottom - height2 * 11), XNAObject.FontColor, 0, Vector2.Zero, height, SpriteEffects.None, 0f);
                        XNAObject.MySpriteBatch.DrawString(Contents.infoFont, headText, new Vector2(pos.Right - size2.X - 5.0f, pos.Bottom - height2 * 10), XNAObject.FontColor, 0, Vector2.Zero, height, SpriteEffects.None, 0f);
                        XNAObject.MySpriteBatch.DrawString(Contents.infoFont, boader, new Vector2(pos.Right - sizeB.X - 5.0f, pos.Bottom - height2 * 9), XNAObject.FontColor, 0, Vector2.Zero, height, SpriteEffects.None, 0f);
                        XNAObject.MySpriteBatch.DrawString(Contents.infoFont, nameText1, new Vector2(pos.Right - size3.X - 5.0f, pos.Bottom - height2 * 8), XNAObject.FontColor, 0, Vector2.Zero, height, SpriteEffects.None, 0f);
                        XNAObject.MySpriteBatch.DrawString(Contents.infoFont, nameText2, new Vector2(pos.Right - size4.X - 5.0f, pos.Bottom - height2 * 7), XNAObject.FontColor, 0, Vector2.Zero, height, SpriteEffects.None, 0f);
                        XNAObject.MySpriteBatch.DrawString(Contents.infoFont, nameText3, new Vector2(pos.Right - size5.X - 5.0f, pos.Bottom - height2 * 6), XNAObject.FontColor, 0, Vector2.Zero, height, SpriteEffects.None, 0f);
                        XNAObject.MySpriteBatch.DrawString(Contents.infoFont, nameText4, new Vector2(pos.Right - size6.X - 5.0f, pos.Bottom - height2 * 4), XNAObject.FontColor, 0, Vector2.Zero, height, SpriteEffects.None, 0f);
                        XNAObject.MySpriteBatch.DrawString(Contents.infoFont, nameText5, new Vector2(pos.Right - size7.X - 5.0f, pos.Bottom - height2 * 3), XNAObject.FontColor, 0, Vector2.Zero, height, SpriteEffects.None, 0f);
                        XNAObject.MySpriteBatch.DrawString(Contents.infoFont, nameText6, new Vector2(pos.Right - size8.X - 5.0f, pos.Bottom - height2 * 2), XNAObject.FontColor, 0, Vector2.Zero, height, SpriteEffects.None, 0f);
                        XNAObject.MySpriteBatch.DrawString(Contents.infoFont, nameText7, new Vector2(pos.Right - size9.X - 5.0f, pos.Bottom - height2 * 1), XNAObject.FontColor, 0, Vector2.Zero, height, SpriteEffects.None, 0f);
                        XNAObject.MySpriteBatch.End();
                        // SpriteBatch leaves its own depth state on the device, so the default
                        // depth stencil state is restored before the pyramids and the gizmo draw
                        // in 3D.
                        Interface.MainWindow.setDefaultDepthStencilState();
                    }

                    // A tag that produced no segments draws nothing, and no empty buffers are
                    // created for it.
                    if(totalVertexCount != 0)
                    {
                        // Buffers are created and disposed for each tag every frame. The index
                        // count is three per triangle, matching the 18 indices AddModelBone
                        // appends per segment.
                        VertexBuffer newVertexBuffer = new VertexBuffer(Interface.MainWindow.GraphicsDevice, typeof(VertexPositionColor), totalVertexCount, BufferUsage.None);
                        IndexBuffer newIndexBuffer = new IndexBuffer(Interface.MainWindow.GraphicsDevice, IndexElementSize.SixteenBits, totalPolygonCount * 3, BufferUsage.None);
                        newIndexBuffer.SetData(indexList.ToArray());
                        newVertexBuffer.SetData(vertexList.ToArray());
                        Interface.MainWindow.GraphicsDevice.SetVertexBuffer(newVertexBuffer);
                        Interface.MainWindow.GraphicsDevice.Indices = newIndexBuffer;

                        // Pyramid vertices are already in world space, so only view and projection
                        // are set and World stays at its identity default.
                        ef3D.View = Camera.view;
                        ef3D.Projection = Camera.projection;
                        // Alpha blending remains set on the device after this draw.
                        Interface.MainWindow.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                        // エフェクトの反映
                        ef3D.CurrentTechnique.Passes[0].Apply();
                        Interface.MainWindow.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, totalVertexCount, 0, totalPolygonCount);
                        // The buffers are unbound before Dispose, so no disposed buffer stays
                        // attached to the device.
                        Interface.MainWindow.GraphicsDevice.SetVertexBuffer(null);
                        Interface.MainWindow.GraphicsDevice.Indices = null;
                        newVertexBuffer.Dispose();
                        newIndexBuffer.Dispose();
                    }
                }
            }

            // ScaleToolの表示
            if(UnderMouseBone > 0 && MouseUnderTag.IsSelected && MouseUnderObj.ObjectDrawFlg && MouseUnderObj.IsSelected && MouseUnderObj.type == PropertyWindowType.MODEL)
            {
                // The gizmo sits at the hovered bone's scaled and offset position, transformed to
                // world space. It is oriented by the model's rotation (translation zeroed out)
                // combined with the bone's rotation. FirstHitTest rebuilds this same matrix, so
                // any change here must be made there too.
                Matrix modelWorld = MouseUnderObj.worldMatrix;
                modelWorld.Translation = Vector3.Zero;
                Quaternion pose = Quaternion.CreateFromRotationMatrix(modelWorld) * MouseUnderObj.AfterReverseTransform[UnderMouseBone].Rotation;
                Vector3 localOffset = MouseUnderObj.AfterScaleOffsetReverseTransform[UnderMouseBone].Translation;
                Vector3 toolPos = Vector3.Transform(localOffset, MouseUnderObj.worldMatrix);

                DrawScale = 1.0f;
                // Only the first entry of this array is filled and used.
                Matrix[] drawWorld = new Matrix[7];
                drawWorld[0] = Matrix.CreateScale(DrawScale) * Matrix.CreateFromQuaternion(pose) * Matrix.CreateTranslation(toolPos);
                
                foreach(ModelMesh mesh in Contents.ScaleToolModel.Meshes)
                {
                    // 色分けのため各メッシュでfor文を回す
                    foreach(BasicEffect ef in mesh.Effects)
                    {
                        ef.View = Camera.view;
                        ef.Projection = Camera.projection;
                        ef.World = drawWorld[0];

                        switch(mesh.Name)
                        {
                            case "Scale_X":
                            case "Offset_X":
                                ef.DiffuseColor = Info.MANIPULATOR_X_COLOR;
                                break;
                            case "Scale_Y":
                            case "Offset_Y":
                                ef.DiffuseColor = Info.MANIPULATOR_Y_COLOR;
                                break;
                            case "Scale_Z":
                            case "Offset_Z_Start":
                            case "Offset_Z_End":
                                ef.DiffuseColor = Info.MANIPULATOR_Z_COLOR;
                                break;
                            case "Scale_XYZ":
                                ef.DiffuseColor = Info.MANIPULATOR_XZ_COLOR;
                                break;
                        }
                    }
                    mesh.Draw();
                    // 全軸スケールの場合中軸に反転描画する
                    if(mesh.Name == "Scale_XYZ")
                    {
                        foreach(BasicEffect ef in mesh.Effects)
                        {
                            ef.World = MouseUnderObj.worldMatrix;
                        }
                        mesh.Draw();
                    }
                }
            }
        }

        // ModelBoneの頂点とインデックスリストの作成
        private static void AddModelBone(UC_ObjectListNode o, UC_Tag tag, ref short totalVertexCount, ref short totalPolygonCount, List<VertexPositionColor> vertexList, List<short> indexList)
        {
            // First children of parents that have several children and whose fan is already
            // emitted. The skip check in the loop looks up exactly these entries, so each such
            // parent's fan is built only once.
            List<int> list = new List<int>();
            Color c = new Color(0.5f, 0.5f, 0.5f);
            // ビュースクリーンに対して垂直になるように仕様
            Vector3 targetVec = Vector3.Normalize(Camera.eye - Camera.cameraPos);

            // 根と右ももとの骨はスキップ
            for(int bone = 2; bone < Contents.baseBoneData.BoneCount; bone++)
            {
                // Segments are grouped by parent. Each loop bone names its parent, and a fan is
                // built from the parent's position toward each of that parent's children. Bones 0
                // and 1 are never used as the loop bone.
                int hband = Contents.baseBoneData.SkeletonHierarchy[bone]; ;

                // In the tag being edited, the hovered bone's own segments are left out; the gizmo
                // is drawn there instead.
                if(UnderMouseBone == hband && tag == MouseUnderTag) continue;

                // Start point of every segment from this parent: the parent's position after scale
                // and offset, in model space.
                Vector3 sPos = o.AfterScaleOffsetReverseTransform[hband].Translation;

                // Multiplier for the two base axes. Those cross products are not normalized, so
                // the base half-width is 0.25 only when the bone is at right angles to the view
                // axis, and it shrinks as the bone turns toward that axis.
                float skinningUV = 0.25f;
                // 複数の子を持つ骨は一度だけ表示
                if((Contents.baseBoneData.ChildList[hband].Count() > 1) && list.Contains(Contents.baseBoneData.ChildList[hband][0])) continue;

                // 子供の数だけ分割表示
                foreach(int ck in Contents.baseBoneData.ChildList[hband])
                {
                    // 縦の骨格部分の3D座標をセットしてモデルの骨の他情報も含めて回転
                    Vector3 irotation = Vector3.Transform(Vector3.Normalize(Contents.baseBoneData.BindPose[ck].Translation), o.AfterReverseTransform[hband].Rotation);
                    // crossPlaneX is perpendicular to both the bone direction and the view axis,
                    // and crossPlaneZ is perpendicular to the bone and crossPlaneX. The square
                    // base therefore lies across the bone and turns with the camera.
                    Vector3 crossPlaneX = Vector3.Cross(irotation, targetVec);
                    Vector3 crossPlaneZ = Vector3.Cross(irotation, crossPlaneX);

                    // 骨の位置
                    Vector3 boneEndPos = (sPos) + Vector3.Normalize(o.AfterReverseTransform[ck].Translation - sPos) * Contents.baseBoneData.BindPose[ck].Translation.Length() * o.scaleData[hband].Z;

                    // Half-extents of the square base along its two axes.
                    Vector3 crx = crossPlaneX * skinningUV;
                    Vector3 crz = crossPlaneZ * skinningUV;
                    // Local座標として変換
                    Vector3 ePos = Vector3.Transform(boneEndPos, o.worldMatrix);
                    // The base corners run around the square in the order +x-z, +x+z, -x+z, -x-z,
                    // and the index pattern below depends on that order. All five points are moved
                    // from model space to world space by the object's world matrix.
                    Vector3 pos1 = Vector3.Transform((sPos)+crx - crz, o.worldMatrix);
                    Vector3 pos2 = Vector3.Transform((sPos)+crx + crz, o.worldMatrix);
                    Vector3 pos3 = Vector3.Transform((sPos)-crx + crz, o.worldMatrix);
                    Vector3 pos4 = Vector3.Transform((sPos)-crx - crz, o.worldMatrix);

                    // Vertex layout per segment: the tip at relative index 0 and the four base
                    // corners at 1 to 4.
                    vertexList.Add(new VertexPositionColor(ePos, c));
                    vertexList.Add(new VertexPositionColor(pos1, c));
                    vertexList.Add(new VertexPositionColor(pos2, c));
                    vertexList.Add(new VertexPositionColor(pos3, c));
                    vertexList.Add(new VertexPositionColor(pos4, c));

                    // Four side triangles fan out from the tip over each pair of neighbouring
                    // corners. For the second segment (totalVertexCount 5) they are (5,6,7),
                    // (5,7,8), (5,8,9) and (5,9,6).
                    indexList.Add(totalVertexCount); indexList.Add((short)(totalVertexCount + 1)); indexList.Add((short)(totalVertexCount + 2));
                    indexList.Add(totalVertexCount); indexList.Add((short)(totalVertexCount + 2)); indexList.Add((short)(totalVertexCount + 3));
                    indexList.Add(totalVertexCount); indexList.Add((short)(totalVertexCount + 3)); indexList.Add((short)(totalVertexCount + 4));
                    indexList.Add(totalVertexCount); indexList.Add((short)(totalVertexCount + 4)); indexList.Add((short)(totalVertexCount + 1));
                    // 逆方向も
                    indexList.Add((short)(totalVertexCount + 1)); indexList.Add((short)(totalVertexCount + 4)); indexList.Add((short)(totalVertexCount + 2));
                    // With the row before it, this closes the base with triangles (1,4,2) and
                    // (2,4,3), wound the other way round from the sides.
                    indexList.Add((short)(totalVertexCount + 2)); indexList.Add((short)(totalVertexCount + 4)); indexList.Add((short)(totalVertexCount + 3));
                    // カウンタの更新
                    totalVertexCount = (short)(totalVertexCount + 5);
                    totalPolygonCount = (short)(totalPolygonCount + 6);
                }
                // Records this parent as drawn by storing its first child, which is the value the
                // skip check at the top of the loop tests for.
                if(Contents.baseBoneData.ChildList[hband].Count() > 1) list.Add(Contents.baseBoneData.ChildList[hband][0]);
            }
        }

        // マウスのHit判定
        public static void FirstHitTest()
        {
            // Picking is skipped while the scale tool is inactive or a camera operation is in
            // progress, so camera drags never grab a handle.
            if(PropertyWindowAdmin.SelectedToolType != TOOLTYPE.SCALE) return;
            if(Camera.mode != Camera.CameraMode.None) return;
            // One nearest distance is shared by the gizmo meshes, the SCALE_ALL sphere and every
            // bone box, so only the closest hit decides the action and the stored positions.
            float nearestDist = float.MaxValue;
            // Cleared first; the bone pass below runs only if no gizmo part claims the press.
            selectToolType = ScaleToolActionType.NONE;

            // ScaleToolのHitテスト
            if(UnderMouseBone > 0 && MouseUnderTag.IsSelected && MouseUnderObj.ObjectDrawFlg && MouseUnderObj.IsSelected && MouseUnderObj.type == PropertyWindowType.MODEL)
            {
                Ray mray = MouseInfo.ScreenRay;
                Matrix modelWorld = MouseUnderObj.worldMatrix;
                modelWorld.Translation = Vector3.Zero;
                Quaternion pose = Quaternion.CreateFromRotationMatrix(modelWorld) * MouseUnderObj.AfterReverseTransform[UnderMouseBone].Rotation;
                Vector3 localOffset = MouseUnderObj.AfterScaleOffsetReverseTransform[UnderMouseBone].Translation;
                Vector3 pos = Vector3.Transform(localOffset, MouseUnderObj.worldMatrix);
                // The same gizmo world matrix that AfterDraw builds, so the picked triangles line
                // up with the drawn ones.
                Matrix crWorld = Matrix.CreateScale(DrawScale) * Matrix.CreateFromQuaternion(pose) * Matrix.CreateTranslation(pos);
                // mrayをRelativeに変更
                Matrix invertMatrix = Matrix.Invert(crWorld);
                Quaternion relativeRota = Quaternion.Inverse(pose);
                mray.Position = Vector3.Transform(mray.Position, invertMatrix);
                mray.Direction = Vector3.Transform(mray.Direction, relativeRota);

                // 拡大率などを変えた場合のマウスオーバーが面倒くさいので、アグリーメッシュを用いる(パフォーマンスは度外視)
                // 現在はModel名でメッシュ名を保持しているが、Undo/Redoなどで名前をパラメータに持てないから...
                foreach(ModelMesh mesh in Contents.ScaleToolModel.Meshes)
                {
                    // 全体サイズスケール
                    if(mesh.Name == "Scale_XYZ")
                    {
                        // This test uses the world ray, not the local one, because the sphere
                        // surrounds the second Scale_XYZ copy drawn at the model origin. It stores
                        // only the mouse position, since SCALE_ALL is driven by screen movement
                        // and never needs ClickPos.
                        BoundingSphere bs = new BoundingSphere(MouseUnderObj.worldMatrix.Translation, 1.0f);
                        float? intersection2 = bs.Intersects(MouseInfo.ScreenRay);
                        if(intersection2 != null)
                        {
                            if((float)intersection2 < nearestDist)
                            {
                                nearestDist = (float)intersection2;
                                selectToolType = ScaleToolActionType.SCALE_ALL;
                                TempMousePos = new Vector2(MouseInfo.BeforeState.X, MouseInfo.BeforeState.Y);
                            }
                        }
                    }
                    // メッシュがあたっているかをやる感じで進める
                    float meshInt = HitMeshTest(mesh, mray);
                    // HitMeshTest returns -1 for a miss; any other value is a local distance along
                    // the ray.
                    if(meshInt != -1.0f)
                    {
                        meshInt *= DrawScale;          // 当たり判定の比較用にちゃんとドローするスケールを乗算しておく
                        if(meshInt < nearestDist)
                        {
                            nearestDist = meshInt;
                            // The hit point is found in local space along the relative ray and
                            // then carried back to world space by the gizmo matrix.
                            ClickPos = mray.Position + (mray.Direction * meshInt);
                            ClickPos = Vector3.Transform(ClickPos, crWorld);
                            switch(mesh.Name)
                            {
                                case "Scale_X": selectToolType = ScaleToolActionType.SCALE_X; break;
                                case "Scale_Y": selectToolType = ScaleToolActionType.SCALE_Y; break;
                                case "Scale_Z": selectToolType = ScaleToolActionType.SCALE_Z; break;
                                case "Scale_XYZ": selectToolType = ScaleToolActionType.SCALE_XYZ; break;
                                case "Offset_X": selectToolType = ScaleToolActionType.START_OFFSET_X; break;
                                case "Offset_Y": selectToolType = ScaleToolActionType.START_OFFSET_Y; break;
                                case "Offset_Z_Start": selectToolType = ScaleToolActionType.START_OFFSET_Z; break;
                                case "Offset_Z_End": selectToolType = ScaleToolActionType.END_OFFSET_Z; break;
                            }
                            // The drag plane's normal lies along the camera axis, and d =
                            // -n·ClickPos makes the plane pass through ClickPos, because then
                            // n·ClickPos + d = 0.
                            Vector3 planeNormal = Vector3.Normalize(Camera.cameraPos - Camera.eye);
                            float planeD = -Vector3.Dot(planeNormal, ClickPos);
                            ClickPlane = new Plane(planeNormal, planeD);
                            // クリック時のマウス位置の保持
                            TempMousePos.X = MouseInfo.BeforeState.X;
                            TempMousePos.Y = MouseInfo.BeforeState.Y;
                        }
                    }
                }
            }

            // 骨組みバインドシステム業
            if(selectToolType == ScaleToolActionType.NONE)
            {
                // Bone pass: the hovered bone is cleared here and is set again only if a bone box
                // is hit.
                UnderMouseBone = -1;
                foreach(UC_ObjectListNode o in TCObject.ObjListPanel.Children)
                {
                    if(o.type != PropertyWindowType.MODEL) continue;
                    foreach(UC_Tag tag in o.TagPanel.Children)
                    {
                        if(tag.type != PropertyWindowType.SCALE) continue;
                        if(!tag.IsSelected) continue;
                        // Objects that have no transforms computed yet are skipped, because the
                        // box update reads them.
                        if(o.AfterReverseTransform == null) continue;
                        for(int child = 2; child < Contents.baseBoneData.BoneCount; child++)
                        {
                            // Each child bone's box is rebuilt from the current pose on every
                            // press. It uses the same endpoint formula as AddModelBone: start at
                            // the parent, aim at the child, with a length equal to the child's
                            // bind-pose length times the parent's Z scale.
                            int parent = Contents.baseBoneData.SkeletonHierarchy[child];
                            Vector3 sPos = o.AfterScaleOffsetReverseTransform[parent].Translation;
                            Vector3 ePos = (sPos)+Vector3.Normalize(o.AfterReverseTransform[child].Translation - sPos) * Contents.baseBoneData.BindPose[child].Translation.Length() * o.scaleData[parent].Z;
                            // ロカールの骨のモデル行列を作成 
                            Matrix localMatrix = Matrix.Identity;
                            Vector3 looktarget = Vector3.Normalize(ePos - sPos);
                            // Basis for the box: Backward runs along the bone, and Right comes
                            // from a cross product with world Up. When the bone is within about 26
                            // degrees of vertical (|Y| above 0.9) world Right is used instead,
                            // because a cross product with Up would be too short to normalize
                            // reliably.
                            if(Math.Abs(looktarget.Y) > 0.9f)
                            {
                                localMatrix.Backward = looktarget;
                                localMatrix.Right = Vector3.Normalize(Vector3.Cross(looktarget, Vector3.Right));
                            }
                            else
                            {
                                localMatrix.Backward = looktarget;
                                localMatrix.Right = Vector3.Normalize(Vector3.Cross(looktarget, Vector3.Up));
                            }
                            // Up completes the right-handed basis from the other two axes.
                            localMatrix.Up = Vector3.Cross(localMatrix.Right, localMatrix.Backward);
                            // The box is centered on the segment's midpoint.
                            o.afterBoundingObbList[child].MoveObb((ePos + sPos) * 0.5f, localMatrix);
                        }
                        // The box index is the child bone; entries 0 and 1 are skipped to match
                        // the update loop above.
                        for(int obbIndex = 2; obbIndex < o.afterBoundingObbList.Count; obbIndex++)
                        {
                            // マウスの当たり判定とOBBの距離測定
                            // Particleなどの表示に合わせてワールド空間からローカル空間に変更(全体のScaleは見てないので拡大してしまった際は修正がだるい)
                            Ray mray1 = MouseInfo.ScreenRay;
                            // The ray is taken into model local space: its position by the inverse
                            // world matrix, and its direction by the same matrix with translation
                            // removed. This lets the boxes stay in model space.
                            mray1.Position = Vector3.Transform(mray1.Position, o.InvertWorldMatrix);
                            Matrix invertMatrix1 = o.InvertWorldMatrix;
                            invertMatrix1.Translation = Vector3.Zero;
                            mray1.Direction = Vector3.Transform(mray1.Direction, invertMatrix1);
                            float? distance1 = o.afterBoundingObbList[obbIndex].Intersects(mray1);
                            // 距離の近さでモデルを見ても見えない隠れた骨を選択できないようにする
                            if(distance1.HasValue)
                            {
                                // A bone is picked only if it is nearer than anything found so
                                // far, including bones of other tags and objects, so a bone hidden
                                // behind a nearer one is not selected.
                                if((float)distance1 < nearestDist)
                                {
                                    nearestDist = (float)distance1;
                                    selectToolType = ScaleToolActionType.CHANGE_BONE;
                                    // A hit on the box of child bone obbIndex selects that child's
                                    // parent, because each segment is treated as belonging to its
                                    // parent bone.
                                    UnderMouseBone = Contents.baseBoneData.SkeletonHierarchy[obbIndex];
                                    MouseUnderTag = tag;
                                    MouseUnderObj = o;
                                }
                            }
                        }

                    }
                }
            }
            if(selectToolType == ScaleToolActionType.NONE)
            {
                // When nothing here was hit, the press is offered to other objects' tags, and
                // every selection is cleared if none takes it.
                if(!PropertyWindow_Pose.ChangeOtherObjectTag(PropertyWindowType.SCALE, false, true))
                {
                    TCObject.AllClearSelectObject(true, true);
                }
            }
            else
            {
                // On any hit, the tag's current lists are copied into the snapshots. ActionScale's
                // helpers build every value from these copies for the rest of the drag.
                ScaleTagData data = AllData.GetData(MouseUnderTag.DataKey) as ScaleTagData;
                data.scaleData.CopyTo(TempScale, 0);
                data.startOffsetData.CopyTo(TempStratOffset, 0);
                data.endOffsetData.CopyTo(TempEndOffset, 0);
            }
        }

        /// <summary>
        /// Returns the nearest triangle hit distance along ray for the mesh's first part, or -1
        /// when the bounding sphere or every triangle misses. The ray must already be in the
        /// gizmo's local space.
        /// </summary>
        private static float HitMeshTest(ModelMesh mesh, Ray ray)
        {
            float resultDist = -1.0f;

            // The mesh bounding sphere is a quick early-out before any triangle tests.
            if(mesh.BoundingSphere.Intersects(ray) != null)
            {
                // 今回は二項情報しか使わない予定
                ModelMeshPart mp = mesh.MeshParts[0];
                Vector3 v1 = Vector3.Zero;
                Vector3 v2 = Vector3.Zero;
                Vector3 v3 = Vector3.Zero;
                int index1, index2, index3;
                // Four bytes is the size of one float. The position is read as the first vertex
                // element: X, Y and Z floats at byte offsets 0, 4 and 8 of each vertex.
                int offset = 4;

                // The part is a triangle list, so each triangle is three consecutive indices
                // starting at StartIndex.
                int indexCount = mp.PrimitiveCount * 3;
                for(int p = 0; p < indexCount; p += 3)
                {
                    index1 = ScaleToolModelIB[p + mp.StartIndex];
                    index2 = ScaleToolModelIB[p + mp.StartIndex + 1];
                    index3 = ScaleToolModelIB[p + mp.StartIndex + 2];

                    // A vertex's bytes begin at (index + VertexOffset) * stride. For example, with
                    // stride 32, index 10 and VertexOffset 0, X is read at byte 320, Y at 324 and
                    // Z at 328.
                    int modo = mp.VertexBuffer.VertexDeclaration.VertexStride;
                    // 指定した頂点の位置情報を取り出す
                    v1.X = BitConverter.ToSingle(ScaleToolModelVB, (index1 + mp.VertexOffset) * modo);
                    v1.Y = BitConverter.ToSingle(ScaleToolModelVB, (index1 + mp.VertexOffset) * modo + offset);
                    v1.Z = BitConverter.ToSingle(ScaleToolModelVB, (index1 + mp.VertexOffset) * modo + offset + offset);
                    v2.X = BitConverter.ToSingle(ScaleToolModelVB, (index2 + mp.VertexOffset) * modo);
                    v2.Y = BitConverter.ToSingle(ScaleToolModelVB, (index2 + mp.VertexOffset) * modo + offset);
                    v2.Z = BitConverter.ToSingle(ScaleToolModelVB, (index2 + mp.VertexOffset) * modo + offset + offset);
                    v3.X = BitConverter.ToSingle(ScaleToolModelVB, (index3 + mp.VertexOffset) * modo);
                    v3.Y = BitConverter.ToSingle(ScaleToolModelVB, (index3 + mp.VertexOffset) * modo + offset);
                    v3.Z = BitConverter.ToSingle(ScaleToolModelVB, (index3 + mp.VertexOffset) * modo + offset + offset);

                    // 結果の格納先
                    float? intersection;
                    intersection = Collision.TomasMollerHit(ray, v1, v2, v3, true);
                    if(intersection != null)
                    {
                        // The first hit is always kept, and after that only nearer ones replace
                        // it.
                        if(resultDist == -1.0f || (float)intersection < resultDist) resultDist = (float)intersection;
                    }
                }
            }
            return resultDist;
        }

        // マウスの機能処理(移動量などそれぞれに合わせる)
        public static void ActionScale()
        {
            if(PropertyWindowAdmin.SelectedToolType != TOOLTYPE.SCALE) return;
            // Called on every drag frame after FirstHitTest. It needs a hovered bone on a selected
            // scale tag of a model, or it does nothing.
            if(MouseUnderTag == null || MouseUnderObj == null || UnderMouseBone < 0 || !MouseUnderTag.IsSelected || MouseUnderObj.type != PropertyWindowType.MODEL)
            {
                return;
            }

            Matrix modelWorld = MouseUnderObj.worldMatrix;
            modelWorld.Translation = Vector3.Zero;
            // The same orientation the gizmo uses, so the drag axes match the drawn handles.
            Quaternion pose = Quaternion.CreateFromRotationMatrix(modelWorld) * MouseUnderObj.AfterReverseTransform[UnderMouseBone].Rotation;
            float mouseDist = 0.0f;

            // SliderMouseMoveAxis decides how mouse motion becomes a drag amount. Mode 1 uses
            // vertical motion (up is positive), mode 2 horizontal, mode 3 the sum of both, and
            // mode 0 projects onto the grabbed axis. The screen-based modes give 0.1 per pixel
            // moved since the press.
            switch(Interface.Properties.Settings.Default.SliderMouseMoveAxis)
            {
                case 1: mouseDist = -(MouseInfo.BeforeState.Y - TempMousePos.Y) * 0.1f; break;
                case 2: mouseDist = (MouseInfo.BeforeState.X - TempMousePos.X) * 0.1f; break;
                case 0:  // Mouse
                    switch(selectToolType)
                    {
                        case ScaleToolActionType.SCALE_X:
                        case ScaleToolActionType.START_OFFSET_X:
                            {
                                Ray mray = MouseInfo.ScreenRay;
                                // The current mouse ray is intersected with the drag plane, and
                                // the frame is ignored when the ray runs parallel to it. The dot
                                // product with the bone's X axis gives the signed world distance
                                // moved along that axis.
                                float? intersection = mray.Intersects(ClickPlane);
                                if(intersection == null) return;
                                Vector3 pos = mray.Position + (mray.Direction * (float)intersection);
                                Vector3 dist = Vector3.Transform(Vector3.Right, pose);
                                mouseDist = Vector3.Dot(dist, pos - ClickPos);
                                break;
                            }
                        case ScaleToolActionType.SCALE_Y:
                        case ScaleToolActionType.START_OFFSET_Y:
                            {
                                Ray mray = MouseInfo.ScreenRay;
                                float? intersection = mray.Intersects(ClickPlane);
                                if(intersection == null) return;
                                Vector3 pos = mray.Position + (mray.Direction * (float)intersection);
                                Vector3 dist = Vector3.Transform(Vector3.Up, pose);
                                mouseDist = Vector3.Dot(dist, pos - ClickPos);
                                break;
                            }
                        case ScaleToolActionType.SCALE_Z:
                        case ScaleToolActionType.START_OFFSET_Z:
                        case ScaleToolActionType.END_OFFSET_Z:
                            {
                                Ray mray = MouseInfo.ScreenRay;
                                float? intersection = mray.Intersects(ClickPlane);
                                if(intersection == null) return;
                                Vector3 pos = mray.Position + (mray.Direction * (float)intersection);
                                Vector3 dist = Vector3.Transform(Vector3.Forward, pose);
                                mouseDist = Vector3.Dot(dist, pos - ClickPos);
                                break;
                            }
                        case ScaleToolActionType.SCALE_XYZ:
                        case ScaleToolActionType.SCALE_ALL:
                            // Uniform scaling has no single axis, so in mode 0 it falls back to
                            // combined screen movement.
                            mouseDist = (MouseInfo.BeforeState.X - TempMousePos.X) * 0.1f;                  //左右振った際の距離
                            mouseDist += -(MouseInfo.BeforeState.Y - TempMousePos.Y) * 0.1f;                  //上下振った際の距離
                            break;
                    }
                    break;
                case 3: // 両方
                    mouseDist = (MouseInfo.BeforeState.X - TempMousePos.X) * 0.1f;                  //左右振った際の距離
                    mouseDist += -(MouseInfo.BeforeState.Y - TempMousePos.Y) * 0.1f;                  //上下振った際の距離
                    break;
            }

            // With no movement nothing is written, and ToolActionFlg is left unchanged.
            if(mouseDist == 0.0f) return;

            // Worked example: a 20-pixel move to the right in mode 2 gives 2.0, which becomes 0.05
            // here. Scale handles then apply a factor of 1.05 to the drag-start scale, and offset
            // handles add 0.25 (0.05 times 5) to the drag-start offset.
            mouseDist *= 0.025f;
            ScaleTagData tagData = AllData.GetData(MouseUnderTag.DataKey) as ScaleTagData;
            // Set only once a change is actually applied during the drag.
            MouseInfo.ToolActionFlg = true;

            switch(selectToolType)
            {
                case ScaleToolActionType.SCALE_X:
                case ScaleToolActionType.SCALE_Y:
                case ScaleToolActionType.SCALE_Z:
                case ScaleToolActionType.SCALE_XYZ:
                    SetScaleHelper(tagData, UnderMouseBone, 1 + mouseDist);
                    if(Interface.MainWindow.window.CheckBox_ScaleMirror.IsChecked)
                    {
                        // Mirror.GetPair is read as a negative value when the bone has no partner;
                        // otherwise the partner bone receives the same scale factor.
                        int mirrorBone = Mirror.GetPair(UnderMouseBone);
                        if(mirrorBone >= 0)
                        {
                            SetScaleHelper(tagData, mirrorBone, 1 + mouseDist);
                        }
                    }
                    break;
                case ScaleToolActionType.SCALE_ALL:
                    // Every bone is scaled and every offset is multiplied by the same factor, so
                    // the whole figure grows or shrinks in proportion.
                    for(int b = 0; b < Contents.baseBoneData.BoneCount; b++)
                    {
                        SetScaleHelper(tagData, b, 1 + mouseDist);
                    }
                    MulOffsetHelper(tagData, 1 + mouseDist);
                    break;
                case ScaleToolActionType.START_OFFSET_X:
                case ScaleToolActionType.START_OFFSET_Y:
                case ScaleToolActionType.START_OFFSET_Z:
                case ScaleToolActionType.END_OFFSET_Z:
                    AddOffsetHelper(tagData, UnderMouseBone, mouseDist * 5.0f, false);
                    if(Interface.MainWindow.window.CheckBox_ScaleMirror.IsChecked)
                    {
                        int mirrorBone = Mirror.GetPair(UnderMouseBone);
                        if(mirrorBone >= 0)
                        {
                            // The mirrored call flips only the X direction of the offset; Y and Z
                            // move the same way on both sides.
                            AddOffsetHelper(tagData, mirrorBone, mouseDist * 5.0f, true);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// With Shift held, each component is rounded to one decimal (1.234 becomes 1.2 and 0.87
        /// becomes 0.9), so edits snap to steps of 0.1. Without Shift the vector is returned
        /// unchanged.
        /// </summary>
        private static Vector3 CheckShiftVector3(Vector3 v)
        {
            if(Interface.KeyboardInfo.shift)
            {
                return (new Vector3(
                    (float)Math.Round(v.X, 1),
                    (float)Math.Round(v.Y, 1),
                    (float)Math.Round(v.Z, 1)
                    ));
            }
            return (v);
        }

        /// <summary>
        /// Writes one bone's scale as its drag-start scale multiplied by range, on the axes chosen
        /// by selectToolType. A range of 0 leaves the data untouched.
        /// </summary>
        private static void SetScaleHelper(ScaleTagData tagData, int bone, float range)
        {
            if(range == 0.0f) return;
            Vector3 newScale = TempScale[bone];

            switch(selectToolType)
            {
                case ScaleToolActionType.SCALE_X:
                    newScale.X *= range;
                    // Holding Ctrl makes the X and Y handles change both thickness axes together.
                    if(Interface.KeyboardInfo.ctrl) newScale.Y *= range;
                    break;
                case ScaleToolActionType.SCALE_Y:
                    newScale.Y *= range;
                    if(Interface.KeyboardInfo.ctrl) newScale.X *= range;
                    break;
                case ScaleToolActionType.SCALE_Z:
                    newScale.Z *= range;
                    break;
                case ScaleToolActionType.SCALE_XYZ:
                case ScaleToolActionType.SCALE_ALL:
                    newScale.X *= range;
                    newScale.Y *= range;
                    newScale.Z *= range;
                    break;
            }
            // Each axis is clamped to 0.001 before Shift rounding. For example, a range of -0.2 on
            // a scale of 1.0 gives -0.2, which is stored as 0.001.
            newScale.X = Math.Max(0.001f, newScale.X);
            newScale.Y = Math.Max(0.001f, newScale.Y);
            newScale.Z = Math.Max(0.001f, newScale.Z);
            newScale = CheckShiftVector3(newScale);

            // The Ready call names the tag list that the following SpeedSettingList calls write
            // into by bone index. It has to come first, and it is repeated before each list switch
            // below.
            AllData.SpeedSettingListReady(tagData, "_scaleData");
            AllData.SpeedSettingList(bone, newScale);

            switch(selectToolType)
            {
                // A length change also shifts both offsets' Z by twice the change in the factor,
                // measured from the drag-start values. For example, a range of 1.05 adds 0.1 to
                // the start and end offset Z.
                case ScaleToolActionType.SCALE_Z:
                    {
                        Vector3 offset = Vector3.Zero;
                        AllData.SpeedSettingListReady(tagData, "_endOffsetData");
                        offset = TempEndOffset[bone];
                        offset.Z += (range - 1) * 2;
                        offset = CheckShiftVector3(offset);
                        AllData.SpeedSettingList(bone, offset);
                        AllData.SpeedSettingListReady(tagData, "_startOffsetData");
                        offset = TempStratOffset[bone];
                        offset.Z += (range - 1) * 2;
                        offset = CheckShiftVector3(offset);
                        AllData.SpeedSettingList(bone, offset);
                        break;
                    }
            }
        }

        /// <summary>
        /// Adds range to one axis of a bone's drag-start start or end offset. The first switch
        /// picks the list and its snapshot, and the second applies the change. mirrorFlg flips only
        /// the X direction.
        /// </summary>
        private static void AddOffsetHelper(ScaleTagData tagData, int bone, float range, bool mirrorFlg)
        {
            if(range == 0.0f) return;
            Vector3 newOffset = Vector3.Zero;

            switch(selectToolType)
            {
                case ScaleToolActionType.START_OFFSET_X:
                case ScaleToolActionType.START_OFFSET_Y:
                case ScaleToolActionType.START_OFFSET_Z:
                    AllData.SpeedSettingListReady(tagData, "_startOffsetData");
                    newOffset = TempStratOffset[bone];
                    break;
                case ScaleToolActionType.END_OFFSET_Z:
                    AllData.SpeedSettingListReady(tagData, "_endOffsetData");
                    newOffset = TempEndOffset[bone];
                    break;
            }

            switch(selectToolType)
            {
                case ScaleToolActionType.START_OFFSET_X: if(mirrorFlg) { newOffset.X -= range; } else { newOffset.X += range; } break;
                case ScaleToolActionType.START_OFFSET_Y: newOffset.Y += range; break;
                case ScaleToolActionType.START_OFFSET_Z:
                case ScaleToolActionType.END_OFFSET_Z:
                    newOffset.Z += range;
                    break;
            }
            newOffset = CheckShiftVector3(newOffset);
            AllData.SpeedSettingList(bone, newOffset);
        }

        /// <summary>
        /// Multiplies every bone's drag-start start and end offsets by range; SCALE_ALL uses it
        /// alongside the per-bone scaling. The end list is written first and the start list second,
        /// each after its own Ready call.
        /// </summary>
        private static void MulOffsetHelper(ScaleTagData tagData, float range)
        {
            if(range == 0.0f) return;
            Vector3 newOffset = Vector3.Zero;
            AllData.SpeedSettingListReady(tagData, "_endOffsetData");
            for(int b = 0; b < Contents.baseBoneData.BoneCount; b++)
            {
                newOffset = TempEndOffset[b] * range;
                newOffset = CheckShiftVector3(newOffset);
                AllData.SpeedSettingList(b, newOffset);
            }
            AllData.SpeedSettingListReady(tagData, "_startOffsetData");
            for(int b = 0; b < Contents.baseBoneData.BoneCount; b++)
            {
                newOffset = TempStratOffset[b] * range;
                newOffset = CheckShiftVector3(newOffset);
                AllData.SpeedSettingList(b, newOffset);
            }
        }

        // TagやModel追加時にscaleFlgによって初期化
        public static void InitializeTag(UC_Tag tag, int flg, bool selectBoneFlg)
        {
            // Each default table has 27 entries and is copied into an array sized by the bone
            // count, so CopyTo needs at least 27 bones.
            Vector3[] defaultScale = new Vector3[Contents.baseBoneData.BoneCount];
            new Vector3[]{
                new Vector3(0.8866789f,0.8866789f,0.8866789f),
                new Vector3(0.9533269f,0.8119495f,0.885967f),
                new Vector3(0.8678311f,0.8739638f,0.9078798f),
                new Vector3(0.767884f,0.8376068f,0.9430435f),
                new Vector3(0.831396f,0.7868852f,0.9360539f),
                new Vector3(0.8866789f,0.8866789f,0.8866789f),
                new Vector3(0.8866789f,0.8866789f,0.9156105f),
                new Vector3(0.9601261f,0.9869941f,1.042676f),
                new Vector3(0.8866789f,0.8866789f,0.8866789f),
                new Vector3(0.8777571f,0.8764287f,0.8866789f),
                new Vector3(0.8866789f,0.8866789f,0.9453647f),
                new Vector3(0.8866789f,0.8866789f,0.9408638f),
                new Vector3(0.8866789f,0.8866789f,0.8866789f),
                new Vector3(0.8866789f,0.8866789f,0.8866789f),
                new Vector3(0.8777571f,0.8764287f,0.8866789f),
                new Vector3(0.8866789f,0.8866789f,0.9453647f),
                new Vector3(0.8866789f,0.8866789f,0.9408638f),
                new Vector3(0.8866789f,0.8866789f,0.8866789f),
                new Vector3(0.8866789f,0.8866789f,0.8866789f),
                new Vector3(0.9735105f,0.9176862f,1.025896f),
                new Vector3(0.954419f,0.8997333f,1.039569f),
                new Vector3(0.8652956f,0.8652956f,0.8652956f),
                new Vector3(0.8866789f,0.8866789f,0.8866789f),
                new Vector3(0.9735105f,0.9176862f,1.025896f),
                new Vector3(0.954419f,0.8997333f,1.039569f),
                new Vector3(0.8652956f,0.8652956f,0.8652956f),
                new Vector3(0.8866789f,0.8866789f,0.8866789f)
            }.CopyTo(defaultScale, 0);
            Vector3[] defaultStartOffset = new Vector3[Contents.baseBoneData.BoneCount];
            new Vector3[]{
                new Vector3(0f,0f,0f),
                new Vector3(0f,-0.01895259f,0f),
                new Vector3(0f,0f,0.04313955f),
                new Vector3(0f,0f,0.1204806f),
                new Vector3(0f,0f,0.100905f),
                new Vector3(0f,0f,0f),
                new Vector3(0f,0f,0.0639374f),
                new Vector3(0f,-0.4257176f,-0.2649552f),
                new Vector3(0f,0f,0f),
                new Vector3(0f,0f,0f),
                new Vector3(0f,0f,0.1244869f),
                new Vector3(0f,0f,0.114584f),
                new Vector3(0f,0f,0f),
                new Vector3(0f,0f,0f),
                new Vector3(0f,0f,0f),
                new Vector3(0f,0f,0.1244869f),
                new Vector3(0f,0f,0.114584f),
                new Vector3(0f,0f,0f),
                new Vector3(0f,0f,0f),
                new Vector3(-0.1034548f,0.2027775f,0.3462759f),
                new Vector3(0f,0f,0.3497112f),
                new Vector3(0f,0f,0f),
                new Vector3(0f,0f,0f),
                new Vector3(0.1034548f,0.2027775f,0.3462759f),
                new Vector3(0f,0f,0.3497112f),
                new Vector3(0f,0f,0f),
                new Vector3(0f,0f,0f)
            }.CopyTo(defaultStartOffset, 0);
            Vector3[] defaultEndOffset = new Vector3[Contents.baseBoneData.BoneCount];
            new Vector3[]{
                new Vector3(0f,0f,0f),
                new Vector3(0f,0f,0f),
                new Vector3(0f,0f,0.04313955f),
                new Vector3(0f,0f,0.1204806f),
                new Vector3(0f,0f,0.100905f),
                new Vector3(0f,0f,0f),
                new Vector3(0f,0f,0.0639374f),
                new Vector3(0f,0f,0.08309592f),
                new Vector3(0f,0f,0f),
                new Vector3(0f,0f,0f),
                new Vector3(0f,0f,0.1244869f),
                new Vector3(0f,0f,0.114584f),
                new Vector3(0f,0f,0f),
                new Vector3(0f,0f,0f),
                new Vector3(0f,0f,0f),
                new Vector3(0f,0f,0.1244869f),
                new Vector3(0f,0f,0.114584f),
                new Vector3(0f,0f,0f),
                new Vector3(0f,0f,0f),
                new Vector3(0f,0f,0.3462759f),
                new Vector3(0f,0f,0.3497112f),
                new Vector3(0f,0f,0f),
                new Vector3(0f,0f,0f),
                new Vector3(0f,0f,0.3462759f),
                new Vector3(0f,0f,0.3497112f),
                new Vector3(0f,0f,0f),
                new Vector3(0f,0f,0f)
            }.CopyTo(defaultEndOffset, 0);

            ScaleTagData data = AllData.GetData(tag.DataKey) as ScaleTagData;
            // flg selects what is reset. 0 resets the whole scale plus both offsets, 1 resets only
            // length (Z), 2 resets only thickness (X and Y), and 3 resets only the offsets. Any
            // other value changes nothing.
            if(flg == 0)
            {
                AllData.SpeedSettingListReady(data, "_scaleData");
                for(int i = 0; i < data.scaleData.Count; i++)
                {
                    // When selectBoneFlg is set, only the hovered bone is reset, along with its
                    // mirror pair if the mirror box is checked.
                    if(!selectBoneFlg || CheckSelectBoneApply(i))
                    {
                        AllData.SpeedSettingList(i, defaultScale[i]);
                    }
                }
            }
            if(flg == 1)
            {
                AllData.SpeedSettingListReady(data, "_scaleData");
                for(int i = 0; i < data.scaleData.Count; i++)
                {
                    if(!selectBoneFlg || CheckSelectBoneApply(i))
                    {
                        Vector3 v = data.scaleData[i];
                        v.Z = defaultScale[i].Z;
                        AllData.SpeedSettingList(i, v);
                    }
                }
            }
            if(flg == 2)
            {
                AllData.SpeedSettingListReady(data, "_scaleData");
                for(int i = 0; i < data.scaleData.Count; i++)
                {
                    if(!selectBoneFlg || CheckSelectBoneApply(i))
                    {
                        Vector3 v = data.scaleData[i];
                        v.X = defaultScale[i].X;
                        v.Y = defaultScale[i].Y;
                        AllData.SpeedSettingList(i, v);
                    }
                }
            }
            if(flg == 0 || flg == 3)
            {
                AllData.SpeedSettingListReady(data, "_startOffsetData");
                // The offset loops also use the scale list's count as the bone count, so the three
                // lists are expected to have the same length.
                for(int i = 0; i < data.scaleData.Count; i++)
                {
                    if(!selectBoneFlg || CheckSelectBoneApply(i))
                    {
                        AllData.SpeedSettingList(i, defaultStartOffset[i]);
                    }
                }
                AllData.SpeedSettingListReady(data, "_endOffsetData");
                for(int i = 0; i < data.scaleData.Count; i++)
                {
                    if(!selectBoneFlg || CheckSelectBoneApply(i))
                    {
                        AllData.SpeedSettingList(i, defaultEndOffset[i]);
                    }
                }
            }
        }

        // 初期化
        public static void Reset(int flg)
        {
            // With the select-bone box checked, only the hovered object's hovered tag is
            // considered. Otherwise every selected tag of every object is.
            bool selectBoneFlg = Interface.MainWindow.window.CheckBox_ScaleTool_SelectBoneApply.IsChecked;
            foreach(UC_ObjectListNode o in TCObject.ObjListPanel.Children)
            {
                if(selectBoneFlg)
                {
                    if(MouseUnderObj != o)
                    {
                        continue;
                    }
                }

                foreach(UC_Tag tag in o.TagPanel.Children)
                {
                    if(selectBoneFlg)
                    {
                        if(MouseUnderTag != tag)
                        {
                            continue;
                        }
                    }
                    if(tag.IsSelected)
                    {
                        Data d = AllData.GetData(tag.DataKey);
                        // Only tags whose stored data type is SCALE are reset.
                        if((int)d.BaseDataType == (int)PropertyWindowType.SCALE)
                        {
                            InitializeTag(tag, flg, selectBoneFlg);
                        }
                    }
                }
            }
            // Property windows are refreshed once, after all tags are written.
            PropertyWindowAdmin.SelectPropertyWindowAllChanged();
        }

        // KeyBoardで身長を調整する機能
        public static void SetHeight(float setHeight)
        {
            // All height changes fall within a single undo step.
            UndoAdmin.StartUndo(UndoNodeType.Normal);

            foreach(UC_ObjectListNode o in TCObject.ObjListPanel.Children)
            {
                foreach(UC_Tag tag in o.TagPanel.Children)
                {
                    if(tag.type == PropertyWindowType.SCALE && tag.IsSelected)
                    {
                        ScaleTagData d = AllData.GetData(tag.DataKey) as ScaleTagData;

                        // Sizes are recalculated first, so the ratio is based on the model's
                        // current scale.
                        o.modelSize.Recalculation(o);
                        float modelHeight = o.modelSize.allHeight * UserUnitRange;
                        // Example: a current height of 150 and a target of 165 give a ratio of
                        // 1.1, and every scale and both offsets are multiplied by 1.1. A zero or
                        // NaN ratio, for instance a target of 0 or 0/0, stops the method at this
                        // point.
                        float calc = setHeight / modelHeight;
                        if(calc == 0 || Single.IsNaN(calc)) return;

                        // Scales are clamped to 0.001 per axis, while offsets below are multiplied
                        // without any clamp. The values come from the live lists, not from the
                        // drag snapshots.
                        AllData.SpeedSettingListReady(d, "_scaleData");
                        for(int i = 0; i < Contents.baseBoneData.BoneCount; i++)
                        {
                            Vector3 calcScale = d.scaleData[i] * calc;
                            calcScale.X = Math.Max(0.001f, calcScale.X);
                            calcScale.Y = Math.Max(0.001f, calcScale.Y);
                            calcScale.Z = Math.Max(0.001f, calcScale.Z);
                            AllData.SpeedSettingList(i, calcScale);
                        }
                        AllData.SpeedSettingListReady(d, "_endOffsetData");
                        for(int i = 0; i < Contents.baseBoneData.BoneCount; i++)
                        {
                            Vector3 calcOffset = d.endOffsetData[i] * calc;
                            AllData.SpeedSettingList(i, calcOffset);
                        }
                        AllData.SpeedSettingListReady(d, "_startOffsetData");
                        for(int i = 0; i < Contents.baseBoneData.BoneCount; i++)
                        {
                            Vector3 calcOffset = d.startOffsetData[i] * calc;
                            AllData.SpeedSettingList(i, calcOffset);
                        }
                    }
                }
            }
            UndoAdmin.EndUndo();
            PropertyWindowAdmin.SelectPropertyWindowAllChanged();
        }

        /// <summary>
        /// Builds text of three blocks of assignments (setScale, setStartOffset and setEndOffset),
        /// one line per bone, each ending in CRLF, in the same Vector3 form as InitializeTag's
        /// tables, and places it on the clipboard.
        /// </summary>
        public static void ResetData_to_Clipboard()
        {
            ScaleTagData d = null;
            foreach(UC_ObjectListNode o in TCObject.ObjListPanel.Children)
            {
                if(o.type == PropertyWindowType.MODEL && o.IsSelected)
                {
                    foreach(UC_Tag tag in o.TagPanel.Children)
                    {
                        if(tag.type == PropertyWindowType.SCALE && tag.IsSelected)
                        {
                            d = AllData.GetData(tag.DataKey) as ScaleTagData;
                            // The break ends only the tag loop. The first selected scale tag of
                            // each selected model is taken, and a later model overwrites the
                            // choice, so the last such model wins. If nothing matches, nothing is
                            // copied.
                            break;
                        }
                    }
                }
            }
            if(d == null)
            {
                return;
            }
            string flushDate = "";
            for(int i = 0; i < d.scaleData.Count; i++)
            {
                flushDate += ("setScale[" + i + "] = new Vector3(" + d.scaleData[i].X.ToString() + "f," + d.scaleData[i].Y.ToString() + "f," + d.scaleData[i].Z.ToString() + "f);\r\n");
            }
            for(int i = 0; i < d.scaleData.Count; i++)
            {
                flushDate += ("setStartOffset[" + i + "] = new Vector3(" + d.startOffsetData[i].X.ToString() + "f," + d.startOffsetData[i].Y.ToString() + "f," + d.startOffsetData[i].Z.ToString() + "f);\r\n");
            }
            for(int i = 0; i < d.scaleData.Count; i++)
            {
                flushDate += ("setEndOffset[" + i + "] = new Vector3(" + d.endOffsetData[i].X.ToString() + "f," + d.endOffsetData[i].Y.ToString() + "f," + d.endOffsetData[i].Z.ToString() + "f);\r\n");
            }
            System.Windows.Clipboard.SetDataObject(flushDate);
        }

        /// <summary>
        /// Filter for select-bone resets. It accepts only the hovered bone, plus its mirror pair
        /// when the mirror box is checked.
        /// </summary>
        static private bool CheckSelectBoneApply(int bone)
        {
            bool flg = true;
            if(Interface.MainWindow.window.CheckBox_ScaleMirror.IsChecked)
            {
                if(bone != PropertyWindow_Scale.UnderMouseBone && bone != Mirror.GetPair(PropertyWindow_Scale.UnderMouseBone))
                {
                    return false;
                }
            }
            else
            {
                if(bone != PropertyWindow_Scale.UnderMouseBone)
                {
                    return false;
                }
            }
            return flg;
        }
    }
}
