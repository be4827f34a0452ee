using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using Interface.Properties;

namespace Interface
{
    /// <summary>
    /// 最近使ったファイル（Settings.Recentfilesに古い順で保存、最後が最新）とそのメニュー
    /// </summary>
    public static class Recentfiles
    {
        //覚えておくファイルの数
        public const int MaxCount = 10;

        /// <summary>
        /// 開いた・保存したファイルを最新として記録し、メニューを作り直す
        /// </summary>
        public static void Save(string path)
        {
            if (Settings.Default.Recentfiles == null) Settings.Default.Recentfiles = new StringCollection();
            Add(Settings.Default.Recentfiles, path, MaxCount);
            Settings.Default.Save();
            MakeMenu();
        }

        /// <summary>
        /// listの最後にpathを置く（同じファイルは前から外す、古いものから数を減らす）
        /// </summary>
        public static void Add(StringCollection list, string path, int max)
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (string.Equals(list[i], path, StringComparison.OrdinalIgnoreCase)) list.RemoveAt(i);
            }
            list.Add(path);
            while (list.Count > max) list.RemoveAt(0);
        }

        /// <summary>
        /// メニューを作る（新しい順）
        /// </summary>
        public static void MakeMenu()
        {
            MenuItem menu = MainWindow.window.MenuItem_Recentfiles;
            menu.Items.Clear();
            StringCollection list = Settings.Default.Recentfiles;
            if (list != null)
            {
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    MenuItem item = new MenuItem();
                    item.Header = (list.Count - i) + ": " + list[i].Replace("_", "__");
                    item.Tag = list[i];
                    item.Click += Item_Click;
                    menu.Items.Add(item);
                }
            }
            menu.IsEnabled = menu.Items.Count > 0;
        }

        private static void Item_Click(object sender, RoutedEventArgs e)
        {
            DesignDoll.Twd.ReadTwd(true, (string)((MenuItem)sender).Tag, true, true);
        }
    }
}
