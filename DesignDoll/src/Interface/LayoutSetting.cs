using System;
using System.Windows;

namespace Interface
{
    class LayoutSetting
    {
        //設定の保存先
        static string SettingFilePath = MainWindow.GetAppDataFilePath(MainWindow.GetAppDataFilePathType.layout) + @"\setting.lst";
        static LayoutNodeVer3_9_8 setting;

        public static void LoadMainWindow()
        {
            if (!MainWindow.UsingReadStream<LayoutNodeVer3_9_8>(SettingFilePath, ref setting))
            {
                setting = new LayoutNodeVer3_9_8();
            }

            var converter = new System.Windows.GridLengthConverter();
            MainWindow.window.SaveGridLen1.Width = (GridLength)converter.ConvertFromString(setting.SaveGridLen1);
            MainWindow.window.SaveGridLen2.Width = (GridLength)converter.ConvertFromString(setting.SaveGridLen2);
            MainWindow.window.SaveGridLen3.Height = (GridLength)converter.ConvertFromString(setting.SaveGridLen3);
            MainWindow.window.SaveGridLen4.Height = (GridLength)converter.ConvertFromString(setting.SaveGridLen4);
            MainWindow.window.SaveGridLen5.Height = (GridLength)converter.ConvertFromString(setting.SaveGridLen5);
            MainWindow.window.SaveGridLen6.Height = (GridLength)converter.ConvertFromString(setting.SaveGridLen6);
            MainWindow.window.SaveGridLen7.Height = (GridLength)converter.ConvertFromString(setting.SaveGridLen7);
            MainWindow.window.SaveGridLen8.Width = (GridLength)converter.ConvertFromString(setting.SaveGridLen8);

            MainWindow.window.ObjectListSplitGrid_LeftLength.Width = (GridLength)converter.ConvertFromString(setting.ObjectListSplitGrid_LeftLength);

            MainWindow.window.EffectBoxExpander.IsExpanded = setting.EffectBoxExpanderOpenFlg;

            MainWindow.window.CustomCameraExpander.IsExpanded = setting.CustomCameraExpanderOpenFlg;

            WindowPlacement.SetPlacement(new System.Windows.Interop.WindowInteropHelper(MainWindow.window).Handle, setting.WindowInitPlacement);
        }

        public static void SaveMainWindow()
        {
            setting.SaveGridLen1 = MainWindow.window.SaveGridLen1.Width.ToString();
            setting.SaveGridLen2 = MainWindow.window.SaveGridLen2.Width.ToString();
            setting.SaveGridLen3 = MainWindow.window.SaveGridLen3.Height.ToString();
            setting.SaveGridLen4 = MainWindow.window.SaveGridLen4.Height.ToString();
            setting.SaveGridLen5 = MainWindow.window.SaveGridLen5.Height.ToString();
            setting.SaveGridLen6 = MainWindow.window.SaveGridLen6.Height.ToString();
            setting.SaveGridLen7 = MainWindow.window.SaveGridLen7.Height.ToString();
            setting.SaveGridLen8 = MainWindow.window.SaveGridLen8.Width.ToString();

            setting.ObjectListSplitGrid_LeftLength = MainWindow.window.ObjectListSplitGrid_LeftLength.Width.ToString();

            setting.EffectBoxExpanderOpenFlg = MainWindow.window.EffectBoxExpander.IsExpanded;

            setting.CustomCameraExpanderOpenFlg = MainWindow.window.CustomCameraExpander.IsExpanded;

            setting.WindowInitPlacement = WindowPlacement.GetPlacement(new System.Windows.Interop.WindowInteropHelper(MainWindow.window).Handle);

            MainWindow.UsingWriteStream(setting, SettingFilePath);
        }

        // ダイアログを開く位置の取得
        public static void GetDialogPosition(Window owner, ref double Left, ref double Top)
        {
            if (setting != null && !(setting.dialog_Left == 0 && setting.dialog_Top == 0))
            {
                Left = setting.dialog_Left;
                Top = setting.dialog_Top;
                return;
            }

            //最大化中だとOwnerのLeftとTopが変に動くので処理を分ける
            if (owner.WindowState != WindowState.Normal)
            {
                //オーナーの中心にダイアログの中心を持ってくる
                Left = (owner.ActualWidth / 2) - (300 / 2);
                Top = (owner.ActualHeight / 2) - (200 / 2);
            }
            else
            {
                //オーナーの中心にダイアログの中心を持ってくる
                Left = (owner.Left + (owner.ActualWidth / 2)) - (300 / 2);
                Top = (owner.Top + (owner.ActualHeight / 2)) - (200 / 2);
            }
        }

        public static void SaveDialogPosition(double left, double top)
        {
            if (setting == null)
            {
                return;
            }
            setting.dialog_Left = left;
            setting.dialog_Top = top;

            MainWindow.UsingWriteStream(setting, SettingFilePath);
        }

