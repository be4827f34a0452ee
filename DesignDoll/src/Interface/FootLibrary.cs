/*
 * Saves the bend ranges of the selected foot tag as a .fld library file with a rendered thumbnail,
 * and rebuilds the foot library panel from the files on disk. Save validates the selection, and
 * SaveHelper copies the half of the bend ranges that belongs to the active foot. SaveHelper then
 * calls MakeFootThumbnailData, which sets the static view and projection before forcing one draw
 * tick in FootIcon mode. It writes the node and calls OpenLibrary to reload the panel and select
 * the new icon. OpenLibrary orders the files using foot.srt, rewrites that file, and records undo
 * actions for opening the window. ChangeFootLibrary and ChangeFoot toggle the library window or
 * the active foot after making sure a foot tag is selected.
 */
using DesignDoll;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows;

namespace Interface
{
    class FootLibrary
    {
        /// <summary>
        /// Shared between methods: cleared at the start of MakeFootThumbnailData and read by
        /// SaveHelper after the render tick.
        /// </summary>
        public static byte[] thumbnailData = null;

        /// <summary>
        /// ライブラリの保存
        /// </summary>
        public static void Save()
        {
            // Saving needs a single tag, so selecting more than one shows an error and saves
            // nothing.
            if(DesignDoll.TCObject.SelectedTagCount >1)
            {
                MyMessageBox.Show(MainWindow.window,Properties.Resources.message_footLibraryError);
                return;
            }

            // 選択中のオブジェクトの選択中の脚タグの状態をライブラリファイル(拡張子fld)に保存する
            foreach (DesignDoll.UC_ObjectListNode o in TCObject.ObjListPanel.Children)
            {
                // Only the first selected foot tag found on a selected object is used, because the
                // method returns right after handling it.
                if(o.IsSelected)
                {
                    foreach (DesignDoll.UC_Tag t in o.TagPanel.Children)
                    {
                        if (t.IsSelected == true && t.type == PropertyWindowType.FOOT)
                        {
                            DesignDoll.FootTagData tagData = (FootTagData)DesignDoll.AllData.GetData(t.DataKey);

                            // The hidden and translucent checks run only after a selected foot tag
                            // is found; either condition aborts the save with a message.
                            if (o.ObjectDrawFlg == false)
                            {
                                MyMessageBox.Show(MainWindow.window, string.Format(Properties.Resources.message_commandFailed, Properties.Resources.string_hideObject));
                                return;
                            }

                            if (o.AlphaDrawFlg == true)
                            {
                                MyMessageBox.Show(MainWindow.window, string.Format(Properties.Resources.message_commandFailed, Properties.Resources.string_translucentObject));
                                return;
                            }

                            SaveHelper(o, tagData);
                            return;
                        }
                    }
                }
            }
        }

        private static void SaveHelper(UC_ObjectListNode o,FootTagData tagData)
        {
            string saveFileName = "foot_";

            // The name comes from local time to the second in the format yyyyMMdd_HHmmss.
            saveFileName += DateTime.Now.ToString("yyyyMMdd_HHmmss");
            saveFileName += ".fld";

            FootLibraryNode node = new FootLibraryNode(saveFileName);

            // スタート位置
            int footStartBendIndex = 0;

            // 右足の場合は後半の要素から始める
            if (MainWindow.window.ToolRightFootToggleButton.IsChecked == true)
            {
                // The right foot's ranges occupy the second half of bendRangeList. For example,
                // with a count of 8 the right foot copies entries 4 onward and the left foot
                // copies from 0.
                footStartBendIndex = FootTagData.FOOT_BEND_COUNT / 2;
            }

            for (int i = 0; i < node.BendRangeList.Length; i++)
            {
                // The loop relies on BendRangeList having no more entries than the half being
                // copied.
                node.BendRangeList[i] = tagData.bendRangeList[footStartBendIndex + i];
            }

            // サムネイル生成
            MakeFootThumbnailData(o);
            // Rendering must finish before this line, because the node keeps whatever
            // thumbnailData holds after MakeFootThumbnailData.
            node.thumbnail = thumbnailData;

            // Writes into the app-data foot library folder. OpenLibrary then rebuilds the panel
            // and selects the icon whose node fileName matches.
            MainWindow.UsingWriteStream(node, MainWindow.GetAppDataFilePath(MainWindow.GetAppDataFilePathType.footLibrary) + "\\" + saveFileName);
            OpenLibrary(node.fileName);


        }

