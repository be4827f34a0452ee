/*
 * Saves the bend values of one selected hand tag, together with a rendered thumbnail, as a ".hld"
 * file in the hand library folder, and rebuilds the library panel from that folder. The tag's bend
 * array holds both hands; only the half chosen by the right-hand tool toggle is stored. Thumbnail
 * rendering goes through static state: MakeViewAndProjection fills view and projection,
 * MakeHandThumbnailData runs one draw in HandIcon mode, and callers then copy thumbnailData.
 * OpenLibrary orders entries by the "hand.srt" name list, appends files missing from it, rewrites
 * the list and adds one icon per readable file. ChangeHandLibrary and ChangeHand toggle the
 * library window or the hand tool once property window 8 is active, first trying to select a hand
 * tag.
 */
using DesignDoll;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Interface.Properties;

namespace Interface
{
    /// <summary>
    /// Static helpers only; the fields below are shared between the thumbnail render and its
    /// callers.
    /// </summary>
    internal class HandLibrary
    {
        /// <summary>
        /// Thumbnail pixels from the most recent render; MakeHandThumbnailData resets it to null
        /// before drawing, and SaveHelper and HandLibraryIcon.RemakeIcon copy it into a node right
        /// after that call returns.
        /// </summary>
        public static byte[] thumbnailData;
        /// <summary>
        /// Thumbnail camera view, rebuilt by MakeViewAndProjection at the start of every
        /// MakeHandThumbnailData call.
        /// </summary>
        public static Microsoft.Xna.Framework.Matrix view;
        /// <summary>
        /// Thumbnail projection with a 50 degree field of view and aspect 1, rebuilt together with
        /// view.
        /// </summary>
        public static Microsoft.Xna.Framework.Matrix projection;

