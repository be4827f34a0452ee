/*
 * Plain window with no logic of its own; the constructor only loads its XAML and, when the setting
 * asks for it, hides tablet flick effects.
 */
using DesignDoll;
using System.Windows;
using System.Windows.Media.Animation;

namespace Interface
{
    /// <summary>
    /// WaitingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class WaitingWindow : Window
    {
        #region コンストラクタ
        public WaitingWindow()
        {
            InitializeComponent();
            //フリックキーの無効化
            if (Properties.Settings.Default.TabletFlicksHide)
            {
                SetPropClass.HideTabletEffect(this);
            }
        }
        #endregion
    }
}