        /// <summary>
        /// 脚衣装スタンプのアイコン生成
        /// サムネイル生成の流れはHandLibrary.csのShowWindow参照のこと
        /// </summary>
        public static void MakeFootThumbnailData(DesignDoll.UC_ObjectListNode o)
        {
            // View and projection are computed before the draw tick so that the tick renders the
            // foot framed from the current camera direction.
            MakeViewAndProjection(o);

            thumbnailData = null;
            // The timer is stopped and the draw mode switched only for one manual tick, then both
            // are restored at the end in reverse order.
            MainWindow.StopTimerFlg = true;
            MainWindow.DrawMode = MainWindow.DrawModeType.FootIcon;

            // 現在の設定をバックアップして脚用設定をロード
            // アプリの設定でなくエフェクトの設定をバックアップ
            // アプリの設定上書きがいやなので、エフェクトの設定を上書き
            EffectIconAdmin.Save("_temp", EffectAdmin.Settings);
            // The current effect settings are saved to "_temp", the foot thumbnail settings are
            // loaded for the tick, and "_temp" is reloaded afterward. This keeps the app's own
            // settings untouched.
            EffectIconAdmin.Load("_FootLibraryEffect", false);
            // Calling the timer handler directly renders one frame synchronously while DrawMode is
            // FootIcon.
            MainWindow.window.dispatcherTimer_Tick(null, null);
            EffectIconAdmin.Load("_temp", false);

            MainWindow.DrawMode = MainWindow.DrawModeType.Normal;
            MainWindow.StopTimerFlg = false;
        }

