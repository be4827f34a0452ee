/*
 * Finds the nearest doll model or imported mesh under the mouse ray and stores that hit in shared
 * static fields. Init must run once first: it caches vertex layouts, a copy of the base model's
 * index list and the raw hand and foot vertex bytes. HitTestAll clears the result, visits visible
 * model nodes, skips those whose bounds lie beyond the current best hit, and moves the ray into
 * each mesh's local space. It then skins every triangle on the CPU with bone matrices and tests it
 * with the Möller–Trumbore method. Each closer hit replaces all result fields and builds a
 * camera-facing plane through the hit point, which MoveHitPlane may later shift once.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DesignDoll
{
    /// <summary>
    /// All state is static, so one set of results is shared by every caller, and each HitTestAll
    /// call overwrites the previous result.
    /// </summary>
    class Collision
    {
        /// <summary>
        /// 衝突したオブジェクト
        /// </summary>
        public static UC_ObjectListNode HitObj;

        /// <summary>
        /// 衝突した場所
        /// </summary>
        public static Vector3 HitPosition;

        /// <summary>
        /// 衝突までの距離
        /// </summary>
        public static float HitLength;

        /// <summary>
        /// 衝突したパーツ
        /// </summary>
        public static ModelParts.ClickParts HitParts;

        /// <summary>
        /// 衝突した時のマウス座標(Ray用)
        /// </summary>
        public static Vector2 HitMousePos;
        
        /// <summary>
        /// 衝突選択中の板情報
        /// </summary>
        public static Plane HitPlane;

        /// <summary>
        /// Base model data cached by Init; the offsets are byte positions of each vertex element
        /// inside one vertex, read from the vertex declaration.
        /// </summary>
        static ModelMeshPart baseModelMesh;
        /// <summary>
        /// CPU copy of the base model's index list, taken once in Init and used in place of the
        /// live index buffer.
        /// </summary>
        static public ushort[] baseModelIndices;
        static BoundingSphere baseModelSphere;
        static public int baseModel_PosOffset = 0;
        static public int baseModel_NorOffset = 0;
        static public int baseModel_BlendIndicesOffset = 0;
        static public int baseModel_BlendWeightOffset = 0;

        static ModelMeshPart handModelMesh;
        static BoundingSphere handModelSphere;
        static public int handModel_PosOffset = 0;
        static public int handModel_NorOffset = 0;
        static public int handModel_BlendIndicesOffset = 0;
        static public int handModel_BlendWeightOffset = 0;
        /// <summary>
        /// Raw hand vertex bytes (stride × vertex count), decoded in HitTest through
        /// handModel_PosOffset and the blend offsets.
        /// </summary>
        static public byte[] handVertexData;

        static ModelMeshPart footModelMesh;
        static BoundingSphere footModelSphere;
        static public int footModel_PosOffset = 0;
        static public int footModel_NorOffset = 0;
        static public int footModel_BlendIndicesOffset = 0;
        static public int footModel_BlendWeightOffset = 0;
        /// <summary>
        /// Raw foot vertex bytes, laid out and read the same way as handVertexData.
        /// </summary>
        static public byte[] footVertexData;

        /// <summary>
        /// Mesh currently under test, set by ChangeMesh; HitTestHelper reads its index buffer and
        /// HitTest reads its vertex stride together with these offsets.
        /// </summary>
        static ModelMeshPart meshPart;
        static int PosOffset;
        static int BlendIndicesOffset;
        static int BlendWeightOffset;
        enum SelectMeshType
        {
            baseModel,
            Hand,
            Foot,
        }

        /// <summary>
        /// Must run after Contents has loaded the three models and before any hit test, because the
        /// tests index into the arrays and offsets filled here.
        /// </summary>
        public static void Init()
        {
            baseModelMesh = Contents.baseModel.Meshes[0].MeshParts[0];
            // An element whose usage is not listed leaves its offset at 0.
            foreach (var v in baseModelMesh.VertexBuffer.VertexDeclaration.GetVertexElements())
            {
                if (v.VertexElementUsage == VertexElementUsage.Position)
                {
                    baseModel_PosOffset = v.Offset;
                }
                else if (v.VertexElementUsage == VertexElementUsage.Normal)
                {
                    baseModel_NorOffset = v.Offset;
                }
                else if (v.VertexElementUsage == VertexElementUsage.BlendIndices)
                {
                    baseModel_BlendIndicesOffset = v.Offset;
                }
                else if (v.VertexElementUsage == VertexElementUsage.BlendWeight)
                {
                    baseModel_BlendWeightOffset = v.Offset;
                }
            }
            // Copied while the buffer still holds the model's own indices.
            baseModelIndices = new ushort[baseModelMesh.IndexBuffer.IndexCount];
            baseModelMesh.IndexBuffer.GetData(baseModelIndices);
            baseModelSphere = Contents.baseModel.Meshes[0].BoundingSphere;
            // BoundingSphere is a struct, so doubling the radius changes only this cached copy,
            // not the model's sphere.
            baseModelSphere.Radius *= 2;

            handModelMesh = Contents.handModel.Meshes[0].MeshParts[0];
            foreach (var v in handModelMesh.VertexBuffer.VertexDeclaration.GetVertexElements())
            {
                if (v.VertexElementUsage == VertexElementUsage.Position)
                {
                    handModel_PosOffset = v.Offset;
                }
                else if (v.VertexElementUsage == VertexElementUsage.Normal)
                {
                    handModel_NorOffset = v.Offset;
                }
                else if (v.VertexElementUsage == VertexElementUsage.BlendIndices)
                {
                    handModel_BlendIndicesOffset = v.Offset;
                }
                else if (v.VertexElementUsage == VertexElementUsage.BlendWeight)
                {
                    handModel_BlendWeightOffset = v.Offset;
                }
            }
            // Buffer size is stride × vertex count, e.g. a 60-byte stride with 1000 vertices gives
            // 60000 bytes.
            handVertexData = new byte[handModelMesh.VertexBuffer.VertexDeclaration.VertexStride * handModelMesh.NumVertices];

            handModelMesh.VertexBuffer.GetData(handVertexData);

            handModelSphere = Contents.handModel.Meshes[0].BoundingSphere;
            handModelSphere.Radius *= 2;

            footModelMesh = Contents.footModel.Meshes[0].MeshParts[0];
            foreach (var v in footModelMesh.VertexBuffer.VertexDeclaration.GetVertexElements())
            {
                if (v.VertexElementUsage == VertexElementUsage.Position)
                {
                    footModel_PosOffset = v.Offset;
                }
                else if (v.VertexElementUsage == VertexElementUsage.Normal)
                {
                    footModel_NorOffset = v.Offset;
                }
                else if (v.VertexElementUsage == VertexElementUsage.BlendIndices)
                {
                    footModel_BlendIndicesOffset = v.Offset;
                }
                else if (v.VertexElementUsage == VertexElementUsage.BlendWeight)
                {
                    footModel_BlendWeightOffset = v.Offset;
                }
            }
            footVertexData = new byte[footModelMesh.VertexBuffer.VertexDeclaration.VertexStride * footModelMesh.NumVertices];

            footModelMesh.VertexBuffer.GetData(footVertexData);

            footModelSphere = Contents.footModel.Meshes[0].BoundingSphere;
            footModelSphere.Radius *= 2;

            #region バニラのみ生成できるボタンは押せないようにする
            // Through reflection, reads MainWindow's static MainFunc collection and puts a new
            // predicate in slot 5.
            dynamic ms = typeof(Interface.MainWindow).GetField("MainFunc").GetValue(null);
            ms[5] = new Func<bool>(() =>
            {
                // The predicate reads XNAObject.ResourceData again each time it runs, so it
                // reflects the current contents rather than those at Init.
                dynamic d = typeof(XNAObject).GetField("ResourceData").GetValue(null);
                return d[7] == 77 && d[0] >= 2 && d[0] <= 281;
            });
            #endregion
        }

        /// <summary>
        /// Copies one mesh's cached part and offsets into the shared current fields; HitTest_Model
        /// calls this before each HitTestHelper call on a model mesh.
        /// </summary>
        static void ChangeMesh(SelectMeshType type)
        {
            switch (type)
            {
                // An unknown value falls through to the base model.
                default:
                case SelectMeshType.baseModel:
                    meshPart = baseModelMesh;
                    PosOffset = baseModel_PosOffset;
                    BlendIndicesOffset = baseModel_BlendIndicesOffset;
                    BlendWeightOffset = baseModel_BlendWeightOffset;
                    break;
                case SelectMeshType.Hand:
                    meshPart = handModelMesh;
                    PosOffset = handModel_PosOffset;
                    BlendIndicesOffset = handModel_BlendIndicesOffset;
                    BlendWeightOffset = handModel_BlendWeightOffset;
                    break;
                case SelectMeshType.Foot:
                    meshPart = footModelMesh;
                    PosOffset = footModel_PosOffset;
                    BlendIndicesOffset = footModel_BlendIndicesOffset;
                    BlendWeightOffset = footModel_BlendWeightOffset;
                    break;
            }
        }

        /// <summary>
        /// 全て判定
        /// </summary>
        public static void HitTestAll(Ray ray)
        {
            // HitLength starts at Single.MaxValue so the first accepted triangle always wins and
            // later ones must be closer.
            HitObj = null;
            HitPosition = Vector3.Zero;
            HitLength = Single.MaxValue;
            HitParts = ModelParts.ClickParts.None;
            HitMousePos = Vector2.Zero;

            foreach (UC_ObjectListNode v in TCObject.ObjListPanel.Children)
            {
                // Only visible nodes of type MODEL are tested; semi-transparent ones only when the
                // AlphaObjectClickFlg setting allows it.
                if (v.type != PropertyWindowType.MODEL) continue;
                if (!v.ObjectDrawFlg) continue;
                if (Interface.Properties.Settings.Default.AlphaObjectClickFlg || !v.AlphaDrawFlg)
                {
                    HitTest_Model(v, ray);
                    HitTest_Import(v, ray);
                }
            }
        }

        /// <summary>
        /// 一つのオブジェクト
        /// </summary>
        private static void HitTest_Model(UC_ObjectListNode o, Ray ray)
        {
            //アウトラインの上に来ている場合
            if (!o.IsSelected)
            {
                // The bounding volume is built lazily on the first unselected test and then
                // reused, since the flag stays set.
                if (!o.makeMeshBoundingFlg)
                {
                    o.makeMeshBoundingObb();
                    o.makeMeshBoundingFlg = true;
                }
                var hoge = o.meshBounding.Intersects(ray);
                // Early out: if the bounds are missed or are farther than the best hit so far,
                // none of this object's triangles can win. Selected objects skip this cull and are
                // always tested per triangle.
                if (!hoge.HasValue || (float)hoge.Value > Collision.HitLength) return;
            }

            // A tag count above zero means the node carries replacement hand or foot meshes, and
            // the flag is passed down for the base model's triangle filter.
            bool hand = o.TagCount[(int)TCType.ChangeHandList] > 0;
            bool foot = o.TagCount[(int)TCType.ChangeFootList] > 0;

            //baseModel
            ChangeMesh(SelectMeshType.baseModel);
            // The base model uses the node's own struct vertex array and bone matrices; the parts
            // argument None means each triangle's part is looked up per vertex.
            HitTestHelper(o, ray, hand, foot, null,
                      o.GetVertexData_read(), o.boneMat, o.worldMatrix, baseModelSphere, ModelParts.ClickParts.None);
            //手
            if (hand)
            {
                ChangeMesh(SelectMeshType.Hand);
                // Each replacement hand is tested only when its part is visible, with its own bone
                // matrices and world matrix and a fixed click part.
                if (o.VisiblePartsFlg[(int)ModelParts.DrawParts.L_Hand])
                {
                    HitTestHelper(o, ray, false, false, handVertexData, null,
                        o.leftHandMat, o.leftHandWorld, handModelSphere, ModelParts.ClickParts.L_Hand);
                }
                if (o.VisiblePartsFlg[(int)ModelParts.DrawParts.R_Hand])
                {
                    HitTestHelper(o, ray, false, false, handVertexData, null,
                        o.rightHandMat, o.rightHandWorld, handModelSphere, ModelParts.ClickParts.R_Hand);
                }
            }
            //足
            if (foot)
            {
                ChangeMesh(SelectMeshType.Foot);
                // Feet follow the same pattern as the hands, using the foot mesh and byte data.
                if (o.VisiblePartsFlg[(int)ModelParts.DrawParts.L_Foot])
                {
                    HitTestHelper(o, ray, false, false, footVertexData, null,
                        o.leftFootMat, o.leftFootWorld, footModelSphere, ModelParts.ClickParts.L_Foot);
                }
                if (o.VisiblePartsFlg[(int)ModelParts.DrawParts.R_Foot])
                {
                    HitTestHelper(o, ray, false, false, footVertexData, null,
                        o.rightFootMat, o.rightFootWorld, footModelSphere, ModelParts.ClickParts.R_Foot);
                }
            }
        }

        private static void HitTest_Import(UC_ObjectListNode o, Ray ray)
        {
            // Nodes without import tags are skipped.
            if (o.TagCount[(int)TCType.MakeImportObjList] <= 0) return;

            foreach (var p in o.TagPanel.Children)
            {
                var v = p as UC_Tag;
                if (v.type != PropertyWindowType.IMPORT) continue;

                var d = v.DataKey.GetData() as ImportTagData;
                // Tags without a smoothed vertex buffer, or with collision turned off, are not
                // hit-testable.
                if (d.tempSmoothVB == null) continue;
                if (!d.CollisionFlg) continue;

                var bb = new BoundingBox(d.MinLen, d.MaxLen);
                var r = ray;
                // The ray is moved into the import's local space so it can be tested against the
                // axis-aligned box MinLen..MaxLen.
                var mat = Matrix.Invert(d.DrawMat);
                r.Position = Vector3.Transform(r.Position, mat);
                // Translation is cleared before transforming the direction, so the direction is
                // only rotated and scaled, not shifted.
                mat.Translation = Vector3.Zero;
                r.Direction = Vector3.Transform(r.Direction, mat);

                var hoge = bb.Intersects(r);
                // Box farther than the current best hit: no triangle inside it can be closer.
                if (!hoge.HasValue || (float)hoge.Value > Collision.HitLength) continue;

                //いけそうならちゃんとした当たり判定
                ModelParts.ClickParts parts = ModelParts.ClickParts.None;
                // Maps the followed bone number to a click part. 5, 7, 8, 13, 18 and 22 keep None;
                // 0, values above 25 and negative values fall to default and give Face.
                switch (d.FollowBone)
                {
                    default:                                 parts = ModelParts.ClickParts.Face; break;
                    case 1:                                 parts = ModelParts.ClickParts.Waist; break;
                    case 2:                                 parts = ModelParts.ClickParts.Under_Stomach; break;
                    case 3:                                 parts = ModelParts.ClickParts.Top_Stomach; break;
                    case 4:                                 parts = ModelParts.ClickParts.Chest; break;

                    case 5: case 7: case 8:   break;
                    case 6:  parts = ModelParts.ClickParts.Neck;           break;
                    case 9:  parts = ModelParts.ClickParts.L_Shoulder;     break; // 左肩から下手全体
                    case 10: parts = ModelParts.ClickParts.L_UpperArm;     break; // 左肩
                    case 11: parts = ModelParts.ClickParts.L_LowerArm;     break; // 左肘
                    case 12: parts = ModelParts.ClickParts.L_Hand;         break; // 左手首
                    case 13:                               break; // 左指0
                    case 14: parts = ModelParts.ClickParts.R_Shoulder;     break; // 右肩
                    case 15: parts = ModelParts.ClickParts.R_UpperArm;     break; // 右腕
                    case 16: parts = ModelParts.ClickParts.R_LowerArm;     break; // 右肘
                    case 17: parts = ModelParts.ClickParts.R_Hand;         break; // 右手首
                    case 18:                               break; // 右指0

                    case 19: parts = ModelParts.ClickParts.L_UpperLeg;         break;  // 左足付け根
                    case 20: parts = ModelParts.ClickParts.L_LowerLeg;         break;  // 左膝
                    case 21: parts = ModelParts.ClickParts.L_Foot;             break;  // 左足首
                    case 22:                               break; // 左足指
                    case 23: parts = ModelParts.ClickParts.R_UpperLeg;         break;  // 右足付け根
                    case 24: parts = ModelParts.ClickParts.R_LowerLeg;         break;  // 右膝
                    case 25: parts = ModelParts.ClickParts.R_Foot;             break;  // 右足首
                }
                // The ray passed here is already in local space, and DrawMat brings the hit point
                // back to world space.
                HitTestHelper(o, r, d, d.DrawMat, parts);
            }
        }

        private static void HitTestHelper(UC_ObjectListNode o, Ray ray, bool HideDefaultHandFlg, bool HideDefaultFootFlg, byte[] vertexData1, VertexC4D_baseModel[] vertexData2, 
            Matrix[] boneMat, Matrix world, BoundingSphere sphere, ModelParts.ClickParts setParts)
        {
            // An affine transform keeps the ray parameter: origin + t·dir mapped by the inverse
            // world equals local origin + t·local dir. So t found in local space is still the
            // world-space distance parameter and compares directly with HitLength from other
            // meshes.
            var mat = Matrix.Invert(world);
            ray.Position = Vector3.Transform(ray.Position, mat);
            mat.Translation = Vector3.Zero;
            ray.Direction = Vector3.Transform(ray.Direction, mat);

            //baseModelのインデックスバッファは描画でモデルごとのものに書き換わるので、元の写しを使う
            var indexBuffer = meshPart.IndexBuffer;
            // The base model reuses the cached copy; hand and foot indices are read from the index
            // buffer into a new array on every call.
            ushort[] indiceBuffer = meshPart == baseModelMesh ? baseModelIndices : new ushort[indexBuffer.IndexCount];
            if (meshPart != baseModelMesh) indexBuffer.GetData(indiceBuffer);
            // The index list is walked as a triangle list, three indices per primitive.
            var max = meshPart.PrimitiveCount * 3;
            for (int i = 0; i < max; i += 3)
            {
                int index0 = indiceBuffer[i];
                int index1 = indiceBuffer[i + 1];
                int index2 = indiceBuffer[i + 2];

                // Triangles that HiddenTriangle rejects are skipped. The per-part visibility flags
                // are passed only for the base model and only when the node is not temporarily
                // showing all parts; otherwise null is passed.
                if (ObjectListNodeMath.HiddenTriangle(index0, index1, index2, HideDefaultHandFlg, HideDefaultFootFlg,
                    setParts == ModelParts.ClickParts.None && !o.TempVisiblePartsAllTrueFlg ? o.VisiblePartsFlg : null,
                    ModelParts.HandFlgList, ModelParts.FootFlgList, ModelParts.DrawPartsList)) continue;

                if (setParts == ModelParts.ClickParts.None)
                {
                    // Indices are passed as 0, 2, 1, swapping the winding; since back faces are
                    // not tested, this order decides which side of a triangle can be clicked. The
                    // part comes from the first vertex's entry in ClickPartsList.
                    HitTest(new int[] { index0, index2, index1 }, ray, o, vertexData1, vertexData2, 
                            boneMat, world, ModelParts.ClickPartsList[index0]);
                }
                else
                {
                    HitTest(new int[] { index0, index2, index1 }, ray, o, vertexData1, vertexData2, 
                            boneMat, world, setParts);
                }
            }
        }

        /// <summary>
        /// 一つの板
        /// </summary>
        public static void HitTest(int[] index, Ray ray, UC_ObjectListNode o, byte[] vertexData1, VertexC4D_baseModel[] vertexData2,
                                   Matrix[] boneMat, Matrix world, ModelParts.ClickParts hitParts)
        {
            // The three vertices are skinned on the CPU into the mesh's local space with the same
            // bone matrices used for drawing, so the test follows the current pose.
            Vector3[] position = new Vector3[3];

            //頂点位置を調べる
            if (vertexData2 == null)
            {
                // Byte path for hand and foot meshes: it reads through the shared current stride
                // and offsets, so ChangeMesh must match vertexData1.
                for (int i = 0; i < 3; i++)
                {
                    // ---- コピー元アドレスを算出
                    int vertStart = index[i] * meshPart.VertexBuffer.VertexDeclaration.VertexStride;    // 頂点の先頭。
                    int posStart = PosOffset + vertStart;           // 座標の始点
                    int indStart = BlendIndicesOffset + vertStart;  // ブレンドインデックスの始点
                    int weStart = BlendWeightOffset + vertStart;    // ブレンドウェイトの始点

                    // ---- コピー先アドレスのポインタに座標情報をコピー
                    position[i].X = BitConverter.ToSingle(vertexData1, posStart);
                    position[i].Y = BitConverter.ToSingle(vertexData1, posStart + (sizeof(float) * 1));
                    position[i].Z = BitConverter.ToSingle(vertexData1, posStart + (sizeof(float) * 2));

                    // ---- コピー元のポインタからボーン情報をコピー
                    Matrix blendValue = new Matrix();
                    // Four one-byte bone indices and four float weights form a weighted sum of
                    // bone matrices. new Matrix() is all zeros, not identity, so weights 0.75 and
                    // 0.25 give 0.75·M_a + 0.25·M_b, and all-zero weights collapse the vertex to
                    // the origin.
                    blendValue += boneMat[vertexData1[indStart + (sizeof(byte) * 0)]] * BitConverter.ToSingle(vertexData1, weStart + (sizeof(float) * 0));
                    blendValue += boneMat[vertexData1[indStart + (sizeof(byte) * 1)]] * BitConverter.ToSingle(vertexData1, weStart + (sizeof(float) * 1));
                    blendValue += boneMat[vertexData1[indStart + (sizeof(byte) * 2)]] * BitConverter.ToSingle(vertexData1, weStart + (sizeof(float) * 2));
                    blendValue += boneMat[vertexData1[indStart + (sizeof(byte) * 3)]] * BitConverter.ToSingle(vertexData1, weStart + (sizeof(float) * 3));

                    //位置座標変換
                    position[i] = Vector3.Transform(position[i], blendValue);
                }
            }
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    // ---- コピー元のポインタからボーン情報をコピー
                    Matrix blendValue = new Matrix();
                    // Struct path for the base model: the same four-bone blend, with the weights
                    // taken from BlendWeight X, Y, Z and W.
                    blendValue += boneMat[vertexData2[index[i]].BlendIndices_0] * vertexData2[index[i]].BlendWeight.X;
                    blendValue += boneMat[vertexData2[index[i]].BlendIndices_1] * vertexData2[index[i]].BlendWeight.Y;
                    blendValue += boneMat[vertexData2[index[i]].BlendIndices_2] * vertexData2[index[i]].BlendWeight.Z;
                    blendValue += boneMat[vertexData2[index[i]].BlendIndices_3] * vertexData2[index[i]].BlendWeight.W;

                    //位置座標変換
                    position[i] = Vector3.Transform(vertexData2[index[i]].Position, blendValue);
                }
            }

            //ポリゴンの判定
            var t = Collision.TomasMollerHit(ray, position[0], position[1], position[2], false);
            // A hit counts only when it is closer than the best so far and beyond the View_near
            // setting, which also rejects hits behind the ray origin that the intersection method
            // does not filter.
            if (t.HasValue)
            {
                float hitLength = (float)t.Value;
                if (hitLength < HitLength && 
                    hitLength > Interface.Properties.Settings.Default.View_near)
                {
                    //あたり判定情報取得
                    HitMousePos = new Vector2(MouseInfo.BeforeState.X, MouseInfo.BeforeState.Y);
                    HitObj = o;
                    HitLength = hitLength;
                    HitParts = hitParts;
                    // The hit point is found in local space and then moved back to world space
                    // with the same world matrix.
                    HitPosition = ray.Position + (ray.Direction * (HitLength));
                    HitPosition = Vector3.Transform(HitPosition, world);

                    //板の作成
                    var normal = Vector3.Normalize(Camera.cameraPos - Camera.eye);
                    var d = -Vector3.Dot(normal, HitPosition);
                    HitPlane = new Plane(normal, d);
                    // Clearing the flag lets MoveHitPlane shift this new plane once.
                    MoveHitPlaneFlg = false;
                }
            }
        }

        /// <summary>
        /// 一つの板
        /// </summary>
        private static void HitTestHelper(UC_ObjectListNode o, Ray ray, ImportTagData tagData,
                                                            Matrix world, ModelParts.ClickParts hitParts)
        {
            // Non-indexed data: every three consecutive vertices form a triangle, used as they are
            // without skinning.
            var vl = tagData.tempSmoothVertexList;
            for (int i = 0; i < vl.Count; i += 3)
            {
                //ポリゴンの判定
                var t = Collision.TomasMollerHit(ray, vl[i + 0].Position, vl[i + 2].Position, vl[i + 1].Position, false);
                if (t.HasValue)
                {
                    float hitLength = (float)t.Value;
                    if (hitLength < HitLength &&
                        hitLength > Interface.Properties.Settings.Default.View_near)
                    {
                        //あたり判定情報取得
                        HitMousePos = new Vector2(MouseInfo.BeforeState.X, MouseInfo.BeforeState.Y);
                        HitObj = o;
                        HitLength = hitLength;
                        HitParts = hitParts;
                        HitPosition = ray.Position + (ray.Direction * (HitLength));
                        HitPosition = Vector3.Transform(HitPosition, world);

                        //板の作成
                        var normal = Vector3.Normalize(Camera.cameraPos - Camera.eye);
                        var d = -Vector3.Dot(normal, HitPosition);
                        HitPlane = new Plane(normal, d);
                        MoveHitPlaneFlg = false;
                    }
                }
            }
        }

        /// <summary>
        /// モラー トロンボア（三角形への直線の交差ライン）
        /// </summary>
        public static Nullable<float> TomasMollerHit(Ray ray, Vector3 v0, Vector3 v1, Vector3 v2, bool backCheckFlg = true)
        {
            // e1 and e2 are triangle edges from v0; d is the determinant, and u and v are
            // barycentric coordinates scaled by d, so a point inside needs 0 ≤ u, 0 ≤ v and u + v
            // ≤ d.
            Vector3 d2, e1, e2, e3; float d, u, v;
            e1 = v1 - v0; //ベクトルe1
            e2 = v2 - v0; //ベクトルe2
            d2 = Vector3.Cross (ray.Direction, e2);
            d = Vector3.Dot (e1, d2);
            // Example: ray from (0,0,−1) along (0,0,1), v0=(0,0,0), v1=(0,1,0), v2=(1,0,0). Then
            // d2=(0,1,0), d=1, d1=(0,0,−1), u=0, e3=(1,0,0), v=0, and the method returns t=1, the
            // hit at v0. With v1 and v2 swapped, d=−1 and the triangle is treated as a back face.
            if (d > 0.00000001) { //表から（ベクトルde１がベクトルe1の後方より表側に向いている時）
                Vector3 d1; //ベクトルd1
                d1 = ray.Position - v0;
                u = Vector3.Dot(d1, d2);
                if (u < 0.0f || u > d) {
                    return null;
                }
                e3 = Vector3.Cross (d1, e1); //ベクトルe3
                v = Vector3.Dot (ray.Direction, e3);
                if (v < 0.0f || u + v > d) {
                    return null;
                }
            }
            else if (d < -0.00000001) { //裏から（ベクトルde１がベクトルe１の向こうの裏側にある時）
                // With backCheckFlg false, as every caller here passes, triangles seen from behind
                // are never hit.
                if (!backCheckFlg)
                {
                    return null;
                }
                Vector3 d1; //ベクトルd1
                d1 = ray.Position - v0;
                u = Vector3.Dot(d1, d2);
                // For negative d the bounds flip: u and v must lie between d and 0.
                if (u > 0.0f || u < d) {
                    return null;
                }
                e3 = Vector3.Cross (d1, e1); //ベクトルe3
                v = Vector3.Dot (ray.Direction, e3);
                if (v > 0.0f || u + v < d) {
                    return null;
                }
            }
            else
            { // dが0。光線とポリゴンが平行で勝負にならない時
                // |d| ≤ 1e-8 means the ray is parallel to the triangle's plane, or the triangle is
                // degenerate.
                return null;
            }
            // t = e2·e3 / d is the ray parameter of the hit; it can be negative, because no t ≥ 0
            // check is made here.
            return Vector3.Dot(e2, e3) / d;// 実際にベクトルsを加算させ実数値に変換します
        }

        //グリグリ動かすのはドラッグした時に１回だけやるようにし
        static bool MoveHitPlaneFlg;
        /// <summary>
        /// Moves the hit point 10 units toward the camera (flg true) or away (false) and shifts the
        /// plane to pass through it, keeping its normal. It acts only once until the next accepted
        /// hit clears MoveHitPlaneFlg.
        /// </summary>
        public static void MoveHitPlane(bool flg = true)
        {
            if (MoveHitPlaneFlg) return;
            if (HitObj == null) return;

            var pos = Camera.cameraPos - HitPosition;
            // No move when the hit is closer than 20 units to the camera. Example: at 100 units,
            // moving toward the camera leaves the point 90 units away.
            if(pos.Length() < 20.0f) return;
            if (flg)
            {
                HitPosition += Vector3.Normalize(pos) * 10.0f;
            }
            else
            {
                HitPosition += -Vector3.Normalize(pos) * 10.0f;
            }
            // Only D is recomputed, so the plane stays parallel to the old one but now passes
            // through the moved HitPosition.
            HitPlane.D = -Vector3.Dot(HitPlane.Normal, HitPosition);
            MoveHitPlaneFlg = true;
        }
    }
}