        public static void LoadPreviewWindow(PreviewWindow win)
        {
            if (!MainWindow.UsingReadStream<LayoutNodeVer3_9_8>(SettingFilePath, ref setting))
            {
                setting = new LayoutNodeVer3_9_8();
            }

            //位置
            if (setting.PreviewWindow_WindowInitPlacement != null && setting.PreviewWindow_WindowInitPlacement != "")
            {
                WindowPlacement.SetPlacement(new System.Windows.Interop.WindowInteropHelper(win).Handle, setting.PreviewWindow_WindowInitPlacement);

                var converter = new System.Windows.GridLengthConverter();
                win.PreviewWindow_SaveGridLen1.Height = (GridLength)converter.ConvertFromString(setting.PreviewWindow_SaveGridLen1);

                win.ExplorerBrowserExpander.IsExpanded = setting.PreviewWindow_ExplorerBrowserExpanderOpenFlg;
            }
            else
            {
                try
                {
                    string xml = WindowPlacement.GetPlacement(new System.Windows.Interop.WindowInteropHelper(win).Handle);
                    using (var stream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)))
                    {
                        stream.Flush();
                        stream.Position = 0;
                        System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                        xmlDoc.Load(stream);
                        System.Xml.XmlElement root = xmlDoc.DocumentElement;
                        System.Xml.XmlNodeList Top = root.GetElementsByTagName("Top");
                        System.Xml.XmlNodeList Bottom = root.GetElementsByTagName("Bottom");

                        if (Top.Count > 0 && Bottom.Count > 0)
                        {
                            int topNum = 0;
                            int bottomNum = 0;
                            int.TryParse(Top[0].InnerText, out topNum);
                            int.TryParse(Bottom[0].InnerText, out bottomNum);

                            //位置をいくらか下にさげる
                            if (bottomNum > 0)
                            {
                                int top = topNum + (bottomNum - topNum) / 2;

                                System.Xml.XmlElement newTop = xmlDoc.CreateElement("Top");
                                newTop.InnerText = top.ToString();
                                Top[0].ParentNode.ReplaceChild(newTop, Top[0]);

                                WindowPlacement.SetPlacement(new System.Windows.Interop.WindowInteropHelper(win).Handle, xmlDoc.InnerXml);
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        public static void SavePreviewWindow(PreviewWindow win)
        {
            setting.PreviewWindow_WindowInitPlacement = WindowPlacement.GetPlacement(new System.Windows.Interop.WindowInteropHelper(win).Handle);

            setting.PreviewWindow_SaveGridLen1 = win.PreviewWindow_SaveGridLen1.Height.ToString();

            setting.PreviewWindow_ExplorerBrowserExpanderOpenFlg = win.ExplorerBrowserExpander.IsExpanded;

            MainWindow.UsingWriteStream(setting, SettingFilePath);
        }


        public static void LoadEnvironmentWindow(EnvironmentWindow win)
        {
            if (!MainWindow.UsingReadStream<LayoutNodeVer3_9_8>(SettingFilePath, ref setting))
            {
                setting = new LayoutNodeVer3_9_8();
            }

            //位置
            if (setting.EnvironmentWindow_WindowInitPlacement != null && setting.EnvironmentWindow_WindowInitPlacement != "")
            {
                WindowPlacement.SetPlacement(new System.Windows.Interop.WindowInteropHelper(win).Handle, setting.EnvironmentWindow_WindowInitPlacement);
            }
        }

        public static void SaveEnvironmentWindow(EnvironmentWindow win)
        {
            setting.EnvironmentWindow_WindowInitPlacement = WindowPlacement.GetPlacement(new System.Windows.Interop.WindowInteropHelper(win).Handle);
            
            MainWindow.UsingWriteStream(setting, SettingFilePath);
        }

        public static void LoadEffectWindow(EffectWindow win)
        {
            if (!MainWindow.UsingReadStream<LayoutNodeVer3_9_8>(SettingFilePath, ref setting))
            {
                setting = new LayoutNodeVer3_9_8();
            }

            //位置
            if (setting.EffectWindow_WindowInitPlacement != null && setting.EffectWindow_WindowInitPlacement != "")
            {
                WindowPlacement.SetPlacement(new System.Windows.Interop.WindowInteropHelper(win).Handle, setting.EffectWindow_WindowInitPlacement);
            }
        }

        public static void SaveEffectWindow(EffectWindow win)
        {
            setting.EffectWindow_WindowInitPlacement = WindowPlacement.GetPlacement(new System.Windows.Interop.WindowInteropHelper(win).Handle);

            MainWindow.UsingWriteStream(setting, SettingFilePath);
        }
    }

    [Serializable]
    class LayoutNodeVer3_9_8
    {
        public string WindowInitPlacement;
        public string SaveGridLen1;
        public string SaveGridLen2;
        public string SaveGridLen3;
        public string SaveGridLen4;
        public string SaveGridLen5;
        public string SaveGridLen6;
        public string SaveGridLen7;
        public string SaveGridLen8;
        public string ObjectListSplitGrid_LeftLength;
        public bool EffectBoxExpanderOpenFlg;
        public bool CustomCameraExpanderOpenFlg;
        public string PreviewWindow_WindowInitPlacement;
        public string PreviewWindow_SaveGridLen1;
        public bool PreviewWindow_ExplorerBrowserExpanderOpenFlg;

        public double dialog_Left;
        public double dialog_Top;

        public string EnvironmentWindow_WindowInitPlacement;
        public string EffectWindow_WindowInitPlacement;

        public LayoutNodeVer3_9_8()
        {
            SaveGridLen1 = "300";
            SaveGridLen2 = "285";
            SaveGridLen3 = "*";
            SaveGridLen4 = "350";
            SaveGridLen5 = "250";
            SaveGridLen6 = "*";
            SaveGridLen7 = "220";
            SaveGridLen8 = "140";
            ObjectListSplitGrid_LeftLength = "105";
            PreviewWindow_SaveGridLen1 = "200";
            EffectBoxExpanderOpenFlg = false;
            CustomCameraExpanderOpenFlg = false;
            PreviewWindow_ExplorerBrowserExpanderOpenFlg = true;

            dialog_Left = 0;
            dialog_Top = 0;

            WindowInitPlacement = "";
            PreviewWindow_WindowInitPlacement = "";
            EnvironmentWindow_WindowInitPlacement = "";
            EffectWindow_WindowInitPlacement = "";
        }
    }
}