        /// <summary>
        /// ライブラリを読み込む
        /// </summary>
        public static void OpenLibrary(string selectFileName = "", bool undoFlg = true)
        {
            // 既に読み込んでいる可能性もあるのでクリアする
            MainWindow.window.FootLibraryWrapPanel.Children.Clear();

            string pathTop = MainWindow.GetAppDataFilePath(MainWindow.GetAppDataFilePathType.footLibrary);
            // foot.srt stores the display order of library entries as names without extension.
            string srtFilePath = pathTop + "\\foot.srt";
            string[] libFileArray = null;

            // Without a sort file, every .fld file under the folder, including subfolders, is
            // listed in the order the file system returns.
            if (!System.IO.File.Exists(srtFilePath))
            {
                // ファイルが見つからない場合再帰系で全部
                libFileArray = System.IO.Directory.GetFiles(pathTop, "*.fld", System.IO.SearchOption.AllDirectories);

                // フルパスに今回はいらない
                for (int i = 0; i < libFileArray.Length; i++)
                {
                    libFileArray[i] = System.IO.Path.GetFileNameWithoutExtension(libFileArray[i]);
                }
            }
            else
            {
                // ソートファイルが見つかれば読み込む
                if (!MainWindow.UsingReadStream(srtFilePath, ref libFileArray))
                {
                    // A failed read of the sort file stops here, leaving the panel empty because
                    // it was cleared above.
                    return;
                }
            }

            // ファイル探し
            string[] libraryPathArray = System.IO.Directory.GetFiles(pathTop, "*.fld", System.IO.SearchOption.AllDirectories);
            // Maps a name without extension to its full path. Entries from the sort file are added
            // first, in that file's order, and the remaining files follow. Dictionary.Add throws
            // on a repeated name, so the same file name in two subfolders, or twice in the sort
            // file, stops the load.
            Dictionary<string, string> lfNames = new Dictionary<string, string>();
            foreach (string lf in libFileArray)
            {
                foreach (string lp in libraryPathArray)
                {
                    string lfFileName = System.IO.Path.GetFileNameWithoutExtension(lp);

                    if (lfFileName == lf)
                    {
                        // Names in the sort file with no matching file on disk never get added, so
                        // they drop out of the rewritten sort file.
                        lfNames.Add(lfFileName, lp);
                    }
                }
            }

            // ソートファイルに記載されてなかったファイルも追加
            foreach (string lp in libraryPathArray)
            {
                // Files are compared by full path, so files already matched from the sort file are
                // not added twice.
                if (!lfNames.ContainsValue(lp))
                {
                    lfNames.Add(System.IO.Path.GetFileNameWithoutExtension(lp), lp);
                }
            }

            // ソートファイル再書き込み(起動時に同じように見つからないファイルを弾く)
            MainWindow.UsingWriteStream(lfNames.Keys.ToArray(), srtFilePath);

            // ライブラリアイコン生成
            FootLibraryIcon fi = null;
            foreach (var libraryFileName in lfNames)
            {
                FootLibraryNode node = null;
                // An unreadable file ends loading here. Icons already added stay, but no undo is
                // recorded and the window-open flag is not set.
                if (!MainWindow.UsingReadStream(libraryFileName.Value, ref node))
                {
                    return;
                }

                if (node != null)
                {
                    fi = new FootLibraryIcon(node);
                    MainWindow.window.FootLibraryWrapPanel.Children.Add(fi);
                }
            }

            // With undoFlg false, the caller owns the undo group; ChangeFootLibrary uses this to
            // fold the open into its own group.
            if (undoFlg)
            {
                UndoAdmin.StartUndo(UndoNodeType.Normal);
            }

            // Undo closes the library window and redo reopens it.
            UndoAdmin.AddActionData(new Action(PropertyWindow_Foot.LibraryWindowOpenFlg_OFF), new Action(PropertyWindow_Foot.LibraryWindowOpenFlg_ON));

            // A BorderThickness.Left of 1 is treated as already selected. Only an unselected match
            // gets a select action with undo, is selected, and causes the panel to scroll to the
            // bottom.
            if (selectFileName != "")
            {
                foreach (FootLibraryIcon libraryIcon in MainWindow.window.FootLibraryWrapPanel.Children)
                {
                    if (libraryIcon.node.fileName == selectFileName)
                    {
                        // 選択されてないなら選択して、アンドゥ可能とする
                        if (libraryIcon.BorderThickness.Left != 1)
                        {
                            UndoAdmin.AddActionData(new Action(libraryIcon.SelectFalse), new Action(libraryIcon.SelectTrue));
                            libraryIcon.SelectTrue();

                            MainWindow.window.FootLibraryScrollViewer.ScrollToBottom();

                            break;
                        }
                    }
                }
            }
           
            if (undoFlg)
            {
                UndoAdmin.EndUndo();
            }

            // ライブラリを開く
            DesignDoll.PropertyWindow_Foot.LibraryWindowOpenFlg = true;
        }


