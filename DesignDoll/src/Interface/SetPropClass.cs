using System.Windows;
using System.Windows.Input;

namespace Interface
{
    /// <summary>
    /// ウィンドウのプロパティ設定
    /// </summary>
    public static class SetPropClass
    {
        /// <summary>
        /// タブレットのフリック機能と振りフィードバックを無効にする（子要素にも継承される）
        /// </summary>
        public static void HideTabletEffect(Window window)
        {
            Stylus.SetIsFlicksEnabled(window, false);
            Stylus.SetIsPressAndHoldEnabled(window, false);
            Stylus.SetIsTapFeedbackEnabled(window, false);
            Stylus.SetIsTouchFeedbackEnabled(window, false);
        }
    }
}
