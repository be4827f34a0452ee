using System;
using System.Windows;

namespace Interface
{
    /// <summary>
    /// レイヤーウィンドウとその素材バー（移動と閉じるためのタイトルバー）の管理
    /// 絵の更新はDrawModeをLayerWindowにしてMainWindow.DrawActionに頼む
    /// </summary>
    public static class LayerWindowAdmin
    {
        public static LayerImageWindow layerImageWindow;
        public static Window CaptionBarWindow;

        //絵を描き直すフラグ
        private static bool remakeFlg;

        /// <summary>
        /// 開いていなければ開き、開いていれば閉じる
        /// </summary>
        public static void ShowLayerWindow()
        {
            if (CaptionBarWindow != null)
            {
                CaptionBarWindow.Close();
                return;
            }

            layerImageWindow = new LayerImageWindow();
            CaptionBarWindow = new Window();
            CaptionBarWindow.Title = "Layer";
            CaptionBarWindow.WindowStyle = WindowStyle.ToolWindow;
            CaptionBarWindow.ResizeMode = ResizeMode.NoResize;
            CaptionBarWindow.ShowInTaskbar = false;
            CaptionBarWindow.Topmost = true;
            CaptionBarWindow.Width = 240;
            CaptionBarWindow.SizeToContent = SizeToContent.Height;
            CaptionBarWindow.Left = MainWindow.window.Left + 50;
            CaptionBarWindow.Top = MainWindow.window.Top + 50;
            CaptionBarWindow.LocationChanged += CaptionBarWindow_LocationChanged;
            CaptionBarWindow.Closed += CaptionBarWindow_Closed;

            CaptionBarWindow.Show();
            layerImageWindow.Show();
            CaptionBarWindow_LocationChanged(null, null);
            CheckLayerWindow();
            MainWindow.window.Activate();
        }

        /// <summary>
        /// シーンが変わった時に呼ばれる：開いていれば絵を描き直す
        /// </summary>
        public static void CheckLayerWindow()
        {
            if (layerImageWindow != null) remakeFlg = true;
        }

        /// <summary>
        /// タイマーから毎回呼ばれる：ほかの描画を待ってから描き直しを頼む
        /// </summary>
        public static void Update(long elapsed)
        {
            if (!remakeFlg || layerImageWindow == null) return;
            if (MainWindow.DrawMode != MainWindow.DrawModeType.Normal) return;
            MainWindow.DrawMode = MainWindow.DrawModeType.LayerWindow;
            remakeFlg = false;
        }

        //レイヤーウィンドウは素材バーの下についていく
        private static void CaptionBarWindow_LocationChanged(object sender, EventArgs e)
        {
            layerImageWindow.Left = CaptionBarWindow.Left;
            layerImageWindow.Top = CaptionBarWindow.Top + CaptionBarWindow.ActualHeight;
        }

        private static void CaptionBarWindow_Closed(object sender, EventArgs e)
        {
            layerImageWindow.Close();
            layerImageWindow = null;
            CaptionBarWindow = null;
            remakeFlg = false;
            //頼んだ描き直しが残っていれば取り消す
            if (MainWindow.DrawMode == MainWindow.DrawModeType.LayerWindow) MainWindow.DrawMode = MainWindow.DrawModeType.Normal;
        }
    }
}
