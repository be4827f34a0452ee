/*
 * Exports the scene's drawn objects as a Wavefront .obj file, plus a companion .mtl file and PNG
 * textures, to a location the user picks. Write asks for the path and passes it to SaveAction.
 * SaveAction walks the object list and writes three kinds of geometry: skinned doll meshes built
 * by the Set*ModelVertex helpers, box outlines from box tags, and imported meshes. OBJ vertex
 * indices are 1-based and count across the whole file, so every writer shares the static offsets
 * on WavefrontIndexNode. It advances them only after it has emitted a mesh's faces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Text;
using System.Windows;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TCCore;

using Interface;

namespace DesignDoll
{
    /// <summary>
    /// Static exporter; its state lives in WavefrontIndexNode's static offsets, which SaveAction
    /// resets at the start of each export.
    /// </summary>
    class Wavefront
    {
        /// <summary>
        /// One exported vertex: a posed world-space position and an optional texture coordinate; vt
        /// is null for hand and foot vertices, so those get no "vt" line.
        /// </summary>
        private class WavefrontVertexNode
        {
            public Vector3 v;
            public Vector2? vt;
            public WavefrontVertexNode(Vector3 vertex, Vector2? uv)
            {
                this.v = vertex;
                this.vt = uv;
            }
        }
        /// <summary>
        /// One exported triangle whose indices are already converted to file-global OBJ numbers at
        /// construction time, using the offsets current at that moment.
        /// </summary>
        private class WavefrontIndexNode
        {
            /// <summary>
            /// Running 1-based number of the first vertex of the mesh being built; every writer
            /// adds its vertex count after emitting faces, so later meshes continue the file-wide
            /// numbering.
            /// </summary>
            public static int totalFaceOffset;
            /// <summary>
            /// Running 1-based number of the next "vt" entry; only SetUVModelVertex advances it,
            /// because only UV-model vertices carry texture coordinates.
            /// </summary>
            public static int totalUVOffset;

            public int idx0;
            public int idx1;
            public int idx2;

            public bool uvFlg;
            public int UVidx0;
            public int UVidx1;
            public int UVidx2;

            /// <summary>
            /// Local indices must be relative to the current mesh's first vertex; e.g. with
            /// totalFaceOffset 3001, local index 0 becomes 3001. When uvFlg is set the same local
            /// index plus totalUVOffset is used for the texture index.
            /// </summary>
            public WavefrontIndexNode(int idx0, int idx1, int idx2, bool uvFlg = false)
            {
                this.idx0 = idx0 + totalFaceOffset;
                this.idx1 = idx1 + totalFaceOffset;
                this.idx2 = idx2 + totalFaceOffset;
                this.uvFlg = uvFlg;
                if (uvFlg)
                {
                    this.UVidx0 = idx0 + totalUVOffset;
                    this.UVidx1 = idx1 + totalUVOffset;
                    this.UVidx2 = idx2 + totalUVOffset;
                }
            }
        }


        // 保存ダイアログ
        public static void Write()
        {
            // .OBJファイル保存ダイアログを表示
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            // Suggests the localized "untitled" name with the .obj extension as the default.
            saveFileDialog.FileName = Interface.Properties.Resources.string_untitled + ".obj";
            saveFileDialog.Filter = "Wavefront(*.obj)|*.obj";
            saveFileDialog.FilterIndex = 0;
            saveFileDialog.Title = Interface.Properties.Resources.string_saveFolder;
            // Opens in the directory last used for model export, which is updated below after a
            // successful save.
            saveFileDialog.InitialDirectory = DirectoryPathStorage.getPath(DirectoryPathStorage.type.model_export);

            // ShowDialog returns a nullable bool, and only an explicit true (user confirmed)
            // continues; cancel or close leaves everything untouched.
            bool? result = saveFileDialog.ShowDialog();
            if (result == true)
            {
                // 最後に選択したディレクトリ情報を保存
                DirectoryPathStorage.setPath(DirectoryPathStorage.type.model_export, saveFileDialog.FileName);
                // Splits the chosen path into a directory ending in a backslash and a bare name,
                // because SaveAction appends ".obj", ".mtl" and texture suffixes itself.
                SaveAction(System.IO.Path.GetDirectoryName(saveFileDialog.FileName) + "\\", System.IO.Path.GetFileNameWithoutExtension(saveFileDialog.FileName));
            }
        }

        /// <summary>
        /// Writes both files in one pass over the object list. The objectCounter names each "o"/"g"
        /// block, and TexCount keeps texture file and material names unique across all models.
        /// </summary>
        private static void SaveAction(String DirectoryName, String FileName)
        {
            // ASCII is enough when the name is all single-byte; otherwise Shift_JIS is used so the
            // "mtllib" and "map_Kd" lines can carry the file name.
            Encoding enc = Encoding.ASCII;

            if (!isOneByteChar(FileName))
            {
                enc = Encoding.GetEncoding("Shift_JIS");
            }
            // Both offsets start at 1 because OBJ indices are 1-based.
            WavefrontIndexNode.totalFaceOffset = 1;
            WavefrontIndexNode.totalUVOffset = 1;
            int TexCount = 0;


            // Both files are opened with append set to false, so an existing file of the same name
            // is overwritten; the .mtl writer is named sr.
            using (StreamWriter sw = new StreamWriter(DirectoryName + FileName + ".obj", false, enc))
            using (StreamWriter sr = new StreamWriter(DirectoryName + FileName + ".mtl", false, enc))
            {
                sw.WriteLine("# Created by Telvarix Software");
                // The embedded "\n" plus WriteLine leaves a blank line after the header.
                sr.WriteLine("# Created by Telvarix Software\n");

                // "Default" is the material used by any model without a sketch tag and by every
                // box and imported mesh.
                sr.WriteLine("newmtl Default");
                sr.WriteLine("Ka 0.50000 0.50000 0.50000");
                sr.WriteLine("Kd 0.50000 0.50000 0.50000");
                sr.WriteLine("Ks 0.00000 0.00000 0.00000");
                sr.WriteLine("Ns 5.00000");

                int objectCounter = 1;

                // Each object node can contribute a doll model, a box model and imported meshes;
                // the three regions below are tested independently in that order.
                foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
                {
                    #region - モデル -
                    // Only drawn doll models are exported.
                    if (o.type == PropertyWindowType.MODEL && o.ObjectDrawFlg)
                    {
                        List<WavefrontVertexNode> VertexList = new List<WavefrontVertexNode>();
                        List<WavefrontIndexNode> IndexList = new List<WavefrontIndexNode>();

                        // Order matters: the body is added first so its vertices come first in
                        // VertexList and its "vt" lines line up with totalUVOffset. Each helper
                        // bakes the current offset into its triangles and then advances it, so
                        // hands and feet number after the body.
                        SetUVModelVertex(o, VertexList, IndexList);
                        // Separate hand meshes are exported only when the default hands are
                        // hidden, and each side only if that side is marked visible.
                        if (o.HideDefaultHandFlg)
                        {
                            if (o.VisiblePartsFlg[(int)MyDll.DRAW_PARTS.RightHand])
                            {
                                SetHandModelVertex(o, false, VertexList, IndexList);
                            }
                            if (o.VisiblePartsFlg[(int)MyDll.DRAW_PARTS.LeftHand])
                            {
                                SetHandModelVertex(o, true, VertexList, IndexList);
                            }
                        }
                        if (o.HideDefaultFootFlg)
                        {
                            if (o.VisiblePartsFlg[(int)MyDll.DRAW_PARTS.RightFoot])
                            {
                                SetFootModelVertex(o, false, VertexList, IndexList);
                            }
                            if (o.VisiblePartsFlg[(int)MyDll.DRAW_PARTS.LeftFoot])
                            {
                                SetFootModelVertex(o, true, VertexList, IndexList);
                            }
                        }

                        string MaterialName = "Default";

                        #region - マテリアル -
                        // Each sketch tag produces its own texture file and material, but
                        // MaterialName ends up as the last one found, so only that material is
                        // referenced by this model's "usemtl".
                        if (o.TagCount[(int)PropertyWindowType.SKETCH] > 0)
                        {
                            foreach (UC_Tag t in o.TagPanel.Children)
                            {
                                if (t.type == PropertyWindowType.SKETCH)
                                {
                                    SketchTagData thisData = (SketchTagData)AllData.GetData( t.DataKey);
                                    // Texture names use the export name plus the global counter,
                                    // e.g. "pose_texture0.png", then "pose_texture1.png" for the
                                    // next sketch tag anywhere in the scene.
                                    string TexFileName = FileName + "_texture" + TexCount + ".png";
                                    thisData.ExportTexture(DirectoryName + TexFileName);

                                    MaterialName = "Material_texture" + TexCount;

                                    sr.WriteLine("\n");
                                    sr.WriteLine("newmtl " + MaterialName);
                                    sr.WriteLine("Ka 0.50000 0.50000 0.50000");
                                    sr.WriteLine("Kd 0.50000 0.50000 0.50000");
                                    sr.WriteLine("Ks 0.00000 0.00000 0.00000");
                                    sr.WriteLine("Ns 5.00000");
                                    // The .mtl references the texture by bare file name, which
                                    // resolves because the PNG is written next to the .mtl.
                                    sr.WriteLine("map_Kd " + TexFileName);

                                    TexCount++;
                                }
                            }
                        }
                        #endregion

                        sw.WriteLine("\n");
                        sw.WriteLine("o model" + objectCounter);

                        // Writes a comment line recording how many vertices this model has.
                        sw.WriteLine("\n# " + VertexList.Count + " vertices");

                        for (int i = 0; i < VertexList.Count; i++)
                        {
                            Vector3 vec = VertexList[i].v;
                            // InvariantCulture keeps a dot as the decimal separator regardless of
                            // the user's locale, as OBJ parsers expect.
                            sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}", vec.X, vec.Y, vec.Z));
                        }
                        // Texture coordinates are written only for vertices that have them, i.e.
                        // the body vertices, which come first, so the nth "vt" here matches the
                        // nth body vertex.
                        for (int k = 0; k < VertexList.Count; k++)
                        {
                            if (VertexList[k].vt != null)
                            {
                                Vector2 uv = (Vector2)VertexList[k].vt;
                                // V is flipped because OBJ's texture origin is at the bottom while
                                // these coordinates start at the top; e.g. 0.25 becomes 0.75.
                                sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "vt {0} {1}", uv.X, (1 - uv.Y)));
                            }
                        }

                        sw.WriteLine("mtllib " + FileName + ".mtl");
                        sw.WriteLine("usemtl " + MaterialName);

                        sw.WriteLine("g model" + objectCounter);
                        // By this point the helpers have already advanced totalFaceOffset, so the
                        // number printed is the start of the next mesh, not this one.
                        sw.WriteLine("\n# totalFace" + WavefrontIndexNode.totalFaceOffset);

                        for (int j = 0; j < IndexList.Count; j++)
                        {
                            if (IndexList[j].uvFlg)
                            {
                                // Uses the "v/vt" form so each corner references both its position
                                // and its texture coordinate.
                                sw.WriteLine("f {0}/{3} {1}/{4} {2}/{5}", IndexList[j].idx0, IndexList[j].idx1, IndexList[j].idx2, IndexList[j].UVidx0, IndexList[j].UVidx1, IndexList[j].UVidx2);
                            }
                            else
                            {
                                sw.WriteLine("f {0} {1} {2}", IndexList[j].idx0, IndexList[j].idx1, IndexList[j].idx2);
                            }
                        }

                        objectCounter++;
                    }
                    #endregion

                    #region - 解析モデル -
                    // Box models are exported only when drawn and when the main window's box
                    // checkbox is checked; the UI state is read directly.
                    if (o.type == PropertyWindowType.BOXMODEL && o.ObjectDrawFlg)
                    {
                        if (Interface.MainWindow.window.DrawBoxCheckBox.IsChecked == true)
                        {
                            sw.WriteLine("\n");
                            sw.WriteLine("o model" + objectCounter);
                            sw.WriteLine("\n# box vertices");

                            // Positions are written in two passes (vertices, then faces), and both
                            // passes must visit the same tags and slots in the same order so face
                            // numbers match the vertices written here.
                            Vector3 vec = Vector3.Zero;
                            foreach (UC_Tag t in o.TagPanel.Children)
                            {
                                if (t.type == PropertyWindowType.BOX)
                                {
                                    BoxTagData thisData = (BoxTagData)AllData.GetData( t.DataKey);

                                    // Each box tag has 50 fixed slots, and only slots flagged in
                                    // useData are exported, as 8 corners each.
                                    for (int k = 0; k < 50; k++)
                                    {
                                        if (thisData.useData[k])
                                        {
                                            // Each edge vector is lengthData projected onto the
                                            // slot's axis and scaled along it. The 8 corners below
                                            // are base plus every combination of these three
                                            // edges, in order: none, x, y, z, x+y, x+z, y+z,
                                            // x+y+z.
                                            Vector3 xVec = thisData.axisX[k] * Vector3.Dot(thisData.lengthData[k], thisData.axisX[k]);
                                            Vector3 yVec = thisData.axisY[k] * Vector3.Dot(thisData.lengthData[k], thisData.axisY[k]);
                                            Vector3 zVec = thisData.axisZ[k] * Vector3.Dot(thisData.lengthData[k], thisData.axisZ[k]);

                                            vec = thisData.basePositionData[k];
                                            vec = Vector3.Transform(vec, o.worldMatrix);
                                            sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}", vec.X, vec.Y, vec.Z));

                                            vec = thisData.basePositionData[k] + xVec;
                                            vec = Vector3.Transform(vec, o.worldMatrix);
                                            sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}", vec.X, vec.Y, vec.Z));

                                            vec = thisData.basePositionData[k] + yVec;
                                            vec = Vector3.Transform(vec, o.worldMatrix);
                                            sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}", vec.X, vec.Y, vec.Z));

                                            vec = thisData.basePositionData[k] + zVec;
                                            vec = Vector3.Transform(vec, o.worldMatrix);
                                            sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}", vec.X, vec.Y, vec.Z));

                                            vec = thisData.basePositionData[k] + xVec + yVec;
                                            vec = Vector3.Transform(vec, o.worldMatrix);
                                            sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}", vec.X, vec.Y, vec.Z));

                                            vec = thisData.basePositionData[k] + xVec + zVec;
                                            vec = Vector3.Transform(vec, o.worldMatrix);
                                            sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}", vec.X, vec.Y, vec.Z));

                                            vec = thisData.basePositionData[k] + yVec + zVec;
                                            vec = Vector3.Transform(vec, o.worldMatrix);
                                            sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}", vec.X, vec.Y, vec.Z));

                                            vec = thisData.basePositionData[k] + xVec + yVec + zVec;
                                            vec = Vector3.Transform(vec, o.worldMatrix);
                                            sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}", vec.X, vec.Y, vec.Z));
                                        }
                                    }
                                }
                            }
                            sw.WriteLine("mtllib " + FileName + ".mtl");
                            sw.WriteLine("usemtl Default");
                            sw.WriteLine("g model" + objectCounter);

                            sw.WriteLine("\n# box face");
                            foreach (UC_Tag t in o.TagPanel.Children)
                            {
                                if (t.type == PropertyWindowType.BOX)
                                {
                                    BoxTagData thisData = (BoxTagData)AllData.GetData(t.DataKey);

                                    for (int k = 0; k < 50; k++)
                                    {
                                        if (thisData.useData[k])
                                        {
                                            // p0..p7 are the file numbers of the 8 corners written
                                            // above for this slot, in the same order: p0 is the
                                            // base, p7 is base+x+y+z.
                                            int p0 = WavefrontIndexNode.totalFaceOffset ;
                                            int p1 = WavefrontIndexNode.totalFaceOffset + 1;
                                            int p2 = WavefrontIndexNode.totalFaceOffset + 2;
                                            int p3 = WavefrontIndexNode.totalFaceOffset + 3;
                                            int p4 = WavefrontIndexNode.totalFaceOffset + 4;
                                            int p5 = WavefrontIndexNode.totalFaceOffset + 5;
                                            int p6 = WavefrontIndexNode.totalFaceOffset + 6;
                                            int p7 = WavefrontIndexNode.totalFaceOffset + 7;

                                            // Two triangles per box side, twelve in all: the base
                                            // side (p0,p1,p2,p4), the +x side, the side without x,
                                            // the +y side, the +z side and the side without y.
                                            sw.WriteLine("f " + p0 + " " + p2 + " " + p1);
                                            sw.WriteLine("f " + p2 + " " + p4 + " " + p1);
                                            sw.WriteLine("f " + p1 + " " + p4 + " " + p5);
                                            sw.WriteLine("f " + p4 + " " + p7 + " " + p5);

                                            sw.WriteLine("f " + p3 + " " + p6 + " " + p0);
                                            sw.WriteLine("f " + p6 + " " + p2 + " " + p0);
                                            sw.WriteLine("f " + p2 + " " + p6 + " " + p4);
                                            sw.WriteLine("f " + p6 + " " + p7 + " " + p4);

                                            sw.WriteLine("f " + p5 + " " + p7 + " " + p3);
                                            sw.WriteLine("f " + p7 + " " + p6 + " " + p3);
                                            sw.WriteLine("f " + p3 + " " + p0 + " " + p5);
                                            sw.WriteLine("f " + p0 + " " + p1 + " " + p5);

                                            // Advances past this slot's 8 corners so the next used
                                            // slot, or the next mesh, numbers after them.
                                            WavefrontIndexNode.totalFaceOffset += 8;
                                        }
                                    }
                                }
                            }
                            objectCounter++;
                        }
                    }
                    #endregion

                    #region - インポートモデル -
                    // Imported meshes are checked for any drawn node regardless of its type, so a
                    // doll node carrying import tags exports both.
                    if (o.ObjectDrawFlg && o.TagCount[(int)PropertyWindowType.IMPORT] > 0)
                    {
                        foreach (UC_Tag t in o.TagPanel.Children)
                        {
                            if (t.type == PropertyWindowType.IMPORT)
                            {
                                ImportTagData thisData = (ImportTagData)AllData.GetData( t.DataKey);

                                // Tags whose position or polygon data is missing are skipped
                                // entirely, including their "o" block and counter increment.
                                if (thisData.positionList != null && thisData.polyList != null)
                                {
                                    sw.WriteLine("\n");
                                    sw.WriteLine("o model" + objectCounter);
                                    sw.WriteLine("\n# ImportTagModel vertices");

                                    foreach (Vector3 vec in thisData.positionList)
                                    {
                                        // Positions are placed in the world by the tag's DrawMat
                                        // rather than the node's world matrix.
                                        Vector3 v = Vector3.Transform(vec, thisData.DrawMat);
                                        sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}", v.X, v.Y, v.Z));
                                    }
                                    sw.WriteLine("mtllib " + FileName + ".mtl");
                                    sw.WriteLine("usemtl Default");
                                    sw.WriteLine("g model" + objectCounter);

                                    sw.WriteLine("\n# ImportTagModel face");
                                    foreach (int p in thisData.polyList.Keys)
                                    {
                                        // Converts a mesh-local index to a file number by adding
                                        // the running offset, e.g. 0 becomes 1 for the first mesh
                                        // in the file.
                                        Converter<int, string> js = value => (WavefrontIndexNode.totalFaceOffset + value).ToString();
                                        // Each key is the vertex count per polygon and its list
                                        // holds those polygons' indices back to back; the whole
                                        // list is converted at once.
                                        String[] sA = thisData.polyList[p].ConvertAll<string>(js).ToArray();

                                        // Steps through the list in chunks of p; e.g. key 4 with 8
                                        // indices writes two quad "f" lines from elements 0–3 and
                                        // 4–7.
                                        for (int k = 0; k < thisData.polyList[p].Count; k += p)
                                        {
                                            sw.WriteLine("f " + String.Join(" ", sA, k, p));
                                        }
                                    }
                                    // Advanced only after all this mesh's faces are written, since
                                    // the converter above reads the offset.
                                    WavefrontIndexNode.totalFaceOffset += thisData.positionList.Count;

                                    objectCounter++;
                                }
                            }
                        }
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Returns true when the Shift_JIS (code page 932) byte count equals the character count,
        /// meaning every character encodes as one byte; e.g. "pose" gives 4 bytes for 4 characters,
        /// but a name containing a double-byte character gives more bytes than characters.
        /// </summary>
        private static bool isOneByteChar(String str)
        {
            // エンコードにシフトJISを使用
            Encoding sjisEnc = Encoding.GetEncoding(932);
            byte[] sjisBytes = sjisEnc.GetBytes(str);

            // エンコード前後の文字数をチェック
            if (sjisBytes.Length == str.Length)
            {
                // 文字数が一緒なら半角のみ
                return true;
            }
            return false;
        }

        #region -　関数 -
        /// <summary>
        /// Poses the separate hand mesh for one side and appends its vertices and triangles. Vertex
        /// positions, blend indices and weights are read straight from the GPU vertex buffer bytes,
        /// and the offset is advanced by the vertex count at the end.
        /// </summary>
        private static void SetHandModelVertex(UC_ObjectListNode o, bool rightHandFlg, List<WavefrontVertexNode> VertexList, List<WavefrontIndexNode> IndexList)
        {
            // Only the first mesh part of the first mesh is exported.
            ModelMeshPart thisModelMeshPart = Contents.handModel.Meshes[0].MeshParts[0];
            int index_pos = 0;
            int index_idx = 0;
            int index_weight = 0;

            // 入っているデータの順番はバラバラなので、それが入っている場所を調べる
            foreach (VertexElement element in thisModelMeshPart.VertexBuffer.VertexDeclaration.GetVertexElements())
            {
                // Byte offsets within one vertex; a usage absent from the declaration leaves its
                // offset at 0.
                if (element.VertexElementUsage == VertexElementUsage.Position) index_pos = element.Offset;
                if (element.VertexElementUsage == VertexElementUsage.BlendIndices) index_idx = element.Offset;
                if (element.VertexElementUsage == VertexElementUsage.BlendWeight) index_weight = element.Offset;
            }
            // 頂点のバイトデータを取ってくる
            byte[] vertexResource = new byte[thisModelMeshPart.VertexBuffer.VertexDeclaration.VertexStride * thisModelMeshPart.NumVertices];
            thisModelMeshPart.VertexBuffer.GetData<byte>(vertexResource);
            int vertexIndex = 0;

            // Picks the bone matrices and world matrix of the requested side, left by default.
            Matrix[] thisMatrix = o.leftHandMat;
            Matrix thisWorld = o.leftHandWorld;
            if (rightHandFlg)
            {
                thisMatrix = o.rightHandMat;
                thisWorld = o.rightHandWorld;
            }

            for (int i = 0; i < thisModelMeshPart.NumVertices; i++)
            {
                // Byte start of vertex i; the position is then three consecutive floats from the
                // position offset.
                int start = i * thisModelMeshPart.VertexBuffer.VertexDeclaration.VertexStride;

                int pos_idx = index_pos + start;
                int idx_idx = index_idx + start;
                int weight_idx = index_weight + start;

                Vector3 position = Vector3.Zero;
                position.X = BitConverter.ToSingle(vertexResource, pos_idx + 0 * sizeof(float));
                position.Y = BitConverter.ToSingle(vertexResource, pos_idx + 1 * sizeof(float));
                position.Z = BitConverter.ToSingle(vertexResource, pos_idx + 2 * sizeof(float));

                // A default Matrix is all zeros, so the four adds below produce the weighted sum
                // of four bone matrices (linear blend skinning).
                Matrix poseMat = new Matrix();
                // Each blend index is a single byte selecting a bone matrix, and each weight is a
                // float at the matching slot of the weight element.
                poseMat += thisMatrix[vertexResource[idx_idx + 0]] * BitConverter.ToSingle(vertexResource, weight_idx + 0 * sizeof(float));
                poseMat += thisMatrix[vertexResource[idx_idx + 1]] * BitConverter.ToSingle(vertexResource, weight_idx + 1 * sizeof(float));
                poseMat += thisMatrix[vertexResource[idx_idx + 2]] * BitConverter.ToSingle(vertexResource, weight_idx + 2 * sizeof(float));
                poseMat += thisMatrix[vertexResource[idx_idx + 3]] * BitConverter.ToSingle(vertexResource, weight_idx + 3 * sizeof(float));

                position = Vector3.Transform(position, poseMat);

                // The posed position is then placed in the world; hand vertices carry no texture
                // coordinate.
                VertexList.Add(new WavefrontVertexNode(Vector3.Transform(position, thisWorld), null));
                vertexIndex++;
            }

            IndexBuffer indexBuffer = thisModelMeshPart.IndexBuffer;
            ushort[] indexResource = new ushort[indexBuffer.IndexCount];
            indexBuffer.GetData(indexResource);
            // Only the first PrimitiveCount*3 indices are used, read as 16-bit values and taken
            // three per triangle.
            int IndexCount = thisModelMeshPart.PrimitiveCount * 3;

            for (int i = 0; i < IndexCount; i += 3)
            {
                int p0 = indexResource[i];
                int p1 = indexResource[i + 1];
                int p2 = indexResource[i + 2];

                // 表と裏を調整
                if (!rightHandFlg)
                {
                    // The left side emits each triangle with its last two corners swapped; the
                    // right side keeps the buffer order.
                    IndexList.Add(new WavefrontIndexNode(p0, p2, p1));
                }
                else
                {
                    IndexList.Add(new WavefrontIndexNode(p0, p1, p2));
                }
            }
            // Advanced after the triangles were built, so they used this mesh's starting offset.
            WavefrontIndexNode.totalFaceOffset += vertexIndex;
        }

        /// <summary>
        /// Same steps as SetHandModelVertex, using the foot mesh and each side's foot matrices.
        /// </summary>
        private static void SetFootModelVertex(UC_ObjectListNode o, bool rightFootFlg, List<WavefrontVertexNode> VertexList, List<WavefrontIndexNode> IndexList)
        {
            ModelMeshPart thisModelMeshPart = Contents.footModel.Meshes[0].MeshParts[0];
            int index_pos = 0;
            int index_idx = 0;
            int index_weight = 0;

            // 入っているデータの順番はバラバラなので、それが入っている場所を調べる
            foreach (VertexElement element in thisModelMeshPart.VertexBuffer.VertexDeclaration.GetVertexElements())
            {
                if (element.VertexElementUsage == VertexElementUsage.Position) index_pos = element.Offset;
                if (element.VertexElementUsage == VertexElementUsage.BlendIndices) index_idx = element.Offset;
                if (element.VertexElementUsage == VertexElementUsage.BlendWeight) index_weight = element.Offset;
            }
            // 頂点のバイトデータを取ってくる
            byte[] vertexResource = new byte[thisModelMeshPart.VertexBuffer.VertexDeclaration.VertexStride * thisModelMeshPart.NumVertices];
            thisModelMeshPart.VertexBuffer.GetData<byte>(vertexResource);
            int vertexIndex = 0;

            // Left foot matrices by default, right when rightFootFlg is set.
            Matrix[] thisMatrix = o.leftFootMat;
            Matrix thisWorld = o.leftFootWorld;
            if (rightFootFlg)
            {
                thisMatrix = o.rightFootMat;
                thisWorld = o.rightFootWorld;
            }

            for (int i = 0; i < thisModelMeshPart.NumVertices; i++)
            {
                int start = i * thisModelMeshPart.VertexBuffer.VertexDeclaration.VertexStride;

                int pos_idx = index_pos + start;
                int idx_idx = index_idx + start;
                int weight_idx = index_weight + start;

                Vector3 position = Vector3.Zero;
                position.X = BitConverter.ToSingle(vertexResource, pos_idx + 0 * sizeof(float));
                position.Y = BitConverter.ToSingle(vertexResource, pos_idx + 1 * sizeof(float));
                position.Z = BitConverter.ToSingle(vertexResource, pos_idx + 2 * sizeof(float));

                // Zero matrix accumulating the four weighted bone matrices.
                Matrix poseMat = new Matrix();
                poseMat += thisMatrix[vertexResource[idx_idx + 0]] * BitConverter.ToSingle(vertexResource, weight_idx + 0 * sizeof(float));
                poseMat += thisMatrix[vertexResource[idx_idx + 1]] * BitConverter.ToSingle(vertexResource, weight_idx + 1 * sizeof(float));
                poseMat += thisMatrix[vertexResource[idx_idx + 2]] * BitConverter.ToSingle(vertexResource, weight_idx + 2 * sizeof(float));
                poseMat += thisMatrix[vertexResource[idx_idx + 3]] * BitConverter.ToSingle(vertexResource, weight_idx + 3 * sizeof(float));

                position = Vector3.Transform(position, poseMat);

                VertexList.Add(new WavefrontVertexNode(Vector3.Transform(position, thisWorld), null));
                vertexIndex++;
            }

            IndexBuffer indexBuffer = thisModelMeshPart.IndexBuffer;
            ushort[] indexResource = new ushort[indexBuffer.IndexCount];
            indexBuffer.GetData(indexResource);
            // Triangles are taken three indices at a time up to PrimitiveCount*3.
            int IndexCount = thisModelMeshPart.PrimitiveCount * 3;

            for (int i = 0; i < IndexCount; i += 3)
            {
                int p0 = indexResource[i];
                int p1 = indexResource[i + 1];
                int p2 = indexResource[i + 2];

                // 表と裏を調整
                if (!rightFootFlg)
                {
                    // Left foot triangles swap their last two corners; right foot triangles keep
                    // buffer order.
                    IndexList.Add(new WavefrontIndexNode(p0, p2, p1));
                }
                else
                {
                    IndexList.Add(new WavefrontIndexNode(p0, p1, p2));
                }
            }
            // Moves the shared offset past the foot's vertices for the next mesh.
            WavefrontIndexNode.totalFaceOffset += vertexIndex;
        }

        /// <summary>
        /// Builds the textured body: it poses each vertex that stays visible, compacts the vertex
        /// numbering to skip removed ones, and emits triangles with texture indices. Both offsets
        /// are advanced by the number of kept vertices.
        /// </summary>
        private static void SetUVModelVertex(UC_ObjectListNode o, List<WavefrontVertexNode> VertexList, List<WavefrontIndexNode> IndexList)
        {
            // The flag is cleared and the UV vertex data rebuilt before it is read below, so the
            // export sees current data.
            if (o.RemakeUVFlg)
            {
                o.RemakeUVFlg = false;
                o.RemakeUVvertexData();
            }

            ModelMeshPart thisModelMeshPart = Contents.uvModel.Meshes[0].MeshParts[0];
            int vertexIndex = 0;

            #region VertexBufferのデータ量が増えすぎないよう調整

            // VertexBufferのデータ量が増え過ぎないように、消えるパーツが参照する頂点を省く
            // 消えないUVでも、参照している頂点を消しているパーツが裏側なら見えないので、それも範囲に入れておく
            int[] offset = new int[thisModelMeshPart.NumVertices];
            // offset[i] counts removed vertices up to i, so a kept vertex p maps to p - offset[p];
            // e.g. with vertex 1 of 0..3 removed, offset is [0,1,1,1] and 0,2,3 become 0,1,2.
            int offsetNum = 0;

            VertexC4D_uvModel[] data = o.UVvertexData;

            for (int i = 0; i < thisModelMeshPart.NumVertices; i++)
            {
                // Maps the vertex to an id that indexes the hand, foot and draw-part tables below.
                int id = ModelParts.data.ChangeUVTable[i];

                // A vertex is dropped when it belongs to a hidden default hand or foot, or its
                // part is not visible.
                if ((o.HideDefaultHandFlg && ModelParts.HandFlgList[id]) || (o.HideDefaultFootFlg && ModelParts.FootFlgList[id])
                    || !o.VisiblePartsFlg[(int)ModelParts.DrawPartsList[id]])
                {
                    offsetNum++;
                    offset[i] = offsetNum;
                }
                else
                {
                    offset[i] = offsetNum;

                    Vector3 position = data[i].Position;
                    Matrix poseMat = new Matrix();
                    // Same weighted blend of four bone matrices as the hand and foot helpers, with
                    // indices and weights taken from the per-node vertex data.
                    poseMat += o.boneMat[data[i].BlendIndices_0] * data[i].BlendWeight.X;
                    poseMat += o.boneMat[data[i].BlendIndices_1] * data[i].BlendWeight.Y;
                    poseMat += o.boneMat[data[i].BlendIndices_2] * data[i].BlendWeight.Z;
                    poseMat += o.boneMat[data[i].BlendIndices_3] * data[i].BlendWeight.W;

                    position = Vector3.Transform(position, poseMat);

                    // Kept vertices keep their texture coordinate, which becomes a "vt" line
                    // during writing.
                    VertexList.Add(new WavefrontVertexNode(Vector3.Transform(position, o.worldMatrix), data[i].TextureCoordinate));
                    vertexIndex++;
                }
            }
            #endregion

            IndexBuffer indexBuffer = thisModelMeshPart.IndexBuffer;
            ushort[] indexResource = new ushort[indexBuffer.IndexCount];
            indexBuffer.GetData(indexResource);
            // Triangles are read from the shared UV model's index buffer, three 16-bit indices
            // each.
            int IndexCount = thisModelMeshPart.PrimitiveCount * 3;

            for (int i = 0; i < IndexCount; i += 3)
            {
                int p0 = indexResource[i];
                int p1 = indexResource[i + 1];
                int p2 = indexResource[i + 2];

                // Part ids for the three corners, used to skip triangles that touch removed
                // vertices so no compacted index refers to a dropped one.
                int c0 = ModelParts.data.ChangeUVTable[p0];
                int c1 = ModelParts.data.ChangeUVTable[p1];
                int c2 = ModelParts.data.ChangeUVTable[p2];

                // 消された頂点を参照したポリゴンは作成しない
                if (!ObjectListNodeMath.HiddenTriangle(c0, c1, c2, o.HideDefaultHandFlg, o.HideDefaultFootFlg, o.VisiblePartsFlg,
                    ModelParts.HandFlgList, ModelParts.FootFlgList, ModelParts.DrawPartsList))
                {
                    // 表と裏を調整
                    IndexList.Add(new WavefrontIndexNode(p0 - offset[p0], p2 - offset[p2], p1 - offset[p1], true));
                }
            }
            // Both offsets advance by the kept count, since each kept vertex produced exactly one
            // position and one texture coordinate.
            WavefrontIndexNode.totalFaceOffset += vertexIndex;
            WavefrontIndexNode.totalUVOffset += vertexIndex;
        }
        #endregion
    }
}
