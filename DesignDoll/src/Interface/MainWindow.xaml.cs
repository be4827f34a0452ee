/*
 * Code-behind for the main WPF window that hosts the 3D doll editor. The constructor sets
 * process-wide tooltip behaviour, shows a splash screen and wires view input events.
 * OnSourceInitialized runs once the native window exists: it creates the MonoGame graphics device
 * on that handle, builds the 3D object and a DispatcherTimer, restores tool settings, and may open
 * a .twd file. Each timer tick works out which view the mouse is over, updates mouse, camera and
 * admin state, then draws. A reader-writer lock and a drawing flag keep DrawAction from
 * overlapping itself. ResetDevice pauses drawing through DrawStopFlg while the device is reset.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using Microsoft.Xna.Framework.Graphics;
using DesignDoll;



namespace Interface
{


	public partial class MainWindow : Window
	{

		/// <summary>
		/// Stays zero until OnSourceInitialized reads the native handle, which is then used both
		/// for DPI lookup and as the graphics device's window.
		/// </summary>
		public nint windowHandle = IntPtr.Zero;
		/// <summary>
		/// Scale factors relative to 96 DPI, set in OnSourceInitialized; for example a 144 DPI
		/// display gives 144 / 96 = 1.5.
		/// </summary>
		public float DPI_X = 1f;
		public float DPI_Y = 1f;

		public MainWindow()
		{
			// Invariant culture makes number formatting on the UI thread use '.' whatever the
			// user's locale, such as the settings values converted with ToString into the FOV and
			// grid text boxes.
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

			if (Properties.Settings.Default.TabletFlicksHide) SetPropClass.HideTabletEffect(this);

			// The metadata overrides on DependencyObject reach every element in the process.
			// Tooltips stay up to 15000 ms, show on disabled controls, open after 300 ms and
			// reopen at once when moving between elements.
			ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject),
				new FrameworkPropertyMetadata(15000));
			ToolTipService.ShowOnDisabledProperty.OverrideMetadata(typeof(DependencyObject),
				new FrameworkPropertyMetadata(true));
			ToolTipService.InitialShowDelayProperty.OverrideMetadata(typeof(DependencyObject),
				new FrameworkPropertyMetadata(300));
			ToolTipService.BetweenShowDelayProperty.OverrideMetadata(typeof(DependencyObject),
				new FrameworkPropertyMetadata(0));

			//ツールチップビヘイビア
			EventManager.RegisterClassHandler(typeof(FrameworkElement), UIElement.MouseMoveEvent,
				new MouseEventHandler((object s, MouseEventArgs e) => {
					// Any mouse move over any element closes the tooltip that opened last, so it
					// disappears as soon as the pointer moves. Only ToolTip instances have IsOpen,
					// hence the type check.
					if (ToolTipParentElement == null) return;
					if (ToolTipParentElement.ToolTip == null || !(ToolTipParentElement.ToolTip is ToolTip)) return;
					((ToolTip)ToolTipParentElement.ToolTip).IsOpen = false;
					ToolTipParentElement = null;
				}));
			EventManager.RegisterClassHandler(typeof(FrameworkElement), FrameworkElement.ToolTipOpeningEvent,
				new ToolTipEventHandler((object s, ToolTipEventArgs e) => {
					// Remembers which element's tooltip is opening. Plain content such as a string
					// is wrapped in a ToolTip so the mouse-move handler can later close it through
					// IsOpen.
					ToolTipParentElement = s as FrameworkElement;
					if(ToolTipParentElement == null) return;
					if (ToolTipParentElement.ToolTip == null) return;
					if (!(ToolTipParentElement.ToolTip is ToolTip)) {
						ToolTipParentElement.ToolTip =
							new ToolTip() { Content = ToolTipParentElement.ToolTip };
					}
				}));

			EventManager.RegisterClassHandler(typeof(FrameworkElement), FrameworkElement.ToolTipClosingEvent,
				new ToolTipEventHandler((object s, ToolTipEventArgs e) =>
				{
					// Clearing the reference leaves the mouse-move handler nothing to close.
					ToolTipParentElement = null;
				}));

			CheckDefaultFile();

			// Static reference through which other code, including LightReverseFlg and
			// OnSourceInitialized, reaches this window's controls.
			window = this;

			DrawMode = DrawModeType.Normal;

			// The splash stays up through OnSourceInitialized. Each ProgressMsg names the stage
			// being started, and the splash is closed only at the end of that method.
			splash = new SplashScreen();
			splash.Show();
			splash.Refresh();
			splash.ProgressMsg = "Window";


			this.InitializeComponent();
			// Hidden until OnSourceInitialized has finished loading, then made visible again.
			MainGrid.Visibility = Visibility.Hidden;

			// The delta is stored, not added, so if several wheel events arrive between ticks only
			// the last one counts. dispatcherTimer_Tick consumes it and resets it to zero.
			_3DViewGrid.MouseWheel += (object s, MouseWheelEventArgs e) => WheelDelta = e.Delta;
			CameraViewBorder.MouseWheel += (object s, MouseWheelEventArgs e) => WheelDelta = e.Delta;

			CameraViewBorder.SizeChanged += (object s, SizeChangedEventArgs e) => 
			{
				// A resize of the camera view raises EyeLevel's remake flag.
				EyeLevel.OnRemakeFlg();
			};

			//オブジェクトリストドロップ
			ObjectListDropGrid.PreviewDragOver += (object s, DragEventArgs e) =>
			{
				// Marks the drag as handled with a Move effect before TCObject.DragOver sees it.
				e.Effects = DragDropEffects.Move;
				e.Handled = true;
				TCObject.DragOver(s, e);
			};

			Microsoft.Win32.SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler((s, e) => SystemEvents_PowerModeChanged(s, e));

			//エフェクトボックスを開いたときアイコンのロードを行う
			EffectBoxExpander.Expanded += (object s, RoutedEventArgs e) => { EffectIconAdmin.MakeIconList(""); };


		}

		/// <summary>
		/// Static, so all code shares one device; it is created in OnSourceInitialized and reset in
		/// ResetDevice.
		/// </summary>
		static public GraphicsDevice GraphicsDevice
		{
			get{ return device; }
			set{ device = value; }
		} 

		private System.DateTime beforeChangeTime = System.DateTime.MinValue;

		/// <summary>
		/// Scales the saved main light direction into a canvas offset: an X of 0.5 places the light
		/// marker 50 * 0.5 = 25 units from the left.
		/// </summary>
		readonly double LightCanvas_Radius = 50;

		public bool LightReverseFlg
		{
			get { return this._LightReverseFlg; }
			// On first use this builds a one-item context menu on LightCanvas whose item toggles
			// the flag. Each set then relabels that item and recomputes the main light direction
			// from the marker's current canvas position.
			set {

				if (MainWindow.window.LightCanvas.ContextMenu == null)
				{
					MenuItem menu1 = new MenuItem() { Style = (Style)Application.Current.Resources["MenuItemStyle1"], Foreground = (System.Windows.Media.SolidColorBrush)Application.Current.Resources["MyFontWhite_Brush"] };
					menu1.Click += (object s, RoutedEventArgs e) =>
					{
						LightReverseFlg = !LightReverseFlg;
					};

					MainWindow.window.LightCanvas.ContextMenu = new ContextMenu();
					MainWindow.window.LightCanvas.ContextMenu.Style = (Style)Application.Current.Resources["MyContextMenuStyle"];
					MainWindow.window.LightCanvas.ContextMenu.Items.Add(menu1);
				}

				_LightReverseFlg = value;

				if (value)
				{
					((MenuItem)MainWindow.window.LightCanvas.ContextMenu.Items[0]).Header = Properties.Resources.string_topLight;
				}
				else
				{
					((MenuItem)MainWindow.window.LightCanvas.ContextMenu.Items[0]).Header = Properties.Resources.string_bottomLight;
				}

				SetMainLightDir(Canvas.GetLeft(Light1PositionEffect),Canvas.GetTop(Light1PositionEffect));
			}
		}

		static public void setDefaultDepthStencilState()
		{
			// Assigns only when the state differs, so calling this every frame does not set the
			// same state again.
			if (GraphicsDevice.DepthStencilState != DepthStencilState.Default)
			{
				GraphicsDevice.DepthStencilState = DepthStencilState.Default;
			}
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			// Runs after the native window exists, which the handle, the WndProc hook and device
			// creation all need.
			splash.ProgressMsg = "3D Device";

			base.OnSourceInitialized(e);

			windowHandle = new WindowInteropHelper(this).Handle;
			// DPI is read through GDI+ on the window handle and divided by the 96 DPI baseline.
			System.Drawing.Graphics gfx = System.Drawing.Graphics.FromHwnd(windowHandle);
			DPI_X = gfx.DpiX / 96f;
			DPI_Y = gfx.DpiY / 96f;

			// Hookを仕掛ける
			HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
			source.AddHook(this.WndProc);


			BackGroundTexture.Init();

			int _bW, _bH;
			

			try
			{
				// The device starts with a 300x300 back buffer.
				_bW = 300;
				_bH = 300;
				SetDeviceParameters = new PresentationParameters();
				SetDeviceParameters.BackBufferWidth = _bW;
				SetDeviceParameters.BackBufferHeight = _bH;
				SetDeviceParameters.BackBufferFormat = SurfaceFormat.Color;

				SetDeviceParameters.DepthStencilFormat = DepthFormat.Depth24;
				// The saved slider index is turned into a multisample count by
				// Info.GetMultiSample. ResetDevice later checks that count against what the
				// adapter supports.
				SetDeviceParameters.MultiSampleCount = Info.GetMultiSample(Properties.Settings.Default.SliderMultiSampleIndex);
				SetDeviceParameters.DeviceWindowHandle = windowHandle;
				SetDeviceParameters.IsFullScreen = false;
				// PreserveContents keeps the back buffer contents between presents.
				SetDeviceParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents;
				XnaWindowsGraphics.CreateDeviceWindow(2048, 2048);//MonoGame DesktopGL: GL の面になる隠れたウィンドウ (ResolutionAdmin の最大 2048)
				GraphicsDevice = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, GraphicsProfile.Reach, SetDeviceParameters);

				// Content loading is given this device, so it must follow device creation and come
				// before XNAObject.Init.
				Contents.Init(new GraphicsDeviceService(GraphicsDevice));


				splash.ProgressMsg = "3D Object";
				xnaObject = new XNAObject(this.Resources);
				xnaObject.Init(splash);

				splash.ProgressMsg = "Timer Object";

				sw = new Stopwatch();
				timer = new DispatcherTimer();
				timer.Tick += new EventHandler(dispatcherTimer_Tick);
				// With FPS set to 30 the interval is 1 / 30 s, about 33.3 ms. With FPS at zero or
				// below, the timer keeps its default interval.
				if (Properties.Settings.Default.FPS > 0)
					timer.Interval = TimeSpan.FromSeconds(1.0 / (float)Properties.Settings.Default.FPS);
				timer.Start();


				splash.ProgressMsg = "LayoutSetting";
				LayoutSetting.LoadMainWindow();

			}
			catch(Exception ex)
			{
				// The full text of the original exception, stack trace included, becomes the
				// message of the new exception.
				throw new Exception(ex.ToString());
			}

			//objectlistの初期化
			TCObject.Init(ObjectListStackPanel);
			//プロパティウィンドウの初期化
			PropertyWindowAdmin.Init();
			// These Init calls come after the device and timer exist and before the saved tool
			// states below are applied to the controls.
			KeyConfig.Init();
			//カメラヒストリーの初期化
			CameraHistory.Init(CameraHistoryPanel_CameraView,CameraHistoryPanel_3DView);

			//プロパティウィンドウのFOVスライダをカメラにバインド
			window.FOV_TextBox.DataContext = Camera.propertyWindow_WorkingCamera;
			//カスタムカメラウィンドウのズームスライダをカスタムカメラにバインド
			window.CameraToolGroup.DataContext = CustomCamera.propertyWindow_Camera;

			//ツールウィンドウセッティング
			splash.ProgressMsg = "ToolSetting";
			// Restores each tool check box, slider and text box from the saved user settings.
			window.CheckBox_NormalManipurator.IsChecked = Properties.Settings.Default.PositionNormalManipuratorFlg;
			window.CheckBox_CameraManipurator.IsChecked = Properties.Settings.Default.PositionCameraManipuratorFlg;
			window.CheckBox_ShoulderLink.IsChecked = Properties.Settings.Default.ShoulderLinkFlg;
			window.CheckBox_HandLink.IsChecked = Properties.Settings.Default.HandLinkFlg;
			window.CheckBox_AutoFoot.IsChecked = Properties.Settings.Default.AutoFootFlg;
			window.CheckBox_BoxGridSnap.IsChecked = Properties.Settings.Default.BoxGridSnapFlg;
			window.CheckBox_SkechFace.IsChecked = Properties.Settings.Default.SkechFaceFlg;
			window.SelectViewModeCheckBox.IsChecked = Properties.Settings.Default.SelectViewModeCheck;
			window.DrawGroundCheckBox.IsChecked = Properties.Settings.Default.DrawGroundCheck;
			window.DrawBoxCheckBox.IsChecked = Properties.Settings.Default.DrawBoxCheck;
			window.DrawEasyShadowCheckBox.IsChecked = Properties.Settings.Default.EasyShadowFlg;
			window.HandLibraryIconSizeSlider.SliderValue = Properties.Settings.Default.HandLibrary_IconSizeSliderValue;
			window.PropertyGridSizeSlider.SliderValue = Properties.Settings.Default.PropertyGridSizeSlider;
			window.ObjectListSizeSlider.SliderValue = Properties.Settings.Default.ObjectListSizeSlider;
			window.CameraToolSizeSlider.SliderValue = Properties.Settings.Default.CameraToolSizeSlider;
			window.EffectIconSizeSlider.SliderValue = Properties.Settings.Default.EffectIconSizeSlider;
			window.EffectButtonSizeSlider.SliderValue = Properties.Settings.Default.EffectButtonSizeSlider;
			window.FOV_TextBox.BindText = Properties.Settings.Default.WorkingCameraFOV.ToString();
			window.GridTool_X_TextBox.BindText = Properties.Settings.Default.GridToolX.ToString();
			window.GridTool_Y_TextBox.BindText = Properties.Settings.Default.GridToolY.ToString();
			window.GridToolBox.SelectedIndex = Properties.Settings.Default.GridToolSelectedIndex;
			window.WhiteBackgroundCheckBox.IsChecked = Properties.Settings.Default.WhiteBackgroundCheckBoxFlg;
			window.SimpleModeCheckBox.IsChecked = Properties.Settings.Default.SimpleModeCheckBoxFlg;

			//窓全般の設定
			DesignDoll.Twd.NewFile(this,false, true);

			//デフォルトエフェクトアイコンの作成
			DesignDoll.EffectIconAdmin.MakeIconList("_effect");

			
			splash.ProgressMsg = "User Setting Loading";
			EnvironmentWindow.loadSetting(splash);



			splash.ProgressMsg = "Recentfiles";
			Recentfiles.MakeMenu();

			//メインライトの位置を復元
			Canvas.SetLeft(window.Light1PositionEffect, LightCanvas_Radius * Properties.Settings.Default.MainLightDir.X);
			Canvas.SetTop(window.Light1PositionEffect, LightCanvas_Radius * Properties.Settings.Default.MainLightDir.Z);
			LightReverseFlg = Properties.Settings.Default.MainLightDir.Y < 0f;

			splash.ProgressMsg = "Ground";
			Ground.Init();



			splash.Close();
			splash.Dispose();


			Activate();


			// When the licence check passes, the most recent file (the last list entry) opens
			// first if AutoFileOpen is on and the file exists, then any .twd passed at startup.
			// Otherwise a trial message is shown if any of these would have opened a file.
			if (Licence.Check())
			{
				string initfilepath = "";
				if (Properties.Settings.Default.AutoFileOpen && Properties.Settings.Default.Recentfiles != null && Properties.Settings.Default.Recentfiles.Count > 0)
				{
					initfilepath = Properties.Settings.Default.Recentfiles[Properties.Settings.Default.Recentfiles.Count - 1];

					if (initfilepath != "" && System.IO.File.Exists(initfilepath))
					{
						Twd.ReadTwd(false, initfilepath, false, true);
					}

				}

				string argpath = GetApplicationStartupArg();
				if (argpath != "")
				{
					Twd.ReadTwd(false, argpath, false, true);
				}
			}
			else
			{
				string argpath = GetApplicationStartupArg();
				if ((argpath != "") || (Properties.Settings.Default.InitTwdFilePath != "") || (Properties.Settings.Default.AutoFileOpen))
				{
					MyMessageBox.Show(window, Properties.Resources.message_trialError2);
				}
			}

			MainGrid.Visibility = Visibility.Visible;

			// Runs after the window is shown.
			NetworkCheck.Check();


		}







		/// <summary>
		/// Under ClickOnce the arguments come from ClickOnce_ActivationData_Count and
		/// ClickOnce_ActivationData_0, _1 and so on. Otherwise the process command line is used.
		/// Returns the first existing path whose extension is exactly ".twd", a case-sensitive
		/// match. Any exception, such as a missing count variable, gives "".
		/// </summary>
		static string GetApplicationStartupArg()
		{
			string ret = "";
			try
			{
				string[] args = null;
				if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
				{
					args = new string[int.Parse(System.Environment.GetEnvironmentVariable("ClickOnce_ActivationData_Count"))];
					for (int i = 0; i < args.Length; i++)
					{
						args[i] = System.Environment.GetEnvironmentVariable("ClickOnce_ActivationData_" + i);
					}
				}
				else
				{
					args = System.Environment.GetCommandLineArgs();
				}
				if ((args != null) && (args.Length > 0))
				{
					foreach (string path in args)
					{
						if (Path.GetExtension(path) == ".twd" && File.Exists(path))
						{
							ret = path;
							break;
						}
					}
				}
			}
			catch
			{
			}
			return ret;
		}



		public static void ResetDevice()
		{
			// DrawStopFlg stays true while the device is checked and reset, and every return path
			// clears it.
			DrawStopFlg = true;

			SurfaceFormat format;
			DepthFormat depthFormat;
			int multiSampleCount;
			// When the adapter cannot give the requested format, a lower returned multisample
			// count is reported as an antialiasing error. Any other mismatch reports the adapter
			// description and all its display modes. In both cases the device is left unreset.
			if (!GraphicsDevice.Adapter.QueryRenderTargetFormat(GraphicsProfile.Reach, SetDeviceParameters.BackBufferFormat, SetDeviceParameters.DepthStencilFormat, SetDeviceParameters.MultiSampleCount, out format, out depthFormat, out multiSampleCount))
			{
				//アンチエイリアシング未対応
				if (multiSampleCount < SetDeviceParameters.MultiSampleCount)
				{
					MyMessageBox.Show(window, Properties.Resources.message_antialiasingError);
					DrawStopFlg = false;
					return;
				}

				//デバイス対応しないエラー
				string errstr = Properties.Resources.message_3DViewError;
				errstr += GraphicsDevice.Adapter.Description + "\n";
				foreach (Microsoft.Xna.Framework.Graphics.DisplayMode dm in GraphicsDevice.Adapter.SupportedDisplayModes)
				{
					errstr += "format=" + dm.Format +
							  "  width=" + dm.Width +
							  "  height=" + dm.Height + "\n";
				}
				MyMessageBox.Show(window, errstr);
				DrawStopFlg = false;

				return;
			}
			else
			{
				try
				{
					device.Reset(SetDeviceParameters);

					// A reset discards device state, so all 16 sampler slots are set back to
					// LinearClamp and the effect settings are applied again.
					for (int i = 0; i < 16; i++)
					{
						GraphicsDevice.SamplerStates[i] = SamplerState.LinearClamp;
					}

					if (EffectAdmin.Settings != null) EffectAdmin.Settings.Apply();
				}
				catch
				{
					ResetDeviceSuccessFlg = false;
					DrawStopFlg = false;
					return;
				}
				ResetDeviceSuccessFlg = true;
				DrawStopFlg = false;
			}
		}

		/// <summary>
		/// A non-null sender means the timer raised the tick. Calls with a null sender skip the
		/// preview, StopTimerFlg and inactive-window early returns and go on to draw.
		/// </summary>
		public void dispatcherTimer_Tick(object sender, EventArgs e)
		{
			if (xnaObject == null) return;
			// timeDelta is the number of milliseconds since the previous tick. On the first tick
			// the stopwatch has never run, so it is 0.
			sw.Stop();
			long timeDelta = sw.ElapsedMilliseconds;
			sw.Restart();

			TitleText.Update(timeDelta);
			KeyboardInfo.Update();

			// Title and keyboard state still update while UpdateStopFlg is set, but nothing after
			// this point does.
			if (UpdateStopFlg) return;
			if (TCObject.ObjListPanel == null) return;

			if (PreviewWindow.ShowFlg)
			{
				//プレビューが開いているとき参照止める
				if (sender != null)
				{
					if (MainWindow.window.IsActive == false) return;
				}
			}

			if (StopTimerFlg)
			{
				//timerを2つ止める必要性がある
				if (sender != null) return;
			}

			// Defaults to no view with 1x1 rectangles, used when the mouse is over none of the
			// views below.
			DesignDoll.MouseInfo.mouseOnViewType = DesignDoll.MouseInfo.MouseOnViewType.NoView;
			Microsoft.Xna.Framework.Rectangle viewRect = new Microsoft.Xna.Framework.Rectangle(0, 0, 1, 1);
			Microsoft.Xna.Framework.Rectangle viewRect2 = new Microsoft.Xna.Framework.Rectangle(0, 0, 1, 1);

			if (IsActive)
			{
				// Priority: an ongoing drag out of the main view, then one out of the camera view,
				// then hovering the main view, then the sketch canvas (counted as the main view),
				// then the camera view, but only while its expander is open.
				if (DesignDoll.MouseInfo.toolStatus == DesignDoll.MouseInfo.ToolStatus.Drag_3DViewStart)
				{
					ViewWindowWorldPos = this._3DViewBorder.PointToScreen(new System.Windows.Point(0, 0));
					DesignDoll.MouseInfo.mouseOnViewType = DesignDoll.MouseInfo.MouseOnViewType.MainViewDragOut;
					viewRect = ResolutionAdmin.MainCameraSourRect;
					viewRect2 = ResolutionAdmin.MainCameraDistRect;
				}
				else if (DesignDoll.MouseInfo.toolStatus == DesignDoll.MouseInfo.ToolStatus.Drag_CustomCameraViewStart)
				{
					ViewWindowWorldPos = this.CameraViewBorder.PointToScreen(new System.Windows.Point(0, 0));
					DesignDoll.MouseInfo.mouseOnViewType = DesignDoll.MouseInfo.MouseOnViewType.CustomCameraViewDragOut;
					viewRect = ResolutionAdmin.CustomCameraSourRect;
					viewRect2 = ResolutionAdmin.CustomCameraDistRect;
				}
				else if (VisualTreeHelper.HitTest(_3DViewBorder, Mouse.GetPosition(_3DViewBorder)) != null && _3DViewBorder.IsMouseOver)
				{
					ViewWindowWorldPos = this._3DViewBorder.PointToScreen(new System.Windows.Point(0, 0));
					DesignDoll.MouseInfo.mouseOnViewType = DesignDoll.MouseInfo.MouseOnViewType.MainView;
					viewRect = ResolutionAdmin.MainCameraSourRect;
					viewRect2 = ResolutionAdmin.MainCameraDistRect;
				} else if (VisualTreeHelper.HitTest(SketchCanvas, Mouse.GetPosition(SketchCanvas)) != null && SketchCanvas.IsMouseOver)
				{
					ViewWindowWorldPos = this.SketchCanvas.PointToScreen(new System.Windows.Point(0, 0));
					DesignDoll.MouseInfo.mouseOnViewType = DesignDoll.MouseInfo.MouseOnViewType.MainView;
					viewRect = ResolutionAdmin.MainCameraSourRect;
					viewRect2 = ResolutionAdmin.MainCameraDistRect;
				}
				else if (MainWindow.window.CustomCameraExpander.IsExpanded && VisualTreeHelper.HitTest(CameraViewBorder, Mouse.GetPosition(CameraViewBorder)) != null && CameraViewBorder.IsMouseOver)
				{
					ViewWindowWorldPos = this.CameraViewBorder.PointToScreen(new System.Windows.Point(0, 0));
					DesignDoll.MouseInfo.mouseOnViewType = DesignDoll.MouseInfo.MouseOnViewType.CustomCameraView;
					viewRect = ResolutionAdmin.CustomCameraSourRect;
					viewRect2 =ResolutionAdmin.CustomCameraDistRect;
				}

				// While the camera is in a MainView_ or CameraView_ mode, the screen origin and
				// rectangles follow that view wherever the mouse is, but mouseOnViewType is left
				// as found above.
				if (DesignDoll.Camera.mode == DesignDoll.Camera.CameraMode.MainView_R || DesignDoll.Camera.mode == DesignDoll.Camera.CameraMode.MainView_S || DesignDoll.Camera.mode == DesignDoll.Camera.CameraMode.MainView_T)
				{
					ViewWindowWorldPos = this._3DViewBorder.PointToScreen(new System.Windows.Point(0, 0));
					viewRect = ResolutionAdmin.MainCameraSourRect;
					viewRect2 = ResolutionAdmin.MainCameraDistRect;
				}
				else
				if (DesignDoll.Camera.mode == DesignDoll.Camera.CameraMode.CameraView_R || DesignDoll.Camera.mode == DesignDoll.Camera.CameraMode.CameraView_S||DesignDoll.Camera.mode== DesignDoll.Camera.CameraMode.CameraView_T)
				{
					ViewWindowWorldPos = this.CameraViewBorder.PointToScreen(new System.Windows.Point(0, 0));
					viewRect = ResolutionAdmin.CustomCameraSourRect;
					viewRect2 = ResolutionAdmin.CustomCameraDistRect;
				}


			}

			// True only while the camera expander is open and no window resize or splitter drag is
			// under way.
			CustomCameraFlg = CustomCameraExpander.IsExpanded && !ResizingFlg &&
				!this.ToolSplitter1.IsDragging && !this.ToolSplitter2.IsDragging && !this.ToolSplitter4.IsDragging && !this.ToolSplitter5.IsDragging;

			//マウスイベントを捕捉するかどうか
			if (DesignDoll.MouseInfo.mouseOnViewType != DesignDoll.MouseInfo.MouseOnViewType.NoView || DesignDoll.Camera.mode != DesignDoll.Camera.CameraMode.None)
			{

				// The view's screen origin is truncated to whole pixels. The mouse wheel and
				// keyboard wheel deltas are summed.
				DesignDoll.MouseInfo.Update(
					new Microsoft.Xna.Framework.Point((int)ViewWindowWorldPos.X, (int)ViewWindowWorldPos.Y),
					WheelDelta + KeyboardInfo.KeyboardWheelDelta,
					viewRect, viewRect2);
				
				DesignDoll.Camera.MoveUpdate();

			}
			else
			{
				// With no view under the mouse and no camera mode, movement is zeroed and the tool
				// status reset, so stale motion is not applied later.
				DesignDoll.MouseInfo.MouseMoveX = 0f;
				DesignDoll.MouseInfo.MouseMoveY = 0f;
				DesignDoll.MouseInfo.toolStatus = DesignDoll.MouseInfo.ToolStatus.Non;
			}
			// Cleared every tick so one wheel step is applied only once.
			WheelDelta = 0;
			KeyboardInfo.KeyboardWheelDelta = 0;

			// プロパティウィンドウアップデート
			if (IsActive && AllData.DataCount > 0) DesignDoll.PropertyWindowAdmin.Update();
			DesignDoll.UndoAdmin.UndoUpdate();
			DesignDoll.CustomCamera.Update(timeDelta);
			DesignDoll.CameraHistory.Update(timeDelta);
			AutoBackup.Update();

			//レイヤーウィンドウの更新
			LayerWindowAdmin.Update(timeDelta);

			//上記以外でポーズ命令
			if (IsActive == false && EffectWindow.WindowIsActive == false)
			{
				// Timer ticks stop here while neither this window nor the effect window is active,
				// so nothing is drawn in the background.
				if (sender != null) return;
			}


			//-----------ここから描画開始-------------
			rwLock.AcquireWriterLock(-1);
			//描画フラグが立っていないなら、描画フラグON
			if (DrawingFlg)
			{ // テストと変更を1つのアトミック文で実行
				// Another draw is already running, so this tick releases the lock and skips
				// drawing. This keeps DrawAction from running re-entrantly.
				rwLock.ReleaseWriterLock();
				return;
			}
			else
			{
				DrawingFlg = true;
			}
			rwLock.ReleaseWriterLock();

			// DrawAction runs outside the lock. DrawingFlg alone keeps other ticks out until it is
			// cleared below.
			DrawAction();

			rwLock.AcquireWriterLock(-1);
			DrawingFlg = false; // テストと変更を1つのアトミック文で実行
			rwLock.ReleaseWriterLock();
		}

	}
}
