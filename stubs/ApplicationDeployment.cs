// Stand-in for System.Deployment.Application.ApplicationDeployment (ClickOnce, System.Deployment.dll of the .NET Framework), absent from .NET 10.
// On .NET a program started by ClickOnce receives the deployment properties as environment variables
// (ClickOnce_IsNetworkDeployed, ClickOnce_CurrentVersion); without them the program is not network-deployed.
namespace System.Deployment.Application
{
	public sealed class ApplicationDeployment
	{
		private ApplicationDeployment(Version currentVersion)
		{
			CurrentVersion = currentVersion;
		}

		public static bool IsNetworkDeployed
		{
			get { return string.Equals(Environment.GetEnvironmentVariable("ClickOnce_IsNetworkDeployed"), "true", StringComparison.OrdinalIgnoreCase); }
		}

		/// <summary>
		/// ClickOnce で起動されていないときは例外 (呼ぶ側は先に IsNetworkDeployed を見る)
		/// </summary>
		public static ApplicationDeployment CurrentDeployment
		{
			get
			{
				if (!IsNetworkDeployed)
				{
					throw new InvalidOperationException("Application identity is not set.");
				}
				return new ApplicationDeployment(Version.Parse(Environment.GetEnvironmentVariable("ClickOnce_CurrentVersion")));
			}
		}

		public Version CurrentVersion { get; private set; }
	}
}
