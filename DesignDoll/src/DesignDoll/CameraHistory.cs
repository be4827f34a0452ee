/*
 * Keeps two lists of camera snapshots, one for the camera view and one for the 3D view, and lets
 * the user click an entry to restore it. A periodic Update call watches the "changing" flags that
 * other code sets, and after the mouse is released it asks MakeUndo to deep-copy the live camera
 * into a new CameraHistoryNode at the end of the matching StackPanel. A node counts as selected
 * when its left border thickness is 1. Clicking a node selects it, applies its data and sets the
 * list's undo flag. The next snapshot then deletes every entry after the selected one before
 * appending, so the history never branches.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Media;
using Interface;
using System.Windows.Media.Effects;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Xna.Framework;


namespace DesignDoll
{
    internal class CameraHistory
    {
        /// <summary>
        /// カメラビュー：操作中フラグ
        /// </summary>
        public static bool ChangeCustomCameraPropertyFlg = false;

        /// <summary>
        /// 三次元ビュー：操作中フラグ
        /// </summary>
        public static bool ChangeCameraPropertyFlg = false;

        /// <summary>
        /// Set by Init; until then MakeUndo returns without adding anything and SelectNode does
        /// nothing.
        /// </summary>
        public static StackPanel CameraHistoryList_CameraView = null;

        public static StackPanel CameraHistoryList_3DView = null;

        /// <summary>
        /// True after the user restores an entry of this list; MakeUndo reads and clears it to
        /// decide whether to prune newer entries.
        /// </summary>
        public static bool UndoFlg_CameraView = false;

        public static bool UndoFlg_3DView = false;

        public static CameraHistoryTitle title_CameraView = new CameraHistoryTitle();

        public static CameraHistoryTitle title_3DView = new CameraHistoryTitle();

        public static void Init(StackPanel list_CameraView, StackPanel list_3DView)
        {
            CameraHistoryList_CameraView = list_CameraView;
            CameraHistoryList_3DView = list_3DView;
            // Besides storing the panels, Init hooks the popup so both lists scroll to their
            // selected entry each time it opens.
            MainWindow.window.CameraHistoryPopup.Opened += CameraHistoryPopup_Opened;
            dynamic xna = MainWindow.MainFunc;
            // Installs a Func<bool> into slot 8 of the dynamic MainFunc that range-checks entries
            // 6 and 1 of XNAObject.ResourceData; entry 1 must lie in 1..12 and entry 6 must be at
            // most 12.
            xna[8] = new Func<bool>(() =>
            {
                dynamic resource = XNAObject.ResourceData;
                return
                    (
                        resource[6] <= 12
                    )
                    &&
                    (
                        1 <= resource[1]
                    )
                    &&
                    (
                        resource[1] <= 12
                    );
            });
        }
        //いまのとこ、カメラ移動終わりそうなので選択してくれたらいいんでね？作戦
        private static void CameraHistoryPopup_Opened(object sender, EventArgs e)
        {
            // The camera-view history only responds while the custom camera expander is open;
            // otherwise it is disabled and drawn at 0.4 opacity.
            if (MainWindow.window.CustomCameraExpander.IsExpanded)
            {
                MainWindow.window.CameraHistoryPanel_CameraView.IsEnabled = true;
                MainWindow.window.CameraHistoryPanel_CameraView.Opacity = 1.0;
            }
            else
            {
                MainWindow.window.CameraHistoryPanel_CameraView.IsEnabled = false;
                MainWindow.window.CameraHistoryPanel_CameraView.Opacity = 0.4;
            }
            PanelSelectHelper(MainWindow.window.CameraHistoryPanel_CameraView, MainWindow.window.CameraHistoryViewer_CameraView, ref CameraHistory.UndoFlg_CameraView);
            PanelSelectHelper(MainWindow.window.CameraHistoryPanel_3DView, MainWindow.window.CameraHistoryViewer_3DView, ref CameraHistory.UndoFlg_3DView);
        }

        /// <summary>
        /// Finds the selected node, measures its top relative to the viewer and scrolls by that
        /// amount so it ends up at the top. If no node is selected, the last node is marked
        /// selected and the undo flag is set. An empty panel leaves offsetY at 0, so the scroll
        /// position is unchanged.
        /// </summary>
        private static void PanelSelectHelper(StackPanel p, ScrollViewer v, ref bool undoFlg)
        {
            //選択されているとこからちょっとオフセット
            double offsetY = 0;
            for (int i = 0; i < p.Children.Count; i++)
            {
                CameraHistoryNode node = p.Children[i] as CameraHistoryNode;
                if (node.BorderThickness.Left == 1)
                {
                    System.Windows.Point p0 = node.TranslatePoint(new System.Windows.Point(0.0, 0.0), v);
                    offsetY = p0.Y;
                    break;
                }
                if (i == p.Children.Count - 1)
                {
                    offsetY = node.TranslatePoint(new System.Windows.Point(0.0, 0.0), v).Y;
                    node.BorderThickness = new Thickness(1.0);
                    undoFlg = true;
                }
            }
            //縦、横でStepが変わるかは知らん
            v.ScrollToVerticalOffset(v.VerticalOffset + offsetY);
        }

        /// <summary>
        /// Time summed across Update calls and reset to 0 once it passes 500, so any excess beyond
        /// 500 is dropped.
        /// </summary>
        private static long totalTime;

        /// <summary>
        /// 疑似イベント用。
        /// </summary>
        public static void Update(long time)
        {
            //0.5秒に1回だけ 
            totalTime += time;
            // With calls every 100, the fifth call reaches exactly 500 and still returns; the
            // sixth (600) gets through.
            if (totalTime <= 500)
                return;
            totalTime = 0;

            //マウスくりっくしてるときは発見しない
            if ((System.Windows.Forms.Control.MouseButtons & System.Windows.Forms.MouseButtons.Left) == System.Windows.Forms.MouseButtons.Left)
                return;
            if ((System.Windows.Forms.Control.MouseButtons & System.Windows.Forms.MouseButtons.Right) == System.Windows.Forms.MouseButtons.Right)
                return;
            if ((System.Windows.Forms.Control.MouseButtons & System.Windows.Forms.MouseButtons.Middle) == System.Windows.Forms.MouseButtons.Middle)
                return;

            //操作中フラグアレば発見してUndoリストに追加。ヨコ
            if (CustomCamera.SelectCameraData != null && ChangeCustomCameraPropertyFlg)
            {
                ChangeCustomCameraPropertyFlg = false;
                CameraHistory.MakeUndo(CameraHistoryNode.ListType.LIST_CAMERAVIEW);
            }
            //操作中フラグアレば発見してUndoリストに追加。タテ
            else if (Camera.WorkingTagCamera != null && ChangeCameraPropertyFlg)
            {
                ChangeCameraPropertyFlg = false;
                CameraHistory.MakeUndo(CameraHistoryNode.ListType.LIST_3DVIEW);
            }
        }

        /// <summary>
        /// 現在のカメラから過去データ生成してCameraHistoryListに突っ込む
        /// </summary>
        public static void MakeUndo(CameraHistoryNode.ListType type)
        {

            // MakeUndo returns without adding anything when the list's panel or its camera data is
            // null.
            CameraTagData cameraData = null;
            StackPanel list = null;
            bool undoFlg = false;
            string title = "";
            switch (type)
            {
                case CameraHistoryNode.ListType.LIST_CAMERAVIEW:
                    if (CustomCamera.SelectCameraData == null || CameraHistoryList_CameraView == null) return;
                    list = CameraHistoryList_CameraView;
                    // A deep copy, so later edits to the live camera do not alter the stored
                    // snapshot.
                    cameraData = DeepCopy.CloneDeep<CameraTagData>(CustomCamera.SelectCameraData);
                    undoFlg = UndoFlg_CameraView;
                    // The flag is consumed here, so only the first snapshot after a restore prunes
                    // the list.
                    UndoFlg_CameraView = false;
                    title = title_CameraView.GetTitle();
                    break;
                case CameraHistoryNode.ListType.LIST_3DVIEW:
                default:
                    if (Camera.WorkingTagCamera == null || CameraHistoryList_3DView == null) return;
                    list = CameraHistoryList_3DView;
                    cameraData = DeepCopy.CloneDeep<CameraTagData>(Camera.WorkingTagCamera);
                    undoFlg = UndoFlg_3DView;
                    UndoFlg_3DView = false;
                    title = title_3DView.GetTitle();
                    break;
            }

            //アンドゥしてたらアンドゥ履歴の選択しているのから先の枝葉は消去
            if (undoFlg) 
            {
                // Walks backwards from the newest entry, deleting each one until it reaches the
                // selected node, whose selection border is then cleared. If no node is selected,
                // the whole list is emptied.
                for (int i = list.Children.Count - 1; 0 <= i; i--)
                {
                    CameraHistoryNode c = list.Children[i] as CameraHistoryNode;
                    if (c.BorderThickness.Left == 1)
                    {
                        c.BorderThickness = new Thickness(0.0);
                        break;
                    }
                    list.Children.RemoveAt(i);
                }
            }

            list.Children.Add(new CameraHistoryNode(title, cameraData, type));

            //作りすぎると重くなるから制限。
            if (list.Children.Count > 50)
            {
                // Keeps at most 50 entries: adding a 51st removes the oldest at index 0.
                list.Children.RemoveAt(0);
            }
            LayerWindowAdmin.CheckLayerWindow();

        }

        /// <summary>
        /// Clears both flags and both panels, then seeds each list with one snapshot of the current
        /// camera state.
        /// </summary>
        public static void Reset()
        {
            CameraHistory.ChangeCustomCameraPropertyFlg = false;
            CameraHistory.ChangeCameraPropertyFlg = false;
            CameraHistory.UndoFlg_CameraView = false;
            CameraHistory.UndoFlg_3DView = false;
            MainWindow.window.CameraHistoryPanel_CameraView.Children.Clear();
            MainWindow.window.CameraHistoryPanel_3DView.Children.Clear();
            CameraHistory.MakeUndo(CameraHistoryNode.ListType.LIST_CAMERAVIEW);
            CameraHistory.MakeUndo(CameraHistoryNode.ListType.LIST_3DVIEW);
        }
    }


    /// <summary>
    /// A rounded Border showing the entry's title; it carries the snapshot and which list it
    /// belongs to. Its thickness doubles as the selected marker (1 selected, 0 not).
    /// </summary>
    class CameraHistoryNode : Border
    {
        public CameraTagData data;
        public ListType type;
        public enum ListType : int
        {
            LIST_CAMERAVIEW,
            LIST_3DVIEW
        }
        public CameraHistoryNode(String title, CameraTagData data, ListType type)
        {
            this.Margin = new Thickness(1);
            this.CornerRadius = new CornerRadius(5);
            this.BorderThickness = new Thickness(0);
            this.BorderBrush = (SolidColorBrush)Application.Current.Resources["MySelectIconBack_Brush"];
            this.Background = System.Windows.Media.Brushes.Transparent;
            this.Cursor = System.Windows.Input.Cursors.Hand;
            this.data = data;
            this.type = type;
            TextBlock text = new TextBlock();
            text.Text = title;
            text.Foreground = (SolidColorBrush)Application.Current.Resources["MyFontWhite_Brush"];
            this.Child = text;
            // The handler is static and recovers the node from the sender.
            this.PreviewMouseLeftButtonUp += NodeClick;
        }

        /// <summary>
        /// クリックされてなにかの操作ができるよ
        /// </summary>
        private static void NodeClick(object sender, MouseButtonEventArgs e)
        {
            CameraHistoryNode c = sender as CameraHistoryNode;
            if (c == null) return;

            //もう選択されてるじゃん…っていうとき
            if (c.BorderThickness.Left == 1) return;

            //違うの選ぶ。選んだ枠。
            SelectNode(c);

            switch (c.type)
            {
                case ListType.LIST_CAMERAVIEW:
                    // Restores the snapshot into the live camera, then sets the undo flag so the
                    // next snapshot discards the entries after this one.
                    CustomCamera.SelectCameraData.ApplyUndo(c.data);
                    CameraHistory.UndoFlg_CameraView = true;
                    CustomCamera.propertyWindow_Camera.AllPropertyChanged();
                    EyeLevel.OnRemakeFlg();
                    break;
                case ListType.LIST_3DVIEW:
                default:
                    Camera.WorkingTagCamera.ApplyUndo(c.data);
                    CameraHistory.UndoFlg_3DView = true;
                    Camera.propertyWindow_WorkingCamera.AllPropertyChanged();
                    break;
            }

            // Requests a redraw so the restored camera appears immediately.
            EffectAdmin.OneDrawFlg = true;
            LayerWindowAdmin.CheckLayerWindow();
        }

        /// <summary>
        /// Marks only the given node as selected in the list matching its type, giving every other
        /// node a zero border.
        /// </summary>
        private static void SelectNode(CameraHistoryNode select)
        {
            //選んだ奴はどっちに属してるのか

            StackPanel list = null;
            switch (select.type)
            {
                case ListType.LIST_CAMERAVIEW:
                    list = CameraHistory.CameraHistoryList_CameraView;
                    break;
                case ListType.LIST_3DVIEW:
                default:
                    list = CameraHistory.CameraHistoryList_3DView;
                    break;
            }
            if (list == null) return;

            //同じ場所のデータを探して。枠表示ON/OFF
            foreach (CameraHistoryNode h in list.Children)
            {
                if (h == select)
                {
                    if (h.BorderThickness.Left != 1)
                    {
                        h.BorderThickness = new Thickness(1.0);
                    }
                }
                else if (h != select)
                {
                    if (h.BorderThickness.Left != 0)
                    {
                        h.BorderThickness = new Thickness(0.0);
                    }
                }
            }


        }
    }
}