        /// <summary>
        /// Stores the first selected HAND tag found inside a selected object node; when no such tag
        /// exists, the loops finish and nothing is saved and no message is shown.
        /// </summary>
        public static void Save()
        {
            // More than one selected tag stops here with an error; zero or one passes.
            if (TCObject.SelectedTagCount > 1)
            {
                MyMessageBox.Show(MainWindow.window, Resources.message_handLibraryError);
                return;
            }

            foreach (UC_ObjectListNode uC_ObjectListNode in TCObject.ObjListPanel.Children)
            {
                //モデルノードの選択
                if (uC_ObjectListNode.IsSelected)
                {
                    foreach (UC_Tag uC_Tag in uC_ObjectListNode.TagPanel.Children)
                    {
                        //ハンドタグの選択
                        if (uC_Tag.IsSelected && uC_Tag.type == PropertyWindowType.HAND)
                        {
                            // The type check above makes this cast to HandTagData match the tag
                            // kind.
                            HandTagData tagData = (HandTagData)AllData.GetData(uC_Tag.DataKey);

                            // Hidden rows and translucent rows each stop the save with their own
                            // error text, before any file is written or thumbnail drawn.
                            if (!uC_ObjectListNode.ObjectDrawFlg)
                            {
                                //非表示行の場合、エラー
                                MyMessageBox.Show(MainWindow.window, string.Format(Resources.message_commandFailed, Resources.string_hideObject));
                                return;
                            }
                            else if (uC_ObjectListNode.AlphaDrawFlg)
                            {
                                //透明度行の場合、エラー
                                MyMessageBox.Show(MainWindow.window, string.Format(Resources.message_commandFailed, Resources.string_translucentObject));
                                return;
                            }

                            // Returning right after the first match means at most one file is
                            // written per call.
                            SaveHelper(uC_ObjectListNode, tagData);
                            return;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Builds the node, fills its half of the bend values and its thumbnail, writes it, then
        /// reloads the library with the new entry selected.
        /// </summary>
        private static void SaveHelper(UC_ObjectListNode o, HandTagData tagData)
        {
            //ファイル名作成
            string name = "hand_";
            // The name is "hand_" plus local date and time to the second plus ".hld", so it sorts
            // by creation time but has only one-second resolution.
            string fileName = name + System.DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".hld";

            //ライブラリ要素作成
            HandLibraryNode node = new HandLibraryNode(fileName);

            //右手または左用の番号計算
            int number = 0;
            // With the right-hand tool checked the copy starts at the second half of the tag's
            // array; otherwise at index 0. If HAND_BEND_COUNT were 40, right copies indices 20 to
            // 39 and left copies 0 to 19.
            if (MainWindow.window.ToolRightHandToggleButton.IsChecked == true)
            {
                number = HandTagData.HAND_BEND_COUNT / 2;
            }


            // The node's array length is HAND_BEND_COUNT / 2, so number + i stays within the tag's
            // array.
            for (int i = 0; i < node.BendRangeList.Length; i++)
            {
                node.BendRangeList[i] = tagData.bendRangeList[number + i];
            }

            //サムネイルの作成
            MakeHandThumbnailData(o);
            // The render result is taken from the static buffer, so this must follow the
            // MakeHandThumbnailData call directly.
            node.thumbnail = thumbnailData;

            // The file goes straight into the hand library folder; OpenLibrary then finds it as a
            // name not yet listed in "hand.srt".
            MainWindow.UsingWriteStream(node, MainWindow.GetAppDataFilePath(MainWindow.GetAppDataFilePathType.handLibrary) + "\\" + fileName);

            //ライブラリの更新
            HandLibrary.OpenLibrary(node.fileName);
        }

        //サムネイル画像の作成
        public static void MakeHandThumbnailData(UC_ObjectListNode o)
        {
            //VPの作成
            MakeViewAndProjection(o);

            thumbnailData = null;

            // Set for the whole render and cleared at the end of this method.
            MainWindow.StopTimerFlg = true;

            // HandIcon mode makes the direct tick call below perform the thumbnail draw; Normal
            // mode is restored after it.
            MainWindow.DrawMode = MainWindow.DrawModeType.HandIcon;

            //エフェクト保存、サムネイルエフェクト読み込み
            EffectIconAdmin.Save("_temp", EffectAdmin.Settings);
            EffectIconAdmin.Load("_HandLibraryEffect", false);

            // The timer handler is invoked synchronously with null arguments, so the draw has
            // finished when it returns.
            MainWindow.window.dispatcherTimer_Tick(null, null);//ドラウはここで呼ばれる

            //エフェクト読み込み
            EffectIconAdmin.Load("_temp", false);

            MainWindow.DrawMode = MainWindow.DrawModeType.Normal;

            MainWindow.StopTimerFlg = false;

        }

        //サムネイル用カメラ作成
        static void MakeViewAndProjection(UC_ObjectListNode o)
        {
            //表示角度
            float angle = 50;
            //手を写すための余白を作成
            float zoom = 1f;

            //プロジェクション作成
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(angle), zoom, Interface.Properties.Settings.Default.View_near, MainWindow.ViewMaxfar);

            //o.rightHandRTでもよいが、随時手を計算するとrightHandWorldが切り替わる時に表示が飛ぶのでWorldの移し変え部分を参照
            Matrix world = o.rightHandWorld;
            // Right hand by default; the left hand's world matrix and joint transforms replace it
            // when the left-hand tool is checked.
            PipelineLibrary.QuatTransform[] rt = o.rightHandRT;
            if (MainWindow.window.ToolLeftHandToggleButton.IsChecked.Value)
            {
                world = o.leftHandWorld;
                rt = o.leftHandRT;
            }

            //掌の中心を注視点に
            Vector3 eye = Vector3.Zero;
            // The look-at point is the average of all joint translations transformed into world
            // space.
            foreach (var randt in rt)
            {
                eye += Vector3.Transform(randt.Translation, world);
            }

            eye /= rt.Length;

            //後ろから写す
            Vector3 front = Vector3.Transform(Vector3.Backward, Matrix.CreateRotationY(MathHelper.ToRadians(Camera.angleW)));

            //上下左右を決定
            Vector3 rightSide = Vector3.Cross(front, Vector3.Up);
            // The base direction is Vector3.Backward (0, 0, 1) turned about Y by Camera.angleW,
            // then tilted about the horizontal axis by Camera.angleH; rightSide comes from the
            // untilted direction. The result points from the hand centre toward the camera.
            front = Vector3.Normalize(Vector3.Transform(front, Matrix.CreateFromAxisAngle(rightSide, MathHelper.ToRadians(Camera.angleH))));

            //視錘台が指の先を含むように距離を決定
            float inner = 0;
            // inner collects the largest joint distance perpendicular to the view axis, zLength
            // the largest distance along it plus the near plane.
            float zLength = 0;
            foreach (var randt in rt)
            {
                Vector3 setVec = Vector3.Transform(randt.Translation, world) - eye;
                // The part of the joint offset along the view direction; positive values lie on
                // the camera's side of the centre.
                float fLength = Vector3.Dot(setVec, front);
                float tVal = setVec.Length();
                // Perpendicular distance by Pythagoras: an offset of length 5 with 3 along the
                // axis gives 4.
                float side = (float)System.Math.Sqrt(tVal * tVal - fLength * fLength);

                inner = System.Math.Max(inner, side);
                zLength = System.Math.Max(zLength, fLength + Interface.Properties.Settings.Default.View_near);
            }

            // Distance at which the radius inner fills half the field of view: with 50 degrees and
            // zoom 1 the half angle is 25 degrees, sin is about 0.4226, so inner 4 gives about
            // 9.47.
            float length = (float)(inner / System.Math.Sin(MathHelper.ToRadians(angle) * zoom / 2));
            // Taking the larger value keeps every joint at least the near-plane distance in front
            // of the camera.
            length = System.Math.Max(length, zLength);
            // Adds 10 percent margin, so 9.47 becomes about 10.41.
            length *= 1.1f;


            //カメラ座標
            Vector3 cameraPos = eye + front * length;


            //上方向ベクトルにロールの分を適応
            Quaternion q = Quaternion.CreateFromAxisAngle(front, MathHelper.ToRadians(Camera.roll));

            //ビュー作成
            view = Matrix.CreateLookAt(cameraPos, eye, Vector3.Transform(Vector3.Cross(rightSide, front), q));
        }

        //左右手の入れ替え
        public static void ChangeHandLibrary()
        {
            // The undo group opened here is closed on both branches below.
            UndoAdmin.StartUndo(UndoNodeType.Normal);

            // If window 8 is not shown, tries to select the first hand tag, then checks again.
            if (PropertyWindowAdmin.SelectPropertyWindow != 8)
            {
                TCObject.SelectFirstTag(PropertyWindowType.HAND, false);
            }

            if (PropertyWindowAdmin.SelectPropertyWindow == 8)
            {

                if (!PropertyWindow_Hand.LibraryWindowOpenFlg)
                {
                    // undoFlg false makes OpenLibrary add its undo actions to the group opened
                    // above instead of starting its own.
                    OpenLibrary("", false);
                }
                else
                {
                    // Closing is recorded so that undo reopens the library window and redo closes
                    // it again.
                    UndoAdmin.AddActionData(PropertyWindow_Hand.LibraryWindowOpenFlg_ON, PropertyWindow_Hand.LibraryWindowOpenFlg_OFF);
                    PropertyWindow_Hand.LibraryWindowOpenFlg = false;
                }

                UndoAdmin.EndUndo();
            }
            else
            {
                // The group is closed before the message, even though nothing was recorded in it.
                UndoAdmin.EndUndo();
                //タグが選択されていないとき
                if (TCObject.SelectedObjCount == 0)
                {
                    // With no selected object the message names the model; otherwise it names the
                    // hand tag.
                    MyMessageBox.Show(MainWindow.window, string.Format(Resources.message_isNotActive, Resources.string_model));//"モデルが選択されていません。"
                }
                else
                {
                    MyMessageBox.Show(MainWindow.window, string.Format(Resources.message_isNotActive, Resources.string_handTag));//"モデル内にハンドタグが選択されていません。";
                }
            }
        }

        /// <summary>
        /// Switches between the left-hand and right-hand tools; unlike ChangeHandLibrary it records
        /// no undo.
        /// </summary>
        public static void ChangeHand()
        {
            // If window 8 is not shown, only a selection attempt happens; the tool switch waits
            // for a later call.
            if (PropertyWindowAdmin.SelectPropertyWindow != 8)
            {
                //選択していくつかのデータにウインドウを送る
                TCObject.SelectFirstTag(PropertyWindowType.HAND, true);

                // Still not on window 8 after the attempt: the message tells whether no model or
                // no hand tag is selected.
                if (PropertyWindowAdmin.SelectPropertyWindow != 8)
                {
                    //タグが選択されていないとき
                    if (TCObject.SelectedObjCount == 0)
                    {
                        MyMessageBox.Show(MainWindow.window, string.Format(Resources.message_isNotActive, Resources.string_model));//"モデルが選択されていません。"
                    }
                    else
                    {
                        MyMessageBox.Show(MainWindow.window, string.Format(Resources.message_isNotActive, Resources.string_handTag));//"モデル内にハンドタグが選択されていません。";
                    }
                }
            }
            else
            {
                // Left checked switches to the right tool; any other state switches to the left
                // tool.
                if (MainWindow.window.ToolLeftHandToggleButton.IsChecked == true)
                {
                    MainWindow.ChangeTool("ToolRightHandToggleButton");
                }
                else
                {
                    MainWindow.ChangeTool("ToolLeftHandToggleButton");
                }
            }
        }

        //ライブラリの新しい順の表示
        public static void OpenLibrary(string selectFileName = "", bool undoFlg = true)
        {
            // Icons are rebuilt from scratch; an early return below leaves the panel empty or only
            // partly filled.
            MainWindow.window.HandLibraryWrapPanel.Children.Clear();

            string directoryPath = MainWindow.GetAppDataFilePath(MainWindow.GetAppDataFilePathType.handLibrary);
            // "hand.srt" stores display order as file names without the ".hld" extension.
            string fileListPath = directoryPath + "\\" + "hand.srt";

            string[] arr = null;

            // With no list file yet, the starting order is the directory listing.
            if (!File.Exists(fileListPath))//なければ生成
            {
                arr = Directory.GetFiles(directoryPath, "*.hld", SearchOption.AllDirectories);
                for (int i = 0; i < arr.Length; i++)
                {
                    arr[i] = Path.GetFileNameWithoutExtension(arr[i]);
                }
            }
            else
            {
                // If the list exists but cannot be read, the method stops with an empty panel and
                // leaves LibraryWindowOpenFlg unchanged.
                if (!MainWindow.UsingReadStream(fileListPath, ref arr)) { return; }//なければreturn
            }

            // The search also descends into subfolders; entries are keyed by file name without
            // extension only.
            string[] allFile = Directory.GetFiles(directoryPath, "*.hld", SearchOption.AllDirectories);

            Dictionary<string, string> dics = new Dictionary<string, string>();

            // First pass adds files in saved order; listed names with no matching file are
            // dropped.
            foreach (var fl in arr)
            {
                foreach (var file in allFile)
                {
                    string fileName = Path.GetFileNameWithoutExtension(file);
                    if (fileName == fl)
                    {
                        dics.Add(fileName, file);
                    }
                }
            }
            // Files not in the list, such as one just written by SaveHelper, are appended after
            // the listed ones.
            foreach (var file in allFile)
            {
                if (!dics.ContainsValue(file))
                {
                    dics.Add(Path.GetFileNameWithoutExtension(file), file);
                }
            }

            // The list is rewritten with the merged order, so names of deleted files disappear and
            // new files join at the end.
            MainWindow.UsingWriteStream(dics.Keys.ToArray(), fileListPath);

            foreach (var item in dics)
            {
                HandLibraryNode node = null;
                // One unreadable file stops the whole rebuild, skipping later icons, the undo
                // entries and the open flag.
                if (!MainWindow.UsingReadStream(item.Value, ref node))
                {
                    return;
                }

                if (node != null)
                {
                    HandLibraryIcon icon = new HandLibraryIcon(node);
                    MainWindow.window.HandLibraryWrapPanel.Children.Add(icon);
                }
            }

            // With undoFlg false the caller's open group receives the actions below.
            if (undoFlg)
            {
                UndoAdmin.StartUndo(UndoNodeType.Normal);
            }
            //ライブラリボタンのUndo追加
            UndoAdmin.AddActionData(PropertyWindow_Hand.LibraryWindowOpenFlg_OFF, PropertyWindow_Hand.LibraryWindowOpenFlg_ON);

            // selectFileName is compared with node.fileName, which includes ".hld".
            if (selectFileName != "")
            {
                foreach (HandLibraryIcon icon in MainWindow.window.HandLibraryWrapPanel.Children)
                {
                    if (icon.node.fileName == selectFileName)
                    {
                        // A border thickness of 1 marks an already selected icon, which is left as
                        // it is.
                        if (icon.BorderThickness.Left != 1)
                        {
                            UndoAdmin.AddActionData(icon.SelectFalse, icon.SelectTrue);

                            icon.SelectTrue();

                            // A new file is appended last, so scrolling to the bottom brings it
                            // into view.
                            MainWindow.window.HandLibraryScrollViewer.ScrollToBottom();

                            break;
                        }
                    }
                }
            }

            if (undoFlg)
            {
                UndoAdmin.EndUndo();
            }

            // Set after the undo group closes, whether or not an icon was selected.
            PropertyWindow_Hand.LibraryWindowOpenFlg = true;

        }
    }
}
