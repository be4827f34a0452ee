using System.Text;
using System.Windows;

namespace Interface
{
	/// <summary>
	/// App.xaml の相互作用ロジック
	/// </summary>
	public partial class App : Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			//ToolTip.txt は shift_jis
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

			//処理されなかった例外はバグレポートへ
			DispatcherUnhandledException += (s, ev) => BugReport.Apply(ev.Exception, "DesignDoll");

			new MainWindow().Show();
		}
	}
}
