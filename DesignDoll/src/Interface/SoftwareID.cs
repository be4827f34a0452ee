using System;
using System.Security.Cryptography;
using System.Text;
using Interface.Properties;

namespace Interface
{
    /// <summary>
    /// ソフトウエアID（この環境を表す25文字、アップロードとダウンロードで送る）
    /// </summary>
    public static class SoftwareID
    {
        public const int Length = 25;
        private const string Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// コンピュータ名とユーザ名からIDを作ってSettingsに保存する（失敗したら空にする）
        /// </summary>
        public static void MakeSoftwareID()
        {
            try
            {
                Settings.Default.SoftwareID = MakeID(Environment.MachineName + "\n" + Environment.UserName);
                Settings.Default.SoftwareIDMakeFlg = true;
            }
            catch
            {
                Settings.Default.SoftwareID = "";
                Settings.Default.SoftwareIDMakeFlg = false;
            }
            Settings.Default.Save();
        }

        /// <summary>
        /// 通信ごとの認証ID（送信時刻とソフトウエアIDから作る）
        /// </summary>
        public static string MakeAuthID()
        {
            string time = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
            return time + MakeID(Settings.Default.SoftwareID + time);
        }

        /// <summary>
        /// 文字列のハッシュから英数字25文字を作る
        /// </summary>
        public static string MakeID(string seed)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(seed));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Length; i++)
            {
                sb.Append(Chars[hash[i] % Chars.Length]);
            }
            return sb.ToString();
        }
    }
}
