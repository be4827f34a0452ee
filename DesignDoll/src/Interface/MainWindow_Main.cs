/*
 * Renders the 3D view on each call to DrawAction and handles the main window's lifecycle, menu
 * commands and tool switching. DrawAction first checks that drawing is allowed, keeps the back
 * buffer and device in step with the current resolution and checks sampler state. It then draws
 * according to DrawMode, and the screenshot modes switch themselves back to Normal. Window_Closing
 * asks about unsaved work and writes the UI state to the application settings, and OnClosed then
 * stops the timer and disposes the device. MenuItem_Click picks a command by comparing the clicked
 * header with localized resource strings, and ChangeTool either cycles the active tool or selects
 * a named one inside an undo group.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using DesignDoll;
using System.ComponentModel.Design;
using System.Windows.Input.Manipulations;
using System.Deployment.Application;

namespace Interface
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Does nothing in None mode, or while the window is resizing or any of the four tool
		/// splitters is being dragged. Each call can end early after a device reset, so a frame may
		/// need several calls before anything is presented.
		/// </summary>
		public void DrawAction()
		{
			if(DrawMode == DrawModeType.None)
			{
				return;
			}
			if(ResizingFlg || ToolSplitter1.IsDragging || ToolSplitter2.IsDragging || ToolSplitter4.IsDragging || ToolSplitter5.IsDragging)
			{
				return;
			}
			// UpdateResolution must run first, because the size comparison and every camera size
			// read below come from ResolutionAdmin.
			ResolutionAdmin.UpdateResolution();
			// When the total back-buffer size has changed, the new size is copied into the device
			// parameters and the device is reset. The frame is then abandoned, so drawing at the
			// new size starts on a later call. For example, if the total width grows from 800 to
			// 1000, this call resets the device, blocks for 100 ms and returns without drawing.
			if(SetDeviceParameters.BackBufferWidth != ResolutionAdmin.Total_BackBuffer_w ||
				SetDeviceParameters.BackBufferHeight != ResolutionAdmin.Total_BackBuffer_h)
			{
				SetDeviceParameters.BackBufferWidth = ResolutionAdmin.Total_BackBuffer_w;
				SetDeviceParameters.BackBufferHeight = ResolutionAdmin.Total_BackBuffer_h;
				ResetDevice();
				Thread.Sleep(100);
				return;
			}
			// A false result from CheckRenderTarget for the main camera size only leads to the
			// lost-device path when ResetDeviceSuccessFlg is also false. With the flag set,
			// drawing continues as normal.
			bool temp = RenderTargetAdmin.CheckRenderTarget(ResolutionAdmin.MainCamera_w, ResolutionAdmin.MainCamera_h, RenderTargetAdmin.RenderTargetType.Main);
			if(!temp && !ResetDeviceSuccessFlg)
			{
				// Shows the localized lost-device message through the title text, then resets the
				// device and skips the rest of the frame.
				TitleText.SetBlinkText(Interface.Properties.Resources.message_lostDevice, 3000);
				Thread.Sleep(10);
				ResetDevice();
				Thread.Sleep(100);
				return;
			}
			// All 16 sampler slots are checked. An empty slot or LinearClamp is accepted. Any
			// other state clears ResetDeviceSuccessFlg and skips the frame, which lets the
			// lost-device branch above reset the device on a later call if the render-target check
			// fails.
			for(int sampler = 0; sampler < 16; sampler++)
			{
				if(GraphicsDevice.SamplerStates[sampler] != SamplerState.LinearClamp && GraphicsDevice.SamplerStates[sampler] != null)
				{
					ResetDeviceSuccessFlg = false;
					return;
				}
			}
			// Light data is set once per frame, before any branch draws, so every draw type sees
			// the same lighting.
			EffectParameterAdmin.SetLightData();
			switch(DrawMode)
			{
				case DrawModeType.Normal:
					// The main view is drawn only while CenterGrid is visible. The custom camera
					// is drawn on its own flag, so either one can appear without the other.
					if(CenterGrid.Visibility == Visibility.Visible)
					{
						Manipulator.MakeMiniViewTexture(XNAObject.MainGraphicDeviceDrawType.NORMAL);
						EffectAdmin.Draw(RenderTargetAdmin.RenderTargetType.Main, XNAObject.MainGraphicDeviceDrawType.NORMAL);//モデルの描画
						// Presents the last main render target, copying its source rectangle into
						// the destination rectangle of the preview.
						EffectAdmin.DrawPresent(RenderTargetAdmin.GetRenderTarget_Last(RenderTargetAdmin.RenderTargetType.Main), ResolutionAdmin.MainCameraSourRect, ResolutionAdmin.MainCameraDistRect);//プレビューに表示
					}
					if(CustomCameraFlg)
					{
						CustomCamera.Draw();
						EffectAdmin.DrawPresent(RenderTargetAdmin.GetRenderTarget_Last(RenderTargetAdmin.RenderTargetType.CustomCamera), ResolutionAdmin.CustomCameraSourRect, ResolutionAdmin.CustomCameraDistRect);//プレビューに表示
					}
					break;
				// Both screenshot modes run the same code and differ only in which camera supplies
				// the texture size and the scale factor.
				case DrawModeType.MainViewScreenShot:
				case DrawModeType.CustomCameraScreenShot:
					try
					{
						var temp_rect = MainWindow.ScreenShotRect;
						// A capture needs a height above zero and a width of zero or more. If the
						// rectangle fails this test, nothing is copied, but the mode still returns
						// to Normal below.
						if(temp_rect.Width >= 0 && temp_rect.Height > 0)
						{
							int TexWidth = 0;
							int TexHeight = 0;
							float temp_times;
							if(DrawMode == DrawModeType.MainViewScreenShot)
							{
								TexWidth = ResolutionAdmin.MainCamera_w;
								TexHeight = ResolutionAdmin.MainCamera_h;
								temp_times = ResolutionAdmin.MainCameraRange;
							}
							else
							{
								TexWidth = ResolutionAdmin.CustomCamera_w;
								TexHeight = ResolutionAdmin.CustomCamera_h;
								temp_times = ResolutionAdmin.CustomCameraRange;
							}
							
							// The whole camera view is rendered at full texture size into the
							// ScreenShot target, and only then cropped to temp_rect during the
							// bitmap conversion.
							RenderTargetAdmin.MakeRenderTarget(TexWidth, TexHeight, RenderTargetAdmin.RenderTargetType.ScreenShot);
							EffectAdmin.Draw(RenderTargetAdmin.RenderTargetType.ScreenShot, XNAObject.MainGraphicDeviceDrawType.TEXTURE);
							System.Windows.Media.Imaging.BitmapSource imageSource = ImageFunction.RenderTarget2WriteableBitmap(RenderTargetAdmin.RenderTargetType.ScreenShot,TexWidth,TexHeight,temp_rect);
							// A range other than 1 scales the cropped image. For example, a range
							// of 2 on a 300x200 rectangle gives 600x400. Math.Max keeps each side
							// at least 1 pixel, so a range of 0.001 on a width of 300 (0.3)
							// becomes 1.
							if(temp_times != 1.0f)
							{
								imageSource = ImageFunction.GetTransformImageSource(imageSource, (int)(Math.Max(1,temp_times * temp_rect.Width)), (int)(Math.Max(1,temp_times * temp_rect.Height)));
							}
							Clipboard.SetImage(imageSource);
						}
					}
					catch
					{
					}
					// This is reached after the try/catch whether or not the capture or clipboard
					// call threw, so each screenshot request is handled exactly once.
					DrawMode = DrawModeType.Normal;
					break;
				// The thumbnail modes render at fixed sizes (256x256 here, 200x200 for hands and
				// feet) and leave DrawMode unchanged. Each call therefore renders again and
				// overwrites thumbnailData until other code changes the mode.
				case DrawModeType.TwdThumbnail:
					RenderTargetAdmin.MakeRenderTarget(256,256,RenderTargetAdmin.RenderTargetType.TwdThumbnail);
					EffectAdmin.Draw(RenderTargetAdmin.RenderTargetType.TwdThumbnail, XNAObject.MainGraphicDeviceDrawType.TEXTURE);
					// Turns the 256x256 target into bytes and stores them in the static
					// thumbnailData field, where the rest of the program reads them.
					TwdThumbnail.thumbnailData = ImageFunction.RenderTarget2Byte(RenderTargetAdmin.RenderTargetType.TwdThumbnail,256,256);
					break;
				case DrawModeType.HandIcon:
					RenderTargetAdmin.MakeRenderTarget(200, 200, RenderTargetAdmin.RenderTargetType.HandLibraryThumbnail);
					EffectAdmin.Draw(RenderTargetAdmin.RenderTargetType.HandLibraryThumbnail, XNAObject.MainGraphicDeviceDrawType.HANDICON);
					HandLibrary.thumbnailData = ImageFunction.RenderTarget2Byte(RenderTargetAdmin.RenderTargetType.HandLibraryThumbnail, 200, 200);
					break;
				case DrawModeType.FootIcon:
					RenderTargetAdmin.MakeRenderTarget(200, 200, RenderTargetAdmin.RenderTargetType.FootLibraryThumbnail);
					EffectAdmin.Draw(RenderTargetAdmin.RenderTargetType.FootLibraryThumbnail, XNAObject.MainGraphicDeviceDrawType.FOOTICON);
					FootLibrary.thumbnailData = ImageFunction.RenderTarget2Byte(RenderTargetAdmin.RenderTargetType.FootLibraryThumbnail, 200, 200);
					break;
				case DrawModeType.LayerWindow:
				{
					int TexWidth = 0;
					int TexHeight = 0;
					float Times;
					
					// Uses the custom camera's size and range while its expander is open, and the
					// main camera's otherwise.
					if(window.CustomCameraExpander.IsExpanded)
					{
						TexWidth = ResolutionAdmin.CustomCamera_w;
						TexHeight = ResolutionAdmin.CustomCamera_h;
						Times = ResolutionAdmin.CustomCameraRange;
					}
					else
					{
						TexWidth = ResolutionAdmin.MainCamera_w;
						TexHeight = ResolutionAdmin.MainCamera_h;
						Times = ResolutionAdmin.MainCameraRange;
					}
					// If any of size or range is zero, nothing is rendered and DrawMode stays
					// LayerWindow, so the capture is tried again on the next call.
					if(TexWidth != 0 && TexHeight != 0 && Times != 0)
					{
						RenderTargetAdmin.MakeRenderTarget(TexWidth, TexHeight, RenderTargetAdmin.RenderTargetType.ScreenShot);
						EffectAdmin.Draw(RenderTargetAdmin.RenderTargetType.ScreenShot, XNAObject.MainGraphicDeviceDrawType.LAYERTEXTURE);
						// Converts the whole target with no crop rectangle and hands the bitmap to
						// the layer image window.
						LayerWindowAdmin.layerImageWindow.LayerImage = ImageFunction.RenderTarget2WriteableBitmap(RenderTargetAdmin.RenderTargetType.ScreenShot, TexWidth, TexHeight);
						DrawMode = DrawModeType.Normal;
					}
					break;
				}
			}
		}
		/// <summary>
		/// Closes the caption bar window, stops the timer and disposes the device, in that order,
		/// before the base handler runs. The field is set to null so later null checks see that the
		/// device is gone.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			if(LayerWindowAdmin.CaptionBarWindow != null)LayerWindowAdmin.CaptionBarWindow.Close();//このウィンドウが閉じるときに素材バーを閉じます
			
			if(timer != null)
			{
				timer.Stop();
			}
			if(device != null)
			{
				device.Dispose();
				device = null;
			}
			base.OnClosed(e);
		}
		
		/// <summary>
		/// Handles unsaved changes. YES saves the file, and a failed save cancels the close. CANCEL
		/// cancels the close. Any other answer closes without saving.
		/// </summary>
		void Window_Closing(object sender, CancelEventArgs e)
		{
			if(Twd.AllDataChangeFlg)
			{
				MyMessageBoxYesNo.Resulut result = MyMessageBoxYesNo.Show(this, Properties.Resources.message_changeFile);
				switch(result)
				{
					case MyMessageBoxYesNo.Resulut.YES:
						if(!Twd.Save(Twd.SaveType.save))
						{
							e.Cancel = true;
						}
						break;
					case MyMessageBoxYesNo.Resulut.CANCEL:
						e.Cancel = true;
						break;
				}
			}
			// Settings are written only if the close goes ahead and StopClosingSaveFlg is unset.
			// The factory-reset command sets that flag so the settings it has just reset are not
			// overwritten with the current UI state.
			if(!e.Cancel && !StopClosingSaveFlg)
			{
				LayoutSetting.SaveMainWindow();
				Interface.Properties.Settings.Default.PositionNormalManipuratorFlg = window.CheckBox_NormalManipurator.IsChecked;
				Interface.Properties.Settings.Default.PositionCameraManipuratorFlg = window.CheckBox_CameraManipurator.IsChecked;
				Interface.Properties.Settings.Default.SelectViewModeCheck = window.SelectViewModeCheckBox.IsChecked.Value;
				Interface.Properties.Settings.Default.DrawGroundCheck = window.DrawGroundCheckBox.IsChecked.Value;
				Interface.Properties.Settings.Default.DrawBoxCheck = window.DrawBoxCheckBox.IsChecked.Value;
				Interface.Properties.Settings.Default.EasyShadowFlg = window.DrawEasyShadowCheckBox.IsChecked.Value;
				Interface.Properties.Settings.Default.ShoulderLinkFlg = window.CheckBox_ShoulderLink.IsChecked;
				Interface.Properties.Settings.Default.HandLinkFlg = window.CheckBox_HandLink.IsChecked;
				Interface.Properties.Settings.Default.AutoFootFlg = window.CheckBox_AutoFoot.IsChecked;
				Interface.Properties.Settings.Default.BoxGridSnapFlg = window.CheckBox_BoxGridSnap.IsChecked;
				Interface.Properties.Settings.Default.SkechFaceFlg = window.CheckBox_SkechFace.IsChecked;
				Interface.Properties.Settings.Default.HandLibrary_IconSizeSliderValue = window.HandLibraryIconSizeSlider.SliderValue;
				Interface.Properties.Settings.Default.PropertyGridSizeSlider = window.PropertyGridSizeSlider.SliderValue;
				Interface.Properties.Settings.Default.ObjectListSizeSlider = window.ObjectListSizeSlider.SliderValue;
				Interface.Properties.Settings.Default.CameraToolSizeSlider = window.CameraToolSizeSlider.SliderValue;
				Interface.Properties.Settings.Default.EffectIconSizeSlider = window.EffectIconSizeSlider.SliderValue;
				Interface.Properties.Settings.Default.EffectButtonSizeSlider = window.EffectButtonSizeSlider.SliderValue;
				// Each text box value is parsed with its own default: 28 for the field of view,
				// and 4 and 3 for the grid tool's X and Y.
				Interface.Properties.Settings.Default.WorkingCameraFOV = DeepCopy.floatParse(window.FOV_TextBox.BindText,28f);
				Interface.Properties.Settings.Default.GridToolX = DeepCopy.floatParse(window.GridTool_X_TextBox.BindText,4f);
				Interface.Properties.Settings.Default.GridToolY = DeepCopy.floatParse(window.GridTool_Y_TextBox.BindText,3f);
				Interface.Properties.Settings.Default.GridToolSelectedIndex = window.GridToolBox.SelectedIndex;
				Interface.Properties.Settings.Default.WhiteBackgroundCheckBoxFlg = window.WhiteBackgroundCheckBox.IsChecked.Value;
				Interface.Properties.Settings.Default.SimpleModeCheckBoxFlg = window.SimpleModeCheckBox.IsChecked.Value;
				// Holding Ctrl+J while closing turns tooltip debug mode on, and Ctrl+Shift+J turns
				// it off. Both read the previous keyboard state. Any other key state leaves the
				// stored value as it was.
				if(KeyboardInfo.ctrl && !KeyboardInfo.shift && KeyboardInfo.KeyboardBeforeState.IsKeyDown(Keys.J))
				{
					Interface.Properties.Settings.Default.ToolTipDebugMode = true;
				}
				else if(KeyboardInfo.ctrl && KeyboardInfo.shift && KeyboardInfo.KeyboardBeforeState.IsKeyDown(Keys.J))
				{
					Interface.Properties.Settings.Default.ToolTipDebugMode = false;
				}
				
				// A single Save call persists every value assigned above.
				Interface.Properties.Settings.Default.Save();
			}
		}
		
		/// <summary>
		/// Stops the timer when the system suspends and starts it again on resume. StatusChange is
		/// deliberately ignored.
		/// </summary>
		void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
		{
			switch(e.Mode)
			{
				case Microsoft.Win32.PowerModes.Resume:
					timer.Start();
					break;
				case Microsoft.Win32.PowerModes.Suspend:
					timer.Stop();
					break;
				case Microsoft.Win32.PowerModes.StatusChange:
					break;
			}
		}
		
		/// <summary>
		/// Headers are matched against the localized resource strings, so each menu item's Header
		/// must be a string equal to one of them. A header that matches nothing does nothing.
		/// </summary>
		void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			MenuItem item = sender as MenuItem;
			if(item == null)return;
			
			string header = (string)item.Header;
			if(header.Equals(Properties.Resources.string_settings))//環境設定を開く
			{
				EnvironmentWindow.Show(this);
			}
			else if(header.Equals(Properties.Resources.string_about))//Aboutを開く
			{
				try
				{
					// The version is read from the file of the executing assembly. An installer
					// version line is added only for network-deployed installs. Any exception
					// while building or showing the dialog is caught, and no dialog appears.
					System.Diagnostics.FileVersionInfo info = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
					string download_ver = "";
					if(ApplicationDeployment.IsNetworkDeployed)
					{
						download_ver = "InstallerVersion: " + ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString() + Environment.NewLine;
					}
					string message =
						Properties.Resources.string_designDoll + " ver" + info.FileVersion + Environment.NewLine + Environment.NewLine +
						"http://www.product-home.example/" + Environment.NewLine +
						"http://www.community-gallery.example/" + Environment.NewLine + Environment.NewLine +
						"Product: " + info.ProductName + Environment.NewLine +
						"ProductVersion: " + info.ProductVersion + Environment.NewLine +
						download_ver +
						"Pipeline Library Version: " + BugReport.GetFileVersion("PiplineLibrary.dll") + Environment.NewLine +
						"Contents Reader Version: " + BugReport.GetFileVersion("XNAContentsReader.dll") + Environment.NewLine + Environment.NewLine +
						"OS: " + Environment.OSVersion.VersionString + Environment.NewLine +
						"Language: " + info.Language + Environment.NewLine + Environment.NewLine +
						"Copyright 2011-" + SplashScreen.year + " Telvarix. All Rights Reserved." + Environment.NewLine;
					MyMessageBox.Show(window, message);
				}
				catch
				{
				}
			}
			else if(header.Equals(Properties.Resources.string_export3D))//3Dデータのエクスポート
			{
				// 3D export runs only when the licence check passes. Otherwise a trial error
				// naming the export command is shown. In both cases the main window is then
				// activated and focused again.
				if(Licence.Check())
				{
					Wavefront.Write();
				}
				else
				{
					string message = String.Format(Interface.Properties.Resources.message_trialError1,Properties.Resources.string_export3D);
					
					MyMessageBox.Show(window, message);
				}
				Activate();
				this.Focus();
			}
			else if(header.Equals(Properties.Resources.string_licence))//Licenceを開く
			{
				LicenceDialog.Show(this,Licence.Check());
			}
			else if(header.Equals(Properties.Resources.string_softwareID))//SoftwareIDの確認
			{
				// A software ID is generated first, and the stored setting is read afterwards. If
				// it is still an empty string, an error message is shown instead of the ID.
				SoftwareID.MakeSoftwareID();
				if(Interface.Properties.Settings.Default.SoftwareID == "")
				{
					MyMessageBox.Show(window, Interface.Properties.Resources.message_softwareIDError1);
				}
				else
				{
					MyMessageBox.Show(window,Interface.Properties.Resources.string_softwareID,Interface.Properties.Settings.Default.SoftwareID);
				}
			}
			else if(header.Equals(Properties.Resources.string_model))//モデルデータを追加
			{
				// The input dialog returns the entered name. An empty name means no model object
				// is added.
				string objectName = MyMessageBox.Show(window, String.Format(Properties.Resources.message_input,Properties.Resources.string_modelName),Properties.Resources.string_model,true);
				if(objectName != "")
				{
					TCObject.AddModelObject(objectName,"",true,false,null,true,true,-1);
				}
			}
			else if(header.Equals(Properties.Resources.string_box))//オブジェクトを追加
			{
				string boxObjectName = MyMessageBox.Show(window, String.Format(Properties.Resources.message_input,Properties.Resources.string_boxName),Properties.Resources.string_box,true);
				if(boxObjectName != "")
				{
					TCObject.AddBoxObject(boxObjectName,"",true,false,null,true,true,-1);
				}
			}
			else if(header.Equals(Properties.Resources.string_scaleTag))//関節伸縮のタグを追加
			{
				// Each tag menu item maps to exactly one PropertyWindowType, and
				// TCObject.AddTagSelect handles the selection for that type.
				TCObject.AddTagSelect(PropertyWindowType.SCALE);
			}
			else if(header.Equals(Properties.Resources.string_morphingTag))//モーフィングのタグを追加
			{
				TCObject.AddTagSelect(PropertyWindowType.MORPHING);
			}
			else if(header.Equals(Properties.Resources.string_poseTag))//ポーズタグを追加
			{
				TCObject.AddTagSelect(PropertyWindowType.POSE);
			}
			else if(header.Equals(Properties.Resources.string_positionTag))//位置タグを追加
			{
				TCObject.AddTagSelect(PropertyWindowType.POSITION);
			}
			else if(header.Equals(Properties.Resources.string_handTag))//手タグを追加
			{
				TCObject.AddTagSelect(PropertyWindowType.HAND);
			}
			else if(header.Equals(Properties.Resources.string_footTag))//足タグを追加
			{
				TCObject.AddTagSelect(PropertyWindowType.FOOT);
			}
			else if(header.Equals(Properties.Resources.string_importTag))//インポートタグを追加
			{
				TCObject.AddTagSelect(PropertyWindowType.IMPORT);
			}
			else if(header.Equals(Properties.Resources.string_sketchTag))//スケッチタグを追加
			{
				TCObject.AddTagSelect(PropertyWindowType.SKETCH);
			}
			else if(header.Equals(Properties.Resources.string_saveAs))//ファイルを名前を付けて保存
			{
				Twd.Save(Twd.SaveType.saveAs);
			}
			else if(header.Equals(Properties.Resources.string_exit))//終了
			{
				Close();
			}
			else if(header.Equals(Properties.Resources.string_HP))//製品情報
			{
				try
				{
					// Opens the product page through the shell, with UseShellExecute set to true.
					// If starting the process throws, a browser error message is shown.
					System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://www.product-home.example") { UseShellExecute = true });
				}
				catch
				{
					MyMessageBox.Show(window, String.Format(Properties.Resources.message_error,Properties.Resources.string_brouser));
				}
			}
			else if(header.Equals(Properties.Resources.string_dollAtelier))//Doll Atelier
			{
				try
				{
					System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://www.community-gallery.example") { UseShellExecute = true });
				}
				catch
				{
					MyMessageBox.Show(window, String.Format(Properties.Resources.message_error,Properties.Resources.string_brouser));
				}
			}
			else if(header.Equals(Properties.Resources.string_setModelEye))//モデル目線
			{
				Camera.MoveModelEye();
			}
			else if(header.Equals(Properties.Resources.string_exportImage))//ナンバリング画像を出力
			{
				NumberScreenShot.ExportImage();
				Activate();
				this.Focus();
			}
			else if(header.Equals(Properties.Resources.string_readFactorySettings))//工場出荷状態にリセット
			{
				// After confirmation, the settings are reset and saved, and the layout and
				// key-config folders are deleted recursively if they exist. StopClosingSaveFlg is
				// set before Close so Window_Closing does not write the current UI state back over
				// the reset values.
				if(MyMessageBox.Show(this, Properties.Resources.message_readFactorySettings,true))
				{
					Interface.Properties.Settings.Default.Reset();
					Interface.Properties.Settings.Default.Save();
					//レイアウトフォルダを削除（doll名\doll\Layout）
					string TempLayoutFile = GetAppDataFilePath(GetAppDataFilePathType.layout);
					if(Directory.Exists(TempLayoutFile))
					{
						Directory.Delete(TempLayoutFile,true);
					}
					//キーコンフィグフォルダを削除（doll名\doll\KeyConfig）
					TempLayoutFile = GetAppDataFilePath(GetAppDataFilePathType.keyconfig);
					if(Directory.Exists(TempLayoutFile))
					{
						Directory.Delete(TempLayoutFile,true);
					}
					StopClosingSaveFlg = true;
					Close();
				}
			}
			else if(header.Equals(Properties.Resources.string_3dView))//背景を読み込む
			{
				// The boolean picks the target: true loads the 3D view background and false the
				// working camera background. Both pass an empty path.
				BackGroundTexture.ReadImage(true, "");
			}
			else if(header.Equals(Properties.Resources.string_cameraView))//ワーキングの背景を読み込む
			{
				BackGroundTexture.ReadImage(false, "");
			}
		}
		
		void UploadMenuItem_Click(object sender, RoutedEventArgs e)//Doll Atelierへアップロード
		{
			UploadWindow.Show(this);
		}
		
		#region pose関連のボタン

		/// <summary>
		/// Without a name, ChangeTool acts as a shortcut that cycles the tool, but only while no
		/// mouse tool operation is in progress. POSE goes to the position tag, and POSITION, SCALE,
		/// HAND or Non go to the pose tag, so repeated calls alternate between the two. Box Pen
		/// goes to Move, while Move and Del go to Pen. Sketch Pen and Del swap. The morph tools
		/// cycle face, chest, stomach, arm, leg, then back to face. Any other tool type leaves the
		/// name empty, and nothing happens.
		/// </summary>
		public static void ChangeTool(string name = "")
		{
			if(MouseInfo.toolStatus != MouseInfo.ToolStatus.Non && name == "")
			{
				return;
			}
			if(name == "")
			{
				switch(PropertyWindowAdmin.SelectedToolType)
				{
					case TOOLTYPE.POSE:
						name = "SelectPositionTag";
						break;
					case TOOLTYPE.POSITION:
					case TOOLTYPE.SCALE:
					case TOOLTYPE.HAND:
					case TOOLTYPE.Non:
						name = "SelectPoseTag";
						break;
					case TOOLTYPE.BOXTOOL_PEN:
						name = "BoxToolButton_Move";
						break;
					case TOOLTYPE.BOXTOOL_MOVE:
						name = "BoxToolButton_Pen";
						break;
					case TOOLTYPE.BOXTOOL_DEL:
						name = "BoxToolButton_Pen";
						break;
					case TOOLTYPE.SKETCHTOOL_PEN:
						name = "SketchToolButton_Del";
						break;
					case TOOLTYPE.SKETCHTOOL_DEL:
						name = "SketchToolButton_Pen";
						break;
					case TOOLTYPE.MORPHING_FACE:
						name = "MorphToolButton_chest";
						break;
					case TOOLTYPE.MORPHING_CHEST:
						name = "MorphToolButton_stomach";
						break;
					case TOOLTYPE.MORPHING_STOMACH:
						name = "MorphToolButton_arm";
						break;
					case TOOLTYPE.MORPHING_ARM:
						name = "MorphToolButton_leg";
						break;
					case TOOLTYPE.MORPHING_LEG:
						name = "MorphToolButton_face";
						break;
				}
			}
			// An explicit name bypasses the mouse-status check. A name with no matching case does
			// nothing.
			switch(name)
			{
				case "SelectPositionTag":
					TCObject.SelectFirstTag(PropertyWindowType.POSITION);
					break;
				case "SelectPoseTag":
					TCObject.SelectFirstTag(PropertyWindowType.POSE);
					break;
				case "SelectScaleTag":
					TCObject.SelectFirstTag(PropertyWindowType.SCALE);
					break;
				case "SelectMorphingTag":
					TCObject.SelectFirstTag(PropertyWindowType.MORPHING);
					break;
				case "SelectImportTag":
					TCObject.SelectFirstTag(PropertyWindowType.IMPORT);
					break;
				case "SelectSketchTag":
					TCObject.SelectFirstTag(PropertyWindowType.SKETCH);
					break;
				// The three box tool buttons are mutually exclusive, and each switch is one undo
				// unit. AllRemakeBox is passed as both action arguments to AddActionData and is
				// also called directly, so the boxes are rebuilt for the newly checked tool.
				case "BoxToolButton_Pen":
					UndoAdmin.StartUndo(UndoNodeType.Normal);
					ChangeIsChecked(window.BoxToolButton_Pen,true);
					ChangeIsChecked(window.BoxToolButton_Move,false);
					ChangeIsChecked(window.BoxToolButton_Del,false);
					UndoAdmin.AddActionData(PropertyWindow_Box.AllRemakeBox,PropertyWindow_Box.AllRemakeBox);
					PropertyWindow_Box.AllRemakeBox();
					UndoAdmin.EndUndo();
					break;
				case "BoxToolButton_Move":
					UndoAdmin.StartUndo(UndoNodeType.Normal);
					ChangeIsChecked(window.BoxToolButton_Pen,false);
					ChangeIsChecked(window.BoxToolButton_Move,true);
					ChangeIsChecked(window.BoxToolButton_Del,false);
					UndoAdmin.AddActionData(PropertyWindow_Box.AllRemakeBox,PropertyWindow_Box.AllRemakeBox);
					PropertyWindow_Box.AllRemakeBox();
					UndoAdmin.EndUndo();
					break;
				case "BoxToolButton_Del":
					UndoAdmin.StartUndo(UndoNodeType.Normal);
					ChangeIsChecked(window.BoxToolButton_Pen,false);
					ChangeIsChecked(window.BoxToolButton_Move,false);
					ChangeIsChecked(window.BoxToolButton_Del,true);
					UndoAdmin.AddActionData(PropertyWindow_Box.AllRemakeBox,PropertyWindow_Box.AllRemakeBox);
					PropertyWindow_Box.AllRemakeBox();
					UndoAdmin.EndUndo();
					break;
				// The sketch, hand and foot pairs behave like radio buttons: exactly one of each
				// pair is checked. Each switch is wrapped in an undo group that records only the
				// check changes.
				case "SketchToolButton_Pen":
					UndoAdmin.StartUndo(UndoNodeType.Normal);
					ChangeIsChecked(window.SketchToolButton_Pen,true);
					ChangeIsChecked(window.SketchToolButton_Del,false);
					UndoAdmin.EndUndo();
					break;
				case "SketchToolButton_Del":
					UndoAdmin.StartUndo(UndoNodeType.Normal);
					ChangeIsChecked(window.SketchToolButton_Pen,false);
					ChangeIsChecked(window.SketchToolButton_Del,true);
					UndoAdmin.EndUndo();
					break;
				case "ToolLeftHandToggleButton":
					UndoAdmin.StartUndo(UndoNodeType.Normal);
					ChangeIsChecked(window.ToolLeftHandToggleButton,true);
					ChangeIsChecked(window.ToolRightHandToggleButton,false);
					UndoAdmin.EndUndo();
					break;
				case "ToolRightHandToggleButton":
					UndoAdmin.StartUndo(UndoNodeType.Normal);
					ChangeIsChecked(window.ToolLeftHandToggleButton,false);
					ChangeIsChecked(window.ToolRightHandToggleButton,true);
					UndoAdmin.EndUndo();
					break;
				case "ToolLeftFootToggleButton":
					UndoAdmin.StartUndo(UndoNodeType.Normal);
					ChangeIsChecked(window.ToolLeftFootToggleButton,true);
					ChangeIsChecked(window.ToolRightFootToggleButton,false);
					UndoAdmin.EndUndo();
					break;
				case "ToolRightFootToggleButton":
					UndoAdmin.StartUndo(UndoNodeType.Normal);
					ChangeIsChecked(window.ToolLeftFootToggleButton,false);
					ChangeIsChecked(window.ToolRightFootToggleButton,true);
					UndoAdmin.EndUndo();
					break;
				// Exactly one of the five morph region buttons ends up checked. Each switch is its
				// own undo unit and records no rebuild action.
				case "MorphToolButton_face":
					UndoAdmin.StartUndo(UndoNodeType.Normal);
					ChangeIsChecked(window.MorphToolButton_face,true);
					ChangeIsChecked(window.MorphToolButton_chest,false);
					ChangeIsChecked(window.MorphToolButton_stomach,false);
					ChangeIsChecked(window.MorphToolButton_arm,false);
					ChangeIsChecked(window.MorphToolButton_leg,false);
					UndoAdmin.EndUndo();
					break;
				case "MorphToolButton_chest":
					UndoAdmin.StartUndo(UndoNodeType.Normal);
					ChangeIsChecked(window.MorphToolButton_face,false);
					ChangeIsChecked(window.MorphToolButton_chest,true);
					ChangeIsChecked(window.MorphToolButton_stomach,false);
					ChangeIsChecked(window.MorphToolButton_arm,false);
					ChangeIsChecked(window.MorphToolButton_leg,false);
					UndoAdmin.EndUndo();
					break;
				case "MorphToolButton_stomach":
					UndoAdmin.StartUndo(UndoNodeType.Normal);
					ChangeIsChecked(window.MorphToolButton_face,false);
					ChangeIsChecked(window.MorphToolButton_chest,false);
					ChangeIsChecked(window.MorphToolButton_stomach,true);
					ChangeIsChecked(window.MorphToolButton_arm,false);
					ChangeIsChecked(window.MorphToolButton_leg,false);
					UndoAdmin.EndUndo();
					break;
				case "MorphToolButton_arm":
					UndoAdmin.StartUndo(UndoNodeType.Normal);
					ChangeIsChecked(window.MorphToolButton_face,false);
					ChangeIsChecked(window.MorphToolButton_chest,false);
					ChangeIsChecked(window.MorphToolButton_stomach,false);
					ChangeIsChecked(window.MorphToolButton_arm,true);
					ChangeIsChecked(window.MorphToolButton_leg,false);
					UndoAdmin.EndUndo();
					break;
				case "MorphToolButton_leg":
					UndoAdmin.StartUndo(UndoNodeType.Normal);
					ChangeIsChecked(window.MorphToolButton_face,false);
					ChangeIsChecked(window.MorphToolButton_chest,false);
					ChangeIsChecked(window.MorphToolButton_stomach,false);
					ChangeIsChecked(window.MorphToolButton_arm,false);
					ChangeIsChecked(window.MorphToolButton_leg,true);
					UndoAdmin.EndUndo();
					break;
			}
		}
		#endregion
		

	}
}
