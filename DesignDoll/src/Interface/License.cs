using System;
using System.Linq;
using Interface.Properties;

namespace Interface
{
    class Licence
    {
        public static bool NGflg;

        public static bool Check()
        {
            if (NGflg)
            {
                return false;
            }
            else if (Settings.Default.Licence3)
            {
                return false;
            }

            if (MatchChecker(Settings.Default.Licence1, Settings.Default.Licence2) != 102616)
            {
                return false;
            }

            LicenceChanger(Settings.Default.Licence1, Settings.Default.Licence2);

            return LicenceCheck();
        }

        private static int hashchar(char c)
        {
            if ('0' <= c && c <= '9')
                return (int)(c - '0');
            else if ('A' <= c && c <= 'Z')
                return (int)(c + 10 - 'A');
            else
                return (int)0;
        }

        private static void LicenceChanger(string s1, string s2)
        {
            try
            {
                ulong d1 = hashto(s1) ^ 1232123212321;
                ulong d2 = hashto(s2) ^ 1232123212321;

                s1 = d1.ToString("0000000000000");
                s2 = d2.ToString("0000000000000");

                string re = "";
                string re2 = "";
                for (int i = 0; i < 13; i++)
                {
                    if (i % 2 == 0)
                    {
                        re = re + s1[i];
                        re2 = re2 + s2[i];
                    }
                    else
                    {
                        re = re + s2[i];
                        re2 = re2 + s1[i];
                    }
                }

                DesignDoll.XNAObject.ResourceData[0] = int.Parse(re.Substring(0, 3));
                DesignDoll.XNAObject.ResourceData[1] = 2000 + int.Parse(re.Substring(3, 2));
                DesignDoll.XNAObject.ResourceData[2] = int.Parse(re.Substring(5, 2));
                DesignDoll.XNAObject.ResourceData[3] = int.Parse(re.Substring(7, 2));
                DesignDoll.XNAObject.ResourceData[4] = int.Parse(re.Substring(9, 2));
                DesignDoll.XNAObject.ResourceData[5] = int.Parse(re.Substring(11, 2));

                DesignDoll.XNAObject.ResourceData[6] = int.Parse(re2.Substring(0, 7));
                DesignDoll.XNAObject.ResourceData[7] = int.Parse(re2.Substring(7, 2));
                DesignDoll.XNAObject.ResourceData[8] = int.Parse(re2.Substring(9, 2));
                DesignDoll.XNAObject.ResourceData[9] = int.Parse(re2.Substring(11, 2));

                DesignDoll.XNAObject.ResourceData[10] = int.Parse(re2.Substring(9, 4));
            }
            catch
            {
            }
        }
        private static bool LicenceCheck()
        {
            try
            {
                MainWindow.MainFunc[1]();
                MainWindow.MainFunc[3]();
                return MainWindow.MainFunc[DesignDoll.XNAObject.ResourceData[DesignDoll.XNAObject.ResourceData.Length - 1]]();
            }
            catch
            {
            }
            return false;
        }

        private static ulong hashto(string target)
        {
            ulong res = 0;

            char[] c = target.ToCharArray();

            int Count = c.Count();

            for (int j = 0; j < Count; j++)
            {
                res = res + (ulong)Math.Pow(36, j) * (ulong)hashchar(c[Count - 1 - j]);
            }
            return res;
        }

        private static int MatchChecker(string s1, string s2)
        {
            if (s1.Length != 9)
            {
                return -1;
            }
            if (s2.Length != 9)
            {
                return -1;
            }

            int x;

            //数字
            if (int.TryParse(s1, out x))
            {
                return -1;
            }
            if (int.TryParse(s2, out x))
            {
                return -1;
            }

            if (s1 == s2)
            {
                return -1;
            }

            return 102616;
        }

        // ライセンス認証の場所を使ってるユーザー数を取得
        // -1以下だと計算失敗
        public static int GetUserNum()
        {
            Interface.Properties.Settings.Default.Reload();
            string s1 = Interface.Properties.Settings.Default.Licence1;
            string s2 = Interface.Properties.Settings.Default.Licence2;


            if (s1.Length != 9 || s2.Length != 9)
            {
                return -1;
            }

            ulong d1 = Licence.hashto(s1);
            ulong d2 = Licence.hashto(s2);

            d1 = d1 ^ 1232123212321;
            d2 = d2 ^ 1232123212321;

            s1 = d1.ToString("0000000000000");
            s2 = d2.ToString("0000000000000");

            string re = "";
            string re2 = "";
            for (int i = 0; i < 13; i++)
            {
                if (i % 2 == 0)
                {
                    re = re + s1[i];
                    re2 = re2 + s2[i];
                }
                else
                {
                    re = re + s2[i];
                    re2 = re2 + s1[i];
                }
            }

            return int.Parse(re2.Substring(0, 7));
        }
    }
}
