/*
 * Writes a crash report for an exception and opens its folder. Apply shows a message to the user
 * first, then builds an environment section from OS, file version, deployment, helper library and
 * graphics adapter details, plus an exception section. Both go under the given project text into a
 * timestamped .rep file in the bug-report data folder, and that folder is then opened in Explorer.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.Deployment.Application;
using System.IO;
using Interface;

namespace Interface
{
	/// <summary>
	/// バグレポート作成クラス
	/// </summary>
	class BugReport
	{
		/// <summary>
		/// Computed once, when the class is first used; the trailing backslash lets file names be
		/// appended directly and also serves as the Explorer argument.
		/// </summary>
		static string ReportFilePath = MainWindow.GetAppDataFilePath(MainWindow.GetAppDataFilePathType.bugReport) + @"\";

		/// <summary>
		/// レポートを作成して保存
		/// </summary>
		/// <param name="ex">例外オブジェクトを保持しているインスタンス</param>
		/// <param name="str">プロジェクト名文字列</param>
		public static void Apply(Exception ex, string str)
		{
            Interface.MyMessageBox.Show(MainWindow.window, Properties.Resources.message_bugReport, false);

			// 環境に関する情報
			string environmentInfo = "";

			// Fileのバージョン情報
			FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

			// OSのバージョンから使用OS名を判別
			string opelait;
			// Only network-deployed (ClickOnce) builds have a deployment version; other builds
			// leave this line empty.
			if (ApplicationDeployment.IsNetworkDeployed)
			{	// インストーラー版
				opelait = "InstallerVersion: " + ApplicationDeployment.CurrentDeployment.CurrentVersion + Environment.NewLine;
			}
			else
			{	// 非インストーラー版は無視
				opelait = "";
			}

			string osName = "";
			// Major and minor are packed into one number, e.g. 6.1 gives 61 and "Windows 7"; 10.0
			// gives 100 and falls to the default, which prints the raw version string.
			int version = Environment.OSVersion.Version.Major * 10 + Environment.OSVersion.Version.Minor;
			switch (version)
			{
				case 63: osName = "Windows 8.1"; break;
				case 62: osName = "Windows 8"; break;
				case 61: osName = "Windows 7"; break;
				case 60: osName = "Windows Vita"; break;
				case 52: osName = "Windows XP Professional x64 Edition"; break;
				case 51: osName = "Windows XP"; break;
				case 50: osName = "Windows 2000\t"; break;
				default: osName = "OS Version = " + Environment.OSVersion.VersionString; break;
			}
			environmentInfo = environmentInfo
				+ "OS: " + osName + Environment.NewLine
				+ "Language: " + fileInfo.Language + Environment.NewLine
				+ Environment.NewLine
				// 基本情報
				// ----------------------------------
				+ Interface.Properties.Resources.string_designDoll
				+ " ver" + fileInfo.FileVersion + Environment.NewLine
				+ "Product: " + fileInfo.ProductName + Environment.NewLine
				+ "ProductVersion: " + fileInfo.ProductVersion + Environment.NewLine
				+ opelait
				+ "File: " + fileInfo.FileName + Environment.NewLine
				+ "Debug: " + fileInfo.IsDebug + Environment.NewLine
				+ "Patched: " + fileInfo.IsPatched + Environment.NewLine
				+ "PreRelease: " + fileInfo.IsPreRelease + Environment.NewLine
				+ "PrivateBuild: " + fileInfo.IsPrivateBuild + Environment.NewLine
				+ "SpecialBuild: " + fileInfo.IsSpecialBuild + Environment.NewLine
				// ----------------------------------
				+ "Pipeline Library Version: " + GetFileVersion("PiplineLibrary.dll") + Environment.NewLine
				+ "Contents Reader Version: " + GetFileVersion("XNAContentsReader.dll") + Environment.NewLine
				+ Environment.NewLine;

			// Video情報
			environmentInfo = environmentInfo + MainWindow.GraphicsDevice.Adapter.Description + Environment.NewLine;
			// Requires MainWindow.GraphicsDevice to exist; each supported mode adds one line with
			// its format, width and height.
			foreach (Microsoft.Xna.Framework.Graphics.DisplayMode mode in MainWindow.GraphicsDevice.Adapter.SupportedDisplayModes)
			{
				environmentInfo = environmentInfo + "format=" + mode.Format + "  width=" + mode.Width + "  height=" + mode.Height + Environment.NewLine;
			}

			// 例外の内容をログに変換
			string exLog =
				"Exception Log" + Environment.NewLine +
				string.Format("HelpLink: {0}", ex.HelpLink) + Environment.NewLine +
				string.Format("Message: {0}", ex.Message) + Environment.NewLine +
				string.Format("Source: {0}", ex.Source) + Environment.NewLine +
				string.Format("StackTrace: {0}", ex.StackTrace) + Environment.NewLine +
				string.Format("TargetSite: {0}", ex.TargetSite) + Environment.NewLine;
			// Any entries attached to the exception's Data collection are listed as key = value
			// lines.
			foreach (System.Collections.DictionaryEntry pair in ex.Data)
			{
				exLog = exLog + string.Format("{0} = {1}", pair.Key, pair.Value) + Environment.NewLine;
			}
			// 保存を行う
			string filePath = ReportFilePath + "BugReport_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".rep";
			// Opens in append mode with UTF-16 encoding; two reports in the same second share a
			// name, so the second is appended to the first.
			using (StreamWriter writer = new StreamWriter(filePath, true, Encoding.Unicode))
			{
				writer.WriteLine("Bug Report" + Environment.NewLine + str + Environment.NewLine + exLog + Environment.NewLine + environmentInfo);
			}

			// 保存したフォルダを開く
			Process.Start("EXPLORER.EXE", ReportFilePath);
		}

		/// <summary>
		/// カレントディレクトリにあるファイルのバージョン (ファイルが無ければ"-")
		/// </summary>
		public static string GetFileVersion(string fileName)
		{
			// Looks in the process's current directory, which need not be the executable's folder;
			// a missing file yields "-".
			string path = System.IO.Directory.GetCurrentDirectory() + @"\" + fileName;
			return File.Exists(path) ? FileVersionInfo.GetVersionInfo(path).FileVersion : "-";
		}
	}
}
