// Stand-in for the shell part of the Windows API Code Pack (Microsoft.WindowsAPICodePack.Shell, .Controls, .Controls.WindowsForms),
// which no package source here serves. Only what DesignDoll calls: ShellObject.FromParsingName, KnownFolders.Desktop and the WinForms
// ExplorerBrowser (navigation options, navigation log, NavigationComplete). The browser is a folder tree (navigation pane) beside a list
// of the current folder; a click in the tree or a double click on a folder in the list goes there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Shell;

namespace Microsoft.WindowsAPICodePack.Shell
{
	public class ShellObject
	{
		internal ShellObject(string parsingName)
		{
			ParsingName = parsingName;
		}

		/// <summary>
		/// ファイルシステム上のパス
		/// </summary>
		public string ParsingName { get; private set; }

		/// <summary>
		/// 存在しないパスなら例外
		/// </summary>
		public static ShellObject FromParsingName(string parsingName)
		{
			if (!Directory.Exists(parsingName) && !File.Exists(parsingName))
			{
				throw new FileNotFoundException("The shell item does not exist.", parsingName);
			}
			return new ShellObject(Path.GetFullPath(parsingName));
		}
	}

	public static class KnownFolders
	{
		public static ShellObject Desktop
		{
			get { return new ShellObject(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)); }
		}
	}
}

namespace Microsoft.WindowsAPICodePack.Controls
{
	public enum PaneVisibilityState
	{
		Hide,
		Show
	}

	public enum NavigationLogDirection
	{
		Forward,
		Backward
	}

	public class ExplorerBrowserPaneVisibility
	{
		public PaneVisibilityState Commands { get; set; }
		public PaneVisibilityState CommandsOrganize { get; set; }
		public PaneVisibilityState CommandsView { get; set; }
		public PaneVisibilityState Details { get; set; }
		public PaneVisibilityState Navigation { get; set; }
		public PaneVisibilityState Preview { get; set; }
	}

	public class ExplorerBrowserNavigationOptions
	{
		public ExplorerBrowserPaneVisibility PaneVisibility { get; } = new ExplorerBrowserPaneVisibility();
	}

	public class ExplorerBrowserNavigationLog
	{
		internal readonly List<ShellObject> Locations = new List<ShellObject>();
		internal int CurrentIndex = -1;

		public void ClearLog()
		{
			Locations.Clear();
			CurrentIndex = -1;
		}
	}

	public class NavigationCompleteEventArgs : EventArgs
	{
		public ShellObject NewLocation { get; internal set; }
	}
}

namespace Microsoft.WindowsAPICodePack.Controls.WindowsForms
{
	public class ExplorerBrowser : UserControl
	{
		private readonly SplitContainer split = new SplitContainer { Dock = DockStyle.Fill };
		private readonly TreeView tree = new TreeView { Dock = DockStyle.Fill };
		private readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.List, MultiSelect = false };

		public ExplorerBrowser()
		{
			split.Panel1.Controls.Add(tree);
			split.Panel2.Controls.Add(list);
			Controls.Add(split);
			tree.Nodes.Add(FolderNode(KnownFolders.Desktop.ParsingName, Path.GetFileName(KnownFolders.Desktop.ParsingName)));
			foreach (DriveInfo drive in DriveInfo.GetDrives())
			{
				tree.Nodes.Add(FolderNode(drive.RootDirectory.FullName, drive.Name));
			}
			tree.BeforeExpand += Tree_BeforeExpand;
			tree.AfterSelect += (sender, e) =>
			{
				if (e.Action != TreeViewAction.Unknown)
				{
					Navigate(new ShellObject((string)e.Node.Tag));
				}
			};
			list.ItemActivate += (sender, e) =>
			{
				string path = (string)list.SelectedItems[0].Tag;
				if (Directory.Exists(path))
				{
					Navigate(new ShellObject(path));
				}
			};
		}

		public ExplorerBrowserNavigationOptions NavigationOptions { get; } = new ExplorerBrowserNavigationOptions();
		public ExplorerBrowserNavigationLog NavigationLog { get; } = new ExplorerBrowserNavigationLog();
		public event EventHandler<NavigationCompleteEventArgs> NavigationComplete;

		/// <summary>
		/// 移動して履歴に積む (先の履歴は捨てる)
		/// </summary>
		public void Navigate(ShellObject shellObject)
		{
			List<ShellObject> log = NavigationLog.Locations;
			log.RemoveRange(NavigationLog.CurrentIndex + 1, log.Count - NavigationLog.CurrentIndex - 1);
			log.Add(shellObject);
			NavigationLog.CurrentIndex = log.Count - 1;
			Display(shellObject);
		}

		/// <summary>
		/// 履歴を一つ戻る/進む (端では何もしない)
		/// </summary>
		public bool NavigateLogLocation(NavigationLogDirection direction)
		{
			int index = NavigationLog.CurrentIndex + (direction == NavigationLogDirection.Forward ? 1 : -1);
			if (index < 0 || index >= NavigationLog.Locations.Count)
			{
				return false;
			}
			NavigationLog.CurrentIndex = index;
			Display(NavigationLog.Locations[index]);
			return true;
		}

		private void Display(ShellObject location)
		{
			split.Panel1Collapsed = NavigationOptions.PaneVisibility.Navigation == PaneVisibilityState.Hide;
			list.BeginUpdate();
			list.Items.Clear();
			foreach (FileSystemInfo entry in Entries(location.ParsingName))
			{
				string name = entry is DirectoryInfo ? entry.Name + Path.DirectorySeparatorChar : entry.Name;
				list.Items.Add(new ListViewItem(name) { Tag = entry.FullName });
			}
			list.EndUpdate();

			// 本物と同じく、移動が終わってから (メッセージループ経由で) 通知する
			NavigationCompleteEventArgs args = new NavigationCompleteEventArgs { NewLocation = location };
			SynchronizationContext context = SynchronizationContext.Current;
			if (context == null)
			{
				NavigationComplete?.Invoke(this, args);
			}
			else
			{
				context.Post(state => NavigationComplete?.Invoke(this, args), null);
			}
		}

		private void Tree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			if (e.Node.Nodes.Count == 1 && e.Node.Nodes[0].Tag == null)
			{
				e.Node.Nodes.Clear();
				foreach (DirectoryInfo folder in Entries((string)e.Node.Tag).OfType<DirectoryInfo>())
				{
					e.Node.Nodes.Add(FolderNode(folder.FullName, folder.Name));
				}
			}
		}

		/// <summary>
		/// 展開されるまで中身の代わりに空のノードを一つ持つ
		/// </summary>
		private static TreeNode FolderNode(string path, string text)
		{
			TreeNode node = new TreeNode(text) { Tag = path };
			node.Nodes.Add(new TreeNode());
			return node;
		}

		/// <summary>
		/// フォルダ、ファイルの順 (隠しファイルは除く)。読めないフォルダは空
		/// </summary>
		private static IEnumerable<FileSystemInfo> Entries(string path)
		{
			try
			{
				DirectoryInfo directory = new DirectoryInfo(path);
				return directory.GetDirectories().Concat<FileSystemInfo>(directory.GetFiles()).Where(x => (x.Attributes & FileAttributes.Hidden) == 0).ToList();
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				return new FileSystemInfo[0];
			}
		}
	}
}
