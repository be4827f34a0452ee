/*
 * Saves, loads, merges and resets the editor's whole scene: the objects in the object list with
 * their tags, the camera entries in the camera combo box, the effect settings and the two
 * background textures. Save picks a target path (the current file, the auto-backup path or a save
 * dialog) and hands it to SaveAction, which renders a thumbnail, packs everything into a TwdNode
 * and writes it. ReadTwd reads a TwdNode back, wipes the scene with SoftwereClear and rebuilds it
 * through AddObject. UsingFileName and AllDataChangeFlg are shared state that every path updates,
 * and each change to them refreshes the main window title.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

using Interface;

using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.Xna.Framework;


using Microsoft.Win32;

namespace DesignDoll
{
    public class Twd
    {
        /// <summary>
        /// Selects the branch taken in Save: save overwrites the current file when it has one,
        /// saveAs always asks for a path, and backup writes to AutoBackup.SavePath without touching
        /// the current name or the changed flag.
        /// </summary>
        public enum SaveType
        {
            save,
            saveAs,
            backup,
        }

        //今開いているファイルのパス
        private static string _UsingFileName = "";
        /// <summary>
        /// Setting this always rewrites the window title, even when the value is unchanged; an
        /// empty string means the scene has no file yet.
        /// </summary>
        public static string UsingFileName
        {
            get
            {
                return _UsingFileName;
            }
            set
            {
                _UsingFileName = value;
                RemakeFileNameText();
            }
        }

        //保存状況
        private static bool _AllDataChangeFlg;
        /// <summary>
        /// True while there are unsaved edits; ReadTwd and NewFile check it to decide whether to
        /// ask before discarding the scene.
        /// </summary>
        public static bool AllDataChangeFlg
        {
            get
            {
                return _AllDataChangeFlg;
            }
            // The title is rebuilt only when the value actually flips, so setting the flag
            // repeatedly during editing does not touch the window each time.
            set
            {
                if (_AllDataChangeFlg != value)
                {
                    _AllDataChangeFlg = value;
                    RemakeFileNameText();
                }
            }
        }

        //タイトルの保存状況ファイル名を書き換える
        private static void RemakeFileNameText()
        {
            // Setters can run before the main window exists; the title is simply skipped then.
            if (MainWindow.window == null) return;

            // Example: with no file the title is "DesignDoll"; for the file pose.twd it is
            // "pose.twd - DesignDoll", or "pose.twd* - DesignDoll" while there are unsaved edits.
            if (UsingFileName == "")
            {
                MainWindow.window.Title = "DesignDoll";
            }
            else
            {
                if (AllDataChangeFlg)
                {
                    MainWindow.window.Title = System.IO.Path.GetFileName(UsingFileName) + "* - DesignDoll";
                }
                else
                {
                    MainWindow.window.Title = System.IO.Path.GetFileName(UsingFileName) + " - DesignDoll";
                }
            }
        }

        //データ保存
        public static bool Save(SaveType type, bool SaveSelectOnlyFlg = false)
        {
            // Plain save with a known file overwrites it directly, without a dialog. A plain save
            // with no file yet falls through to the dialog, the same as saveAs.
            if (UsingFileName != "" && type == SaveType.save)
            {
                SaveAction(UsingFileName, false, false);
                return true;
            }
            if (type == SaveType.backup)
            {
                if (AutoBackup.SavePath != "")
                {
                    SaveAction(AutoBackup.SavePath, false, true);
                    return true;
                }
                else
                {
                    // Returning false tells the caller nothing was written because no backup path
                    // is configured.
                    return false;
                }
            }

            // The selected-only option is honoured only on the dialog path; overwriting the
            // current file above always writes the whole scene.
            if (SaveSelectOnlyFlg)
            {
                if (TCObject.SelectedObjCount == 0)
                {
                    MyMessageBox.Show(MainWindow.window, string.Format(Interface.Properties.Resources.message_isNotActive, Interface.Properties.Resources.string_object), false);
                    return false;
                }
            }

            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.FileName = Interface.Properties.Resources.string_untitled + ".twd";
            sfd.Filter = "twd(*.twd)|*.twd|all files(*.*)|*.*";
            sfd.DefaultExt = "twd";
            sfd.AddExtension = true;
            sfd.Title = Interface.Properties.Resources.string_saveFolder;
            sfd.InitialDirectory = DirectoryPathStorage.getPath(DirectoryPathStorage.type.twd);

            if (sfd.ShowDialog() == true)
            {
                // Forces the extension even when "All files" was chosen, e.g. "pose.txt" becomes
                // "pose.txt.twd".
                if (System.IO.Path.GetExtension(sfd.FileName) != ".twd")
                {
                    sfd.FileName += ".twd";
                }
                // The chosen folder is remembered so the next save and open dialogs start there.
                DirectoryPathStorage.setPath(DirectoryPathStorage.type.twd, sfd.FileName);
                SaveAction(sfd.FileName, SaveSelectOnlyFlg, false);
                // Recorded only for dialog saves, since overwrites and backups already target a
                // known path.
                Recentfiles.Save(sfd.FileName);
                MainWindow.window.Activate();
                MainWindow.window.Focus();
                return true;
            }
            else
            {
                // Focus goes back to the main window whether or not the dialog was confirmed.
                MainWindow.window.Activate();
                MainWindow.window.Focus();
                return false;
            }
        }

        //データ保存の実行
        public static bool DrawThumnailSelectObjectFlg = false;//ファイル保存を行う際に、サムネイルを選択物だけで作る場合使用する
        /// <summary>
        /// Renders a thumbnail, collects the scene into a TwdNode and writes it to FileName.
        /// SaveSelectOnlyFlg keeps only selected objects in both the thumbnail and the data;
        /// AutoBackupFlg leaves the current name and the changed flag alone.
        /// </summary>
        private static void SaveAction(string FileName, bool SaveSelectOnlyFlg, bool AutoBackupFlg)
        {
            //先にサムネイルを作る
            try
            {
                // The thumbnail is made by running one timer tick by hand in the TwdThumbnail draw
                // mode while the regular timer is held off; the finally block restores the normal
                // mode and the timer even if drawing throws.
                TwdThumbnail.thumbnailData = null;
                MainWindow.StopTimerFlg = true;
                MainWindow.DrawMode = MainWindow.DrawModeType.TwdThumbnail;
                if (SaveSelectOnlyFlg)
                {
                    DrawThumnailSelectObjectFlg = true;
                }
                MainWindow.window.dispatcherTimer_Tick(null, null);
            }
            finally
            {
                DrawThumnailSelectObjectFlg = false;
                MainWindow.DrawMode = MainWindow.DrawModeType.Normal;
                MainWindow.StopTimerFlg = false;
            }

            TwdNode man = new TwdNode();
            // The writer's version is stored so AddObject can branch on it when the file is read
            // back.
            man.Version = NetworkCheck.GetThisVer();

            //全カメラの設定を保存
            foreach (FrameworkElement item in MainWindow.window.SelectCameraOpenBox.Items)
            {
                CameraTagData tagdata = item.Tag as CameraTagData;
                if (tagdata != null)
                {
                    man.CameraList.Add(tagdata);
                }
            }

            //保存ノードの編集オブジェクトのカメラ設定も保存
            man.WorkingCameraData = Camera.WorkingTagCamera;

            //保存するツリー分の処理
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                // With the selected-only option off every object is saved; with it on only
                // selected ones are.
                if (!SaveSelectOnlyFlg || node.IsSelected)//選択物のみ保存のチェックがなく、かつ選択物じゃない場合保存しない
                {
                    //エディターデータの保存
                    TwdObjectNode obj = new TwdObjectNode();
                    obj.ObjectName = node.ObjectName;
                    obj.EyeBackColor = node.EyeBackColor;
                    obj.ObjectDrawFlg = node.ObjectDrawFlg;
                    obj.AlphaDrawFlg = node.AlphaDrawFlg;
                    // The saved array is freshly allocated and filled entry by entry, so the saved
                    // node does not share the node's own array.
                    obj.VisiblePartsFlg = new bool[15];
                    for (int i = 0; i < node.VisiblePartsFlg.Length; i++)
                    {
                        obj.VisiblePartsFlg[i] = node.VisiblePartsFlg[i];
                    }
                    obj.type = node.type;

                    //タグの分の処理
                    foreach (UC_Tag tag in node.TagPanel.Children)
                    {
                        // Each tag stores only a key; the actual tag data comes from AllData under
                        // that key.
                        Data data = AllData.GetData(tag.DataKey);


                        //textureはEncodeする必要があるため
                        if (data.BaseDataType == PropertyWindowType.SKETCH)
                        {
                            ((SketchTagData)data).EncodeTexture();
                        }
                        obj.TagList.Add(
                             data
                            );
                    }
                    man.ObjetList.Add(obj);
                }
            }

            //エフェクト
            if (Interface.Properties.Settings.Default.SaveTwdEffectFlg)
            {
                man.effect = EffectAdmin.Settings;
            }
            else
            {
                man.effect = null;
            }

            //背景
            man.mainViewBackGround = BackGroundTexture.mainViewTexture;
            man.cameraViewBackGround = BackGroundTexture.cameraViewTexture;


            //ファイルへ書き込みに行く
            TwdThumbnail.UsingWriteStream(man, FileName, null);
            //バックアップじゃなければ名前やフラグを変更
            if (!AutoBackupFlg)
            {
                AllDataChangeFlg = false;
                UsingFileName = FileName;
            }
        }

        //データ読み込み
        //チェックフラグはアプリ終了時に編集ファイルを保存しますかのダイヤログ表示フラグ
        public static void ReadTwd(bool FlieChangeMessage, string ReadFileName, bool dialogFlg, bool SetFileNameFlg = true)
        {

            if (!Interface.Licence.Check())//ライセンスがないときは戻す
            {
                if (dialogFlg) MyMessageBox.Show(MainWindow.window, Interface.Properties.Resources.message_trialError3, false);
                return;
            }

            //ファイル変更する前にチェックフラグが入っているとき
            //ファイルが変更される時は一旦聞く
            if (FlieChangeMessage)
            {
                // Yes saves first and aborts the load if that save fails or its dialog is
                // cancelled; No falls through and discards the edits; Cancel aborts.
                if (AllDataChangeFlg)
                {
                    MyMessageBoxYesNo.Resulut result = MyMessageBoxYesNo.Show(MainWindow.window, Interface.Properties.Resources.message_changeFile);
                    switch (result)
                    {
                        case MyMessageBoxYesNo.Resulut.YES:
                            //保存に失敗すると戻る
                            if (Save(SaveType.save) == false)
                            {
                                return;
                            }
                            break;
                        case MyMessageBoxYesNo.Resulut.CANCEL:
                            return;
                    }
                }
            }

            //保存場所から読み込み開始
            string FileName = ReadFileName;
            // If the open dialog is cancelled FileName stays empty, nothing is loaded, but the
            // window is still refocused below.
            if (FileName == "")//ファイル名指定があるならしない
            {
                Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
                ofd.Filter = "twd(*.twd)|*.twd|all files(*.*)|*.*";
                ofd.FilterIndex = 0;
                ofd.Title = Interface.Properties.Resources.string_open;
                ofd.InitialDirectory = DirectoryPathStorage.getPath(DirectoryPathStorage.type.twd);
                if (ofd.ShowDialog() == true)
                {
                    DirectoryPathStorage.setPath(DirectoryPathStorage.type.twd, ofd.FileName);
                    FileName = ofd.FileName;
                }
            }

            if (FileName != "")
            {
                //ファイルが存在しないと読み込まない
                if (!File.Exists(FileName))
                {
                    if (dialogFlg) MyMessageBox.Show(MainWindow.window, string.Format(Interface.Properties.Resources.message_error, Interface.Properties.Resources.string_fileAccess), false);
                    MainWindow.window.Activate();
                    MainWindow.window.Focus();
                    PropertyWindowAdmin.ChangePropertyWindow();
                    return;
                }

                TwdNode man = null;
                // Parsing happens before SoftwereClear, so an unreadable file leaves the current
                // scene untouched.
                if (!MainWindow.UsingReadStream<TwdNode>(FileName, ref man))
                {
                    if (dialogFlg) MyMessageBox.Show(MainWindow.window, string.Format(Interface.Properties.Resources.message_error, Interface.Properties.Resources.string_importFile), false);
                    MainWindow.window.Activate();
                    MainWindow.window.Focus();
                    PropertyWindowAdmin.ChangePropertyWindow();
                    return;
                }


                // The scene is emptied first because AddObject merges into whatever is already
                // there.
                SoftwereClear();

                //read
                AddObject(man, true, true, true, true, false);

                PropertyWindowAdmin.SelectPropertyWindowAllChanged();

                if (SetFileNameFlg)
                {
                    UsingFileName = FileName;
                }
                else
                {
                    // With SetFileNameFlg false the next plain save opens a dialog instead of
                    // overwriting the file just read.
                    UsingFileName = "";
                }
                AllDataChangeFlg = false;
                // Undo history from the previous scene cannot apply to the loaded one, so it is
                // dropped.
                UndoAdmin.ClearAllUndoData();
                Recentfiles.Save(FileName);
            }

            MainWindow.window.Activate();
            MainWindow.window.Focus();
            PropertyWindowAdmin.ChangePropertyWindow();

            // The flag is set after the first completed call, whether or not a file was actually
            // loaded.
            if (!Camera.AppStartCameraLenApplyFlg)//起動後の読み込みでは起動後の初コマンド以下処理を行う
            {
                //起動後の初コマンド入力
                Camera.AppStartCameraLenApplyFlg = true;
            }
        }

        //ファイルのデータ分をデータのマージ
        public static void AddObject(TwdNode obj, bool EffectChangeFlg, bool CameraFlg, bool WorkingCameraFlg, bool backGroundFlg, bool AutoAddHandFootTag)
        {
            if (!Interface.Licence.Check())//ライセンスがないときは戻す
            {
                return;
            }
            if (obj == null)
            {
                return;
            }


            if (EffectChangeFlg)
            {
                if (obj.effect != null)
                {
                    // Nodes whose Version is below 3800 have their stored effect ignored, and
                    // EffectIconAdmin.Load runs, as it does when no effect was stored.
                    if (obj.Version < 3800)
                    {
                        EffectIconAdmin.Load("_effect", false);
                    }
                    else
                    {
                        EffectAdmin.Settings = obj.effect;
                        EffectAdmin.Settings.Apply();
                    }
                }
                else
                {
                    EffectIconAdmin.Load("_effect", false);
                }
            }

            int obj_number;//tag追加用


            //タグを加え関連するもの
            foreach (TwdObjectNode readobj in obj.ObjetList)
            {
                //エディターの追加

                if (readobj.type == PropertyWindowType.MODEL)
                {
                    TCObject.AddModelObject(readobj.ObjectName, readobj.EyeBackColor, readobj.ObjectDrawFlg, readobj.AlphaDrawFlg, readobj.VisiblePartsFlg, false, true, -1);//最後にOBJがある
                }
                else if (readobj.type == PropertyWindowType.BOXMODEL)
                {
                    TCObject.AddBoxObject(readobj.ObjectName, readobj.EyeBackColor, readobj.ObjectDrawFlg, readobj.AlphaDrawFlg, readobj.VisiblePartsFlg, false, true, -1);//最後にOBJがある
                }
                // The object just added is assumed to be the last child of the list panel; its
                // index is where the following tags are attached.
                obj_number = TCObject.ObjListPanel.Children.Count - 1;

                foreach (Data data in readobj.TagList)
                {
                    //タグの追加
                    UC_Tag tag = new UC_Tag(data, obj.Version);
                    // Camera tags are never attached to the object; they become camera combo box
                    // entries, and only when CameraFlg is set.
                    if (tag.type == PropertyWindowType.CAMERA)
                    {
                        if (CameraFlg)
                        {
                            CameraTagData cadata = AllData.GetData(tag.DataKey) as CameraTagData;
                            if (cadata != null)
                            {
                                ComboBoxItem item = new ComboBoxItem();
                                item.Content = cadata._tagName;
                                item.Style = (Style)Application.Current.Resources["CameraOpenBoxItemStyle"];
                                item.Tag = (object)cadata;
                                MainWindow.window.SelectCameraOpenBox.Items.Insert(0, item);
                            }
                        }
                    }
                    else
                    {
                        // With an empty object list the index is -1 and non-camera tags are
                        // dropped.
                        if (obj_number >= 0)
                        {
                            TCObject.AddTag(obj_number, tag, false);//オブジェクトに追加
                        }
                    }
                }

                //手と足のタグが未所持なら追加する
                if (obj_number >= 0)
                {
                    if (AutoAddHandFootTag)
                    {
                        UC_ObjectListNode uclist = TCObject.ObjListPanel.Children[obj_number] as UC_ObjectListNode;
                        if (uclist != null)
                        {
                            // Counts existing hand and foot tags; a tag of each missing kind is
                            // added, so an object with two hand tags and no foot tag gets only a
                            // foot tag.
                            int HandNum = 0;
                            int FootNum = 0;
                            foreach (UC_Tag tag in uclist.TagPanel.Children)
                            {
                                PropertyWindowType type = AllData.GetData(tag.DataKey).BaseDataType;
                                if (type == PropertyWindowType.HAND) HandNum++;
                                if (type == PropertyWindowType.FOOT) FootNum++;
                            }
                            if (HandNum == 0)
                                TCObject.AddTag(obj_number, new UC_Tag(PropertyWindowType.HAND), true);
                            if (FootNum == 0)
                                TCObject.AddTag(obj_number, new UC_Tag(PropertyWindowType.FOOT), true);
                        }
                    }
                }
            }

            //カメラデータ

            if (obj.CameraList != null)
            {
                if (CameraFlg)//変更でないなら行う
                {
                    // Each entry is inserted at index 0, so walking backwards keeps the file order
                    // at the top: a list A, B yields A, B ahead of existing entries. These also
                    // land above any camera tags inserted earlier in this call.
                    for (int i = obj.CameraList.Count - 1; i >= 0; i--)//途中に挿入なので逆から
                    {
                        ComboBoxItem item2 = new ComboBoxItem();
                        item2.Content = obj.CameraList[i]._tagName;
                        item2.Style = (Style)Application.Current.Resources["CameraOpenBoxItemStyle"];
                        item2.Tag = (object)obj.CameraList[i];

                        MainWindow.window.SelectCameraOpenBox.Items.Insert(0, item2);
                    }
                }
            }

            ////全カメラのCheckData実行
            foreach (var item in MainWindow.window.SelectCameraOpenBox.Items)
            {
                var comboboxitem = item as ComboBoxItem;
                if (comboboxitem != null)
                {
                    var tag = comboboxitem.Tag as CameraTagData;
                    if (tag != null)
                    {
                        tag.CheckOldVersion(obj.Version);
                        tag.CheckData();
                    }
                }
            }


            ////使用カメラを一番上のにする
            //最新のカメラタグデータを取得
            bool existsCamera = false;
            CameraTagData NewestCamera = null;
            // The first camera entry from the top becomes the active camera, which after a merge
            // is the first camera from the file.
            foreach (var cameraItem in MainWindow.window.SelectCameraOpenBox.Items)
            {
                var cameraComboboxitem = cameraItem as ComboBoxItem;
                if (cameraComboboxitem != null)
                {
                    var cameraTag = cameraComboboxitem.Tag as CameraTagData;
                    if (cameraTag != null)
                    {
                        NewestCamera = cameraTag;
                        existsCamera = true;
                        break;
                    }
                }
            }

            //カメラが1つもない場合カメラを追加して終了する
            if (existsCamera == false || NewestCamera == null)
            {
                // Guarantees the scene always has at least one camera after loading.
                CustomCamera.AddNewCamera(0, Interface.Properties.Resources.string_camera);
            }
            else//反映を行う
            {
                CustomCamera.ChangeCamera(NewestCamera);
            }

            if (WorkingCameraFlg)
            {
                if (obj.WorkingCameraData != null)
                {
                    // A null working camera in the file keeps the current one instead of clearing
                    // it.
                    Camera.WorkingTagCamera = obj.WorkingCameraData;
                }
            }

            if (backGroundFlg)
            {
                //背景データの読み込み
                BackGroundTexture.InitBackGroundTexture(obj);
            }



        }

        /// <summary>
        /// Empties the object list and the tag data store and removes camera entries whose Tag is
        /// set; entries with a null Tag stay in the box. Items are removed from the end so removals
        /// do not shift indexes still to be visited.
        /// </summary>
        public static void SoftwereClear()
        {
            TCObject.ObjListPanel.Children.Clear();
            for (int i = MainWindow.window.SelectCameraOpenBox.Items.Count - 1; i >= 0; i--)
            {
                //カメラ編集府以外を削除する
                var item = MainWindow.window.SelectCameraOpenBox.Items[i] as FrameworkElement;

                if (item.Tag != null)
                {
                    MainWindow.window.SelectCameraOpenBox.Items.RemoveAt(i);
                }
            }
            AllData.AllClear();
        }

        /// <summary>
        /// Starts a new scene with one model, one box and one camera. ClearFlg first asks about
        /// unsaved edits and wipes the scene; without it the defaults are added to what is already
        /// there. Nothing happens while the preview window is showing, unless previewWindowCheck is
        /// false.
        /// </summary>
        public static void NewFile(Window owner, bool ClearFlg, bool previewWindowCheck = true)
        {
            if (previewWindowCheck)
            {
                if (PreviewWindow.ShowFlg) return;//プレビューウィンドウが出ている間はしない
            }
            if (ClearFlg)
            {
                if (AllDataChangeFlg)
                {
                    MyMessageBoxYesNo.Resulut result = MyMessageBoxYesNo.Show(owner, Interface.Properties.Resources.message_changeFile);
                    switch (result)
                    {
                        case MyMessageBoxYesNo.Resulut.YES:
                            // As in ReadTwd, a failed or cancelled save stops the new file from
                            // replacing the current scene.
                            if (Save(SaveType.save) == false)
                            {
                                return;
                            }
                            break;
                        case MyMessageBoxYesNo.Resulut.CANCEL:
                            MainWindow.window.Activate();
                            MainWindow.window.Focus();
                            return;
                    }
                }
                SoftwereClear();
            }
            TCObject.AddModelObject(Interface.Properties.Resources.string_model, "", true, false, null, true, true, -1);
            TCObject.AddBoxObject(Interface.Properties.Resources.string_box, "", true, false, null, true, true, -1);
            CustomCamera.AddNewCamera(0, Interface.Properties.Resources.string_camera);

            UsingFileName = "";
            AllDataChangeFlg = false;
            UndoAdmin.ClearAllUndoData();
            MainWindow.window.Activate();
            MainWindow.window.Focus();
            PropertyWindowAdmin.ChangePropertyWindow();


            //背景は初期化する
            BackGroundTexture.mainViewTexture = null;
            BackGroundTexture.cameraViewTexture = null;

            //初期ファイルがあるならそれを開く
            if (Interface.Licence.Check() && Interface.Properties.Settings.Default.InitTwdFilePath != "" && File.Exists(Interface.Properties.Settings.Default.InitTwdFilePath))
            {
                ReadTwd(false, Interface.Properties.Settings.Default.InitTwdFilePath, false, false);
            }
        }
    }

    /// <summary>
    /// Root object of a .twd file: what SaveAction fills and writes, and what ReadTwd reads and
    /// passes to AddObject.
    /// </summary>
    [Serializable()]
    public class TwdNode
    {
        public List<TwdObjectNode> ObjetList;
        public List<CameraTagData> CameraList;
        public CameraTagData WorkingCameraData;
        public EffectSetting effect;
        public int Version;
        public byte[] thumbnail;
        public BackGroundTextureNode mainViewBackGround;
        public BackGroundTextureNode cameraViewBackGround;
        public TwdNode()
        {
            ObjetList = new List<TwdObjectNode>();
            CameraList = new List<CameraTagData>();
            mainViewBackGround = null;
            cameraViewBackGround = null;
        }
    }

    /// <summary>
    /// One object from the object list with its editor settings and its tag data; the constructor
    /// makes every part visible, drawing on, alpha drawing off and the eye colour empty.
    /// </summary>
    [Serializable()]
    public class TwdObjectNode
    {

        public string ObjectName;
        public string EyeBackColor;
        public bool ObjectDrawFlg;
        public bool AlphaDrawFlg;
        public bool[] VisiblePartsFlg;
        public PropertyWindowType type;
        public List<Data> TagList;
        public TwdObjectNode()
        {
            TagList = new List<Data>();
            EyeBackColor = "";
            ObjectDrawFlg = true;
            AlphaDrawFlg = false;
            VisiblePartsFlg = new bool[24];
            for (int i = 0; i < VisiblePartsFlg.Length; i++)
            {
                VisiblePartsFlg[i] = true;
            }
        }
    }

}
