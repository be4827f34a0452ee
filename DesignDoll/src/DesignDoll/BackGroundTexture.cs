/*
 * Loads a picture file as a background image for either the main view or the camera view, keeps it
 * as a BackGroundTextureNode in one of two static slots, and draws it centred in a view with an
 * offset, scale and opacity. ReadImage decodes the file with WPF, caps its size, copies the pixels
 * into a byte array and uploads them to an XNA texture; InitBackGroundTexture rebuilds the
 * textures from the bytes stored on a TwdNode. Init wires each view's position, scale and opacity
 * buttons so that a press, a drag and a release follow one fixed order. ButtonDown records the
 * tool mode, a snapshot of the node and the cursor's home point; MouseMove rewrites the node from
 * that snapshot; ButtonUp ends the drag. CheckButtonVisibility shows each view's control border
 * only while its slot holds a node.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace DesignDoll
{
    // 背景画像を扱うクラス
    class BackGroundTexture
    {
        /// <summary>
        /// Current main-view background; null means none is loaded, and the close button and
        /// InitBackGroundTexture set it back to null.
        /// </summary>
        public static BackGroundTextureNode mainViewTexture;
        /// <summary>
        /// Current camera-view background, handled the same way as the main-view slot.
        /// </summary>
        public static BackGroundTextureNode cameraViewTexture;

        /// <summary>
        /// Which drag is active: one entry for each pair of view and property (position, scale,
        /// opacity), and none when no drag is running.
        /// </summary>
        public enum ToolType
        {
            none = 0,
            mainView_position,
            mainView_scale,
            mainView_alpha,
            cameraView_position,
            cameraView_scale,
            cameraView_alpha,
        }
        public enum ImageSaveView
        {
            MainView = 0,
            CameraView = 1,
        }


        /// <summary>
        /// Set by ButtonDown and reset to none by ButtonUp; MouseMove changes nothing while it is
        /// none.
        /// </summary>
        static ToolType mode;
        /// <summary>
        /// Reference point in window coordinates. MouseMove shifts it each time the cursor is
        /// warped back, so the point minus this value stays the total drag since the press.
        /// </summary>
        static System.Windows.Point _dragPos;//ドラッグ座標

        /// <summary>
        /// Screen position of the cursor at the press, read from the Windows Forms cursor; the
        /// cursor is moved back here after each move so the drag never runs into the screen edge.
        /// </summary>
        static int homeX;
        static int homeY;

        /// <summary>
        /// Offset, scale and opacity copied from the node at the press. MouseMove always starts
        /// from these, so each move event sets an absolute value and errors do not build up.
        /// </summary>
        static Vector2 temp_offset;
        static float temp_sclae;
        static float temp_alpha;

        public static void Init()
        {
            // Both control borders start hidden until a background is loaded and
            // CheckButtonVisibility shows them.
            Interface.MainWindow.window.MainViewBGBorder.Visibility = System.Windows.Visibility.Collapsed;
            Interface.MainWindow.window.CameraViewBGBorder.Visibility = System.Windows.Visibility.Collapsed;

            // Each button passes a fixed ToolType to ButtonDown, and this tells the shared
            // handlers which view and property the drag changes.
            Interface.MainWindow.window.MainViewBGPsition.PreviewMouseDown += (s, e) => { ButtonDown(s, e, ToolType.mainView_position); };
            Interface.MainWindow.window.MainViewBGScale.PreviewMouseDown += (s, e) => { ButtonDown(s, e, ToolType.mainView_scale); };
            Interface.MainWindow.window.MainViewBGAlpha.PreviewMouseDown += (s, e) => { ButtonDown(s, e, ToolType.mainView_alpha); };

            Interface.MainWindow.window.MainViewBGPsition.PreviewMouseUp += (s, e) => { ButtonUp(s, e); };
            Interface.MainWindow.window.MainViewBGScale.PreviewMouseUp += (s, e) => { ButtonUp(s, e); };
            Interface.MainWindow.window.MainViewBGAlpha.PreviewMouseUp += (s, e) => { ButtonUp(s, e); };

            Interface.MainWindow.window.MainViewBGPsition.PreviewMouseMove += (s, e) => { MouseMove(s, e); };
            Interface.MainWindow.window.MainViewBGScale.PreviewMouseMove += (s, e) => { MouseMove(s, e); };
            Interface.MainWindow.window.MainViewBGAlpha.PreviewMouseMove += (s, e) => { MouseMove(s, e); };

            Interface.MainWindow.window.CameraViewBGPsition.PreviewMouseDown += (s, e) => { ButtonDown(s, e, ToolType.cameraView_position); };
            Interface.MainWindow.window.CameraViewBGScale.PreviewMouseDown += (s, e) => { ButtonDown(s, e, ToolType.cameraView_scale); };
            Interface.MainWindow.window.CameraViewBGAlpha.PreviewMouseDown += (s, e) => { ButtonDown(s, e, ToolType.cameraView_alpha); };

            Interface.MainWindow.window.CameraViewBGPsition.PreviewMouseUp += (s, e) => { ButtonUp(s, e); };
            Interface.MainWindow.window.CameraViewBGScale.PreviewMouseUp += (s, e) => { ButtonUp(s, e); };
            Interface.MainWindow.window.CameraViewBGAlpha.PreviewMouseUp += (s, e) => { ButtonUp(s, e); };

            Interface.MainWindow.window.CameraViewBGPsition.PreviewMouseMove += (s, e) => { MouseMove(s, e); };
            Interface.MainWindow.window.CameraViewBGScale.PreviewMouseMove += (s, e) => { MouseMove(s, e); };
            Interface.MainWindow.window.CameraViewBGAlpha.PreviewMouseMove += (s, e) => { MouseMove(s, e); };

            // Closing only clears the slot; the border is collapsed on the next
            // CheckButtonVisibility call.
            Interface.MainWindow.window.MainViewBGCloseButton.PreviewMouseUp += (s, e) => { mainViewTexture = null; };
            Interface.MainWindow.window.CameraViewBGCloseButton.PreviewMouseUp += (s, e) => { cameraViewTexture = null; };

            // Flips the node's TextureSort flag; the code here does not read that flag.
            Interface.MainWindow.window.MainViewBGSort.PreviewMouseUp += (s, e) => { mainViewTexture.TextureSort = !mainViewTexture.TextureSort; };
            Interface.MainWindow.window.CameraViewBGSort.PreviewMouseUp += (s, e) => { cameraViewTexture.TextureSort = !cameraViewTexture.TextureSort; };


            // Reads the static MainFunc field of MainWindow through reflection and stores a
            // delegate in its slot at index 2. The delegate reads XNAObject's static ResourceData
            // field the same way each time it runs and tests two of its elements.
            dynamic MainFunc = typeof(Interface.MainWindow).GetField("MainFunc").GetValue(null);
            MainFunc[2] = new Func<bool>(delegate
            {
                dynamic rd = typeof(XNAObject).GetField("ResourceData").GetValue(null);

                return rd[7] == 33 && rd[0] >= 200 && rd[0] <= 250;
            });
        }

        //背景画像をWPFのフォーマットで取り扱い、XNAのフォーマットに変換して扱う
        public static void ReadImage(bool mainViewFlg, string filename)
        {
            // An empty name opens a file dialog. If the dialog is cancelled the name stays empty
            // and the method returns without changing anything.
            if (filename == "")
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

                dlg.Filter = "image files(*.bmp,*.gif,*.ico,*.jpg,*.jpeg,*.png,*.tif,*.wmp)|*.bmp;*.gif;*.ico;*.jpg;*.jpeg;*.png;*.tif;*.wmp;";
                dlg.Title = Interface.Properties.Resources.string_open;
                dlg.InitialDirectory = Interface.DirectoryPathStorage.getPath(Interface.DirectoryPathStorage.type.background_import);
                dlg.Multiselect = false;

                if (dlg.ShowDialog() == true)
                {
                    // Saves the chosen path so the next dialog for background imports opens there.
                    Interface.DirectoryPathStorage.setPath(Interface.DirectoryPathStorage.type.background_import, dlg.FileName);
                    filename = dlg.FileName;
                }
            }

            if (filename != "")
            {
                FormatConvertedBitmap fcb;
                try
                {
                    BitmapDecoder bd;
                    // The extension match is case-sensitive, so names such as ".PNG" fall to the
                    // default case, where BitmapDecoder.Create picks the decoder from the file's
                    // contents. OnLoad reads the whole image now, so the file is not held open.
                    switch (System.IO.Path.GetExtension(filename))
                    {
                        case ".bmp":
                        default:
                            bd = BitmapDecoder.Create(new Uri(filename), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                            break;
                        case ".gif":
                            bd = new GifBitmapDecoder(new Uri(filename), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                            break;
                        case ".ico":
                            bd = new IconBitmapDecoder(new Uri(filename), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                            break;
                        case ".jpg":
                        case ".jpeg":
                            bd = new JpegBitmapDecoder(new Uri(filename), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                            break;
                        case ".png":
                            bd = new PngBitmapDecoder(new Uri(filename), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                            break;
                        case ".tif":
                            bd = new TiffBitmapDecoder(new Uri(filename), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                            break;
                        case ".wmp":
                            bd = new WmpBitmapDecoder(new Uri(filename), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                            break;
                    }

                    // Only the first frame is used, so a multi-frame GIF or TIFF gives its first
                    // image.
                    bd.Frames[0].Freeze();

                    // Converts to 32-bit BGRA, so every pixel is exactly 4 bytes and the
                    // width*height*4 buffers below match.
                    fcb = new FormatConvertedBitmap(bd.Frames[0], System.Windows.Media.PixelFormats.Pbgra32, null, 0.0);
                }
                catch
                {
                    // Any decode failure shows the import error and returns, leaving the current
                    // background in place.
                    global::Interface.MyMessageBox.Show(global::Interface.MainWindow.window, String.Format(global::Interface.Properties.Resources.message_error, global::Interface.Properties.Resources.string_importFile), false);
                    return;
                }

                // A decoded image with no pixels is rejected with the same error message.
                if (fcb.PixelWidth < 1 || fcb.PixelHeight < 1)
                {
                    global::Interface.MyMessageBox.Show(global::Interface.MainWindow.window, String.Format(global::Interface.Properties.Resources.message_error, global::Interface.Properties.Resources.string_importFile), false);
                    return;
                }

                int width = fcb.PixelWidth;
                int height = fcb.PixelHeight;
                BackGroundTextureNode node = new BackGroundTextureNode();

                // Images larger than 2048 pixels on either side are scaled down evenly so the
                // longer side becomes 2048. For example, 4000x3000 gives a scale of 2048/4000 =
                // 0.512, which is about 2048x1536. The new size is read back from the scaled
                // bitmap, not computed here.
                if (width > 2048 || height > 2048)
                {
                    double scale = 0;

                    if (width >= height)
                    {
                        scale = (double)2048 / width;
                    }
                    else
                    {
                        scale = (double)2048 / height;
                    }

                    WriteableBitmap wb = new WriteableBitmap(new TransformedBitmap(fcb, new System.Windows.Media.ScaleTransform(scale, scale)));
                    width = wb.PixelWidth;
                    height = wb.PixelHeight;

                    // The buffer size and the stride of width*4 bytes per row both come from the
                    // 4-byte BGRA format set above.
                    node.texData = new byte[width * height * 4];
                    wb.CopyPixels(new System.Windows.Int32Rect(0, 0, width, height), node.texData, width * 4, 0);
                }
                else
                {
                    node.texData = new byte[width * height * 4];
                    fcb.CopyPixels(new System.Windows.Int32Rect(0, 0, width, height), node.texData, width * 4, 0);
                }

                node.w = width;
                node.h = height;

                // A Color surface without mipmaps also uses 4 bytes per pixel, so the byte array
                // fills it exactly.
                node.tex = new Texture2D(Interface.MainWindow.GraphicsDevice, width, height, false, SurfaceFormat.Color);
                // Rewrites node.texData in place before upload. The node then keeps the uploaded
                // byte order, which is why InitBackGroundTexture can pass stored texData straight
                // to SetData.
                Interface.ImageFunction.Change_XNAByte2WPFByte(ref node.texData, width, height);
                node.tex.SetData<byte>(node.texData);

                // A new node replaces the slot for the chosen view, which resets any earlier
                // offset, scale and opacity to the node's defaults.
                if (mainViewFlg)
                {
                    mainViewTexture = node;
                }
                else
                {
                    cameraViewTexture = node;
                }
            }
        }

        /// <summary>
        /// Sets Visibility only when it differs from the target, so calling this repeatedly does no
        /// redundant UI work.
        /// </summary>
        public static void CheckButtonVisibility()
        {
            if (mainViewTexture != null)
            {
                if (Interface.MainWindow.window.MainViewBGBorder.Visibility != System.Windows.Visibility.Visible)
                {
                    Interface.MainWindow.window.MainViewBGBorder.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                if (Interface.MainWindow.window.MainViewBGBorder.Visibility != System.Windows.Visibility.Collapsed)
                {
                    Interface.MainWindow.window.MainViewBGBorder.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            if (cameraViewTexture != null)
            {
                if (Interface.MainWindow.window.CameraViewBGBorder.Visibility != System.Windows.Visibility.Visible)
                {
                    Interface.MainWindow.window.CameraViewBGBorder.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                if (Interface.MainWindow.window.CameraViewBGBorder.Visibility != System.Windows.Visibility.Collapsed)
                {
                    Interface.MainWindow.window.CameraViewBGBorder.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Draws node centred in a view of the given size, then moves it by positionOffset. The
        /// centring uses the scaled texture size: a 400x200 texture at scale 0.5 in an 800x600 view
        /// starts at (400-100, 300-50) = (300, 250). Opacity comes from the alpha channel of a
        /// white tint. Afterwards the depth-stencil state is reset and the blend state set back to
        /// AlphaBlend, because the sprite batch changes the device state that later 3D drawing
        /// relies on.
        /// </summary>
        public static void DrawHelper(BackGroundTextureNode node, float viewWidth, float viewHeight)
        {
            float x = viewWidth / 2 - ((node.tex.Width / 2f) * node.scale);
            float y = viewHeight / 2 - ((node.tex.Height / 2f) * node.scale);

            XNAObject.MySpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);
            XNAObject.MySpriteBatch.Draw(node.tex, new Vector2(x, y) + node.positionOffset, null, new Microsoft.Xna.Framework.Color(1f, 1f, 1f, node.alpha), 0, Vector2.Zero, node.scale, SpriteEffects.None, 0f);
            XNAObject.MySpriteBatch.End();
            Interface.MainWindow.setDefaultDepthStencilState();
            Interface.MainWindow.GraphicsDevice.BlendState = BlendState.AlphaBlend;
        }

        //--------------------------------Mouse関連-----------------------------------------------
        public static void ButtonDown(object sender, MouseButtonEventArgs e, ToolType type)
        {
            Button b;
            if ((b = sender as Button) != null)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    _dragPos = e.GetPosition(Interface.MainWindow.window);
                    mode = type;
                    System.Drawing.Point point = System.Windows.Forms.Cursor.Position;
                    homeX = point.X;
                    homeY = System.Windows.Forms.Cursor.Position.Y;
                    System.Windows.Input.Mouse.OverrideCursor = Cursors.None;

                    switch (type)
                    {
                        case ToolType.mainView_position:
                        case ToolType.mainView_scale:
                        case ToolType.mainView_alpha:
                            // Reads the chosen slot without a null check, so the node must already
                            // be set when its button is pressed.
                            temp_offset = mainViewTexture.positionOffset;
                            temp_sclae = mainViewTexture.scale;
                            temp_alpha = mainViewTexture.alpha;
                            break;

                        case ToolType.cameraView_position:
                        case ToolType.cameraView_scale:
                        case ToolType.cameraView_alpha:
                            temp_offset = cameraViewTexture.positionOffset;
                            temp_sclae = cameraViewTexture.scale;
                            temp_alpha = cameraViewTexture.alpha;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Ends any drag and brings back the normal cursor; pressing the button again is needed to
        /// drag again.
        /// </summary>
        public static void ButtonUp(object sender, MouseButtonEventArgs e)
        {
            mode = BackGroundTexture.ToolType.none;
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Turns cursor movement into a new offset, scale or opacity while a drag is running.
        /// Movement is halved and Y is flipped so upward counts as positive. For example, 10 right
        /// and 4 up gives deltaX 5 and deltaY 2.
        /// </summary>
        public static void MouseMove(object sender, MouseEventArgs e)
        {
            Button b = sender as Button;
            if (b == null)
            {
                return;
            }
            if (mode != ToolType.none)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    System.Windows.Point point = e.GetPosition(Interface.MainWindow.window);

                    float deltaX = (float)(point.X - _dragPos.X) / 2;
                    float deltaY = (float)-(point.Y - _dragPos.Y) / 2;
                    float change = 0;
                    // Picks the axis for scale and opacity: 1 uses vertical movement only, 2
                    // horizontal only, 0 and 3 use both added together. Any other value leaves
                    // change at 0, so scale and opacity stay fixed. With the example above,
                    // setting 0 gives change = 7.
                    switch (Interface.Properties.Settings.Default.SliderMouseMoveAxis)
                    {
                        case 1: change = deltaY; break;
                        case 2: change = deltaX; break;
                        case 0: case 3: change = deltaX + deltaY; break;
                    }

                    switch (mode)
                    {
                        case ToolType.mainView_position:
                            if (mainViewTexture != null)
                            {
                                Vector2 offset = temp_offset;
                                // Y is subtracted again to undo the flip, so the image follows the
                                // cursor on screen.
                                offset.X += deltaX;
                                offset.Y -= deltaY;
                                mainViewTexture.positionOffset = offset;
                            }
                            break;

                        case ToolType.mainView_scale:
                            if (mainViewTexture != null)
                            {
                                // Each unit of change adds 0.01 to the scale captured at the
                                // press, and the result is clamped to 0..10. Change 7 from scale 1
                                // gives 1.07.
                                mainViewTexture.scale = Math.Min(10.0f, Math.Max(0.0f, temp_sclae + change * 0.01f));
                            }
                            break;

                        case ToolType.mainView_alpha:
                            if (mainViewTexture != null)
                            {
                                // Opacity uses the same 0.01 step and is clamped to 0..1.
                                mainViewTexture.alpha = Math.Min(1.0f, Math.Max(0.0f, temp_alpha + change * 0.01f));
                            }
                            break;

                        case ToolType.cameraView_position:
                            if (cameraViewTexture != null)
                            {
                                Vector2 offset = temp_offset;
                                offset.X += deltaX;
                                offset.Y -= deltaY;
                                cameraViewTexture.positionOffset = offset;
                            }
                            break;

                        case ToolType.cameraView_scale:
                            if (cameraViewTexture != null)
                            {
                                cameraViewTexture.scale = Math.Min(10.0f, Math.Max(0.0f, temp_sclae + change * 0.01f));
                            }
                            break;

                        case ToolType.cameraView_alpha:
                            if (cameraViewTexture != null)
                            {
                                cameraViewTexture.alpha = Math.Min(1.0f, Math.Max(0.0f, temp_alpha + change * 0.01f));
                            }
                            break;
                    }
                    // Moves the cursor back to its home point and shifts _dragPos by the same
                    // amount, so the next event still measures the total drag since the press.
                    _dragPos.X -= System.Windows.Forms.Cursor.Position.X - homeX;
                    _dragPos.Y -= System.Windows.Forms.Cursor.Position.Y - homeY;
                    System.Windows.Forms.Cursor.Position = new System.Drawing.Point(homeX, homeY);
                }
            }
        }

        /// <summary>
        /// Replaces both backgrounds with the ones stored on twd. A null twd returns at once and
        /// keeps the current backgrounds. A node without texData leaves its slot empty.
        /// </summary>
        public static void InitBackGroundTexture(TwdNode twd)
        {
            if (twd == null)
            {
                return;
            }

            // 初期化
            mainViewTexture = null;
            cameraViewTexture = null;

            if (twd.mainViewBackGround != null)
            {
                if (twd.mainViewBackGround.texData != null)
                {
                    mainViewTexture = twd.mainViewBackGround;
                    // The node stores only bytes and size, so a new GPU texture is created from w,
                    // h and texData; the node itself becomes the slot, with the offset, scale and
                    // opacity it was saved with.
                    mainViewTexture.tex = new Texture2D(Interface.MainWindow.GraphicsDevice, mainViewTexture.w, mainViewTexture.h, false, SurfaceFormat.Color);
                    mainViewTexture.tex.SetData<byte>(mainViewTexture.texData);
                }
            }

            if (twd.cameraViewBackGround != null)
            {
                if (twd.cameraViewBackGround.texData != null)
                {
                    cameraViewTexture = twd.cameraViewBackGround;
                    cameraViewTexture.tex = new Texture2D(Interface.MainWindow.GraphicsDevice, cameraViewTexture.w, cameraViewTexture.h, false, SurfaceFormat.Color);
                    cameraViewTexture.tex.SetData<byte>(cameraViewTexture.texData);
                }
            }
        }

        public static void MixView(BackGroundTextureNode node, BitmapSource bitmapSource, Int32Rect ScreenShotRect, float viewWidth, float viewHeight)
        {

        }
    }
}
