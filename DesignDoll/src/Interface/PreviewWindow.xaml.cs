/*
 * Shows a window for picking .twd files: a hosted ExplorerBrowser selects a folder, and the .twd
 * files in it appear as thumbnail icons. Depending on OpenType, the chosen file is opened, added
 * to the scene, or used to apply tags to the selected models. Folder navigation, the file watcher,
 * the search box and the context menu all lead to FindTwd. FindTwd waits for any running load,
 * filters and sorts the file list, then starts the BackgroundWorker. The worker builds thumbnail
 * data for a few files at a time, and the completion handler adds the icons and restarts the
 * worker until the list is done. Closing saves layout and settings, and Closed stops the worker,
 * detaches every handler and releases the controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.WindowsAPICodePack.Controls;
using Microsoft.WindowsAPICodePack.Controls.WindowsForms;
using Microsoft.WindowsAPICodePack.Dialogs;

using System.Windows.Forms.Integration;
using Microsoft.WindowsAPICodePack.Shell;
using System.Windows.Interop;
using System.Windows.Automation;
using DesignDoll;

namespace Interface
{
	/// <summary>
	/// PreviewWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class PreviewWindow : System.Windows.Window
	{
		/// <summary>
		/// Set to true only after Show has built a window, and cleared as the last step of
		/// ClosedAction; while it is true, Show returns without opening a second window.
		/// </summary>
		public static bool ShowFlg = false;
		/// <summary>
		/// The window most recently built by Show. OnSourceInitialized sets the title through this
		/// field, so it must be assigned before Show() is called on the window.
		/// </summary>
		public static PreviewWindow win;

		/// <summary>
		/// Backing store for FolderPath, with the DEFAULT constant as its default value.
		/// </summary>
		public static readonly DependencyProperty FolderPathProperty =
			DependencyProperty.Register("FolderPath", typeof(string), typeof(PreviewWindow), new FrameworkPropertyMetadata(DEFAULT));
		private const string DEFAULT = "";
		/// <summary>
		/// Static, so every window reuses the same browser. It is created once in the constructor;
		/// ClosedAction only clears its navigation log and removes its host from the grid.
		/// </summary>
		public static ExplorerBrowser FolderExplorerBrowser;
		/// <summary>
		/// Static host for the browser. ClosedAction clears it from this window's grid so that the
		/// next window can add it to its own grid.
		/// </summary>
		public static WindowsFormsHost windowsFormsHost;

		//ファイルウォッチャ
		private System.IO.FileSystemWatcher watcher;

		/// <summary>
		/// どの方法でウィンドウが開かれているのか
		/// </summary>
		public OpenType OpenWindow_OpenType;

		/// <summary>
		/// アイコンクリック開始番号
		/// </summary>
		public int IconClickIndex = 0;

		/// <summary>
		/// バックグラウンドで動くプロセス
		/// </summary>
		private BackgroundWorker backgroundWorker;

		/// <summary>
		/// バックグラウンドを中止するフラグ
		/// </summary>
		private bool backgroundWorkerBreakFlg = false;

		/// <summary>
		/// 現在ロード中の要素
		/// </summary>
		private int Load_start = 0;
		/// <summary>
		/// Number of files loaded per worker run. Load_start is inclusive and Load_end exclusive;
		/// with 7 files the runs cover [0,3), [3,6) and [6,7).
		/// </summary>
		private int Load_Count = 3;
		private int Load_end = 0;
		/// <summary>
		/// Set by LoadingAction when MakeLoadingData returns null for any file. The last batch then
		/// offers RemakeFolderData.
		/// </summary>
		private bool OldFileFlg = false;
		/// <summary>
		/// The filtered and sorted files built by FindTwd; the worker indexes into it using
		/// Load_start and Load_end.
		/// </summary>
		private List<FileInfo> Load_FileList;

		/// <summary>
		/// ウィンドウを表示する
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="openType"></param>
		public static void Show(Window owner, OpenType openType)
		{
			// The checks run in order: Licence.Check, the single-window flag, then the
			// unsaved-changes prompt.
			if (!Licence.Check())
			{
				MyMessageBox.Show(
								MainWindow.window,
								Interface.Properties.Resources.message_trialError3,
								false
							);
				return;
			}
			if (ShowFlg)
			{
				return;
			}
			// Only open_file replaces the scene, so only that mode asks about unsaved changes.
			// Cancel aborts, Yes saves and aborts if Save returns false, and No goes on without
			// saving.
			if (DesignDoll.Twd.AllDataChangeFlg && openType == OpenType.open_file)
			{
				MyMessageBoxYesNo.Resulut result = MyMessageBoxYesNo.Show(
					MainWindow.window,
					Interface.Properties.Resources.message_changeFile
				);
				if (result == MyMessageBoxYesNo.Resulut.CANCEL)
				{
					return;
				}
				if (result == MyMessageBoxYesNo.Resulut.YES && !DesignDoll.Twd.Save(DesignDoll.Twd.SaveType.save, false))
				{
					return;
				}
			}
			// If the constructor throws, ShowFlg stays false, so an error message is shown and the
			// check below skips win.Show().
			try
			{
				win = new PreviewWindow(owner, openType);
				ShowFlg = true;
			}
			catch
			{
				MyMessageBox.Show(
					MainWindow.window,
					Interface.Properties.Resources.message_previewWindowError,
					true
				);
			}
			if (ShowFlg)
			{
				win.Show();
			}
		}

		/// <summary>
		/// 表示中のフォルダパス
		/// </summary>
		public string FolderPath
		{
			get { return (string)GetValue(FolderPathProperty); }
			set { SetValue(FolderPathProperty, value); }
		}

		public PreviewWindow(Window owner,OpenType openType):base()
		{
			InitializeComponent();

			// The browser is built on first use, with every pane hidden except the navigation
			// pane.
			if (FolderExplorerBrowser == null)
			{
				FolderExplorerBrowser = new ExplorerBrowser();
				FolderExplorerBrowser.NavigationOptions.PaneVisibility.Commands = PaneVisibilityState.Hide;
				FolderExplorerBrowser.NavigationOptions.PaneVisibility.CommandsOrganize = PaneVisibilityState.Hide;
				FolderExplorerBrowser.NavigationOptions.PaneVisibility.CommandsView = PaneVisibilityState.Hide;
				FolderExplorerBrowser.NavigationOptions.PaneVisibility.Details = PaneVisibilityState.Hide;
				FolderExplorerBrowser.NavigationOptions.PaneVisibility.Navigation = PaneVisibilityState.Show;
				FolderExplorerBrowser.NavigationOptions.PaneVisibility.Preview = PaneVisibilityState.Hide;
			}
			if (windowsFormsHost == null)
			{
				windowsFormsHost = new WindowsFormsHost();
				windowsFormsHost.Child = FolderExplorerBrowser;
			}
			// Attaches the shared host to this window. This works on later windows only because
			// ClosedAction clears the previous grid.
			ExplorerBrowserGrid.Children.Add(windowsFormsHost);

			PreviewScrollViewer.Focusable = true;

			backgroundWorker = new BackgroundWorker();
			backgroundWorker.WorkerSupportsCancellation = true;

			// Created here but only pointed at a folder at the end of the constructor, once
			// FolderPath is known.
			watcher = new System.IO.FileSystemWatcher();

			PreviewBorder.ContextMenu = makeContextMenu();

			NavigationLogDirectionBackwardButton.Click += BackwardButton_Click;
			NavigationLogDirectionForwardButton.Click += ForwardButton_Click;
			FolderExplorerBrowser.NavigationComplete += ExplorerBrowserControl_NavigationComplete;
			PreviewBorder.PreviewDragOver += FileDragOver;
			PreviewBorder.PreviewDrop += FileMoveDrop;

			watcher.Changed += new System.IO.FileSystemEventHandler(watcher_Changed);
			watcher.Created += new System.IO.FileSystemEventHandler(watcher_Changed);
			watcher.Deleted += new System.IO.FileSystemEventHandler(watcher_Changed);
			watcher.Renamed += new System.IO.RenamedEventHandler(watcher_Changed);

			backgroundWorker.RunWorkerCompleted += bgWorker_RunWorkerCompleted;
			backgroundWorker.DoWork += LoadingAction;

			SearchBox.SetBindText += SearchBox_BindTextChange;

			this.Closing += ClosingAction;
			this.Closed += ClosedAction;

			// Handlers go on the top-level items only. MenuItem.Click is a bubbling routed event,
			// so clicks on submenu items also reach ContextMenu_Click, which reads
			// e.OriginalSource to find the item actually clicked.
			foreach (System.Windows.Controls.MenuItem t in PreviewBorder.ContextMenu.Items)
			{
				t.Click += ContextMenu_Click;
			}

			Owner = owner;
			OpenWindow_OpenType = openType;
			// The size copies the main window's current size; the position copies the owner's only
			// when the owner is in the Normal state.
			Width = MainWindow.window.ActualWidth;
			Height = MainWindow.window.ActualHeight;

			if (owner.WindowState == WindowState.Normal)
			{
				//オーナーが通常表示のときは位置を合わせる
				Left = owner.Left;
				Top = owner.Top;
			}
			else
			{
				//それ以外のときは左上に開く
				Left = 0;
				Top = 0;
			}
			PreviewBorder.AllowDrop = true;

			//ミニタブレットモードを隠す
			if(Interface.Properties.Settings.Default.TabletFlicksHide)
			{
				SetPropClass.HideTabletEffect(this);
			}

			IconSizeSlider.SliderValue = Interface.Properties.Settings.Default.PreviewWindow_IconSizeSliderValue;

			PreviewClick_Pose.IsChecked = Interface.Properties.Settings.Default.PreviewClickFlg_Pose;
			PreviewClick_Position.IsChecked = Interface.Properties.Settings.Default.PreviewClickFlg_Position;
			PreviewClick_Hand.IsChecked = Interface.Properties.Settings.Default.PreviewClickFlg_Hand;
			PreviewClick_Foot.IsChecked = Interface.Properties.Settings.Default.PreviewClickFlg_Foot;
			PreviewClick_Scale.IsChecked = Interface.Properties.Settings.Default.PreviewClickFlg_Scale;
			PreviewClick_Morphing.IsChecked = Interface.Properties.Settings.Default.PreviewClickFlg_Morphing;
			PreviewClick_Import.IsChecked = Interface.Properties.Settings.Default.PreviewClickFlg_Import;
			PreviewClick_Sketch.IsChecked = Interface.Properties.Settings.Default.PreviewClickFlg_Sketch;
			PreviewClick_Camera.IsChecked = Interface.Properties.Settings.Default.PreviewClickFlg_Camera;

			// Starts in the stored .twd folder. If parsing that path or navigating to it throws,
			// the catch falls back to the desktop and stores the desktop path in FolderPath.
			FolderPath = DirectoryPathStorage.getPath
				(DirectoryPathStorage.type.twd);

			try
			{
				ShellObject shell = ShellObject.FromParsingName(FolderPath);
				FolderExplorerBrowser.Navigate(shell);
			}
			catch
			{
				FolderExplorerBrowser.Navigate(KnownFolders.Desktop);
				FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
			}

			//フォルダ監視
			watcher.Path = FolderPath;
			// SynchronizingObject is null, so watcher events arrive on thread-pool threads;
			// watcher_Changed marshals them to the UI thread.
			watcher.NotifyFilter = (NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess);
			watcher.Filter = "*.twd";
			watcher.SynchronizingObject = null;
			watcher.EnableRaisingEvents = true;
		}

		/// <summary>
		/// The window handle exists at this point, so the title and mode layout are set before
		/// LayoutSetting restores the saved layout.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);

			//タイトル
			switch(OpenWindow_OpenType)
			{
				case OpenType.open_file://開く場合
					win.Title = Interface.Properties.Resources.string_open;
					// The icon-click option checkboxes apply only to open_library mode, so the
					// other modes hide them.
					IconClickModeGrid.Visibility = Visibility.Collapsed;
					break;
				case OpenType.add_file://追加する場合
					win.Title = Interface.Properties.Resources.string_add;
					IconClickModeGrid.Visibility = Visibility.Collapsed;
					break;
				case OpenType.open_library://読み込む場合
					win.Title = Interface.Properties.Resources.string_libraryMode;
					IconClickModeGrid.Visibility = Visibility.Visible;
					break;
			}
			LayoutSetting.LoadPreviewWindow(this);
		}

		private void ClosingAction(object s, CancelEventArgs e)
		{
			// Saves the layout, the icon size and all nine icon-click option states, then hands
			// focus back to the main window.
			LayoutSetting.SavePreviewWindow(this);

			Interface.Properties.Settings.Default.PreviewWindow_IconSizeSliderValue = IconSizeSlider.SliderValue;

			Interface.Properties.Settings.Default.PreviewClickFlg_Pose = PreviewClick_Pose.IsChecked.Value;
			Interface.Properties.Settings.Default.PreviewClickFlg_Position = PreviewClick_Position.IsChecked.Value;
			Interface.Properties.Settings.Default.PreviewClickFlg_Hand = PreviewClick_Hand.IsChecked.Value;
			Interface.Properties.Settings.Default.PreviewClickFlg_Foot = PreviewClick_Foot.IsChecked.Value;
			Interface.Properties.Settings.Default.PreviewClickFlg_Scale = PreviewClick_Scale.IsChecked.Value;
			Interface.Properties.Settings.Default.PreviewClickFlg_Morphing = PreviewClick_Morphing.IsChecked.Value;
			Interface.Properties.Settings.Default.PreviewClickFlg_Import = PreviewClick_Import.IsChecked.Value;
			Interface.Properties.Settings.Default.PreviewClickFlg_Sketch = PreviewClick_Sketch.IsChecked.Value;
			Interface.Properties.Settings.Default.PreviewClickFlg_Camera = PreviewClick_Camera.IsChecked.Value;

			Interface.Properties.Settings.Default.Save();

			MainWindow.window.Activate();
			MainWindow.window.Focus();
		}

		/// <summary>
		/// ウィンドウを閉じるとき
		/// </summary>
		/// <param name="s"></param>
		/// <param name="e"></param>
		private void ClosedAction(object s, EventArgs e)
		{
			//バックグラウンドワーカーの解放
			while (backgroundWorker.IsBusy)
			{
				// CancelAsync only requests a stop. Each pass pushes a nested dispatcher frame
				// that ends once Background-priority work has run, so queued messages, including
				// RunWorkerCompleted, can run while the UI thread waits instead of blocking.
				backgroundWorker.CancelAsync();
				DispatcherFrame frame = new DispatcherFrame();
				Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
				   new DispatcherOperationCallback(f => {
				   ((DispatcherFrame)f).Continue = false;
				   return null;
			   }), frame);
				Dispatcher.PushFrame(frame);
			}
			// With the break flag set, this extra run makes LoadingAction return at once with
			// Cancel set. bgWorker_RunWorkerCompleted then returns on e.Cancelled, so no icons are
			// added; the second loop waits for that run to end.
			backgroundWorkerBreakFlg = true;
			backgroundWorker.RunWorkerAsync();
			while (backgroundWorker.IsBusy)
			{
				backgroundWorker.CancelAsync();
				DispatcherFrame frame = new DispatcherFrame();
				Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
				   new DispatcherOperationCallback(f => {
				   ((DispatcherFrame)f).Continue = false;
				   return null;
			   }), frame);
				Dispatcher.PushFrame(frame);
			}

			NavigationLogDirectionBackwardButton.Click -= BackwardButton_Click;
			NavigationLogDirectionForwardButton.Click -= ForwardButton_Click;
			FolderExplorerBrowser.NavigationComplete -= ExplorerBrowserControl_NavigationComplete;
			PreviewBorder.PreviewDragOver -= FileDragOver;
			PreviewBorder.PreviewDrop -= FileMoveDrop;

			// Removing a new delegate instance still works, because delegates compare equal when
			// they have the same target and method.
			watcher.Changed -= new System.IO.FileSystemEventHandler(watcher_Changed);
			watcher.Created -= new System.IO.FileSystemEventHandler(watcher_Changed);
			watcher.Deleted -= new System.IO.FileSystemEventHandler(watcher_Changed);
			watcher.Renamed -= new System.IO.RenamedEventHandler(watcher_Changed);

			backgroundWorker.RunWorkerCompleted -= bgWorker_RunWorkerCompleted;
			backgroundWorker.DoWork -= LoadingAction;

			SearchBox.SetBindText -= SearchBox_BindTextChange;

			this.Closing -= ClosingAction;
			this.Closed -= ClosedAction;
			foreach (System.Windows.Controls.MenuItem t in PreviewBorder.ContextMenu.Items)
			{
				t.Click -= ContextMenu_Click;
			}

			backgroundWorker.Dispose();
			// Events are turned off before disposing; watcher_Changed checks this flag and ignores
			// late events.
			watcher.EnableRaisingEvents = false;
			watcher.Dispose();
			watcher = null;

			// The cast holds because bgWorker_RunWorkerCompleted adds only UC_PreviewIcon children
			// to this panel.
			foreach (UC_PreviewIcon t in Preview_WrapPanel.Children)
			{
				t.Dispose();
			}
			// Clears the shared browser's history so the next window does not inherit it. Clearing
			// the grid detaches the static host.
			FolderExplorerBrowser.NavigationLog.ClearLog();
			ExplorerBrowserGrid.Children.Clear();
			Preview_WrapPanel.Children.Clear();
			if (Load_FileList != null)
			{
				Load_FileList.Clear();
			}

			Preview_WrapPanel = null;
			Load_FileList = null;
			this.DataContext =	null;
			this.Style = null;

			// Forces a full collection, waits for finalizers, then collects again so that objects
			// freed by finalizers are reclaimed too.
			GC.Collect(GC.MaxGeneration,GCCollectionMode.Forced);
			GC.WaitForPendingFinalizers();
			GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);

			// Cleared last, so Show cannot open a new window while this one is still tearing down.
			ShowFlg = false;
		}

		private void FileMoveDrop(object sender, System.Windows.DragEventArgs e)
		{
			// Moves dropped files into the current folder. For example, C:\a\x.twd dropped onto
			// folder C:\b becomes C:\b\x.twd.
			if(!Directory.Exists(FolderPath))
			{
				return;
			}
			bool changeFlg = false;
			try
			{
				string[] files = e.Data.GetData(System.Windows.DataFormats.FileDrop) as string[];

				string newPath;
				foreach (string t in files)
				{
					// Directories fail File.Exists and are skipped. Any existing file is moved,
					// whatever its extension.
					if (File.Exists(t))
					{
						newPath = FolderPath + "\\" + Path.GetFileName(t);
						if (t != newPath)
						{
							// A name clash shows a message and skips only that file. A file
							// already in this folder is skipped silently.
							if (File.Exists(newPath))
							{
								MyMessageBox.Show(
									MainWindow.window,
									string.Format(Interface.Properties.Resources.message_moveFileError1,Path.GetFileName(t)),
									false
								);
								continue;
							}
						}
						else
						{
							continue;
						}

						changeFlg = true;
						File.Move(t, newPath);
					}
				}
			}
			catch
			{
				// Any exception stops the remaining moves and shows a single error; files moved
				// before it stay moved, and the list is not refreshed.
				MyMessageBox.Show(
					MainWindow.window,
					Interface.Properties.Resources.message_moveFileError2,
					false
				);
				return;
			}

			// Refreshes only when at least one file was actually moved.
			if (changeFlg)
			{
				FindTwd();
			}
		}

		private void FileDragOver(object sender, System.Windows.DragEventArgs e)
		{
			// Offers Move only for file drops. Handled stops later handlers from overriding the
			// effect.
			if (e.Data.GetData(System.Windows.DataFormats.FileDrop) != null)
			{
				e.Effects = System.Windows.DragDropEffects.Move;
			}
			else
			{
				e.Effects = System.Windows.DragDropEffects.None;
			}
			e.Handled = true;
		}

		/// <summary>
		/// 開く処理
		/// </summary>
		/// <param name="filePath"></param>
		public void open(String filePath)
		{
			// Replaces the whole scene with the file. If reading fails, UsingReadStream leaves twd
			// null and the window stays open.
			if (!Licence.Check())
			{
				MyMessageBox.Show(
								MainWindow.window,
								Interface.Properties.Resources.message_trialError3,
								false
							);
				return;
			}
			TwdNode twd = null;
			MainWindow.UsingReadStream(filePath,ref twd);
			if (twd == null)
			{
				return;
			}
			// Order matters here: clear the scene, load, refresh the property windows, record the
			// file name, and mark the scene unchanged. Undo history is then dropped so that
			// nothing can undo back into the old scene.
			DesignDoll.Twd.SoftwereClear();
			DesignDoll.Twd.AddObject(twd, true, true, true, true, false);
			DesignDoll.PropertyWindowAdmin.SelectPropertyWindowAllChanged();
			DesignDoll.Twd.UsingFileName = filePath;
			DesignDoll.Twd.AllDataChangeFlg = false;
			DesignDoll.UndoAdmin.ClearAllUndoData();
			Recentfiles.Save(filePath);
			DesignDoll.PropertyWindowAdmin.ChangePropertyWindow();

			this.Close();
		}

		/// <summary>
		/// 追加モード
		/// </summary>
		/// <param name="filePath"></param>
		public void add(String filePath)
		{
			// Adds the file to the current scene. Unlike open, it keeps the current file name and
			// does not touch the recent-files list.
			if (!Licence.Check())
			{
				MyMessageBox.Show(
								MainWindow.window,
								Interface.Properties.Resources.message_trialError3,
								false
							);
				return;
			}
			TwdNode twd = null;
			MainWindow.UsingReadStream(filePath,ref twd);
			if (twd == null)
			{
				return;
			}
			// Cancel aborts. Otherwise, whether the user answered Yes is passed as AddObject's
			// third argument.
			MyMessageBoxYesNo.Resulut result = MyMessageBoxYesNo.Show(
				MainWindow.window,
				Interface.Properties.Resources.message_addCamera
			);

			if(result == MyMessageBoxYesNo.Resulut.CANCEL)
			{
				return;
			}
			DesignDoll.Twd.AddObject(twd, false, (result == MyMessageBoxYesNo.Resulut.YES), false, false, false);
			DesignDoll.PropertyWindowAdmin.SelectPropertyWindowAllChanged();
			DesignDoll.Twd.AllDataChangeFlg = false;
			DesignDoll.UndoAdmin.ClearAllUndoData();

			DesignDoll.PropertyWindowAdmin.ChangePropertyWindow();

			MainWindow.window.Activate();
			MainWindow.window.Focus();

			this.Close();
		}


		/// <summary>
		/// ウィンドウを開く方法
		/// </summary>
		public enum OpenType
		{
			/// <summary>
			/// Chosen by the caller of Show. OnSourceInitialized uses it for the title, and only
			/// open_library lets IconClickApplyTag do anything.
			/// </summary>
			open_file = 0,
			add_file = 1,
			open_library = 2
		}

		/// <summary>
		/// 検索を行う
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ExplorerBrowserControl_NavigationComplete(object sender, NavigationCompleteEventArgs e)
		{
			// Every completed navigation, including Back and Forward, reloads the list. Any
			// exception while reading the location or reloading is swallowed, leaving the previous
			// list.
			if (e.NewLocation!=null)
			{
				try
				{
					FolderPath = e.NewLocation.ParsingName;
					SelectionChanged();
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// バックボタン
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BackwardButton_Click(object sender, RoutedEventArgs e)
		{
			FolderExplorerBrowser.NavigateLogLocation(NavigationLogDirection.Backward);
		}

		/// <summary>
		/// フォワードボタン
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ForwardButton_Click(object sender, RoutedEventArgs e)
		{
			FolderExplorerBrowser.NavigateLogLocation(NavigationLogDirection.Forward);
		}

		/// <summary>
		/// ファイルリストの変化を検出した時の処理
		/// </summary>
		/// <param name="source"></param>
		/// <param name="e"></param>
		private void watcher_Changed(Object source, System.IO.FileSystemEventArgs e)
		{
			// Runs on a thread-pool thread. Events that arrive after the watcher has been disabled
			// are ignored.
			if(!watcher.EnableRaisingEvents)
			{
				return;
			}
			// Invoke blocks until FindTwd has run on the UI thread, because FindTwd touches
			// controls and the worker.
			Application.Current.Dispatcher.Invoke(new Action(()=>
			{
				FindTwd();
			}));
		}

		#region アイコンクリック時の動作

		/// <summary>
		/// アイコンクリックで行われる動作
		/// </summary>
		/// <param name="filePath"></param>
		public void IconClickApplyTag(string filePath)
		{
			// Applies tags from one model in the clicked file to every selected model, as a single
			// undo step.
			if(OpenWindow_OpenType != OpenType.open_library)
			{
				return;
			}
			if (!Licence.Check())
			{
				return;
			}

			//モデルが選択されていない場合は、先頭の1体を選択
			if (DesignDoll.TCObject.SelectedObjCount == 0)
			{
				DesignDoll.TCObject.SelectFirstModel();
				if(DesignDoll.TCObject.SelectedObjCount == 0)
				{
					return;
				}
			}

			TwdNode twd = null;
			MainWindow.UsingReadStream(filePath, ref twd);
			if (twd == null)
			{
				return;
			}

			//次のモデルを取得
			DesignDoll.TwdObjectNode bufModel = null;
			int i, i2;
			DesignDoll.TwdObjectNode toGet;
			// Picks models round-robin across clicks, starting at IconClickIndex and wrapping with
			// modulo. With [camera, A, B] and index 0: the first click takes A (index becomes 2),
			// the second takes B (index 3 wraps to 0), and the third takes A again. An empty list
			// leaves bufModel null.
			for (i = IconClickIndex; i < IconClickIndex + twd.ObjetList.Count; i++)
			{
				i2 = i % twd.ObjetList.Count;
				toGet = twd.ObjetList[i2];
				if (toGet.type == DesignDoll.PropertyWindowType.MODEL)
				{
					bufModel = toGet;
					IconClickIndex = i2 + 1;
					if(IconClickIndex >= twd.ObjetList.Count)
					{
						IconClickIndex = 0;
					}
					break;
				}
			}
			if (bufModel == null)
			{
				return;
			}

			// StartUndo and EndUndo bracket one undo group. SortActionClass records the object
			// order before and after, and each ApplyTag adds its own tag actions inside the group.
			DesignDoll.UndoAdmin.StartUndo(DesignDoll.UndoNodeType.Normal);
			DesignDoll.SortActionClass sortAction = new DesignDoll.SortActionClass();
			sortAction.SetBeforeList();
			// Each checked option copies the matching tag type. A type the source model lacks is
			// skipped inside ApplyTag.
			if (PreviewClick_Pose.IsChecked == true)
			{
				ApplyTag(bufModel,twd.Version,DesignDoll.PropertyWindowType.POSE);
			}
			if (PreviewClick_Position.IsChecked == true)
			{
				ApplyTag(bufModel, twd.Version, DesignDoll.PropertyWindowType.POSITION);
			}
			if (PreviewClick_Hand.IsChecked == true)
			{
				ApplyTag(bufModel, twd.Version, DesignDoll.PropertyWindowType.HAND);
			}
			if (PreviewClick_Foot.IsChecked == true)
			{
				ApplyTag(bufModel, twd.Version, DesignDoll.PropertyWindowType.FOOT);
			}
			if (PreviewClick_Scale.IsChecked == true)
			{
				ApplyTag(bufModel, twd.Version, DesignDoll.PropertyWindowType.SCALE);
			}
			if (PreviewClick_Morphing.IsChecked == true)
			{
				ApplyTag(bufModel, twd.Version, DesignDoll.PropertyWindowType.MORPHING);
			}
			if (PreviewClick_Import.IsChecked == true)
			{
				ApplyTag(bufModel, twd.Version, DesignDoll.PropertyWindowType.IMPORT);
			}
			if (PreviewClick_Sketch.IsChecked == true)
			{
				ApplyTag(bufModel, twd.Version, DesignDoll.PropertyWindowType.SKETCH);
			}
			if (PreviewClick_Camera.IsChecked == true)
			{
				if(twd != null && twd.WorkingCameraData != null)
				{
					// Deep-copied so that later camera edits do not change the node read from the
					// file.
					DesignDoll.Camera.WorkingTagCamera = DesignDoll.DeepCopy.CloneDeep(twd.WorkingCameraData);
				}
			}

			sortAction.setAfterList();
			DesignDoll.UndoAdmin.AddActionData(sortAction.SortBefore, sortAction.SortAfter);
			// ChangePropertyWindow is given for both directions, so the property panel refreshes
			// on undo as well as redo.
			DesignDoll.UndoAdmin.AddActionData(
				DesignDoll.PropertyWindowAdmin.ChangePropertyWindow,
				DesignDoll.PropertyWindowAdmin.ChangePropertyWindow
			);

			DesignDoll.UndoAdmin.EndUndo();

			MainWindow.window.Activate();
			MainWindow.window.Focus();

			DesignDoll.PropertyWindowAdmin.ChangePropertyWindow();
		}

		/// <summary>
		/// 適用を行う
		/// </summary>
		/// <param name="to"></param>
		/// <param name="version"></param>
		/// <param name="type"></param>
		private void ApplyTag(DesignDoll.TwdObjectNode to, int version, DesignDoll.PropertyWindowType type)
		{
			//適用予定のデータを特定
			DesignDoll.Data applyData = null;
			// Uses the first enabled tag of the requested type on the source model. If there is
			// none, nothing changes.
			foreach (DesignDoll.Data t in to.TagList)
			{
				if (t._enable && t.BaseDataType == type)
				{
					applyData = t;
					break;
				}
			}
			//適用予定のデータがなし場合は終了
			if (applyData == null)
			{
				return;
			}

			//選択されているモデルに適用する。
			int i;
			// For each selected model node, every tag of the same type that the loop finds gets
			// its own fresh deep copy of the source tag.
			foreach (DesignDoll.UC_ObjectListNode o in DesignDoll.TCObject.ObjListPanel.Children)
			{
				if (o.IsSelected && o.type == DesignDoll.PropertyWindowType.MODEL)
				{
					for (i = 0; i < o.TagPanel.Children.Count; i++)
					{
						DesignDoll.UC_Tag bufTag = o.TagPanel.Children[i] as DesignDoll.UC_Tag;
						if (bufTag != null && bufTag.type == type)
						{
							DesignDoll.UC_Tag newTag = new DesignDoll.UC_Tag(DesignDoll.DeepCopy.CloneDeep(applyData), version);
							// The new tag is inserted at the old tag's index, so it keeps the old
							// tag's position in the panel.
							o.TagPanel.Children.Insert(i, newTag);
							// Each undo pair is the mirror of the other: the old tag gets Repair
							// then RemoveConect, and the new tag gets RemoveConect then Repair,
							// matching the old tag being removed and the new one added.
							DesignDoll.UndoAdmin.AddActionData(bufTag.Repair, bufTag.RemoveConect);
							DesignDoll.UndoAdmin.AddActionData(newTag.RemoveConect, newTag.Repair);
							bufTag.RemoveConect();

							// The tag-change event is recorded for both directions and is also
							// fired now.
							DesignDoll.UndoAdmin.AddActionData(o.ChangeTagEvent, o.ChangeTagEvent);
							o.ChangeTagEvent();
						}
					}
				}
			}
		}
		#endregion アイコンクリック時の動作

		/// <summary>
		/// 検索
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SearchBox_BindTextChange(object sender, RoutedEventArgs e)
		{
			// Every change to the search text rebuilds the list from the folder.
			FindTwd();
		}

		/// <summary>
		/// Twdファイルの検索
		/// </summary>
		public void FindTwd()
		{
			// Waits for any running load using the same nested-frame loop as ClosedAction. A
			// cancelled run ends the batch chain, and LoadingAction stops reading the shared load
			// fields before they are reset below.
			while (backgroundWorker.IsBusy)
			{
				backgroundWorker.CancelAsync();
				DispatcherFrame frame = new DispatcherFrame();
				Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
				   new DispatcherOperationCallback(f =>
				   {
					((DispatcherFrame)f).Continue = false;
					return null;
				}), frame);
				Dispatcher.PushFrame(frame);
			}

			// Removes the old icons before the new list is built.
			Preview_WrapPanel.Children.Clear();

			// Reads the stored .twd folder rather than FolderPath, so SelectionChanged must store
			// the path before calling this method.
			DirectoryInfo dInfo = new DirectoryInfo(DirectoryPathStorage.getPath
				(DirectoryPathStorage.type.twd));
			Load_FileList = new List<FileInfo>(dInfo.GetFiles("*.twd", SearchOption.TopDirectoryOnly));

			if (Load_FileList == null)
			{
				return;
			}

			//検索ボックスの文言
			if (Load_FileList.Count > 0)
			{
				// Terms are split on the ASCII space and the full-width space. A file is kept if
				// its name contains any one term, compared case-sensitively; for example, "run
				// jump" keeps run01.twd and jump.twd but drops walk.twd.
				if (SearchBox.BindText != "")
				{
					char[] delimiterChars = { ' ', '　' };
					string[] searchList = SearchBox.BindText.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

					if (searchList.Length > 0)
					{
						//文言が含まれないモノを排除
						Load_FileList.RemoveAll(
							item =>
							{
								foreach (string t in searchList)
								{
									if (item.Name.Contains(t))
									{
										return false;
									}
								}
								return true;
							}
						);
					}
				}
			}

			//並び替え
			switch (Interface.Properties.Settings.Default.PreviewWindow_SortType)
			{
				case 0://ファイル名昇順
				default:
					Load_FileList.Sort((f1, f2) => f1.Name.CompareTo(f2.Name));
					break;
				case 1://ファイル名降順
					Load_FileList.Sort((f1, f2) => f2.Name.CompareTo(f1.Name));
					break;
				case 2://ファイルサイズ昇順
					Load_FileList.Sort((f1, f2) => f1.Length.CompareTo(f2.Length));
					break;
				case 3://ファイルサイズ降順
					Load_FileList.Sort((f1, f2) => f2.Length.CompareTo(f1.Length));
					break;
				case 4://更新日時昇順
					Load_FileList.Sort((f1, f2) => f1.LastWriteTime.CompareTo(f2.LastWriteTime));
					break;
				case 5://更新日時降順
					Load_FileList.Sort((f1, f2) => f2.LastWriteTime.CompareTo(f1.LastWriteTime));
					break;
			}

			//表示項目が無ければ表示を終了する
			if (Load_FileList.Count == 0)
			{
				NotFoundText.Visibility = Visibility.Visible;
				return;
			}
			else
			{
				NotFoundText.Visibility = Visibility.Collapsed;
			}

			// Sets up the first batch: 5 files give Load_end 3, and 2 files give Load_end 2.
			Load_start = 0;
			Load_end = Math.Min(Load_FileList.Count, Load_Count);
			OldFileFlg = false;

			backgroundWorker.RunWorkerAsync();
		}

		/// <summary>
		/// 暗号済みのデータを読み込む
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void LoadingAction(object sender, DoWorkEventArgs e)
		{
			// The flag is set only in ClosedAction, so only the final run made there returns here.
			if (backgroundWorkerBreakFlg)
			{
				e.Cancel = true;
				e.Result = null;
				return;
			}

			BackgroundWorker worker = sender as BackgroundWorker;
			List<LoadingData> ret = new List<LoadingData>();
			// Runs on a worker thread. A null result is still added to the list, marks OldFileFlg,
			// and is skipped later when icons are made.
			for (int i = Load_start; i < Load_end; i++)
			{
				LoadingData l = DesignDoll.TwdThumbnail.MakeLoadingData(Load_FileList[i].FullName);
				ret.Add(l);
				if (l == null)
				{
					OldFileFlg = true;
				}
				// Cancellation is checked after each file, so a cancel stops the run within one
				// file.
				if (worker.CancellationPending)
				{
					e.Cancel = true;
					e.Result = null;
					return;
				}
			}
			e.Result = ret;
		}

		/// <summary>
		/// Carries one file's display name, path and thumbnail bytes from the worker to the UI
		/// thread.
		/// </summary>
		public class LoadingData
		{
			public string WithoutExtensionName;
			public string path;
			public byte[] byteData;
		}

		private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Runs on the UI thread. Cancelled runs carry no result and do not start another
			// batch.
			if (e.Cancelled)
			{
				return;
			}

			List<LoadingData> loadList = e.Result as List<LoadingData>;
			if (loadList == null)
			{
				return;
			}

			UC_PreviewIcon bufIcon;
			foreach (LoadingData t in loadList)
			{
				if(t!=null)
				{
					bufIcon = new UC_PreviewIcon(t.WithoutExtensionName, t.path, t.byteData);
					Preview_WrapPanel.Children.Add(bufIcon);
					// The bytes are released once the icon has been built from them.
					t.byteData = null;
				}
			}
			loadList.Clear();

			// Moves to the next batch. With 7 files: after the first batch Load_start is 3 and
			// Load_end 6; then 6 and 7; then Load_start is 9, which is not less than 7, so the
			// loading stops.
			Load_start += Load_Count;
			Load_end = Math.Min(Load_FileList.Count, Load_end + Load_Count);
			if (Load_start < Load_FileList.Count)
			{
				backgroundWorker.RunWorkerAsync();
			}
			else
			{
				GC.Collect();

				// After the last batch, if any file produced no thumbnail data, the user is asked.
				// On Yes, the watcher is turned off, RemakeFolderData runs over the whole list,
				// and the window closes.
				if (OldFileFlg)
				{
					if (MyMessageBoxYesNo.Show(this, Interface.Properties.Resources.message_oldFile) == MyMessageBoxYesNo.Resulut.YES)
					{
						this.watcher.EnableRaisingEvents = false;
						DesignDoll.TwdThumbnail.RemakeFolderData(Load_FileList);
						this.Close();
					}
				}
			}
		}

		/// <summary>
		/// 選択フォルダが変更されたとき
		/// </summary>
		private void SelectionChanged()
		{
			// The path is normalized and stored first, because FindTwd reads the stored path. The
			// watcher then follows the new folder.
			FolderPath = DirectoryPathStorage.checkFolderName(FolderPath);
			DirectoryPathStorage.setPath(DirectoryPathStorage.type.twd, FolderPath);
			watcher.Path = FolderPath;
			FindTwd();
		}

		#region アイコンの並び替え
		/// <summary>
		/// 右クリックメニューの作成
		/// </summary>
		private ContextMenu makeContextMenu()
		{
			// Builds 12 items: item 0 holds the three icon sizes (1-3), item 4 holds the six sort
			// orders (5-10), and item 11 is a top-level refresh.
			ContextMenu cm = new ContextMenu();
			cm.Style = (Style)Application.Current.Resources["MyContextMenuStyle"];

			List<System.Windows.Controls.MenuItem> itemList = new List<System.Windows.Controls.MenuItem>();
			for (int i = 0; i < 12; i++)
			{
				System.Windows.Controls.MenuItem buf = new System.Windows.Controls.MenuItem();
				buf.Style = (Style)Application.Current.Resources["MenuItemStyle1"];
				buf.Foreground = (System.Windows.Media.SolidColorBrush)Application.Current.Resources["MyFontWhite_Brush"];
				itemList.Add(buf);
			}
			itemList[0].Header = Interface.Properties.Resources.string_icon;
			itemList[1].Header = Interface.Properties.Resources.string_small;
			itemList[2].Header = Interface.Properties.Resources.string_middle;
			itemList[3].Header = Interface.Properties.Resources.string_large;
			itemList[4].Header = Interface.Properties.Resources.string_sort;
			itemList[5].Header = Interface.Properties.Resources.string_name_up;
			itemList[6].Header = Interface.Properties.Resources.string_name_down;
			itemList[7].Header = Interface.Properties.Resources.string_size_up;
			itemList[8].Header = Interface.Properties.Resources.string_size_down;
			itemList[9].Header = Interface.Properties.Resources.string_date_up;
			itemList[10].Header = Interface.Properties.Resources.string_date_down;
			itemList[11].Header = Interface.Properties.Resources.string_update;

			itemList[0].Items.Add(itemList[1]);
			itemList[0].Items.Add(itemList[2]);
			itemList[0].Items.Add(itemList[3]);

			itemList[4].Items.Add(itemList[5]);
			itemList[4].Items.Add(itemList[6]);
			itemList[4].Items.Add(itemList[7]);
			itemList[4].Items.Add(itemList[8]);
			itemList[4].Items.Add(itemList[9]);
			itemList[4].Items.Add(itemList[10]);

			cm.Items.Add(itemList[0]);
			cm.Items.Add(itemList[4]);
			cm.Items.Add(itemList[11]);
			return cm;
		}

		private void ContextMenu_Click(object sender, RoutedEventArgs e)
		{
			// OriginalSource gives the submenu item actually clicked, not the top-level item whose
			// handler ran.
			System.Windows.Controls.MenuItem menuItem = e.OriginalSource as System.Windows.Controls.MenuItem;
			if (menuItem == null)
			{
				return;
			}

			// Items are matched by their header text against the same resource strings used in
			// makeContextMenu. Size items set the slider to 50, 100 or 200; sort items save
			// SortType 0-5 and reload; refresh only reloads.
			string header = menuItem.Header as string;
			if (header.Equals(Interface.Properties.Resources.string_small))
			{
				IconSizeSlider.SliderValue = "50";
			}
			else if (header.Equals(Interface.Properties.Resources.string_middle))
			{
				IconSizeSlider.SliderValue = "100";
			}
			else if (header.Equals(Interface.Properties.Resources.string_large))
			{
				IconSizeSlider.SliderValue = "200";
			}
			else if (header.Equals(Interface.Properties.Resources.string_name_up))
			{
				Interface.Properties.Settings.Default.PreviewWindow_SortType = 0;
				Interface.Properties.Settings.Default.Save();
				FindTwd();
			}
			else if (header.Equals(Interface.Properties.Resources.string_name_down))
			{
				Interface.Properties.Settings.Default.PreviewWindow_SortType = 1;
				Interface.Properties.Settings.Default.Save();
				FindTwd();
			}
			else if (header.Equals(Interface.Properties.Resources.string_size_up))
			{
				Interface.Properties.Settings.Default.PreviewWindow_SortType = 2;
				Interface.Properties.Settings.Default.Save();
				FindTwd();
			}
			else if (header.Equals(Interface.Properties.Resources.string_size_down))
			{
				Interface.Properties.Settings.Default.PreviewWindow_SortType = 3;
				Interface.Properties.Settings.Default.Save();
				FindTwd();
			}
			else if (header.Equals(Interface.Properties.Resources.string_date_up))
			{
				Interface.Properties.Settings.Default.PreviewWindow_SortType = 4;
				Interface.Properties.Settings.Default.Save();
				FindTwd();
			}
			else if (header.Equals(Interface.Properties.Resources.string_date_down))
			{
				Interface.Properties.Settings.Default.PreviewWindow_SortType = 5;
				Interface.Properties.Settings.Default.Save();
				FindTwd();
			}
			else if (header.Equals(Interface.Properties.Resources.string_update))
			{
				FindTwd();
			}
		}
		#endregion アイコンの並び替え
		#region チェックボックス比較変更

		/// <summary>
		/// Holds the check state being spread across the option checkboxes while the mouse is
		/// dragged; null means no drag is in progress.
		/// </summary>
		private static bool? IconDragStatus = null;
		private void CheckButton_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			CheckBox checkBox = sender as CheckBox;
			if (checkBox == null)
			{
				return;
			}

			// Toggles the pressed checkbox and remembers its new state. The grid captures the
			// mouse so that it keeps receiving moves during the drag.
			IconDragStatus = !checkBox.IsChecked;
			checkBox.IsChecked = IconDragStatus;
			if (!this.IsMouseCaptured)
			{
				IconClickModeGrid.CaptureMouse();
			}
		}

		/// <summary>
		/// アイコンの動作モードを設定する用のグリッド
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void IconClickModeGrid_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Gives every checkbox under the pointer the state set at the press; for example,
			// pressing an unchecked Pose and dragging over Hand checks both.
			if (Mouse.Captured == null)
			{
				return;
			}

			if (IconDragStatus == null)
			{
				return;
			}

			CheckBox checkbox;
			foreach (UIElement t in IconClickModeGrid.Children)
			{
				checkbox = t as CheckBox;
				if (checkbox != null &&
					VisualTreeHelper.HitTest(checkbox, Mouse.GetPosition(checkbox)) != null
				)
				{
					checkbox.IsChecked = IconDragStatus;
					break;
				}
			}
		}

		private void IconClickModeGrid_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Ends the drag so that later moves change nothing, and releases the grid's capture.
			IconDragStatus = null;
			IconClickModeGrid.ReleaseMouseCapture();
		}
		#endregion
	}
}
