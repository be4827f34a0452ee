/*
 * Base WPF user control carrying a bool IsMultiSelected dependency property that defaults to
 * false; UC_MorphIcon derives from it.
 */
using System.Windows;
using System.Windows.Controls;

namespace DesignDoll
{
    /// <summary>
    /// 複数選択中を表示
    /// </summary>
    public class UC_IsMultiSelected : UserControl
    {
        private const bool DEFAULT = false;

        /// <summary>
        /// Registered on UC_IsMultiSelected, so every derived control shares this property and its
        /// false default.
        /// </summary>
        public static readonly DependencyProperty IsMultiSelectedProperty =
            DependencyProperty.Register("IsMultiSelected", typeof(bool), typeof(UC_IsMultiSelected), new FrameworkPropertyMetadata(DEFAULT));
        public UC_IsMultiSelected()
        {
            this.IsMultiSelected = DEFAULT;
        }

        /// <summary>
        /// 複数選択中かどうか
        /// </summary>
        public bool IsMultiSelected
        {
            get { return (bool)GetValue(IsMultiSelectedProperty); }
            set { SetValue(IsMultiSelectedProperty, value); }
        }
    }
}
