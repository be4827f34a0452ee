// Stand-in for the save dialog of the Windows API Code Pack (Microsoft.WindowsAPICodePack.Dialogs and .Dialogs.Controls),
// which no package source here serves. Only what DesignDoll calls: CommonSaveFileDialog with filters and custom group boxes of text boxes.
// The path is asked with the WinForms save dialog; when custom controls are given, a small WinForms form asks for their values next.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Dialogs.Controls;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
	public enum CommonFileDialogResult
	{
		Ok,
		Cancel
	}

	public class CommonFileDialogFilter
	{
		private readonly string displayName;
		internal readonly string[] Extensions;

		public CommonFileDialogFilter(string rawDisplayName, string extensionList)
		{
			displayName = rawDisplayName;
			Extensions = extensionList.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim().TrimStart('*', '.')).ToArray();
		}

		/// <summary>
		/// "bmp (*.bmp)|*.bmp" の形
		/// </summary>
		internal string FilterString
		{
			get
			{
				string patterns = string.Join(";", Extensions.Select(x => "*." + x));
				return displayName + " (" + patterns + ")|" + patterns;
			}
		}
	}

	public class CommonSaveFileDialog
	{
		public string Title { get; set; }
		public string InitialDirectory { get; set; }
		public string DefaultFileName { get; set; }
		public string DefaultExtension { get; set; }
		public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();
		public Collection<CommonFileDialogGroupBox> Controls { get; } = new Collection<CommonFileDialogGroupBox>();
		public string FileName { get; private set; }
		/// <summary>
		/// 選ばれたフィルタの番号 (1 から)
		/// </summary>
		public int SelectedFileTypeIndex { get; private set; }

		public CommonFileDialogResult ShowDialog()
		{
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Title = Title;
				dialog.InitialDirectory = InitialDirectory;
				dialog.FileName = DefaultFileName;
				dialog.DefaultExt = DefaultExtension;
				dialog.Filter = string.Join("|", Filters.Select(f => f.FilterString));
				// DefaultExtension に合うフィルタを最初から選んでおく (拡張子なしの名前にはそのフィルタの拡張子が付く)
				dialog.FilterIndex = Math.Max(1, Filters.ToList().FindIndex(f => f.Extensions.Contains(DefaultExtension)) + 1);
				if (dialog.ShowDialog() != DialogResult.OK)
				{
					return CommonFileDialogResult.Cancel;
				}
				FileName = dialog.FileName;
				SelectedFileTypeIndex = dialog.FilterIndex;
			}
			return Controls.Count == 0 || ShowControls() ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
		}

		/// <summary>
		/// 追加コントロールの入力欄を出し、OK なら入力された文字を書き戻す
		/// </summary>
		private bool ShowControls()
		{
			using (Form form = new Form())
			{
				form.Text = Title;
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.MaximizeBox = false;
				form.MinimizeBox = false;
				form.ShowInTaskbar = false;
				form.StartPosition = FormStartPosition.CenterScreen;
				form.AutoSize = true;
				form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
				FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(8) };
				Dictionary<CommonFileDialogTextBox, TextBox> edits = new Dictionary<CommonFileDialogTextBox, TextBox>();
				foreach (CommonFileDialogGroupBox group in Controls)
				{
					GroupBox box = new GroupBox { Text = group.Text, AutoSize = true };
					for (int i = 0; i < group.Items.Count; i++)
					{
						TextBox edit = new TextBox { Text = group.Items[i].Text, Width = 200, Location = new Point(8, 20 + 28 * i) };
						box.Controls.Add(edit);
						edits.Add(group.Items[i], edit);
					}
					panel.Controls.Add(box);
				}
				Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
				Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
				FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true };
				buttons.Controls.Add(ok);
				buttons.Controls.Add(cancel);
				panel.Controls.Add(buttons);
				form.Controls.Add(panel);
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				if (form.ShowDialog() != DialogResult.OK)
				{
					return false;
				}
				foreach (KeyValuePair<CommonFileDialogTextBox, TextBox> pair in edits)
				{
					pair.Key.Text = pair.Value.Text;
				}
				return true;
			}
		}
	}
}

namespace Microsoft.WindowsAPICodePack.Dialogs.Controls
{
	public class CommonFileDialogGroupBox
	{
		public CommonFileDialogGroupBox(string text)
		{
			Text = text;
		}

		public string Text { get; set; }
		public Collection<CommonFileDialogTextBox> Items { get; } = new Collection<CommonFileDialogTextBox>();
	}

	public class CommonFileDialogTextBox
	{
		public CommonFileDialogTextBox(string text)
		{
			Text = text;
		}

		/// <summary>
		/// ダイアログを OK で閉じた後はユーザーが入力した文字
		/// </summary>
		public string Text { get; set; }
	}
}
