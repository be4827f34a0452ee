/*
 * Shows a modal settings dialog that copies the application's Settings into color swatches, text
 * boxes, check boxes and combo boxes, and on OK writes the edited values back, saves them and
 * reapplies them to the running renderer. Show creates the instance in the static win field, fills
 * every control from Settings.Default, then blocks in ShowDialog. Button_OkClick calls
 * SaveSetting, which reads the controls in the opposite direction, saves, and calls the static
 * Load. Load pauses the main timer, pushes settings into the camera, UI resources, multisample,
 * key config and shadow map, then restarts the timer. loadSetting is the startup path: it
 * reconciles the stored settings version with the assembly version before calling Load without
 * touching multisampling.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using System.Xml.Serialization;
using DesignDoll;
using Microsoft.Xna.Framework;
using System.Diagnostics;

namespace Interface
{
	public partial class EnvironmentWindow : Window
	{
		/// <summary>
		/// Instance created by the most recent Show call; the Closing handler, OnSourceInitialized
		/// and parts of SaveSetting act on this field rather than on this.
		/// </summary>
		static EnvironmentWindow win;
		
		/// <summary>
		/// Set to true while KeyCombobox_SelectionChanged changes a combo box itself, so the nested
		/// SelectionChanged events that change raises return at once instead of running the
		/// duplicate-key check again.
		/// </summary>
		public bool SelectionChangedReturnFlg = false;
		public EnvironmentWindow()
		{
			InitializeComponent();

			// When the flick-hide option is on, tablet effects are switched off for this window as
			// well.
			if (Interface.Properties.Settings.Default.TabletFlicksHide)
				SetPropClass.HideTabletEffect(this);

			// The window draws its own title bar, so dragging WindowBar moves the window and the
			// close glyph behaves exactly like Cancel.
			WindowBar.MouseLeftButtonDown += DragMove;
			WindowCloseButton.MouseLeftButtonDown += Button_CancelClick;
			// Runs on every close, whether through OK, Cancel or the close glyph, so the window
			// layout is saved even when settings are not.
			Closing += delegate {
				LayoutSetting.SaveEnvironmentWindow(win);
			};
		}

		/// <summary>
		/// Builds, positions, fills and shows the dialog; the call returns only after the modal
		/// dialog has closed.
		/// </summary>
		static public void Show(Window owner)
		{
			win = new EnvironmentWindow();
			win.Owner = owner;

			// 位置調整
			if (owner.WindowState != System.Windows.WindowState.Normal)
			{
				// A maximized or minimized owner's Left and Top do not describe where it is drawn,
				// so the dialog is centered on the owner's size measured from the screen origin
				// instead.
				win.Left = owner.ActualWidth / 2 - 250;
				win.Top = owner.ActualHeight / 2 - 150;
			}
			else
			{
				// Places the top-left corner 250 left of and 150 above the owner's center; for
				// example, an owner at Left 100 with ActualWidth 1000 gives Left = 100 + 500 - 250
				// = 350.
				win.Left = owner.Left + owner.ActualWidth / 2 - 250;
				win.Top = owner.Top + owner.ActualHeight / 2 - 150;
			}

			// Two color encodings are mirrored into the swatches: XNA Color settings copy their R,
			// G and B bytes directly, while Vector3 settings hold 0 to 1 floats that are
			// multiplied by 255. Alpha is dropped in both cases.
			Interface.Properties.Settings settings = Interface.Properties.Settings.Default;

			// 背景色
			win.Border_3DViewBackColor1.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(settings.MainViewBackGroundColor1.R, settings.MainViewBackGroundColor1.G, settings.MainViewBackGroundColor1.B));
			win.Border_3DViewBackColor2.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(settings.MainViewBackGroundColor2.R, settings.MainViewBackGroundColor2.G, settings.MainViewBackGroundColor2.B));
			win.Border_3DViewBackColor3.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(settings.MainViewBackGroundColor3.R, settings.MainViewBackGroundColor3.G, settings.MainViewBackGroundColor3.B));
			win.Border_GroundBorderColor.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(settings.ViewBackBorderColor.R, settings.ViewBackBorderColor.G, settings.ViewBackBorderColor.B));
			win.Border_PoseControllerColor.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(settings.PoseControllerColor.R, settings.PoseControllerColor.G, settings.PoseControllerColor.B));
			win.Border_SelectPoseControllerColor.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(settings.PoseControllerSelectColor.R, settings.PoseControllerSelectColor.G, settings.PoseControllerSelectColor.B));
			win.Border_MiniViewPoseControllerColor.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(settings.PoseControllerMiniViewColor.R, settings.PoseControllerMiniViewColor.G, settings.PoseControllerMiniViewColor.B));
			// The byte cast truncates rather than rounds, so a stored component of 0.5 becomes
			// 127.5 and then 127.
			win.Border_FKControlerXColor.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)(settings.FKControlerXColor.X * 255), (byte)(settings.FKControlerXColor.Y * 255), (byte)(settings.FKControlerXColor.Z * 255)));
			win.Border_FKControlerYColor.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)(settings.FKControlerYColor.X * 255), (byte)(settings.FKControlerYColor.Y * 255), (byte)(settings.FKControlerYColor.Z * 255)));
			win.Border_FKControlerZColor.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)(settings.FKControlerZColor.X * 255), (byte)(settings.FKControlerZColor.Y * 255), (byte)(settings.FKControlerZColor.Z * 255)));

			win.Border_ImportManipuratorXColor.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)(settings.ImportManipuratorXColor.X * 255), (byte)(settings.ImportManipuratorXColor.Y * 255), (byte)(settings.ImportManipuratorXColor.Z * 255)));
			win.Border_ImportManipuratorYColor.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)(settings.ImportManipuratorYColor.X * 255), (byte)(settings.ImportManipuratorYColor.Y * 255), (byte)(settings.ImportManipuratorYColor.Z * 255)));
			win.Border_ImportManipuratorZColor.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)(settings.ImportManipuratorZColor.X * 255), (byte)(settings.ImportManipuratorZColor.Y * 255), (byte)(settings.ImportManipuratorZColor.Z * 255)));
			win.Border_BoxColor.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(settings.BoxColor.R, settings.BoxColor.G, settings.BoxColor.B));
			win.Border_SelectBoxColor.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(settings.SelectBoxColor.R, settings.SelectBoxColor.G, settings.SelectBoxColor.B));
			win.Border_DisableBoxColor.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(settings.DisableBoxColor.R, settings.DisableBoxColor.G, settings.DisableBoxColor.B));
			win.Border_ImportModelColor.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)(settings.ImportModelColor.X * 255), (byte)(settings.ImportModelColor.Y * 255), (byte)(settings.ImportModelColor.Z * 255)));
			win.Border_ImportModelShadowColor.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)(settings.ImportModelShadowColor.X * 255), (byte)(settings.ImportModelShadowColor.Y * 255), (byte)(settings.ImportModelShadowColor.Z * 255)));

			// The window gradient colors are already WPF Colors, so they are used as is, including
			// their alpha.
			win.Border_WindowTopColor.Background = new System.Windows.Media.SolidColorBrush(settings.WindowTopColor);
			win.Border_WindowBottomColor.Background = new System.Windows.Media.SolidColorBrush(settings.WindowBottomColor);

			// テキストボックス系
			win.TextBox_MouseRotH.BindText = settings.MouseRotH.ToString();
			// Numbers are shown with ToString and parsed back with float.Parse or int.Parse in
			// SaveSetting, both under the current culture, so the text round-trips on the same
			// machine.
			win.TextBox_MouseRotW.BindText = settings.MouseRotW.ToString();
			win.TextBox_MouseScale.BindText = settings.MouseScale.ToString();
			win.TextBox_MouseTrans.BindText = settings.MouseTrans.ToString();
			win.TextBox_PositionManipuratorRange.BindText = settings.PositionManipuratorRange.ToString();
			win.TextBox_FKControlerRange.BindText = settings.FKControlerRange.ToString();
			win.TextBox_ImportManipuratorRange.BindText = settings.ImportManipuratorRange.ToString();
			win.TextBox_ImportManipuratorAlpha.BindText = settings.ImportManipuratorAlpha.ToString();
			win.TextBox_PositionManipuratorAlpha.BindText = settings.PositionManipuratorAlpha.ToString();
			win.TextBox_FKControlerAlpha.BindText = settings.FKControlerAlpha.ToString();
			win.TextBox_UndoMaxCount.BindText = settings.TextBox_UndoMaxCount.ToString();
			win.TextBox_ShadowMapSize.BindText = settings.ShadowMapSize.ToString();
			win.TextBox_AutoBackupCount.BindText = settings.AutoBackupCount.ToString();
			win.TextBox_AutoBackupTime.BindText = settings.AutoBackupTime.ToString();
			win.TextBox_BackgroundCircleRadius.BindText = settings.BackgroundCircleRadius.ToString();
			win.TextBox_GroundAlpha1.BindText = settings.GroundAlpha1.ToString();
				win.TextBox_GroundAlpha2.BindText = settings.GroundAlpha2.ToString();

			// チェックボックス
			win.tabletFlickHideCheck.IsChecked = settings.TabletFlicksHide;
			// SaveSetting reads these boxes back through IsChecked.Value, which expects each box
			// to hold true or false rather than null.
			win.BoxWireframeCheck.IsChecked = settings.BoxWireframeFlg;
			win.ImportModelWireFrameCheck.IsChecked = settings.ImportModelWireframeFlg;
			win.BoxAddPositionTagCheck.IsChecked = settings.BoxAddPositionTagCheck;
			win.BoxAddImportTagCheck.IsChecked = settings.BoxAddImportTagCheck;
			win.ModelAddImportTagCheck.IsChecked = settings.ModelAddImportTagCheck;
			win.ModelAddSketchTagCheck.IsChecked = settings.ModelAddSketchTagCheck;
			win.GroundAOCheck.IsChecked = settings.GroundAOCheck;
			win.click3DView_RemoveSelectCheck.IsChecked = settings.click3DView_RemoveSelectFlg;
			win.clickModel_ChangeTagCheck.IsChecked = settings.clickModel_ChangeTagFlg;
			win.AlphaObjectClickCheck.IsChecked = settings.AlphaObjectClickFlg;
			win.NumberScreenShotDateInfoCheck.IsChecked = settings.NumberScreenShotDateInfoCheck;
			win.EasyShadowDirCheck.IsChecked = settings.EasyShadowDirFlg;
			win.DrawEyeLevelCheck.IsChecked = settings.DrawEyeLevelCheck;
			win.DrawCameraHeightCheck.IsChecked = settings.DrawCameraHeightCheck;
			win.ShowCameraIconCheck.IsChecked = settings.ShowCameraIconCheck;
			win.AutoBackupCheck.IsChecked = settings.AutoBackupFlg;
			win.GroundBlurCheck.IsChecked = settings.GroundBlurEffectFlg;
			win.AltAndRightMouseCheck.IsChecked = settings.AltAndRightMouseCheckFlg;

			win.TextBox_FPS.BindText = settings.FPS.ToString();
			win.TextBox_EffectWindowOpacity.BindText = settings.EffectWindowOpacity.ToString();
			win.TextBox_AlphaDrawModelOpacity.BindText = settings.AlphaDrawModelOpacity.ToString();

			win.TextBox_UpdateLevel.BindText = settings.UpdateLevel.ToString();
			win.TextBox_ParticleUpdateLevel.BindText = settings.ParticleUpdateLevel.ToString();

			// GroundLen is stored in internal units and shown in user units, rounded to two
			// places. For example, 1.2345 with a UserUnitRange of 100 shows as 123.45, and
			// SaveSetting divides by the same factor to store 1.2345 again.
			win.TextBox_GroundLen.BindText = (Math.Round(settings.GroundLen * PropertyWindow_Scale.UserUnitRange, 2)).ToString();
			win.TextBox_GroundTileCount.BindText = (settings.GroundTileCount).ToString();
			win.AutoFileOpenCheck.IsChecked = settings.AutoFileOpen;

			win.TextBox_MiniViewRange.BindText = settings.MiniViewRange.ToString();
			win.TextBox_MiniViewAlpha.BindText = settings.MiniViewAlpha.ToString();

			win.TextBox_PositionUpdate.BindText = settings.EffectPositionUpdateCount.ToString();
			win.TextBox_VSMUpdate.BindText = settings.EffectVSMUpdateCount.ToString();
			win.TextBox_AOUpdate.BindText = settings.EffectAOUpdateCount.ToString();
			win.TextBox_AOTextureLevel.BindText = settings.EffectAOTextureLevel.ToString();
			win.TextBox_NonSelectModelBright.BindText = settings.NonSelectModelBright.ToString();
			win.TextBox_ViewNear.BindText = settings.View_near.ToString();

			win.TextBox_EasyShadowAlpha.BindText = settings.EasyShadowAlpha.ToString();
			win.TextBox_PoseControllerRange.BindText = settings.PoseControllerRange.ToString();

			win.TwdAddEffectCheck.IsChecked = settings.SaveTwdEffectFlg;
			win.HandZoomCameraCheck.IsChecked = settings.ZoomCamera;

			win.TextBox_BaseModelHeight.BindText = settings.BaseModelHeight.ToString();

			win.TextBox_InitTwdFilePath.BindText = settings.InitTwdFilePath;
			win.TextBox_AutoBackupPath.BindText = settings.AutoBackupPath;
			win.TextBox_NumberScreenShotPath.BindText = settings.NumberScreenShotPath;
			win.TextBox_NumberScreenShotName.BindText = settings.NumberScreenShotName;

			// コンボボックス系
			foreach (ComboBoxItem item in win.Slider_ModelHeightBaseUnit.Items)
			{
				// The unit is matched by the item's display text. If no item's text equals the
				// stored string, the loop ends without changing the selection set in XAML.
				if (item.Content.ToString() == settings.BaseModelHeightUnit)
				{
					win.Slider_ModelHeightBaseUnit.SelectedItem = item;
					break;
				}
			}
			foreach (ComboBoxItem item in win.SliderNumberScreenShotExtension.Items)
			{
				if (item.Content.ToString() == settings.NumberScreenShotExtension)
				{
					win.SliderNumberScreenShotExtension.SelectedItem = item;
					break;
				}
			}

			// These combo boxes are stored by position, so reordering their items in XAML changes
			// what each saved index means.
			win.SliderMultiSample.SelectedIndex = settings.SliderMultiSampleIndex;
			win.SliderEffectMode.SelectedIndex = settings.EffectMode;
			win.SliderEffetMode_Move.SelectedIndex = settings.EffectMode_Move;
			win.SliderMouseMoveBox.SelectedIndex = settings.SliderMouseMoveAxis;
			win.SliderPositionManipuratorScreenPos.SelectedIndex = settings.SliderPositionManipuratorScreenPos;
			win.SliderBackgroundType.SelectedIndex = settings.BackgroundType;

			// KeyConfig.SetCombobox is called with the window every time the key configuration
			// list scrolls.
			win.KeyConfigScrollViewer.ScrollChanged += delegate
			{
				KeyConfig.SetCombobox(win);
			};

			// Paired with ResolutionAdmin.SaveEnvironment in SaveSetting, which receives the same
			// window and settings.
			ResolutionAdmin.LoadEnvironment(win, settings);

			// ウィンドウ表示
			win.ShowDialog();
		}

		/// <summary>
		/// Runs inside ShowDialog, after Show has set the position, so the layout restored here is
		/// applied after the centering.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			LayoutSetting.LoadEnvironmentWindow(win);

			// The size is forced to 600 by 600 after the layout load, which overrides any width or
			// height that LayoutSetting may have restored.
			win.Width = 600;
			win.Height = 600;
		}

		void SaveSetting()
		{
			// Reverses the mapping in Show control by control, then persists the values, applies
			// them through Load and rebuilds the objects that depend on them.
			Interface.Properties.Settings settings = Interface.Properties.Settings.Default;

			System.Windows.Media.SolidColorBrush color;
			// The swatches are read back with an as cast. Show and ColorDialog only ever assign
			// SolidColorBrush instances, which this relies on.
			color = Border_3DViewBackColor1.Background as System.Windows.Media.SolidColorBrush;
			// The three-byte XNA Color constructor gives an alpha of 255, so any alpha on the
			// swatch is not kept.
			settings.MainViewBackGroundColor1 = new Microsoft.Xna.Framework.Color(color.Color.R, color.Color.G, color.Color.B);
			color = Border_3DViewBackColor2.Background as System.Windows.Media.SolidColorBrush;
			settings.MainViewBackGroundColor2 = new Microsoft.Xna.Framework.Color(color.Color.R, color.Color.G, color.Color.B);
			color = Border_3DViewBackColor3.Background as System.Windows.Media.SolidColorBrush;
			settings.MainViewBackGroundColor3 = new Microsoft.Xna.Framework.Color(color.Color.R, color.Color.G, color.Color.B);
			color = Border_GroundBorderColor.Background as System.Windows.Media.SolidColorBrush;
			settings.ViewBackBorderColor = new Microsoft.Xna.Framework.Color(color.Color.R, color.Color.G, color.Color.B);
			color = Border_PoseControllerColor.Background as System.Windows.Media.SolidColorBrush;
			settings.PoseControllerColor = new Microsoft.Xna.Framework.Color(color.Color.R, color.Color.G, color.Color.B);
			color = Border_SelectPoseControllerColor.Background as System.Windows.Media.SolidColorBrush;
			settings.PoseControllerSelectColor = new Microsoft.Xna.Framework.Color(color.Color.R, color.Color.G, color.Color.B);
			color = Border_MiniViewPoseControllerColor.Background as System.Windows.Media.SolidColorBrush;
			settings.PoseControllerMiniViewColor = new Microsoft.Xna.Framework.Color(color.Color.R, color.Color.G, color.Color.B);
			color = Border_BoxColor.Background as System.Windows.Media.SolidColorBrush;
			settings.BoxColor = new Microsoft.Xna.Framework.Color(color.Color.R, color.Color.G, color.Color.B);
			color = Border_SelectBoxColor.Background as System.Windows.Media.SolidColorBrush;
			settings.SelectBoxColor = new Microsoft.Xna.Framework.Color(color.Color.R, color.Color.G, color.Color.B);
			color = Border_DisableBoxColor.Background as System.Windows.Media.SolidColorBrush;
			settings.DisableBoxColor = new Microsoft.Xna.Framework.Color(color.Color.R, color.Color.G, color.Color.B);
			color = Border_ImportModelColor.Background as System.Windows.Media.SolidColorBrush;
			// Dividing by 255 inverts the load-side scaling but not its truncation: a stored 0.5
			// is shown as 127 and comes back as 127 / 255, about 0.498. Further open-and-OK cycles
			// keep that value, because 0.498 * 255 truncates to 127 again.
			settings.ImportModelColor = new Microsoft.Xna.Framework.Vector3(color.Color.R / 255f, color.Color.G / 255f, color.Color.B / 255f);
			color = Border_ImportModelShadowColor.Background as System.Windows.Media.SolidColorBrush;
			settings.ImportModelShadowColor = new Microsoft.Xna.Framework.Vector3(color.Color.R / 255f, color.Color.G / 255f, color.Color.B / 255f);

			color = Border_FKControlerXColor.Background as System.Windows.Media.SolidColorBrush;
			settings.FKControlerXColor = new Microsoft.Xna.Framework.Vector3(color.Color.R / 255f, color.Color.G / 255f, color.Color.B / 255f);
			color = Border_FKControlerYColor.Background as System.Windows.Media.SolidColorBrush;
			settings.FKControlerYColor = new Microsoft.Xna.Framework.Vector3(color.Color.R / 255f, color.Color.G / 255f, color.Color.B / 255f);
			color = Border_FKControlerZColor.Background as System.Windows.Media.SolidColorBrush;
			settings.FKControlerZColor = new Microsoft.Xna.Framework.Vector3(color.Color.R / 255f, color.Color.G / 255f, color.Color.B / 255f);

			color = Border_ImportManipuratorXColor.Background as System.Windows.Media.SolidColorBrush;
			settings.ImportManipuratorXColor = new Microsoft.Xna.Framework.Vector3(color.Color.R / 255f, color.Color.G / 255f, color.Color.B / 255f);
			color = Border_ImportManipuratorYColor.Background as System.Windows.Media.SolidColorBrush;
			settings.ImportManipuratorYColor = new Microsoft.Xna.Framework.Vector3(color.Color.R / 255f, color.Color.G / 255f, color.Color.B / 255f);
			color = Border_ImportManipuratorZColor.Background as System.Windows.Media.SolidColorBrush;
			settings.ImportManipuratorZColor = new Microsoft.Xna.Framework.Vector3(color.Color.R / 255f, color.Color.G / 255f, color.Color.B / 255f);


			settings.WindowTopColor = (Border_WindowTopColor.Background as System.Windows.Media.SolidColorBrush).Color;
			settings.WindowBottomColor = (Border_WindowBottomColor.Background as System.Windows.Media.SolidColorBrush).Color;

			// A parse failure throws out of SaveSetting before settings.Save, so the values
			// assigned above have changed in memory only, and the rest of this method does not
			// run.
			settings.MouseRotW = float.Parse(TextBox_MouseRotW.BindText);
			settings.MouseRotH = float.Parse(TextBox_MouseRotH.BindText);
			settings.MouseScale = float.Parse(TextBox_MouseScale.BindText);
			settings.MouseTrans = float.Parse(TextBox_MouseTrans.BindText);

			// These use int.Parse, so text with a fraction such as "10.5" throws instead of being
			// rounded.
			settings.PositionManipuratorRange = int.Parse(TextBox_PositionManipuratorRange.BindText);
			settings.FKControlerRange = int.Parse(TextBox_FKControlerRange.BindText);
			settings.ImportManipuratorRange = int.Parse(TextBox_ImportManipuratorRange.BindText);

			settings.ImportManipuratorAlpha = float.Parse(TextBox_ImportManipuratorAlpha.BindText);
			settings.PositionManipuratorAlpha = float.Parse(TextBox_PositionManipuratorAlpha.BindText);
			settings.FKControlerAlpha = float.Parse(TextBox_FKControlerAlpha.BindText);

			settings.TextBox_UndoMaxCount = int.Parse(TextBox_UndoMaxCount.BindText);
			settings.ShadowMapSize = int.Parse(TextBox_ShadowMapSize.BindText);

			settings.TabletFlicksHide = tabletFlickHideCheck.IsChecked.Value;

			settings.GroundAOCheck = GroundAOCheck.IsChecked.Value;

			settings.click3DView_RemoveSelectFlg = click3DView_RemoveSelectCheck.IsChecked.Value;
			settings.clickModel_ChangeTagFlg = clickModel_ChangeTagCheck.IsChecked.Value;
			settings.AlphaObjectClickFlg = AlphaObjectClickCheck.IsChecked.Value;

			settings.FPS = int.Parse(TextBox_FPS.BindText);
			settings.EffectWindowOpacity = float.Parse(TextBox_EffectWindowOpacity.BindText);
			settings.AlphaDrawModelOpacity = float.Parse(TextBox_AlphaDrawModelOpacity.BindText);

			settings.UpdateLevel = int.Parse(TextBox_UpdateLevel.BindText);
			settings.ParticleUpdateLevel = int.Parse(TextBox_ParticleUpdateLevel.BindText);
            // Converts user units back to internal units, the inverse of the multiplication in
            // Show.
            settings.GroundLen = float.Parse(TextBox_GroundLen.BindText) / PropertyWindow_Scale.UserUnitRange;
			settings.GroundTileCount = int.Parse(TextBox_GroundTileCount.BindText);
			settings.MiniViewRange = float.Parse(TextBox_MiniViewRange.BindText);
			settings.MiniViewAlpha = float.Parse(TextBox_MiniViewAlpha.BindText);

			settings.EffectPositionUpdateCount = int.Parse(TextBox_PositionUpdate.BindText);
			settings.EffectVSMUpdateCount = int.Parse(TextBox_VSMUpdate.BindText);
			settings.EffectAOUpdateCount = int.Parse(TextBox_AOUpdate.BindText);
			settings.EffectAOTextureLevel = int.Parse(TextBox_AOTextureLevel.BindText);
			settings.NonSelectModelBright = float.Parse(TextBox_NonSelectModelBright.BindText);
			settings.View_near = float.Parse(TextBox_ViewNear.BindText);

			settings.EasyShadowAlpha = float.Parse(TextBox_EasyShadowAlpha.BindText);
			settings.PoseControllerRange = float.Parse(TextBox_PoseControllerRange.BindText);

			settings.AutoBackupCount = int.Parse(TextBox_AutoBackupCount.BindText);
			settings.AutoBackupTime = int.Parse(TextBox_AutoBackupTime.BindText);

			settings.BackgroundCircleRadius = float.Parse(TextBox_BackgroundCircleRadius.BindText);
			settings.GroundAlpha1 = float.Parse(TextBox_GroundAlpha1.BindText);
				settings.GroundAlpha2 = float.Parse(TextBox_GroundAlpha2.BindText);

			settings.AutoFileOpen = AutoFileOpenCheck.IsChecked.Value;
			settings.SaveTwdEffectFlg = TwdAddEffectCheck.IsChecked.Value;
			settings.ZoomCamera = HandZoomCameraCheck.IsChecked.Value;

			settings.BoxWireframeFlg = BoxWireframeCheck.IsChecked.Value;
			settings.ImportModelWireframeFlg = ImportModelWireFrameCheck.IsChecked.Value;

			settings.BoxAddPositionTagCheck = BoxAddPositionTagCheck.IsChecked.Value;
			settings.BoxAddImportTagCheck = BoxAddImportTagCheck.IsChecked.Value;
			settings.ModelAddImportTagCheck = ModelAddImportTagCheck.IsChecked.Value;
			settings.ModelAddSketchTagCheck = ModelAddSketchTagCheck.IsChecked.Value;

			settings.NumberScreenShotDateInfoCheck = NumberScreenShotDateInfoCheck.IsChecked.Value;

			settings.EasyShadowDirFlg = EasyShadowDirCheck.IsChecked.Value;
			settings.DrawEyeLevelCheck = DrawEyeLevelCheck.IsChecked.Value;
			settings.DrawCameraHeightCheck = DrawCameraHeightCheck.IsChecked.Value;
			settings.ShowCameraIconCheck = ShowCameraIconCheck.IsChecked.Value;
			settings.AutoBackupFlg = AutoBackupCheck.IsChecked.Value;
			settings.GroundBlurEffectFlg = GroundBlurCheck.IsChecked.Value;
			settings.AltAndRightMouseCheckFlg = AltAndRightMouseCheck.IsChecked.Value;


			settings.BaseModelHeight = float.Parse(TextBox_BaseModelHeight.BindText);
			// The unit is stored as the selected item's display text, which is the form Show
			// matches against.
			settings.BaseModelHeightUnit = ((ComboBoxItem)Slider_ModelHeightBaseUnit.SelectedItem).Content.ToString();

			settings.EffectMode = SliderEffectMode.SelectedIndex;
			settings.EffectMode_Move = SliderEffetMode_Move.SelectedIndex;
			settings.SliderMouseMoveAxis = SliderMouseMoveBox.SelectedIndex;

			settings.SliderPositionManipuratorScreenPos = SliderPositionManipuratorScreenPos.SelectedIndex;

			settings.BackgroundType = SliderBackgroundType.SelectedIndex;

			settings.SliderMultiSampleIndex = SliderMultiSample.SelectedIndex;

			// These four values are read through win instead of this; the two refer to the same
			// window when it was opened by Show.
			settings.InitTwdFilePath = win.TextBox_InitTwdFilePath.BindText;
			settings.AutoBackupPath = win.TextBox_AutoBackupPath.BindText;
			settings.NumberScreenShotPath = win.TextBox_NumberScreenShotPath.BindText;
			settings.NumberScreenShotName = win.TextBox_NumberScreenShotName.BindText;
			settings.NumberScreenShotExtension = ((ComboBoxItem)SliderNumberScreenShotExtension.SelectedItem).Content.ToString();
			
			// Runs before settings.Save so that whatever it writes into settings is persisted in
			// the same save.
			ResolutionAdmin.SaveEnvironment(win, settings);
			
			settings.Save();

			// Key bindings are saved separately from Settings through KeyConfig.Save.
			KeyConfig.Save(win);

			// 設定再読み込み
			Load(null, true);

			// These run after Load, so they see the newly applied values and the graphics device
			// as it stands after any multisample reset.
			Ground.Init();
			BackGround.ApplyColor();
			DesignDoll.Manipulator.MakeRenderTarget();
		}

		/// <summary>
		/// 設定読込
		/// </summary>
		static void Load(SplashScreen splash, bool SetMultiSample)
		{
			// 一時的にタイマーを止める
			MainWindow.timer.Stop();
			// Drawing is suspended, and the thread waits 200 ms, before any device or
			// render-target state changes; both are restored at the end of Load.
			MainWindow.DrawStopFlg = true;
			Thread.Sleep(200);

			Interface.Properties.Settings settings = Interface.Properties.Settings.Default;

			// インターフェース系

			if (splash != null) splash.ProgressMsg = "InterfaceColor";
			// Replacing the entries in the application resources lets elements that reference
			// these keys dynamically pick up the new gradient colors.
			Application.Current.Resources["UI_TopColor"] = settings.WindowTopColor;
			Application.Current.Resources["UI_BottomColor"] = settings.WindowBottomColor;

			Camera.MouseRotW = settings.MouseRotW;
			Camera.MouseRotH = settings.MouseRotH;
			Camera.MouseScale = settings.MouseScale;
			Camera.MouseTrans = settings.MouseTrans;

			// The font colors are fixed constants and do not come from settings.
			XNAObject.FontColor = new Microsoft.Xna.Framework.Color(200, 200, 200);
			XNAObject.FontShaowColor = new Microsoft.Xna.Framework.Color(50, 50, 50);

			XNAObject.UndoMaxCount = settings.TextBox_UndoMaxCount;

			// アンチエイリアシング
			if (splash != null) splash.ProgressMsg = "MultiSample";

			// Converts the stored combo-box index into a sample count through Info.GetMultiSample.
			int multiSample = Info.GetMultiSample(settings.SliderMultiSampleIndex);

			// Only SaveSetting passes true; startup passes false. The device is reset only when
			// the requested count differs from the current one.
			if (SetMultiSample)
				if (MainWindow.SetDeviceParameters.MultiSampleCount != multiSample)
				{
					bool error = false;
					try
					{
						MainWindow.SetDeviceParameters.MultiSampleCount = multiSample;
						Thread.Sleep(100);
						MainWindow.ResetDevice();
						// The device may not accept the requested count, so the actual count is
						// read back. If the count differs, for example 4 returned after 8 was
						// requested, the index for the accepted count is saved and the device is
						// reset again to match, and the error message is shown.
						int sample = MainWindow.GraphicsDevice.PresentationParameters.MultiSampleCount;
						if (sample != multiSample)
						{
							settings.SliderMultiSampleIndex = Info.GetMultiSampleIndex(sample);
							settings.Save();

							MainWindow.SetDeviceParameters.MultiSampleCount = sample;
							Thread.Sleep(100);
							MainWindow.ResetDevice();
							error = true;
						}
						// Render targets are updated for the new sample count after the final
						// device reset.
						RenderTargetAdmin.ApplyMultiSample();
					}
					catch
					{
						// Any exception during the reset also leads to the error message.
						// Execution then continues, so the timer below is still restarted.
						error = true;
					}
					if (error)
						MyMessageBox.Show(MainWindow.window, string.Format(Interface.Properties.Resources.message_error, Interface.Properties.Resources.string_antialiasing), false);
				}

			// 環境設定
			if (splash != null) splash.ProgressMsg = "KeyConfig";
			// The steps from here on also run at startup, regardless of the multisample flag.
			KeyConfig.Load();

			if (splash != null) splash.ProgressMsg = "ShadowMap";
			RenderTargetAdmin.CheckShadowMapSize();
			EffectParameterAdmin.SetEnvironment();


			if (splash != null) splash.ProgressMsg = "Start Timer";
			// An FPS of zero or less leaves the timer interval unchanged, which also avoids
			// dividing by zero; 60 gives about 16.7 ms.
			if (settings.FPS > 0)
				MainWindow.timer.Interval = TimeSpan.FromSeconds(1d / settings.FPS);

			if (settings.ShowCameraIconCheck)
				MainWindow.window.CameraHelperIconPanel.Visibility = Visibility.Visible;
			else
				MainWindow.window.CameraHelperIconPanel.Visibility = Visibility.Collapsed;
			
			// タイマー復活
			MainWindow.DrawStopFlg = false;
			// Restarts the timer that was stopped at the top, after DrawStopFlg has been cleared.
			MainWindow.timer.Start();
		}

		/// <summary>
		/// Startup entry point: brings stored settings in line with the running assembly's version,
		/// then applies them through Load, passing the splash screen for progress messages.
		/// </summary>
		public static void loadSetting(SplashScreen splash)
		{
			try
			{
				// The product version of the executing assembly is the value compared against the
				// SettingVer setting.
				string ver = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductVersion;
				// バージョン情報が無いのでReset
				if (Interface.Properties.Settings.Default.SettingVer == "")
				{
					// An empty SettingVer is treated as a first run, so the current version is
					// recorded and nothing is migrated.
					Interface.Properties.Settings.Default.SettingVer = ver;
					Interface.Properties.Settings.Default.Save();
				}
				// アプリとバージョンが合わないので前回設定を移行
				else if (ver != Interface.Properties.Settings.Default.SettingVer)
				{
					// A different stored version means the settings were written by another build.
					// Upgrade copies the previous version's user settings before the new version
					// is recorded.
					Interface.Properties.Settings.Default.Upgrade();
					Interface.Properties.Settings.Default.SettingVer = ver;
					Interface.Properties.Settings.Default.Save();
				}
				Interface.Properties.Settings.Default.Reload();
			}
			catch
			{
				// If anything in the version handling throws, all settings revert to their
				// defaults.
				Interface.Properties.Settings.Default.Reset();
			}

			// Passing false keeps startup from resetting the device for multisampling.
			Load(splash, false);
		}

		/// <summary>
		/// Saves and applies the settings first, then setting DialogResult closes the modal dialog
		/// and ends the ShowDialog call in Show.
		/// </summary>
		void Button_OkClick(object sender, RoutedEventArgs e)
		{
			SaveSetting();
			PropertyWindowAdmin.ChangePropertyWindow();
			DialogResult = true;
		}

		void Button_CancelClick(object sender, RoutedEventArgs e)
		{
			// Closes the dialog without calling SaveSetting. Control edits are discarded, but the
			// Closing handler still saves the layout.
			DialogResult = false;
		}

		private void DragMove(object sender, MouseButtonEventArgs e)
		{
			// This handler shares its name with Window.DragMove, but this.DragMove() with no
			// arguments resolves to the inherited method and does not recurse.
			this.DragMove();
		}

		/// <summary>
		/// 参照ボタンをクリック
		/// </summary>
		void Button_Click(object sender, RoutedEventArgs e)
		{
			// Clicks are ignored while the window is not the active window.
			if (IsActive == false) return;

			Button btn = sender as Button;
			if (btn == null) return;

			// Dispatches on the button's Name; any button not matched below is treated as a color
			// swatch.
			switch (btn.Name)
			{
				case "SelectInitTwdFilePathButton":
					{
						Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
						dialog.Filter = "twd flie(*.twd)|*.twd|all files(*.*)|*.*";
						dialog.FilterIndex = 0;
						dialog.Title = Interface.Properties.Resources.string_open;
						dialog.RestoreDirectory = true;

						// Only a confirmed choice replaces the path; cancelling leaves the text
						// box unchanged.
						if (dialog.ShowDialog() == true)
							TextBox_InitTwdFilePath.BindText = dialog.FileName;
					}
					break;

				case "TextBox_NumberScreenShotPathButton":
					{
						// Folder selection uses the Windows Forms dialog, rooted at the desktop
						// and without a new-folder button.
						var dialog = new System.Windows.Forms.FolderBrowserDialog();
						dialog.Description = Interface.Properties.Resources.string_open;
						dialog.RootFolder = Environment.SpecialFolder.Desktop;
						dialog.ShowNewFolderButton = false;
						if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
							TextBox_NumberScreenShotPath.BindText = dialog.SelectedPath;
					}
					break;

				case "TextBox_AutoBackupPathButton":
					{
						// Same folder picker as for the screenshot path, but it fills the
						// auto-backup path.
						var dialog = new System.Windows.Forms.FolderBrowserDialog();
						dialog.Description = Interface.Properties.Resources.string_open;
						dialog.RootFolder = Environment.SpecialFolder.Desktop;
						dialog.ShowNewFolderButton = false;
						if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
							TextBox_AutoBackupPath.BindText = dialog.SelectedPath;
					}
					break;

				case "EffectInitButton":
					{
						// Sets only the dialog controls back to fixed values; nothing is stored
						// until OK runs SaveSetting.
						GroundAOCheck.IsChecked = false;
						TextBox_AOTextureLevel.BindText = "3";
						TextBox_AOUpdate.BindText = "1";
						TextBox_PositionUpdate.BindText = "1";
						TextBox_VSMUpdate.BindText = "1";
						TextBox_ShadowMapSize.BindText = "1024";
						SliderMultiSample.SelectedIndex = 2;
						MyMessageBox.Show(MainWindow.window, Interface.Properties.Resources.message_initEffect, false);
					}
					break;

				default:
					// カラー系
					ColorDialog(btn);
					break;
			}
		}

		/// <summary>
		/// カラーダイアログ
		/// </summary>
		void ColorDialog(Button b)
		{
			// Opens the color picker on the button's current color, with alpha dropped. On OK, the
			// button gets a new opaque brush; on cancel, it is left untouched.
			var cd = new System.Windows.Forms.ColorDialog();
			cd.AllowFullOpen = true; // ユーザー定義の色の指定
			cd.FullOpen = true;
			cd.SolidColorOnly = false;
			var color = (b.Background as System.Windows.Media.SolidColorBrush).Color;
			cd.Color = System.Drawing.Color.FromArgb(color.R, color.G, color.B);
			if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				b.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(cd.Color.R, cd.Color.G, cd.Color.B));
		}

		/// <summary>
		/// Stops one key from being bound to two actions: when a newly chosen key is already
		/// selected in another combo box, the user decides which binding to keep.
		/// </summary>
		private void KeyCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if(SelectionChangedReturnFlg)
				return;

			// A selection with nothing removed, such as the first selection a combo box gets, is
			// skipped, so only changes the user makes from a previous key are checked.
			if (e.AddedItems == null || e.AddedItems.Count == 0)
				return;

			if (e.RemovedItems == null || e.RemovedItems.Count == 0)
				return;

			ComboBoxItem addItem = e.AddedItems[0] as ComboBoxItem;
			ComboBoxItem removeItem = e.RemovedItems[0] as ComboBoxItem;

			if (addItem == null || removeItem == null)
				return;

			ComboBox cb = sender as ComboBox;

			if (cb == null)
				return;

			// Choosing the not-set entry never conflicts, so several actions may be unassigned at
			// the same time.
			if (addItem.Content.ToString() == Interface.Properties.Resources.string_notSet)
				return;

			// Holds the text of the most recent TextBlock passed in the walk, which is used as the
			// label of the conflicting row in the message. The walk depends on each row's label
			// appearing before its combo box in the grid's children.
			string key = "";
			foreach (var obj in KeyConfigStackPanel.Children)
			{
				Grid grid = obj as Grid;
				if (grid != null)
				{
					foreach (var obj2 in grid.Children)
					{
						ComboBox c = obj2 as ComboBox;
						if(c == null)
						{
							var text = obj2 as TextBlock;
							if (text != null)
								key = text.Text;
						}
						else
						{
							ComboBoxItem item = c.SelectedItem as ComboBoxItem;
							if (item != null)
							{
								// The comparison uses display text and skips the combo box that
								// raised the event.
								if (addItem.Content.ToString() == item.Content.ToString() && c != cb)
								{
									// 選択キーと重複したキー見つけたよ
									string message = string.Format(Interface.Properties.Resources.message_changeKey, addItem.Content.ToString(), key);
									switch (MyMessageBoxYesNo.Show(this, message))
									{
										case MyMessageBoxYesNo.Resulut.YES:
											// すでに重複がある場合にやめるを選択した場合の対策
											SelectionChangedReturnFlg = true;
											if(c.Items.Count < 3)
												KeyConfig.MakeKeyCombobox(this, c, null, false);
											c.SelectedIndex = 0;
											SelectionChangedReturnFlg = false;
											break;

										default:
											// Any answer other than yes puts the previous key back
											// on the combo box the user changed, again with the
											// flag set so the revert is not checked.
											SelectionChangedReturnFlg = true;
											cb.SelectedItem = removeItem;
											SelectionChangedReturnFlg = false;
											break;
									}
									// Stops after the first conflict found, so the rest of the
									// rows are not examined.
									return;
								}
							}
						}
					}
				}
			}
		}
	}
}