        /// <summary>
        /// viewとprojectionを求める
        /// </summary>
        private static void MakeViewAndProjection(DesignDoll.UC_ObjectListNode o)
        {
            // Bounds are found by skinning the vertices of the first mesh part on the CPU, with
            // the current pose of the chosen foot.
            ModelMeshPart modelMeshPart = DesignDoll.Contents.footModel.Meshes[0].MeshParts[0];

            float? Xmin = null, Xmax = null, Ymin = null, Ymax = null, Zmin = null, Zmax = null;

            Matrix[] boneMatrix;
            Matrix world;

            // The left foot's matrices are used only when the left toggle is checked; otherwise
            // the right foot's are used.
            if (MainWindow.window.ToolLeftFootToggleButton.IsChecked.Value == true)
            {
                boneMatrix = o.leftFootMat;
                world = o.leftFootWorld;
            }
            else
            {
                boneMatrix = o.rightFootMat;
                world = o.rightFootWorld;
            }


            for (int i = 0; i < modelMeshPart.NumVertices; i++)
            {

                // Byte offset of vertex i in the raw vertex data. Position (three floats), blend
                // indices (four bytes) and blend weights (four floats) sit at fixed offsets from
                // it.
                int vertex = i * modelMeshPart.VertexBuffer.VertexDeclaration.VertexStride;
                int posOffset = DesignDoll.Collision.footModel_PosOffset + vertex;

                int blendi_Offset = DesignDoll.Collision.footModel_BlendIndicesOffset + vertex;
                

                int blendw_Offset = DesignDoll.Collision.footModel_BlendWeightOffset + vertex;

                Vector3 pos = Vector3.Zero;
                pos.X = BitConverter.ToSingle(DesignDoll.Collision.footVertexData, posOffset);
                pos.Y = BitConverter.ToSingle(DesignDoll.Collision.footVertexData, posOffset + 4);
                pos.Z = BitConverter.ToSingle(DesignDoll.Collision.footVertexData, posOffset + 8);

                // Starts from a zero matrix and adds the four bone matrices weighted by the
                // vertex's blend weights. The blended matrix moves the vertex into the pose, and
                // world places it in the scene.
                Matrix endMat = new Matrix();
                endMat += boneMatrix[DesignDoll.Collision.footVertexData[blendi_Offset]] * BitConverter.ToSingle(DesignDoll.Collision.footVertexData, blendw_Offset);
                endMat += boneMatrix[DesignDoll.Collision.footVertexData[blendi_Offset + 1]] * BitConverter.ToSingle(DesignDoll.Collision.footVertexData, blendw_Offset + 4);
                endMat += boneMatrix[DesignDoll.Collision.footVertexData[blendi_Offset + 2]] * BitConverter.ToSingle(DesignDoll.Collision.footVertexData, blendw_Offset + 8);
                endMat += boneMatrix[DesignDoll.Collision.footVertexData[blendi_Offset + 3]] * BitConverter.ToSingle(DesignDoll.Collision.footVertexData, blendw_Offset + 12);

                // スケール、回転、座標を合わせた行列で変換
                Vector3 mulPos = Vector3.Transform(pos, endMat);
                mulPos = Vector3.Transform(mulPos, world);

                
                // x座標
                if (Xmin == null || mulPos.X < Xmin)
                {
                    Xmin = mulPos.X;
                }
                if (Xmax == null || mulPos.X > Xmax)
                {
                    Xmax = mulPos.X;
                }

                // y座標
                if (Ymin == null || mulPos.Y < Ymin)
                {
                    Ymin = mulPos.Y;
                }
                if (Ymax == null || mulPos.Y > Ymax)
                {
                    Ymax = mulPos.Y;
                }

                // z座標
                if (Zmin == null || mulPos.Z < Zmin)
                {
                    Zmin = mulPos.Z;
                }
                if (Zmax == null || mulPos.Z > Zmax)
                {
                    Zmax = mulPos.Z;
                }
            }

            Vector3 objPos = Vector3.Zero;

            float radius = 0;

            // 中心座標
            objPos = new Vector3((float)((Xmin + Xmax) / 2), (float)((Ymin + Ymax) / 2), (float)((Zmin + Zmax) / 2));

            // Box extents. The radius is half the box diagonal, so it encloses the box. For a
            // 2×2×1 box the diagonal is 3 and the radius is 1.5.
            float a1 = (float)(Xmax - Xmin);
            float a2 = (float)(Ymax - Ymin);
            float a3 = (float)(Zmax - Zmin);

            radius = (float)Math.Sqrt(a1 * a1 + a2 * a2 + a3 * a3);

            // 半径
            radius /= 2.0f;

            //fieldOfView FOVの算出に使う
            // 1.0は正方形
            float aspect = 1.0f;

            float fov = 50.0f;

            // With the square aspect of 1.0, this always yields the full 50 degrees.
            float fieldOfView = aspect >= 1.0f ? fov : fov * aspect;

            // The distance at which a sphere of this radius fits a half-angle of 25°. For r = 1.5
            // it is 1.5 / sin 25° ≈ 3.55.
            float dis = (float)(radius / Math.Sin(MathHelper.ToRadians((float)fieldOfView / 2)));

            // Builds the view direction from the main camera's angles. Backward is turned by
            // angleW around Y, then tilted by angleH around the horizontal axis, so the thumbnail
            // sees the foot from the same side as the main view.
            Vector3 daxis = Vector3.Transform(Vector3.Backward, Matrix.CreateRotationY(MathHelper.ToRadians(DesignDoll.Camera.angleW)));
            Vector3 cross = Vector3.Cross(daxis, Vector3.Up);
            daxis = Vector3.Normalize(Vector3.Transform(daxis, Matrix.CreateFromAxisAngle(cross, MathHelper.ToRadians(DesignDoll.Camera.angleH))));

            Vector3 eye = objPos + daxis * dis;

            // ロールの分だけ上ベクトルを回転させる
            Quaternion rollquat = Quaternion.CreateFromAxisAngle(daxis, MathHelper.ToRadians(DesignDoll.Camera.roll));

            // これで衣装サムネと条件を合わせて生成
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(50.0f), aspect, Interface.Properties.Settings.Default.View_near, MainWindow.ViewMaxfar);
            // The up vector is perpendicular to the view direction and is rotated by the camera's
            // roll, matching the main view's tilt.
            view = Matrix.CreateLookAt(eye, objPos, Vector3.Transform(Vector3.Cross(cross, daxis), rollquat));
        }

