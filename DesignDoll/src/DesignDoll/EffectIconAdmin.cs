/*
 * Shows every saved effect setting (.nef file) in the effect folder as a clickable thumbnail in
 * the main window's effect panel, and loads, saves, deletes and re-renders those settings.
 * MakeIconList rebuilds the panel, and for each icon it uses a cached image, a PNG saved beside
 * the .nef file, or a fresh render. DrawIcon produces that render with the shared icon model and
 * XNA render targets, and makeImageSource writes the result to disk. Rendering an icon loads its
 * file into EffectAdmin.Settings, so MakeIconList loads the requested setting only after all icons
 * are built. Shared static state (the image cache, one context menu and the last pressed element)
 * ties the UI handlers together.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using Color = Microsoft.Xna.Framework.Color;
using Matrix = Microsoft.Xna.Framework.Matrix;

namespace DesignDoll
{
    /// <summary>
    /// Static helper with no instance state; every member works on the shared effect folder, the
    /// main window's panel and EffectAdmin.Settings.
    /// </summary>
    class EffectIconAdmin
    {
        /// <summary>
        /// Ends with a backslash so a bare name plus ".nef" or ".png" can be appended directly, as
        /// Load, Save and makeImageSource do.
        /// </summary>
        static string EffectFilePath = Interface.MainWindow.GetAppDataFilePath(Interface.MainWindow.GetAppDataFilePathType.effect) + @"\";

        /// <summary>
        /// Set once EffectIconInit has pushed the fixed camera and light parameters; DrawIcon
        /// checks it so that setup runs only on the first render.
        /// </summary>
        static bool EffectIconInitFlg = false;
        /// <summary>
        /// Width and height in pixels of both the icon render target and the PNG saved from it.
        /// </summary>
        static readonly int ICON_RENDER_SIZE = 256;

        #region API
        /// <summary>
        /// One context menu instance is shared by every icon; ContextMenu_Click finds the icon it
        /// was opened on through PlacementTarget.
        /// </summary>
        static ContextMenu menu;
        /// <summary>
        /// Clears and refills the panel, adds a gear tile for creating a new setting, then loads
        /// setEffectPath if it is not "". setEffectPath may be a bare name (resolved by Load) or a
        /// full path.
        /// </summary>
        public static void MakeIconList(string setEffectPath)
        {
            // The folder is created on demand so the GetFiles call below does not fail on first
            // run.
            if(!Directory.Exists(EffectFilePath)){ Directory.CreateDirectory(EffectFilePath); }
            Interface.MainWindow.window.EffectWrapPanel.Children.Clear();

            if (menu == null)
            {
                menu = makeContextMenu();
            }

            string name;
            // Subfolders are searched too, so .nef files in nested folders also get icons.
            foreach (string path in Directory.GetFiles(EffectFilePath, "*.nef", System.IO.SearchOption.AllDirectories))
            {
                name = System.IO.Path.GetFileNameWithoutExtension(path);
                // Names starting with '_' are hidden, which keeps the "_effect" default file
                // written by Load and Save out of the list.
                if (name[0] != '_')
                {
                    Border _border = new Border();
                    Image _image = new Image();

                    _border.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
                    _border.Background.Opacity = 0.4;
                    _border.Margin = new Thickness(1);
                    // The full .nef path travels in Tag; both the click handler and
                    // ContextMenu_Click read it from there.
                    _border.Tag = path;
                    _border.PreviewMouseLeftButtonUp += delegate(object s, MouseButtonEventArgs e)
                    {
                        // Acts only when the release lands on the same element that received the
                        // press, so dragging from one icon onto another loads nothing.
                        if (e.Source != null && MouseDownSource == e.Source)
                        {
                            // saveDefault is true, so picking an icon also writes the setting out
                            // as "_effect".
                            EffectIconAdmin.Load((string)_border.Tag, true);
                        }
                    };
                    // Records the pressed element for the release check above and for
                    // ContextMenu_Opening.
                    _border.PreviewMouseDown += delegate(object s, MouseButtonEventArgs e) { MouseDownSource = e.Source; };
                    _border.ContextMenu = menu;
                    _border.ContextMenuOpening += new ContextMenuEventHandler(ContextMenu_Opening);
                    _border.Cursor = Cursors.Hand;
                    _border.ToolTip = new ToolTip() { Content = Interface.ToolTipAdmin.GetToolTip(107) };


                    // The cache is filled lazily; an icon already cached is reused without
                    // touching disk or rendering.
                    if (ImageSourceList == null || !ImageSourceList.ContainsKey(path))
                    {
                        makeImageSource(path);
                    }
                    _image.Source = ImageSourceList[path];

                    _border.Child = _image;
                    Interface.MainWindow.window.EffectWrapPanel.Children.Add(_border);
                }
            }

            {
                Border border = new Border();
                border.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
                border.Background.Opacity = 0.4;
                border.Margin = new Thickness(1);
                // Same press/release matching as the effect icons; an empty path opens the effect
                // window for a new setting.
                border.PreviewMouseLeftButtonUp += delegate(object s, MouseButtonEventArgs e)
                {
                    if (e.Source != null && MouseDownSource == e.Source)
                    {
                        Interface.EffectWindow.Show(Interface.MainWindow.window, "");
                    }
                };
                border.PreviewMouseDown += delegate(object s, MouseButtonEventArgs e) { MouseDownSource = e.Source; };
                {
                    Grid grid = new Grid();
                    {
                        // 1*:5*:1* columns and rows put the gear image in the centre cell, taking
                        // 5/7 of the tile in each direction.
                        GridLengthConverter glc = new GridLengthConverter();
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)glc.ConvertFromString("1*") });
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)glc.ConvertFromString("5*") });
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)glc.ConvertFromString("1*") });
                        grid.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)glc.ConvertFromString("1*") });
                        grid.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)glc.ConvertFromString("5*") });
                        grid.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)glc.ConvertFromString("1*") });
                        {
                            Border border2 = new Border();
                            border2.Background = (ImageBrush)Application.Current.Resources["PngIcon_Gear"];
                            Grid.SetColumn(border2, 1);
                            Grid.SetRow(border2, 1);
                            grid.Children.Add(border2);

                            border.Child = grid;
                            Interface.MainWindow.window.EffectWrapPanel.Children.Add(border);
                            // This runs after every icon is built, because rendering a missing
                            // icon loads that icon's file into EffectAdmin.Settings; loading here
                            // makes the requested setting the active one again.
                            if (setEffectPath != "")
                            {
                                EffectIconAdmin.Load(setEffectPath, false);
                            }
                        }
                    }
                }
            }
        }

        /// @param saveDefault _effect.nefとして保存 
        public static void Load(string path, bool saveDefault = false)
        {
            if (!System.IO.Path.HasExtension(path))
            {
                path = EffectFilePath + path + ".nef";
            }

            EffectSetting loadSetting = null;
            // If the read fails, a new EffectSetting is used instead, so EffectAdmin.Settings is
            // never left unset after this call.
            if (Interface.MainWindow.UsingReadStream<EffectSetting>(path, ref loadSetting))
            {
                EffectAdmin.Settings = loadSetting;
            }
            else
            {
                EffectAdmin.Settings = new EffectSetting();
            }

            // Apply runs on both branches, including the fallback default setting.
            EffectAdmin.Settings.Apply();
            if (saveDefault)
            {
                Save("_effect", EffectAdmin.Settings);
            }
        }

        /// <summary>
        /// name is a bare file name; the folder and ".nef" are added here, and the write goes
        /// through the main window's serializer.
        /// </summary>
        public static void Save(string name, EffectSetting setting)
        {
            string path = EffectFilePath + name + ".nef";
            Interface.MainWindow.UsingWriteStream(setting, path);
        }

        /// <summary>
        /// Saves the current setting under a name built from the clock at one-second resolution; a
        /// second save within the same second writes to the same file.
        /// </summary>
        public static void AddIcon()
        {
            string name = System.DateTime.Now.ToString("yyyyMMdd_HHmmss");

            // The wait cursor covers the rebuild, which may render a new icon for the file just
            // saved.
            Mouse.OverrideCursor = Cursors.Wait;

            Save(name, EffectAdmin.Settings);
            // Passing the bare name makes MakeIconList load the new file as the active setting
            // after the panel is rebuilt.
            MakeIconList(name);

            Mouse.OverrideCursor = null;
        }

        /// 編集したエフェクトのアイコンを作り直して一覧を作り直す
        public static void RemakeIcon(string path)
        {
            // Both the cached image and the PNG must go, otherwise makeImageSource would reuse one
            // of them instead of rendering again.
            if (ImageSourceList != null) { ImageSourceList.Remove(path); }
            File.Delete(System.IO.Path.ChangeExtension(path, ".png"));
            MakeIconList(path);
        }
        #endregion API

        #region Private

        /// <summary>
        /// Thumbnail cache keyed by full .nef path; null until the first icon is built, and entries
        /// are removed on delete or remake.
        /// </summary>
        private static Dictionary<string, ImageSource> ImageSourceList;
        /// <summary>
        /// Adds the thumbnail for path to the cache, reading the sibling PNG if present or
        /// rendering and saving one if not. Add throws on a key that is already present, so callers
        /// check the cache first.
        /// </summary>
        private static void makeImageSource(string path)
        {
            string imagePath = System.IO.Path.ChangeExtension(path, ".png");

            if (ImageSourceList == null)
            {
                ImageSourceList = new Dictionary<string, ImageSource>();
            }

            if (!File.Exists(imagePath))
            {
                // Renders into the EffectIcon render targets; this also loads the file into
                // EffectAdmin.Settings.
                DrawIcon(path);

                using (FileStream fs = new FileStream(imagePath, FileMode.Create))
                {
                    // Writes the XNA render result as a PNG into the new file.
                    RenderTargetAdmin.GetRenderTarget_Last(RenderTargetAdmin.RenderTargetType.EffectIcon).SaveAsPng(fs, ICON_RENDER_SIZE, ICON_RENDER_SIZE);

                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    // The stream is rewound and decoded with OnLoad so the bitmap is fully read
                    // into memory and stays valid after the stream is closed.
                    fs.Position = 0;
                    BitmapFrame bf = BitmapFrame.Create(fs, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);

                    // Freezing makes the image immutable so it can be shared by the cache and
                    // every Image control that shows it.
                    bf.Freeze();
                    encoder.Frames.Add(bf);
                    // The file is truncated and rewritten with WPF's PNG encoder, replacing the
                    // bytes written by SaveAsPng with a re-encode of the decoded frame.
                    fs.SetLength(0);
                    encoder.Save(fs);
                    ImageSourceList.Add(path, bf);
                }
            }
            else
            {
                using (FileStream fs = new FileStream(imagePath, FileMode.Open))
                {
                    // OnLoad reads the whole image before the using block closes the file, so the
                    // PNG is not held open and can later be deleted.
                    PngBitmapDecoder pbd = new PngBitmapDecoder(fs, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);

                    pbd.Frames[0].Freeze();
                    ImageSourceList.Add(path, pbd.Frames[0]);
                }
            }
        }

        /// <summary>
        /// Sets the view, projection, light and skinning parameters that stay the same for every
        /// icon, on the first effect of the icon model's first mesh.
        /// </summary>
        private static void EffectIconInit()
        {
            // Camera sits 200 units out along the normalized (0, 50, 185) direction, slightly
            // above and in front, looking at a point 7 units below the origin.
            Vector3 cameraPosition = Vector3.Normalize(new Vector3(0, 50, 185)) * 200;
            Vector3 cameraLookatPosition = new Vector3(0, -7, 0);

            // Light is 100 units out along the normalized (-40, 30, 100) direction: upper left, in
            // front.
            Vector3 LightPosition = Vector3.Normalize(new Vector3(-40, 30, 100)) * 100;
            Vector3 LightPositionDest = new Vector3(0, -10, 0);

            Matrix view = Matrix.CreateLookAt(cameraPosition, cameraLookatPosition, Vector3.Up);
            Matrix lightView = Matrix.CreateLookAt(LightPosition, LightPositionDest, Vector3.Up);

            float boundRadius = 140;
            float viewMaxFar = 50;

            // Orthographic 140 x 140 view volume with near plane 50; camera and light use the same
            // projection.
            Matrix projection = Matrix.CreateOrthographic(boundRadius, boundRadius, viewMaxFar, Interface.MainWindow.ViewMaxfar);
            Matrix lightProjection = Matrix.CreateOrthographic(boundRadius, boundRadius, viewMaxFar, Interface.MainWindow.ViewMaxfar);

            // Unit vector from the light position toward the origin.
            Vector3 lightDir = -Vector3.Normalize(LightPosition);

            // Two identity bone matrices, so the skinned shader leaves the icon model in its rest
            // pose.
            Matrix[] Bones = new Matrix[2];
            for (int i = 0; i < Bones.Length; i++)
            {
                Bones[i] = Matrix.Identity;
            }

            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["MakeProjectionType"].SetValue(0);
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["View"].SetValue(view);
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["CameraPosition"].SetValue(cameraPosition);
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["Projection"].SetValue(projection);
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["ViewportRatio"].SetValue(1);
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["ViewMaxFar"].SetValue(Interface.MainWindow.ViewMaxfar);
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["Bones"].SetValue(Bones);
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["World"].SetValue(Matrix.Identity);
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["ModelCenter"].SetValue(Vector3.Zero);
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["ModelRadius"].SetValue(67.5f);
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["LightView"].SetValue(lightView);
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["LightProjection"].SetValue(lightProjection);
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["LightPosition"].SetValue(LightPosition);
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["LightMaxFar"].SetValue(Interface.MainWindow.ViewMaxfar);
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["LightDir"].SetValue(lightDir);

            EffectIconInitFlg = true;
        }

        /// <summary>
        /// Renders the setting stored at path into the EffectIcon render targets, ending in the
        /// target that makeImageSource reads. It replaces EffectAdmin.Settings with that file's
        /// setting as a side effect.
        /// </summary>
        private static void DrawIcon(string path)
        {
            if (!EffectIconInitFlg)
            {
                EffectIconInit();
            }
            EffectIconAdmin.Load(path);

            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["BaseColor"].SetValue(EffectAdmin.baseColor);
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["LightLenColor"].SetValue(EffectAdmin.lightLenColor);
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["CameraLenColor"].SetValue(EffectAdmin.cameraLenColor);
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["RimLightColor"].SetValue(EffectAdmin.RimColor);
            // Adds half a texel to 0.5; with a shadow map size of 1024 this is 0.5 +
            // 0.00048828125.
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["SHADOW_MAP_OFFSET"].SetValue(0.5f + 0.5f / Interface.Properties.Settings.Default.ShadowMapSize);

            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["EnvironmentMapTexture1"].SetValue((Texture)Contents.EnvironmentMapTexture1);
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["EnvironmentMapTexture2"].SetValue((Texture)Contents.EnvironmentMapTexture2);
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["ShadowColor"].SetValue(EffectAdmin.Settings.ShadowColor);
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["SpecularColor"].SetValue(EffectAdmin.Settings.SpecularColor);
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["WireFrameBaseColor"].SetValue(EffectAdmin.Settings.WireFrameBaseColor);
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["WireFrameShadowColor"].SetValue(EffectAdmin.Settings.WireFrameShadowColor);

            // Each setting is used as the Lerp amount between fixed bounds; e.g. RIM_Intensity 0.5
            // gives 0.0001 + 0.5 * 4.9999 = 2.50005.
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["VSM_Intensity"].SetValue(MathHelper.Lerp(0.0001f, 1.2f, EffectAdmin.Settings.VSM_Intensity));
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["RIM_Intensity"].SetValue(MathHelper.Lerp(0.0001f, 5f, EffectAdmin.Settings.RIM_Intensity));
            // Bounds run high to low, so larger settings give smaller values: RIM_Size 0.5 gives 8
            // + 0.5 * (1.5 - 8) = 4.75.
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["RIM_Size"].SetValue(MathHelper.Lerp(8f, 1.5f, EffectAdmin.Settings.RIM_Size));

            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["Specular_Intensity"].SetValue(MathHelper.Lerp(0f, 1.2f, EffectAdmin.Settings.Specular_Intensity));
            // Also reversed: Specular_Size 0 gives 500, 0.5 gives 250, 1 gives 0.
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["Specular_Size"].SetValue(MathHelper.Lerp(500, 0f, EffectAdmin.Settings.Specular_Size));
            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["Specular_Offset"].SetValue(MathHelper.Lerp(-1f, 1f, EffectAdmin.Settings.SpecularOffset));

            Contents.effectIconModel.Meshes[0].Effects[0].Parameters["EnvMap_Intensity"].SetValue(MathHelper.Lerp(0f, 1.2f, EffectAdmin.Settings.SpecularEnvMapIntensity));


            // Sets up the 256 x 256 EffectIcon targets that DrawTexture and the scene passes below
            // draw into.
            RenderTargetAdmin.MakeRenderTarget(ICON_RENDER_SIZE, ICON_RENDER_SIZE, RenderTargetAdmin.RenderTargetType.EffectIcon);
            Interface.MainWindow.GraphicsDevice.SetRenderTarget(null);
            Interface.MainWindow.GraphicsDevice.Clear(new Color(0, 0, 0, 0));
            RenderTargetNode rtns = RenderTargetAdmin.GetRenderTargetNode(RenderTargetAdmin.RenderTargetType.EffectIcon);

            // One full pass builds the mix info, shadow and SSAO targets, then eight more calls
            // run the blur-only passes on them. In easy mode DrawTexture returns at once, so none
            // of this work happens.
            DrawTexture(rtns, false);
            for (int i = 0; i < 8; i++)
            {
                DrawTexture(rtns, true);
            }

            Interface.MainWindow.GraphicsDevice.SetRenderTarget(rtns.Scene);
            // The scene is cleared to fully transparent so the saved icon has a transparent
            // background.
            Interface.MainWindow.GraphicsDevice.Clear(new Color(255, 255, 255, 0));

            // Modes up to 2 draw the simpler technique and skip shadow maps and post-processing.
            if (Interface.Properties.Settings.Default.EffectMode <= 2) //easy mode
            {
                DrawEffectIconModel("Model_Easy");
                Interface.MainWindow.GraphicsDevice.SetRenderTarget(rtns.Last);
                XNAObject.MySpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.Default, XNAObject.RasterCullCounterClockwiseFaceMode);
                // Copies the scene into the final target, shifted half a pixel up and left.
                XNAObject.MySpriteBatch.Draw(rtns.Scene, new Vector2(-0.5f), Color.White);
                XNAObject.MySpriteBatch.End();
                Interface.MainWindow.setDefaultDepthStencilState();
            }
            else
            {
                // The full path binds the shadow and mix info targets built by DrawTexture before
                // drawing the model.
                Contents.effectIconModel.Meshes[0].Effects[0].Parameters["ShadowTextureSingle"].SetValue((Texture)rtns.ShadowMap_single);
                Contents.effectIconModel.Meshes[0].Effects[0].Parameters["ShadowTexturePow"].SetValue((Texture)rtns.ShadowMap_pow);
                Contents.effectIconModel.Meshes[0].Effects[0].Parameters["mixInfoTexture"].SetValue((Texture)rtns.MixInfo);
                DrawEffectIconModel("Model");

                EffectParameterAdmin.SetPostEffectTechniques();
                EffectParameterAdmin.SetpostprocessEffect(rtns);

                Interface.MainWindow.GraphicsDevice.SetRenderTarget(rtns.Last);
                // The copy into the final target goes through the post-process effect set up just
                // above.
                XNAObject.MySpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.Default, XNAObject.RasterCullCounterClockwiseFaceMode, Contents.postprocessEffect);
                XNAObject.MySpriteBatch.Draw(rtns.Scene, Vector2.Zero, Color.White);
                XNAObject.MySpriteBatch.End();
                Interface.MainWindow.setDefaultDepthStencilState();
            }

            // Unbinds the icon target so makeImageSource can read back the final target.
            Interface.MainWindow.GraphicsDevice.SetRenderTarget(null);
        }

        /// <summary>
        /// Runs the off-screen passes for the icon: mix info, shadow map and SSAO. It returns at
        /// once in easy mode. With BlurMode false it resets the node's counters and runs 4 mix, 6
        /// shadow and 16 SSAO passes; with BlurMode true it runs 1 shadow and 16 SSAO passes and
        /// keeps the counters.
        /// </summary>
        private static void DrawTexture(RenderTargetNode renderTargetNode, bool BlurMode)
        {
            if (Interface.Properties.Settings.Default.EffectMode <= 2) { return; }

            RenderTargetAdmin.CheckShadowMapSize();

            int mixLoopMax = 0;
            int shadowLoopMax = 0;
            int ssaoLoopMax = 16;

            if (BlurMode)
            {
                mixLoopMax = 0;
                shadowLoopMax = 1;
            }
            else
            {
                // Resetting only on the full pass lets the later blur-only calls continue the
                // node's pass sequence instead of starting it over.
                renderTargetNode.ResetCount();
                mixLoopMax = 4;
                shadowLoopMax = 6;
            }


            for (int i = 0; i < mixLoopMax; i++)
            {
                // The node steps through its techniques and targets; each pass draws the technique
                // the counter now selects.
                renderTargetNode.NextMixInfoCount();
                Interface.MainWindow.GraphicsDevice.SetRenderTarget(renderTargetNode.GetRenderTarget_MixInfoPosition());
                Interface.MainWindow.GraphicsDevice.Clear(new Color(0, 0, 0, 0));
                Interface.MainWindow.GraphicsDevice.Viewport = renderTargetNode.viewport;

                // The ambient occlusion levels read back SSAO results from earlier passes, so
                // those textures are bound before drawing.
                if (renderTargetNode.MixInfoPositionTechnique == "MixInfo_AOLevel1")
                {
                    Contents.effectIconModel.Meshes[0].Effects[0].Parameters["ssaoTexture1"].SetValue((Texture)renderTargetNode.GetRenderTarget_SSAO1());
                }
                else if (renderTargetNode.MixInfoPositionTechnique == "MixInfo_AOLevel2")
                {
                    Contents.effectIconModel.Meshes[0].Effects[0].Parameters["ssaoTexture1"].SetValue((Texture)renderTargetNode.GetRenderTarget_SSAO1());
                    Contents.effectIconModel.Meshes[0].Effects[0].Parameters["ssaoTexture2"].SetValue((Texture)renderTargetNode.GetRenderTarget_SSAO2());
                }
                DrawEffectIconModel(renderTargetNode.MixInfoPositionTechnique);
            }


            for (int i = 0; i < shadowLoopMax; i++)
            {
                renderTargetNode.NextShadowMapCount();
                Interface.MainWindow.GraphicsDevice.SetRenderTarget(renderTargetNode.GetRenderTarget_ShadowDraw());
                Interface.MainWindow.GraphicsDevice.Clear(new Color(0, 0, 0, 0));
                Interface.MainWindow.GraphicsDevice.Viewport = renderTargetNode.shadowViewport;

                // Gauss passes blur the previous shadow target into the current one with a sprite
                // draw; any other technique redraws the model from the light.
                if (renderTargetNode.shadowTechnique == "GaussX" || renderTargetNode.shadowTechnique == "GaussY")
                {
                    Contents.gaussEffect.CurrentTechnique = Contents.gaussEffect.Techniques[renderTargetNode.shadowTechnique];
                    EffectParameterAdmin.SetGaussEffect(renderTargetNode.GetRenderTarget_ShadowBefore());
                    XNAObject.MySpriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.Opaque, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullCounterClockwise, Contents.gaussEffect);
                    XNAObject.MySpriteBatch.Draw(renderTargetNode.GetRenderTarget_ShadowBefore(), Vector2.Zero, Color.White);
                    XNAObject.MySpriteBatch.End();
                    Interface.MainWindow.setDefaultDepthStencilState();
                }
                else
                {
                    DrawEffectIconModel(renderTargetNode.shadowTechnique);
                }
            }

            // Parameters that stay the same for every SSAO pass are set once here;
            // SetSSAOEffectLoop refreshes the per-pass ones inside the loop.
            EffectParameterAdmin.SetSSAOEffectOnce(renderTargetNode);
            for (int i = 0; i < ssaoLoopMax; i++)
            {
                renderTargetNode.NextSSAOCount();
                Interface.MainWindow.GraphicsDevice.SetRenderTarget(renderTargetNode.GetRenderTarget_SSAODraw());
                Interface.MainWindow.GraphicsDevice.Clear(new Color(0, 0, 0, 0));
                Contents.ssaoEffect.CurrentTechnique = Contents.ssaoEffect.Techniques[renderTargetNode.ssaoTechnique];
                EffectParameterAdmin.SetSSAOEffectLoop(renderTargetNode);
                XNAObject.MySpriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.Opaque, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullCounterClockwise, Contents.ssaoEffect);
                // Each SSAO pass is a full-target sprite draw of the mix info texture through the
                // SSAO effect.
                XNAObject.MySpriteBatch.Draw(renderTargetNode.MixInfo, Vector2.Zero, Color.White);
                XNAObject.MySpriteBatch.End();
                Interface.MainWindow.setDefaultDepthStencilState();
            }
        }

        /// <summary>
        /// Draws the icon model's first mesh with the named technique from its first effect, using
        /// opaque blending.
        /// </summary>
        public static void DrawEffectIconModel(string tec)
        {
            Interface.MainWindow.GraphicsDevice.BlendState = BlendState.Opaque;
            Contents.effectIconModel.Meshes[0].Effects[0].CurrentTechnique = Contents.effectIconModel.Meshes[0].Effects[0].Techniques[tec];
            Contents.effectIconModel.Meshes[0].Draw();
        }
        #endregion

        #region Private

        /// <summary>
        /// Builds the shared icon menu with delete and edit items; both route to ContextMenu_Click,
        /// which tells them apart by Header text.
        /// </summary>
        private static ContextMenu makeContextMenu()
        {
            ContextMenu cm = new ContextMenu();
            cm.Style = (Style)Application.Current.Resources["MyContextMenuStyle"];

            {
                MenuItem item_del = new MenuItem();
                item_del.Header = global::Interface.Properties.Resources.string_del;
                item_del.Style = (Style)Application.Current.Resources["MenuItemStyle1"];
                item_del.Foreground = (SolidColorBrush)Application.Current.Resources["MyFontWhite_Brush"];
                item_del.Click += new RoutedEventHandler(ContextMenu_Click);
                cm.Items.Add(item_del);
            }
            {
                MenuItem item_edit = new MenuItem();
                item_edit.Header = global::Interface.Properties.Resources.string_edit;
                item_edit.Style = (Style)Application.Current.Resources["MenuItemStyle1"];
                item_edit.Foreground = (SolidColorBrush)Application.Current.Resources["MyFontWhite_Brush"];
                item_edit.Click += new RoutedEventHandler(ContextMenu_Click);
                cm.Items.Add(item_edit);
            }
            return cm;
        }

        /// <summary>
        /// Acts on the icon the menu was opened on, choosing the action by comparing the item's
        /// Header with the resource strings.
        /// </summary>
        private static void ContextMenu_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item == null) { return; }

            // PlacementTarget is the icon border that opened the shared menu; its Tag holds the
            // .nef path.
            Border target = (item.Parent as ContextMenu).PlacementTarget as Border;
            if (target == null) { return; }
            string path = (string)target.Tag;

            string text = (string)item.Header;
            if (text.Equals(global::Interface.Properties.Resources.string_edit))
            {
                Interface.EffectWindow.Show(Interface.MainWindow.window, path);
            }
            else if (text.Equals(global::Interface.Properties.Resources.string_del))
            {
                // Deletion proceeds only when the dialog returns 0.
                if (Interface.MyMessageBoxYesNo.Show(Interface.MainWindow.window, global::Interface.Properties.Resources.message_del) == 0)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    target.Background = null;
                    // The cached image is dropped before the files are deleted so the rebuild
                    // below cannot show it again.
                    if (ImageSourceList != null && ImageSourceList.ContainsKey(path))
                    {
                        ImageSourceList[path] = null;
                        ImageSourceList.Remove(path);
                    }

                    string imagePath = System.IO.Path.ChangeExtension(path, ".png");
                    if (File.Exists(imagePath))
                    {
                        File.Delete(imagePath);
                    }

                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }

                    // The panel is rebuilt without the deleted icon and the "_effect" default
                    // setting becomes the active one.
                    EffectIconAdmin.MakeIconList("_effect");

                    Mouse.OverrideCursor = null;
                }
            }
            else if (text.Equals(global::Interface.Properties.Resources.string_default))
            {
                EffectIconAdmin.Save("_effect", EffectAdmin.Settings);
            }
        }
        /// <summary>
        /// Blocks the menu when the element it opens for is not the one last pressed, matching the
        /// press/release rule used for clicks.
        /// </summary>
        private static void ContextMenu_Opening(object sender, ContextMenuEventArgs e)
        {
            if (e.Source != MouseDownSource)
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Element that received the most recent preview mouse press on any tile; release and menu
        /// handlers compare against it.
        /// </summary>
        private static object MouseDownSource;
        #endregion

    }
}
