/*
 * Checks in the background whether this user's licence number is in a downloaded list, and turns
 * the product version into one integer. Check starts a task that fetches a comma-separated list of
 * integers. A continuation then compares each entry with the user's number and, on a match, saves
 * a setting and raises a flag on Interface.Licence.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DesignDoll
{
    class NetworkCheck
    {
        /// <summary>
        /// Result of the download. A new instance starts with an empty list, so a failed fetch
        /// gives no match.
        /// </summary>
        private class NetworkCheckResult
        {
            public int UpdateVer;
            public List<int> NGLicenceList;

            public NetworkCheckResult()
            {
                this.UpdateVer = 0;
                this.NGLicenceList = new List<int>();
            }
        }
        
        public static void Check()
        {
            Task<NetworkCheckResult> future = Task.Factory.StartNew(() =>
            {
                NetworkCheckResult ret = new NetworkCheckResult();
                // Any download or parse error is swallowed here. Numbers parsed before a bad entry
                // stay in the list.
                try
                {
                    System.Net.WebClient wc = new System.Net.WebClient();
                    string content = wc.DownloadString(
                      new Uri("http://licence-list.example/ng.log", UriKind.Absolute));
                    foreach (string num in content.Split(','))
                    {
                        ret.NGLicenceList.Add(int.Parse(num));
                    }
                }
                catch
                {
                }
                return ret;
            });

            // Runs after the download task ends. x.Result cannot throw here, because the task body
            // catches its own exceptions.
            future.ContinueWith(x =>
            {
                try
                {
                    int userNum = Interface.Licence.GetUserNum();
                    // A user number of -1 skips the comparison.
                    if (userNum != -1)
                    {
                        if (x.Result.NGLicenceList.Count > 0)
                        {
                            foreach (int num in x.Result.NGLicenceList)
                            {
                                if (num == userNum)
                                {
                                    // The setting is saved before NGflg is set. A repeated match
                                    // just repeats the same writes.
                                    Interface.Properties.Settings.Default.Licence3 = true;
                                    Interface.Properties.Settings.Default.Save();

                                    Interface.Licence.NGflg = true;
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            });
        }

        public static int GetThisVer()
        {
            System.Diagnostics.FileVersionInfo fvi =
                System.Diagnostics.FileVersionInfo.GetVersionInfo(
                System.Reflection.Assembly.GetExecutingAssembly().Location);
            String[] arySubText = fvi.ProductVersion.ToString().Split('.');
            int[] aryIntText = new int[4] { 0, 0, 0, 0 };
            for (int intCount = 0; intCount < 4; intCount++)
            {
                aryIntText[intCount] = int.Parse(arySubText[intCount]);
                if (aryIntText[intCount] > 9)
                {
                    aryIntText[intCount] = 9;
                }
            }
            return aryIntText[0] * 1000 + aryIntText[1] * 100 + aryIntText[2] * 10 + aryIntText[3];
        }
    }
}
