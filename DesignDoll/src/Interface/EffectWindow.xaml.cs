using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DesignDoll;

namespace Interface
{
	/// <summary>
	/// エフェクトの編集ウィンドウ
	/// 編集中の値はそのまま EffectAdmin.Settings に反映してプレビューする
	/// </summary>
	public partial class EffectWindow : Window
	{
		static EffectWindow win;

		/// <summary>開く前のエフェクト(キャンセル時に戻す)</summary>
		EffectSetting beforeSetting;
		/// <summary>編集中のエフェクトファイル(""なら新規)</summary>
		string effectPath;
		bool saveFlg = false;

		/// <summary>エフェクトウィンドウを操作中か(メインウィンドウが非アクティブでも描画を続ける)</summary>
		public static bool WindowIsActive
		{
			get { return win != null && win.IsActive; }
		}

		public EffectWindow()
		{
			InitializeComponent();

			if (Interface.Properties.Settings.Default.TabletFlicksHide)
				SetPropClass.HideTabletEffect(this);

			Opacity = Interface.Properties.Settings.Default.EffectWindowOpacity;
			WindowBar.MouseLeftButtonDown += (s, e) => DragMove();
			WindowCloseButton.MouseLeftButtonDown += (s, e) => Close();
			Closing += delegate {
				LayoutSetting.SaveEffectWindow(this);
				if (!saveFlg)
				{
					EffectAdmin.Settings = beforeSetting;
					EffectAdmin.Settings.Apply();
				}
				win = null;
			};
		}

		/// <summary>
		/// エフェクトの編集を開始する
		/// </summary>
		/// <param name="path">編集するエフェクトファイル(""なら今のエフェクトから新規作成)</param>
		static public void Show(Window owner, string path)
		{
			if (win != null) win.Close();

			win = new EffectWindow();
			win.Owner = owner;
			win.effectPath = path;
			win.beforeSetting = EffectAdmin.Settings;
			if (path == "")
			{
				EffectAdmin.Settings = EffectAdmin.Settings.CloneDeep();
			}
			else
			{
				EffectIconAdmin.Load(path);
			}
			win.SetControls();
			win.Show();
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			LayoutSetting.LoadEffectWindow(this);
		}

		/// <summary>
		/// 各コントロールに値を表示し、変更を EffectAdmin.Settings に反映するようにする
		/// </summary>
		void SetControls()
		{
			foreach (DockPanel row in ParameterPanel.Children.OfType<DockPanel>())
			{
				FrameworkElement control = (FrameworkElement)row.Children[1];
				FieldInfo field = typeof(EffectSetting).GetField((string)control.Tag);
				Slider slider = control as Slider;
				if (slider != null)
				{
					slider.Value = (float)field.GetValue(EffectAdmin.Settings);
					slider.ValueChanged += (s, e) => {
						field.SetValue(EffectAdmin.Settings, (float)slider.Value);
						EffectAdmin.Settings.Apply();
					};
					continue;
				}

				Button button = (Button)control;
				Microsoft.Xna.Framework.Vector3 color = (Microsoft.Xna.Framework.Vector3)field.GetValue(EffectAdmin.Settings);
				button.Background = new SolidColorBrush(Color.FromRgb((byte)(color.X * 255), (byte)(color.Y * 255), (byte)(color.Z * 255)));
				button.Click += (s, e) => {
					var cd = new System.Windows.Forms.ColorDialog();
					cd.AllowFullOpen = true;
					cd.FullOpen = true;
					Color c = ((SolidColorBrush)button.Background).Color;
					cd.Color = System.Drawing.Color.FromArgb(c.R, c.G, c.B);
					if (cd.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
					button.Background = new SolidColorBrush(Color.FromRgb(cd.Color.R, cd.Color.G, cd.Color.B));
					field.SetValue(EffectAdmin.Settings, new Microsoft.Xna.Framework.Vector3(cd.Color.R, cd.Color.G, cd.Color.B) / 255f);
					EffectAdmin.Settings.Apply();
				};
			}
		}

		// OKボタン押下：新規ならエフェクトを追加、編集ならファイルを上書きして、既定のエフェクトにする
		void Button_OkClick(object sender, RoutedEventArgs e)
		{
			saveFlg = true;
			if (effectPath == "")
			{
				EffectIconAdmin.AddIcon();
			}
			else
			{
				MainWindow.UsingWriteStream(EffectAdmin.Settings, effectPath);
				EffectIconAdmin.RemakeIcon(effectPath);
			}
			EffectIconAdmin.Save("_effect", EffectAdmin.Settings);
			Close();
		}

		// Cancelボタン押下
		void Button_CancelClick(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
