/*
 * Saves the current render of the main or custom camera view as an image file, either straight
 * into a configured folder under a numbered or time-stamped name (action) or through a save dialog
 * where the user picks the path, format and output size (ExportImage). Both routes end in
 * SaveAction, which sets MainWindow.DrawMode to a screenshot mode, draws into the screenshot
 * render target, reads back a cropped and resized bitmap, encodes it by extension and then
 * restores Normal draw mode. Because an exception inside SaveAction skips that restore, each
 * caller's catch block sets DrawMode back to Normal itself. The static fields carry a user-typed
 * export size from one dialog to the next.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Interface;
using Microsoft.WindowsAPICodePack.Dialogs.Controls;
using Microsoft.Xna.Framework.Graphics;
using System.Windows.Controls;
using System.Linq;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.IO;

namespace DesignDoll
{
    using Properties = Interface.Properties;
    class NumberScreenShot
    {
        /// <summary>
        /// Width and height last typed in the export dialog that differed from the computed
        /// default; they are used only while both are nonzero, otherwise the dialog falls back to
        /// the camera-based size.
        /// </summary>
        static int tempSizeW=0;
        static int tempSizeH=0;

        /// <summary>
        /// Each guard below shows a message and returns before anything is rendered: an empty
        /// folder setting, a base name that is empty after character replacement, or a folder that
        /// does not exist.
        /// </summary>
        public static void action()
        {
            if (Properties.Settings.Default.NumberScreenShotPath == "")
            {
                MyMessageBox.Show(MainWindow.window, Properties.Resources.message_saveIncrementalError);
                return;
            }
            // ValidFileName only replaces characters and never removes them, so this is empty only
            // when the name setting itself is empty.
            string appendF = ValidFileName(Properties.Settings.Default.NumberScreenShotName);
            if (appendF == "")
            {
                MyMessageBox.Show(MainWindow.window, Properties.Resources.message_saveIncrementalError);
                return;
            }

            if (!System.IO.Directory.Exists(Properties.Settings.Default.NumberScreenShotPath))
            {
                MyMessageBox.Show(MainWindow.window, string.Format(Properties.Resources.message_error, Properties.Resources.string_fileAccess));
                return;
            }
            try
            {
                string ex = Properties.Settings.Default.NumberScreenShotExtension;

                string appendF2 = "";
                // Date mode appends "_" plus the current time to the second, so two saves within
                // the same second reuse the name and the second overwrites the first.
                if (Properties.Settings.Default.NumberScreenShotDateInfoCheck)
                {
                    appendF2 = "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
                }
                else
                {
                    // Number mode uses one more than the highest integer suffix already present.
                    // With base "shot" and ".png", files shot0.png, shot3.png and shot_a.png give
                    // suffixes "0", "3" and "_a"; "_a" does not parse, so n ends at 4 and
                    // shot4.png is written. Gaps are never refilled, and an empty folder gives
                    // shot0.png.
                    int n = 0;
                    string[] filelist = System.IO.Directory.GetFiles(Properties.Settings.Default.NumberScreenShotPath, appendF + "*" + ex, System.IO.SearchOption.TopDirectoryOnly);
                    int appendLen = appendF.Length;
                    foreach (string filePath in filelist)
                    {
                        // The search pattern guarantees each match starts with the base name, so
                        // cutting appendLen characters leaves only the suffix.
                        string temp = System.IO.Path.GetFileNameWithoutExtension(filePath).Substring(appendLen);
                        int t;
                        if (temp != "" && int.TryParse(temp, out t))
                        {
                            if (n <= t) { n = t + 1; }
                        }
                    }
                    appendF2 = n.ToString();
                }

                SaveAction(Properties.Settings.Default.NumberScreenShotPath + @"\" + appendF + appendF2 + ex, ex, 0, 0);
            }
            catch
            {
                // Resets the draw mode that SaveAction may have switched before it threw.
                MainWindow.DrawMode = MainWindow.DrawModeType.Normal;
                MyMessageBox.Show(MainWindow.window, string.Format(Properties.Resources.message_error, Properties.Resources.string_fileAccess));
            }
        }

        /// <summary>
        /// targetWidth or targetHeight of 0 means "no requested size": the output then takes the
        /// camera's source rectangle scaled by its range. Otherwise the render is cropped to the
        /// target aspect ratio and resized to the exact target size. ex selects the encoder; an
        /// unlisted extension still renders but writes no file.
        /// </summary>
        public static void SaveAction(string FilePath, string ex, int targetWidth, int targetHeight)
        {
            int renderTargetWidth = 0;
            int renderTargetHeight = 0;
            System.Windows.Int32Rect sourRect;
            // The expander state chooses the camera here and again further down, so both choices
            // always refer to the same camera.
            if (MainWindow.window.CustomCameraExpander.IsExpanded)
            {
                MainWindow.DrawMode = MainWindow.DrawModeType.CustomCameraScreenShot;
                renderTargetWidth = ResolutionAdmin.CustomCamera_w;
                renderTargetHeight = ResolutionAdmin.CustomCamera_h;
                // sourRect is a local Int32Rect struct, so the crop edits below change only this
                // local and not ResolutionAdmin's rectangle.
                sourRect = DeepCopy.Int32RectParse(ResolutionAdmin.CustomCameraSourRect);
            }
            else
            {
                MainWindow.DrawMode = MainWindow.DrawModeType.MainViewScreenShot;
                renderTargetWidth = ResolutionAdmin.MainCamera_w;
                renderTargetHeight = ResolutionAdmin.MainCamera_h;
                sourRect = DeepCopy.Int32RectParse(ResolutionAdmin.MainCameraSourRect);
            }

            // The render target must be created and drawn before RenderTargetAdmin's screenshot
            // target is read back into a bitmap.
            RenderTargetAdmin.MakeRenderTarget(renderTargetWidth, renderTargetHeight, RenderTargetAdmin.RenderTargetType.ScreenShot);
            EffectAdmin.Draw(RenderTargetAdmin.RenderTargetType.ScreenShot, XNAObject.MainGraphicDeviceDrawType.TEXTURE);

            // Both sizes must be nonzero; if only one is zero, the else branch replaces both with
            // the camera defaults.
            if (targetWidth != 0 && targetHeight != 0 && !float.IsNaN(targetWidth) && !float.IsNaN(targetHeight))
            {
                // アスペクト比に合わせて切り抜きをする
                float r = 1f * renderTargetHeight / renderTargetWidth;
                // r is the render's height/width. For a 1920x1080 render (r 0.5625) and a
                // 1000x1000 target (ratio 1), r is smaller, so the crop is 1080 wide and 1080 high
                // at X=(1920-1080)*0.5=420, giving a centred square. When the ratios are equal,
                // neither branch runs and the camera rectangle is kept.
                if (r < 1f * targetHeight / targetWidth)
                {
                    sourRect.Width = Math.Max(1, (int)(1f * renderTargetHeight * targetWidth / targetHeight));
                    sourRect.Height = renderTargetHeight;
                    sourRect.X = (int)((renderTargetWidth - sourRect.Width) * 0.5f);
                    sourRect.Y = 0;
                }
                else if (r > 1f * targetHeight / targetWidth)
                {
                    // Example: a 1000x1000 render and a 1920x1080 target give a height of
                    // 1000*1080/1920=562 at Y=(1000-562)*0.5=219, i.e. a full-width centred band.
                    sourRect.Height = Math.Max(1, (int)(1f * renderTargetWidth * targetHeight / targetWidth));
                    sourRect.Width = renderTargetWidth;
                    sourRect.Y = (int)((renderTargetHeight - sourRect.Height) * 0.5f);
                    sourRect.X = 0;
                }
            }
            else
            {
                if (MainWindow.window.CustomCameraExpander.IsExpanded)
                {
                    // Default size is range times source rectangle, at least 1 pixel: a range of 2
                    // on an 800x600 rectangle gives 1600x1200.
                    targetWidth = (int)Math.Max(1, ResolutionAdmin.CustomCameraRange * sourRect.Width);
                    targetHeight = (int)Math.Max(1, ResolutionAdmin.CustomCameraRange * sourRect.Height);
                }
                else
                {
                    targetWidth = (int)Math.Max(1, ResolutionAdmin.MainCameraRange * sourRect.Width);
                    targetHeight = (int)Math.Max(1, ResolutionAdmin.MainCameraRange * sourRect.Height);
                }
            }

            BitmapSource img = ImageFunction.RenderTarget2WriteableBitmap(RenderTargetAdmin.RenderTargetType.ScreenShot, renderTargetWidth, renderTargetHeight, sourRect);
            // Resampling happens only when the cropped size differs from the target, e.g. a
            // 1080x1080 crop scaled down to 1000x1000.
            if (sourRect.Width != targetWidth || sourRect.Height != targetHeight)
            {
                img = ImageFunction.GetTransformImageSource(img, targetWidth, targetHeight);
            }
            switch (ex)
            {
                case ".bmp":
                    BmpBitmapEncoder bmpEn = new BmpBitmapEncoder();
                    bmpEn.Frames.Add(BitmapFrame.Create(img));
                    // FileMode.Create overwrites an existing file of the same name.
                    using (System.IO.FileStream stream = System.IO.File.Open(FilePath, System.IO.FileMode.Create))
                    {
                        bmpEn.Save(stream);
                    }
                    break;
                case ".gif":
                    GifBitmapEncoder gifEn = new GifBitmapEncoder();
                    gifEn.Frames.Add(BitmapFrame.Create(img));
                    using (System.IO.FileStream stream = System.IO.File.Open(FilePath, System.IO.FileMode.Create))
                    {
                        gifEn.Save(stream);
                    }
                    break;
                case ".jpg":
                    JpegBitmapEncoder jpgEn = new JpegBitmapEncoder();
                    jpgEn.Frames.Add(BitmapFrame.Create(img));
                    using (System.IO.FileStream stream = System.IO.File.Open(FilePath, System.IO.FileMode.Create))
                    {
                        jpgEn.Save(stream);
                    }
                    break;
                case ".png":
                    PngBitmapEncoder pngEn = new PngBitmapEncoder();
                    pngEn.Frames.Add(BitmapFrame.Create(img));
                    using (System.IO.FileStream stream = System.IO.File.Open(FilePath, System.IO.FileMode.Create))
                    {
                        pngEn.Save(stream);
                    }
                    break;
                case ".tif":
                    TiffBitmapEncoder tifEn = new TiffBitmapEncoder();
                    tifEn.Frames.Add(BitmapFrame.Create(img));
                    using (System.IO.FileStream stream = System.IO.File.Open(FilePath, System.IO.FileMode.Create))
                    {
                        tifEn.Save(stream);
                    }
                    break;
                case ".wmp":
                    WmpBitmapEncoder wmpEn = new WmpBitmapEncoder();
                    wmpEn.Frames.Add(BitmapFrame.Create(img));
                    using (System.IO.FileStream stream = System.IO.File.Open(FilePath, System.IO.FileMode.Create))
                    {
                        wmpEn.Save(stream);
                    }
                    break;
            }

            // This line is reached only on success; when something throws, the callers restore the
            // mode.
            MainWindow.DrawMode = MainWindow.DrawModeType.Normal;
        }

        /// <summary>
        /// Replaces each character from Path.GetInvalidFileNameChars with '_', so "a/b:c" becomes
        /// "a_b_c" and the length never changes.
        /// </summary>
        public static string ValidFileName(string s)
        {
            string result = s;
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            foreach (char c in invalidFileNameChars)
            {
                result = result.Replace(c, '_');
            }
            return result;
        }

        public static void ExportImage()
        {
            CommonSaveFileDialog dlg = new CommonSaveFileDialog();
            dlg.DefaultFileName = Properties.Resources.string_untitled;
            dlg.Title = Properties.Resources.string_saveFolder;
            dlg.InitialDirectory = DirectoryPathStorage.getPath(DirectoryPathStorage.type.renderImage_export);

            // フィルタ
            String[] exString = { "dummy", "bmp", "gif", "jpg", "png", "tif", "wmp" };
            // Filters are added from index 1 so that exString indexes match the dialog's 1-based
            // SelectedFileTypeIndex; entry 0 only fills the slot.
            for (int i = 1; i < exString.Length; i++)
            {
                dlg.Filters.Add(new CommonFileDialogFilter(exString[i], "." + exString[i]));
            }

            // The stored SaveImageExtension is used directly as an index into exString, so it must
            // lie within 0 to 6.
            dlg.DefaultExtension = exString[Properties.Settings.Default.SaveImageExtension];

            int defaultW = 0;
            int defaultH = 0;

            // A remembered size takes priority only when both values are nonzero.
            if (tempSizeW != 0 && tempSizeH !=0)
            {
                defaultW = tempSizeW;
                defaultH = tempSizeH;
            }
            else
            {
                if (MainWindow.window.CustomCameraExpander.IsExpanded)
                {
                    defaultW = (int)Math.Max(1, ResolutionAdmin.CustomCameraRange * ResolutionAdmin.CustomCameraSourRect.Width);
                    defaultH = (int)Math.Max(1, ResolutionAdmin.CustomCameraRange * ResolutionAdmin.CustomCameraSourRect.Height);
                }
                else
                {
                    defaultW = (int)Math.Max(1, ResolutionAdmin.MainCameraRange * ResolutionAdmin.MainCameraSourRect.Width);
                    defaultH = (int)Math.Max(1, ResolutionAdmin.MainCameraRange * ResolutionAdmin.MainCameraSourRect.Height);
                }
            }

            CommonFileDialogTextBox textBoxW = new CommonFileDialogTextBox(defaultW.ToString());
            CommonFileDialogTextBox textBoxH = new CommonFileDialogTextBox(defaultH.ToString());

            CommonFileDialogGroupBox groupbox = new CommonFileDialogGroupBox(Properties.Resources.string_width);
            groupbox.Items.Add(textBoxW);
            dlg.Controls.Add(groupbox);

            CommonFileDialogGroupBox groupbox2 = new CommonFileDialogGroupBox(Properties.Resources.string_height);
            groupbox2.Items.Add(textBoxH);
            dlg.Controls.Add(groupbox2);

            if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
            {
                try
                {
                    // setPath trims the chosen file path to its folder, so the next dialog opens
                    // there.
                    DirectoryPathStorage.setPath(DirectoryPathStorage.type.renderImage_export, dlg.FileName);
                    Properties.Settings.Default.SaveImageExtension = dlg.SelectedFileTypeIndex;
                    Properties.Settings.Default.Save();
                    dlg.DefaultExtension = exString[dlg.SelectedFileTypeIndex];
                    // Unparsable text falls back to 0 and the value is clamped to 0..10000: "abc"
                    // gives 0, "20000" gives 10000 and "-5" gives 0. A 0 in either box sends
                    // SaveAction down its default-size path.
                    int targetWidth = Math.Min(10000, Math.Max(0, DeepCopy.intParse(textBoxW.Text, 0)));
                    int targetHeight = Math.Min(10000, Math.Max(0, DeepCopy.intParse(textBoxH.Text, 0)));

                    // The format comes from the extension of the returned file name, not from the
                    // selected filter.
                    SaveAction(dlg.FileName, System.IO.Path.GetExtension(dlg.FileName), targetWidth, targetHeight);
                    // Only sizes that differ from the shown defaults are remembered. Typing width
                    // 0 stores tempSizeW=0, which makes the next dialog fail the both-nonzero
                    // check and show the camera size again.
                    if (targetWidth != defaultW || targetHeight != defaultH)
                    {
                        tempSizeW = targetWidth;
                        tempSizeH = targetHeight;
                    }
                }
                catch (System.UnauthorizedAccessException)
                {
                    MainWindow.DrawMode = MainWindow.DrawModeType.Normal;
                    MyMessageBox.Show(MainWindow.window, Properties.Resources.message_administratorError);
                }
                catch
                {
                    MainWindow.DrawMode = MainWindow.DrawModeType.Normal;
                    MyMessageBox.Show(MainWindow.window, string.Format(Properties.Resources.message_error, Properties.Resources.string_exportFile));
                }
            }
        }
    }
}