        /// <summary>
        /// Written only by MakeViewAndProjection; public static so other code can read the last
        /// thumbnail camera.
        /// </summary>
        public static Matrix view;
        public static Matrix projection;

        public static void ChangeFootLibrary()
        {
            // Everything below, including OpenLibrary with undoFlg false, falls into this single
            // undo group.
            UndoAdmin.StartUndo(UndoNodeType.Normal);
            if (PropertyWindowAdmin.SelectPropertyWindow != (int)PropertyWindowType.FOOT)
            {
                // Tries to select the first foot tag when the foot property window is not active;
                // the second check below tells whether that worked.
                DesignDoll.TCObject.SelectFirstTag(DesignDoll.PropertyWindowType.FOOT, false);
            }
            if (PropertyWindowAdmin.SelectPropertyWindow == (int)PropertyWindowType.FOOT)
            {
                if (PropertyWindow_Foot.LibraryWindowOpenFlg == false)
                {
                    OpenLibrary("", false);
                }
                else
                {
                    // Closing records undo as reopen and redo as close.
                    UndoAdmin.AddActionData(new Action(PropertyWindow_Foot.LibraryWindowOpenFlg_ON), new Action(PropertyWindow_Foot.LibraryWindowOpenFlg_OFF));
                    DesignDoll.PropertyWindow_Foot.LibraryWindowOpenFlg = false;
                }
                UndoAdmin.EndUndo();
            }
            else
            {
                // The undo group is closed before the message so that the failed attempt leaves no
                // pending group.
                UndoAdmin.EndUndo();

                // No selected object yields the "model" message; otherwise the selected object
                // lacks a usable foot tag, which yields the "foot tag" message.
                if (TCObject.SelectedObjCount == 0)
                {
                    MyMessageBox.Show(MainWindow.window, String.Format(Properties.Resources.message_isNotActive, Properties.Resources.string_model));
                }
                else
                {
                    MyMessageBox.Show(MainWindow.window, string.Format(Properties.Resources.message_isNotActive, Properties.Resources.string_footTag));
                }
            }
        }

        /// <summary>
        /// Switches between left and right foot tools when the foot property window is active.
        /// Otherwise it only tries to select a foot tag, without opening the library.
        /// </summary>
        public static void ChangeFoot()
        {
            // 別にライブラリを開く必要は無いので分けとく
            if (PropertyWindowAdmin.SelectPropertyWindow != (int)PropertyWindowType.FOOT)
            {
                DesignDoll.TCObject.SelectFirstTag(DesignDoll.PropertyWindowType.FOOT, true);

                // 脚タグを選択できなかったらメッセージ表示
                if (PropertyWindowAdmin.SelectPropertyWindow != (int)PropertyWindowType.FOOT)
                {
                    if (TCObject.SelectedObjCount == 0)
                    {
                        MyMessageBox.Show(MainWindow.window, String.Format(Properties.Resources.message_isNotActive, Properties.Resources.string_model));
                    }
                    else
                    {
                        MyMessageBox.Show(MainWindow.window, string.Format(Properties.Resources.message_isNotActive, Properties.Resources.string_footTag));
                    }
                }
            }
            else
            {
                // 左脚かどうか
                if (MainWindow.window.ToolLeftFootToggleButton.IsChecked == true)
                {
                    MainWindow.ChangeTool("ToolRightFootToggleButton");
                }
                else
                {
                    MainWindow.ChangeTool("ToolLeftFootToggleButton");
                }
            }
        }
    }
}
