/*
 * Declares the state the main window's partial class shares across its parts: a static reference
 * to the window, the XNA object, a stopwatch, and public static flags that any code can read or
 * set without a window reference.
 */
using Microsoft.Win32;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using DesignDoll;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.Xna.Framework;

namespace Interface
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Being static, it reaches a single window from anywhere, and it stays null until
        /// something assigns it.
        /// </summary>
        public static MainWindow window;

        private DesignDoll.XNAObject xnaObject;

        private System.Diagnostics.Stopwatch sw;

        /// <summary>
        /// Private but static, so it is shared by every MainWindow instance, unlike the instance
        /// fields beside it.
        /// </summary>
        private static bool DrawingFlg = false;
        private System.Windows.Point ViewWindowWorldPos;

        /// <summary>
        /// Public and static, so any code can read or overwrite it between uses.
        /// </summary>
        public static int WheelDelta;

        //読み込み時のスプラッシュ用
        SplashScreen splash = new SplashScreen("Background.png");

        //XNAのフレーム更新を止めるフラグ
        public static bool DrawStopFlg = false;

        //XNAのゲームUpdater更新を止めるフラグ
        public static bool UpdateStopFlg = false;

        //WPF側の表示の更新を止めるフラグ
        public static bool StopTimerFlg = false;

        //保存せず終了する時用のフラグ
        public static bool StopClosingSaveFlg = false;

        //Windowのサイズを変更中のフラグ
        public static bool ResizingFlg = false;

        //カメラビュー表示に変更する時のフラグ
        public static bool CustomCameraFlg = false;

        //KinectやPS3を使わない時のスクリーンショットの範囲
        public static System.Windows.Int32Rect ScreenShotRect;

        //別のポップアップから生成したToolTipの親は変更できないっぽいので退避
        private static System.Windows.FrameworkElement ToolTipParentElement = null;

        /// <summary>
        /// Starts false, the default for a static bool, until code assigns it.
        /// </summary>
        public static bool SystemParametersSwapButtons;

        public static MainWindow.DrawModeType DrawMode;

        /// <summary>
        /// Unlike the static flags above, each window instance keeps its own copy, starting false.
        /// </summary>
        private bool _LightReverseFlg = false;

        //マウスの左ボタンクリック箇所
        private static System.Windows.Point _clickPos;

        //ドラッグ移動するオブジェクト（メインビューオブジェクト移動時に使用）
        public static UC_ObjectListNode _ClickObj;

        //子タグのドラッグ＆ドロップ（登録・移動）時に使用
        public static UC_Tag _ClickTag;

    }
}
