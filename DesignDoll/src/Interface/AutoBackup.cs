/*
 * Performs periodic backups by polling. Update does nothing unless backups are enabled and both
 * the path and the interval are set. Once a stopwatch passes the configured number of minutes, it
 * saves a backup named with the current time into the configured folder. It then deletes the
 * oldest backup files beyond the configured count. The stopwatch starts on the first call with
 * valid settings, and SavePath holds the last generated backup path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace Interface
{
    class AutoBackup
    {
        private static Stopwatch sw = null;
        public static string SavePath = null;

        /// <summary>
        /// オートバックアップ実行判定
        /// </summary>
        public static void Update()
        {
            // 自動バックアップが無効ならば終了
            if (!Properties.Settings.Default.AutoBackupFlg)
            {
                return;
            }

            // バックアップ先のパスが無効ならば終了
            if (Properties.Settings.Default.AutoBackupPath == "")
            {
                return;
            }

            // 経過時間が無効ならば終了
            if (Properties.Settings.Default.AutoBackupTime <= 0)
            {
                return;
            }

            // 秒カウンタが初期化されていなかったら、初期化
            if (sw == null) { sw = new Stopwatch(); sw.Start(); }

            // 経過時間(ミリ秒)が指定時間を超えているならば
            if (sw.ElapsedMilliseconds > 60000 * Properties.Settings.Default.AutoBackupTime)
            {
                // The stopwatch restarts before the folder and save checks, so a missing folder or
                // a failed save waits a full interval before the next try. Example: an
                // AutoBackupTime of 5 requires more than 300000 ms.
                sw.Restart();

                // ファイル名
                string SaveFileKeyWord = "DesignDoll_BackupFile_";

                // バックアップ先のフォルダが無効ならば終了
                if (!System.IO.Directory.Exists(Properties.Settings.Default.AutoBackupPath))
                {
                    return;
                }

                // バックアップファイル名取得
                // AutoBackupPath + "\" + SaveFileKeyWord + 年月日 + "_" + 時分秒 + ".twd"
                SavePath = Properties.Settings.Default.AutoBackupPath
                    + "\\" + SaveFileKeyWord + System.DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".twd";

                // 保存する
                if (!DesignDoll.Twd.Save(DesignDoll.Twd.SaveType.backup, false))
                {
                    // 保存断念
                    return;
                }

                // バックアップフォルダの情報を取得
                System.IO.DirectoryInfo DI = new System.IO.DirectoryInfo(Properties.Settings.Default.AutoBackupPath);

                // バックアップファイル取得
                System.Collections.Generic.List<System.IO.FileInfo> FIlist
                    = new System.Collections.Generic.List<System.IO.FileInfo>(
                        DI.GetFiles(SaveFileKeyWord + "*.twd", System.IO.SearchOption.TopDirectoryOnly));

                // 指定個数よりも多く保存されていたら、指定個数まで、古いものから削除していく
                if (FIlist.Count > Properties.Settings.Default.AutoBackupCount)
                {
                    // 新しい順に並び替える
                    FIlist.Sort(delegate(System.IO.FileInfo f1, System.IO.FileInfo f2)
                    {
                        // Comparing f2 to f1 sorts by LastWriteTime, newest first.
                        return f2.LastWriteTime.CompareTo(f1.LastWriteTime);
                    });

                    // ファイル削除
                    for (int i = FIlist.Count - 1; i >= Properties.Settings.Default.AutoBackupCount; i--)
                    {
                        // Deletes from the end of the list down to index AutoBackupCount, keeping
                        // the newest AutoBackupCount files; 7 files with a count of 5 lose indices
                        // 6 and 5. Only files matching the backup name pattern are counted.
                        if (System.IO.File.Exists(FIlist[i].FullName))
                        {
                            System.IO.File.Delete(FIlist[i].FullName);
                        }
                    }
                }
            }
        }
    }
}
