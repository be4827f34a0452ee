/*
 * Works out the render resolution of the main 3D view and the custom camera view, and how each
 * maps onto its on-screen control. UpdateResolution reads the settings, where 0 means follow the
 * control's size scaled by the window's DPI factors, then clamps the results and stores them in
 * static fields. Alongside them it stores a source rectangle cropped to the control's aspect
 * ratio, a destination rectangle in window pixels, and the ratio of their widths. SaveEnvironment
 * and LoadEnvironment move the resolution setting between the settings object and the environment
 * window's list, where item 0 is Auto and the rest are "WxH" strings.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Windows.Controls;
using Microsoft.Xna.Framework.Graphics;
using System.Windows;

namespace Interface
{
    /// <summary>
    /// 解像度と画像のアスペクト比を管理するクラス
    /// どんな解像度だろうとちゃんとレターボックスしてアスペクト比を維持する制御をする
    /// 端末とDPIによって変更する可能性がある動的な情報を管理する
    /// </summary>
    class ResolutionAdmin
    {
        /// <summary>
        /// Larger of the two cameras' values on each axis, computed in UpdateResolution.
        /// </summary>
        public static int Total_BackBuffer_w;
        public static int Total_BackBuffer_h;
        public static int MainCamera_w;
        public static int MainCamera_h;
        public static int CustomCamera_w;
        public static int CustomCamera_h;

        //SourRectはオリジナルの解像度の大きさ（Xの範囲,Yの範囲）
        //DistRectはアスペクト比調整の大きさ（座標,WとH）
        public static Rectangle MainCameraSourRect;
        public static Rectangle MainCameraDistRect;
        public static Rectangle CustomCameraSourRect;
        public static Rectangle CustomCameraDistRect;
        //C#（フォーム）からXNA（描画）への倍率
        public static float MainCameraRange;
        public static float CustomCameraRange;

        public static void UpdateResolution()
        {
            //cameraviewの画面サイズを取得
            Border ActualSize3DView = MainWindow.window._3DViewBorder;
            Border CameraView = MainWindow.window.CameraViewBorder;
            // The custom camera rectangles and range are updated only while this flag is true;
            // otherwise they keep their previous values, although the custom width and height are
            // still computed.
            bool CustomCameraFlg = MainWindow.CustomCameraFlg;

            //横：通常解像度
            if (Interface.Properties.Settings.Default.ResolutionX == 0)
            {
                // In auto mode the size is the control's layout size times the window's DPI
                // factor, truncated to int.
                MainCamera_w = (int)(ActualSize3DView.ActualWidth * MainWindow.window.DPI_X);
                CustomCamera_w = (int)(CameraView.ActualWidth * MainWindow.window.DPI_X);
            }
            //横：固定解像度
            else
            {
                MainCamera_w = Interface.Properties.Settings.Default.ResolutionX;
                CustomCamera_w = Interface.Properties.Settings.Default.ResolutionX;
            }
            //縦：通常解像度
            if (Interface.Properties.Settings.Default.ResolutionY == 0)
            {
                MainCamera_h = (int)(ActualSize3DView.ActualHeight * MainWindow.window.DPI_Y);
                CustomCamera_h = (int)(CameraView.ActualHeight * MainWindow.window.DPI_Y);
            }
            //縦：固定解像度
            else
            {
                MainCamera_h = Interface.Properties.Settings.Default.ResolutionY;
                CustomCamera_h = Interface.Properties.Settings.Default.ResolutionY;
            }

            //解像度が0の場合は初期値にする
            if (MainCamera_w == 0 || MainCamera_h == 0)
            {
                // A zero on either axis, as with a control that has not been laid out yet, resets
                // both axes to 640x480, not just the zero one.
                MainCamera_w = 640;
                MainCamera_h = 480;
            }
            if (CustomCamera_w == 0 || CustomCamera_h == 0)
            {
                CustomCamera_w = 640;
                CustomCamera_h = 480;
            }
            //1～2048の範囲に収める
            MainCamera_w = Math.Min(2048, Math.Max(1, MainCamera_w));
            MainCamera_h = Math.Min(2048, Math.Max(1, MainCamera_h));
            CustomCamera_w = Math.Min(2048, Math.Max(1, CustomCamera_w));
            CustomCamera_h = Math.Min(2048, Math.Max(1, CustomCamera_h));

            //両者の解像度どちらか最大の解像度を全レンダーターゲットに適応させる
            Total_BackBuffer_w = Math.Max(MainCamera_w, CustomCamera_w);
            Total_BackBuffer_h = Math.Max(MainCamera_h, CustomCamera_h);

            //メインカメラ矩形情報
            int ActualWidth = (int)Math.Max(1.0, ActualSize3DView.ActualWidth * MainWindow.window.DPI_X);
            // Width and height are kept at 1 or more so that the ratios in getSourRect and the
            // range division below stay finite.
            int ActualHeight = (int)Math.Max(1.0, ActualSize3DView.ActualHeight * MainWindow.window.DPI_Y);
            // The control's top-left corner in window coordinates, scaled by the DPI factors to
            // give the destination rectangle's position in pixels.
            System.Windows.Point summon3D = MainWindow.window.PointFromScreen(ActualSize3DView.PointToScreen(new System.Windows.Point(0, 0)));
            //メインカメラアスペクト比をWindowに合わせる
            MainCameraSourRect = getSourRect(MainCamera_w, MainCamera_h, ActualWidth, ActualHeight);
            MainCameraDistRect = new Rectangle((int)(summon3D.X * MainWindow.window.DPI_X), (int)(summon3D.Y * MainWindow.window.DPI_Y), ActualWidth, ActualHeight);
            // Scale from source pixels to screen pixels; for example, a 1080-wide source shown in
            // an 800-pixel control gives about 0.74.
            MainCameraRange = (float)MainCameraDistRect.Width / (float)MainCameraSourRect.Width;

            if (CustomCameraFlg == true)
            {
                //カスタム表示のウインドウサイズかつ解像度を保存
                ActualWidth = (int)Math.Max(1.0, CameraView.ActualWidth * MainWindow.window.DPI_X);
                ActualHeight = (int)Math.Max(1.0, CameraView.ActualHeight * MainWindow.window.DPI_Y);
                summon3D = MainWindow.window.PointFromScreen(CameraView.PointToScreen(new System.Windows.Point(0, 0)));
                CustomCameraSourRect = getSourRect(CustomCamera_w, CustomCamera_h, ActualWidth, ActualHeight);
                CustomCameraDistRect = new Rectangle((int)(summon3D.X * MainWindow.window.DPI_X), (int)(summon3D.Y * MainWindow.window.DPI_Y), ActualWidth, ActualHeight);
                CustomCameraRange = (float)CustomCameraDistRect.Width / (float)CustomCameraSourRect.Width;
            }
        }

        /// <summary>
        /// Returns the centred part of a sourW by sourH image that has the destination's aspect
        /// ratio, cropping whichever axis is too long. For example, 1920x1080 into 800x800 gives
        /// rangeW = 1080, x = (1920-1080)/2 = 420, so (420, 0, 1080, 1080). And 640x480 into
        /// 1600x600 gives rangeH = 640·0.375 = 240 and y = 120, so (0, 120, 640, 240).
        /// </summary>
        private static Rectangle getSourRect(int sourW, int sourH, int distW, int distH)
        {
            float x = 0;
            float y = 0;
            float rangeW = sourW;
            float rangeH = sourH;
            float sourRange = (float)sourH / sourW;
            float distRange = (float)distH / distW;

            // Ratios are height over width, so a smaller source ratio means the source is
            // relatively wider and its width is the axis that gets cut.
            if (sourRange < distRange)
            {
                rangeW = sourH * ((float)distW / distH);
                rangeH = sourH;
                x = (sourW - rangeW) / 2;
            }
            else if (sourRange > distRange)
            {
                rangeW = sourW;
                rangeH = sourW * ((float)distH / distW);
                y = (sourH - rangeH) / 2;
            }
            else
            {
                rangeW = sourW;
                rangeH = sourH;
            }

            // Offsets are truncated to int, and width and height are kept at 1 or more.
            return new Rectangle((int)x, (int)y, (int)Math.Max(1, rangeW), (int)Math.Max(1, rangeH));
        }

        public static void SaveEnvironment(EnvironmentWindow win, Properties.Settings s)
        {
            // Index 0 is the Auto entry that LoadEnvironment adds first. Storing 0 on both axes
            // makes UpdateResolution follow the control size.
            if (win.SliderResolution.SelectedIndex == 0)
            {
                s.ResolutionX = 0;
                s.ResolutionY = 0;
                return;
            }
            string[] variables = win.SliderResolution.SelectedItem.ToString().Split('x');

            int resorutionX = 0;
            int resorutionY = 0;
            // TryParse leaves 0 on failure, and 0 on an axis makes that axis follow the control
            // size.
            int.TryParse(variables[0], out resorutionX);
            int.TryParse(variables[1], out resorutionY);

            s.ResolutionX = resorutionX;
            s.ResolutionY = resorutionY;
        }
        public static void LoadEnvironment(EnvironmentWindow win, Properties.Settings s)
        {
            // Items are appended, so the list has to start empty for Auto to sit at index 0, which
            // SaveEnvironment relies on.
            win.SliderResolution.Items.Add("Auto");

            //対応している解像度を一覧に追加
            foreach (DisplayMode mode in MainWindow.GraphicsDevice.Adapter.SupportedDisplayModes)
            {
                //RGB以外認めない。
                if (mode.Format != SurfaceFormat.Color)
                {
                    // Display modes in any other surface format are left out of the list.
                    continue;
                }
                win.SliderResolution.Items.Add(mode.Width + "x" + mode.Height);
            }

            //設定解像度が存在しない場合
            if (s.ResolutionX == 0 || s.ResolutionY == 0)
            {
                // Either axis at 0 selects Auto.
                win.SliderResolution.SelectedIndex = 0;
                return;
            }

            foreach (object ob in win.SliderResolution.Items)
            {
                string variables = ob.ToString();
                //ターゲット解像度を示すアイテムが見つかり次第、ループを抜ける
                if (variables != "Auto")
                {
                    // Contains('x') here resolves to the LINQ overload over the string's
                    // characters, from System.Linq.
                    if (variables.Contains('x'))
                    {
                        string[] showReso = variables.Split('x');

                        int ShowResorutionX = 0;
                        int ShowResorutionY = 0;
                        int.TryParse(showReso[0], out ShowResorutionX);
                        int.TryParse(showReso[1], out ShowResorutionY);

                        //比較
                        if (s.ResolutionX == ShowResorutionX &&
                        s.ResolutionY == ShowResorutionY)
                        {
                            // The first item whose parsed size matches both settings is selected;
                            // if none matches, the selection is left unchanged.
                            win.SliderResolution.SelectedItem = ob;
                            break;
                        }
                    }
                }
            }
        }
    }
}
