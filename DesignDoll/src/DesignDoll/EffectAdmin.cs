/*
 * Renders the 3D view of the posed models for each draw type: the main view, the custom camera,
 * and the texture, icon, upload and layer outputs. Draw is the entry point. It fills the
 * per-target effect buffers through DrawTexture, draws background, helpers and opaque models into
 * the node's Scene target with a technique chosen from the effect mode, and composites Scene into
 * Last. It then layers translucent models, the easy shadow and overlays on top. DrawAllModel,
 * DrawModel and MeshDraw all draw through the same static base, hand and foot models, so the
 * technique and vertex data on those models are set just before each pass. Static flags such as
 * Settings, OneDrawFlg and the silhouette flag carry state between frames and callers, and a
 * DeviceLostException during drawing clears MainWindow.ResetDeviceSuccessFlg.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

using Interface;

namespace DesignDoll
{
    using MainGraphicDeviceDrawType = XNAObject.MainGraphicDeviceDrawType;

    /// <summary>
    /// SetEffectのまとめクラス
    /// </summary>
    class EffectAdmin
    {
        //エフェクトの段階(色のクラス)
        /// <summary>使用するエフェクトのレベル</summary>
        public static EffectSetting Settings;
        /// <summary>全体光量を増加させるフラグ</summary>
        public static bool AllBrightFlg;
        //Eff.Cameraか選択されていない場合こちらに入った中身が代入されて描画
        /// <summary>ベースモデルの色</summary>
        public static Vector3 baseColor;
        /// <summary>HumanLight(光の当たる方にあるライト)のベース色</summary>
        public static Vector3 lightLenColor;
        /// <summary>リムライトのベース色</summary>
        public static Vector3 RimColor;
        /// <summary>カメラライトのベース色</summary>
        public static Vector3 cameraLenColor;

        /// <summary>
        /// When set, the next Draw call rebuilds every effect buffer with one Full pass plus eight
        /// Blur passes, whatever the draw type, and clears the flag again, so it affects exactly
        /// one Draw call.
        /// </summary>
        public static bool OneDrawFlg;

        private static System.Random random = new System.Random();

        /// <summary>
        /// Requested rebuild mode for DrawTexture. Normal lets DrawTexture choose from the draw
        /// type and the node's previous state, while Blur and Full force those DrawTextureType
        /// values. Any of them is overridden to Non when the active effect mode is 2 or lower.
        /// </summary>
        private enum DrawTextureMode
        {
            Normal,
            Blur,
            Full
        }

        /// <summary>
        /// 選択オブジェクトの影響度合いを更新するメソッド
        /// </summary>
        public static void Update()
        {
            // AllBrightFlg ends true when no model node is selected and false as soon as the first
            // selected MODEL node is found; with an empty object list it stays true.
            AllBrightFlg = true;
            foreach (UC_ObjectListNode ot in TCObject.ObjListPanel.Children)
            {
                if (ot.type == PropertyWindowType.MODEL && ot.IsSelected)
                {
                    AllBrightFlg = false;
                    break;
                }
            }
        }

        /// <summary>
        /// True only while the custom camera expander is open, and then only for CUSTOMCAMERA or
        /// LAYERTEXTURE, for any draw type in CustomCameraScreenShot mode, or for TEXTURE while a
        /// TwdThumbnail is made. Draw uses it to set up CustomCamera instead of Camera and to add
        /// the eye-level guides, and DrawEasyShadow uses it to pick which camera height to test.
        /// </summary>
        public static bool GetUseCustomCameraFlg(MainGraphicDeviceDrawType drawType)
        {
            return Interface.MainWindow.window.CustomCameraExpander.IsExpanded && (
                  drawType == MainGraphicDeviceDrawType.CUSTOMCAMERA
               || Interface.MainWindow.DrawMode == Interface.MainWindow.DrawModeType.CustomCameraScreenShot
               || drawType == MainGraphicDeviceDrawType.LAYERTEXTURE
               || (drawType == MainGraphicDeviceDrawType.TEXTURE && Interface.MainWindow.DrawMode == Interface.MainWindow.DrawModeType.TwdThumbnail)
                );
        }

        /// <summary>カメラ回転中・移動中シルエット表示する用(こいつが描画取得に走ると処理が逆流するので注意すること)</summary>
        private static bool _SilhouetteFlg = false;
        /// <summary>
        /// The stored flag is masked off for the hand icon, foot icon and upload texture outputs,
        /// so those always render normally even while the main view shows silhouettes.
        /// </summary>
        public static bool GetSilhouetteFlg(MainGraphicDeviceDrawType drawType)
        {
            return _SilhouetteFlg && drawType != MainGraphicDeviceDrawType.HANDICON && drawType != MainGraphicDeviceDrawType.FOOTICON && drawType != MainGraphicDeviceDrawType.UPLOADTEXTURE;
        }

        /// <summary>
        /// Sets the state read by GetSilhouetteFlg; the next Draw then forces mode 5 and the
        /// 'Silhouette' technique for every draw type not masked off there.
        /// </summary>
        public static void SetSilhouetteFlg(bool set)
        {
            if (_SilhouetteFlg != set)
            {
                _SilhouetteFlg = set;
            }
        }

        /// <summary>
        /// Toggles the same state, so two calls leave it as it was.
        /// </summary>
        public static void InvertSilhouetteFlg()
        {
            _SilhouetteFlg = !_SilhouetteFlg;
        }
        
        /// <summary>
        /// モデルをスケッチ風に表示するメソッド
        /// </summary>
        /// <param name="renderType"></param>
        /// <param name="drawType"></param>
        public static void Draw(RenderTargetAdmin.RenderTargetType renderType, MainGraphicDeviceDrawType drawType)
        {
            //モデルが読み込んでいないときはreturn
            if (Settings == null || MainWindow.DrawStopFlg)
            {
                return;
            }

            // When either stored effect mode is above 2 the effect buffers are needed. If
            // CheckNull reports this render type's targets as null, MakeRenderTarget(1, 1,
            // renderType) is called and nothing is drawn this call.
            if ((Interface.Properties.Settings.Default.EffectMode > 2 || Interface.Properties.Settings.Default.EffectMode_Move > 2)
            && RenderTargetAdmin.CheckNull(renderType))
            {
                RenderTargetAdmin.MakeRenderTarget(1, 1, renderType);
                return;
            }

            // MoveFlg selects EffectMode_Move instead of EffectMode for this frame. Only the
            // NORMAL view sets it: when a tool action runs outside property window 6, a camera
            // helper tool is active, the camera is in one of the four MainView modes, or the wheel
            // moved over the main or custom camera view.
            bool MoveFlg = false;
            if (drawType == MainGraphicDeviceDrawType.NORMAL)
            {
                if ((MouseInfo.toolStatus != MouseInfo.ToolStatus.Non && MouseInfo.ToolActionFlg && PropertyWindowAdmin.SelectPropertyWindow != 6) || CameraHelperTool.mode != CameraHelperTool.ToolType.none
                    || Camera.mode == Camera.CameraMode.MainView_CR || Camera.mode == Camera.CameraMode.MainView_R || Camera.mode == Camera.CameraMode.MainView_S || Camera.mode == Camera.CameraMode.MainView_T
                )
                {
                    MoveFlg = true;
                }

                if (MouseInfo.MouseMoveWheel != 0.0f && (MouseInfo.mouseOnViewType == MouseInfo.MouseOnViewType.MainView || MouseInfo.mouseOnViewType == MouseInfo.MouseOnViewType.CustomCameraView))
                {
                    MoveFlg = true;
                }
            }


            //RenderTargetをデバイスに戻す
            MainWindow.GraphicsDevice.SetRenderTarget(null);
            // Clears the back buffer with no render target bound, before any off-screen pass runs.
            MainWindow.GraphicsDevice.Clear(Color.Black);
            //Scene描画
            try
            {
                MainWindow.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                // Counter-clockwise culling is the baseline; MeshDraw switches it for right-side
                // parts and wireframes and sets it back to this value before returning.
                MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullCounterClockwiseFaceMode;

                // The node owns every render target for this renderType (the effect buffers,
                // Scene, Last and EasyShadow) plus the viewports used below.
                RenderTargetNode rtNode = RenderTargetAdmin.GetRenderTargetNode(renderType);
                

                // Sets up view and projection for all later passes, so it must run before
                // DrawTexture and the model draws.
                if(GetUseCustomCameraFlg(drawType))
                {
                    CustomCamera.DrawReady(rtNode.viewport);
                }
                else
                {
                    Camera.DrawReady(drawType, rtNode.viewport);
                }
                
                // Normal frames rebuild buffers as DrawTexture decides, and the TEXTURE,
                // UPLOADTEXTURE, HANDICON, FOOTICON and LAYERTEXTURE outputs then add eight Blur
                // passes. With OneDrawFlg set, the flag is cleared first and a forced Full pass
                // plus eight Blur passes run for any draw type.
                if (OneDrawFlg == false)
                {
                    DrawTexture(rtNode, drawType, MoveFlg, DrawTextureMode.Normal);

                    if (drawType == MainGraphicDeviceDrawType.TEXTURE || drawType == MainGraphicDeviceDrawType.UPLOADTEXTURE || drawType == MainGraphicDeviceDrawType.HANDICON || drawType == MainGraphicDeviceDrawType.FOOTICON || drawType == MainGraphicDeviceDrawType.LAYERTEXTURE)
                    {
                        for (int i = 0; i < 8; i++)
                        {
                            DrawTexture(rtNode, drawType, MoveFlg, DrawTextureMode.Blur);
                        }
                    }
                }
                else
                {
                    OneDrawFlg = false;
                    DrawTexture(rtNode, drawType, MoveFlg, DrawTextureMode.Full);
                    for (int i = 0; i < 8; i++)
                    {
                        DrawTexture(rtNode, drawType, MoveFlg, DrawTextureMode.Blur);
                    }
                }

                // Builds the sketch paint texture once this frame's effect buffers are done and
                // before the Scene pass starts.
                PropertyWindow_Sketch.MakePaintTexture(drawType);


                // Scene collects background, helpers and opaque models. The upload, icon and layer
                // outputs clear it to alpha 0 so uncovered pixels stay transparent, while other
                // draw types paint the background.
                MainWindow.GraphicsDevice.SetRenderTarget(rtNode.Scene);
                if (drawType == MainGraphicDeviceDrawType.UPLOADTEXTURE || drawType == MainGraphicDeviceDrawType.HANDICON || drawType == MainGraphicDeviceDrawType.FOOTICON || drawType == MainGraphicDeviceDrawType.LAYERTEXTURE)
                {
                    MainWindow.GraphicsDevice.Clear(new Color(0, 0, 0, 0));
                }
                else
                {
                    BackGround.Draw();
                }

                // Helpers drawn into Scene blend with NonPremultiplied; DrawModel later sets
                // Opaque for each model.
                MainWindow.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
                // Ground, Polygon and the first Line pass are left out of the upload texture and
                // both icons.
                if (drawType != MainGraphicDeviceDrawType.UPLOADTEXTURE && drawType != MainGraphicDeviceDrawType.HANDICON && drawType != MainGraphicDeviceDrawType.FOOTICON)
                {
                    if (MainWindow.window.DrawGroundCheckBox.IsChecked == true)
                    {
                        Ground.Draw(drawType);
                    }
                    Polygon.Draw();
                    Line.BeforeDraw(drawType);
                }

                // A background texture with TextureSort set is drawn here, before the models, so
                // the models cover it; without TextureSort the same texture is drawn after the
                // models further down. Each is sized from the source rectangle of its own view.
                if (drawType == MainGraphicDeviceDrawType.NORMAL && BackGroundTexture.mainViewTexture != null && BackGroundTexture.mainViewTexture.TextureSort)
                {
                    BackGroundTexture.DrawHelper(BackGroundTexture.mainViewTexture, ResolutionAdmin.MainCameraSourRect.Right, ResolutionAdmin.MainCameraSourRect.Bottom);
                }
                else if (drawType == MainGraphicDeviceDrawType.CUSTOMCAMERA && BackGroundTexture.cameraViewTexture != null && BackGroundTexture.cameraViewTexture.TextureSort)
                {
                    BackGroundTexture.DrawHelper(BackGroundTexture.cameraViewTexture, ResolutionAdmin.CustomCameraSourRect.Right, ResolutionAdmin.CustomCameraSourRect.Bottom);
                }

                // Import and box content is drawn here with false; DrawModel_Alpha calls the same
                // methods with true while it fills Scene for the translucent layer.
                PropertyWindow_Import.Draw(drawType, false);
                PropertyWindow_Box.Draw(renderType, drawType, false);

                // Only modes 3 and 4 set effBufferFlg, which decides below whether Scene is
                // composited into Last through postprocessEffect.
                bool effBufferFlg = false;
                // With the custom camera's shader change on, the custom camera view draws every
                // model with 'LengthRangeShader' and ignores the effect mode and the silhouette
                // flag.
                if (drawType == MainGraphicDeviceDrawType.CUSTOMCAMERA && CustomCamera.ShaderChangeFlg == true)
                {
                    DrawAllModel(drawType, "LengthRangeShader", false, false, false);
                }
                else
                {
                    // Mode comes from EffectMode_Move while moving and from EffectMode otherwise,
                    // and is then adjusted for icons and silhouettes before the switch.
                    int Mode = 0;
                    if (MoveFlg)
                    {
                        Mode = Interface.Properties.Settings.Default.EffectMode_Move;
                    }
                    else {
                        Mode = Interface.Properties.Settings.Default.EffectMode;
                    }
                    // Icon renders drop the wireframe variants: 1 and 2 become 0, and 4 becomes 3.
                    // For example, EffectMode 4 on a hand icon draws 'Model' with the post effect
                    // but no wireframe pass.
                    if (drawType == MainGraphicDeviceDrawType.HANDICON || drawType == MainGraphicDeviceDrawType.FOOTICON)
                    {
                        if(Mode == 1) Mode = 0;
                        if(Mode == 2) Mode = 0;
                        if(Mode == 4) Mode = 3;
                    }

                    // Silhouette overrides every earlier choice with mode 5.
                    if (GetSilhouetteFlg(drawType))
                    {
                        Mode = 5;
                    }

                    // Mode 0 draws 'Model_Easy' alone and mode 1 adds a WireFrame pass. Mode 2
                    // replaces the solid pass with 'WireAlpha' and then adds WireFrame. Modes 3
                    // and 4 wrap a 'Model' pass in the base-effect and post-effect setup, with 4
                    // adding WireFrame, and mode 5 draws 'Silhouette'. Any value outside 0 to 5
                    // takes the default branch and behaves like 0.
                    switch (Mode)
                    {
                        default:
                        case 0:
                            DrawAllModel(drawType, "Model_Easy", false, false, false);
                            break;
                        case 1:
                            DrawAllModel(drawType, "Model_Easy", false, true, false);
                            break;
                        case 2:
                            DrawAllModel(drawType, "Model_Easy", true, true, false);
                            break;
                        case 3:
                            EffectParameterAdmin.SetbaseModelEffect(rtNode);//反射の有無
                            DrawAllModel(drawType, "Model", false, false, false);
                            EffectParameterAdmin.SetPostEffectTechniques(); //輪郭線・モザイクぼかし
                            effBufferFlg = true;
                            break;
                        case 4:
                            EffectParameterAdmin.SetbaseModelEffect(rtNode);//反射の有無
                            DrawAllModel(drawType, "Model", false, true, false);
                            EffectParameterAdmin.SetPostEffectTechniques(); //輪郭線・モザイクぼかし
                            effBufferFlg = true;
                            break;
                        case 5:
                            DrawAllModel(drawType, "Silhouette", false, false, false);
                            break;
                    }
                }


                // Property-window content is drawn after the models and before the late background
                // texture.
                PropertyWindowAdmin.BeforeDraw(drawType);

                if (drawType == MainGraphicDeviceDrawType.NORMAL && BackGroundTexture.mainViewTexture != null && !BackGroundTexture.mainViewTexture.TextureSort)
                {
                    BackGroundTexture.DrawHelper(BackGroundTexture.mainViewTexture, ResolutionAdmin.MainCameraSourRect.Right, ResolutionAdmin.MainCameraSourRect.Bottom);
                }
                else if (drawType == MainGraphicDeviceDrawType.CUSTOMCAMERA && BackGroundTexture.cameraViewTexture != null && !BackGroundTexture.cameraViewTexture.TextureSort)
                {
                    BackGroundTexture.DrawHelper(BackGroundTexture.cameraViewTexture, ResolutionAdmin.CustomCameraSourRect.Right, ResolutionAdmin.CustomCameraSourRect.Bottom);
                }

                // Sets the postprocessEffect parameters from this node before Scene is sampled
                // through that effect on Last.
                EffectParameterAdmin.SetpostprocessEffect(rtNode);

                // Last holds the final image for this render type; the upload, icon and layer
                // outputs clear it to alpha 0, other draw types to white.
                MainWindow.GraphicsDevice.SetRenderTarget(rtNode.Last);
                if (drawType == MainGraphicDeviceDrawType.UPLOADTEXTURE || drawType == MainGraphicDeviceDrawType.HANDICON || drawType == MainGraphicDeviceDrawType.FOOTICON || drawType == MainGraphicDeviceDrawType.LAYERTEXTURE)
                {
                    MainWindow.GraphicsDevice.Clear(new Color(0, 0, 0, 0));
                }
                else
                {
                    MainWindow.GraphicsDevice.Clear(Color.White);
                }
                // Modes 3 and 4 composite Scene through postprocessEffect at the origin; other
                // modes copy Scene without an effect, shifted by half a pixel on each axis. Both
                // paths blend through swithAlphaBlend.
                if (effBufferFlg)
                {
                    XNAObject.MySpriteBatch.Begin(SpriteSortMode.Deferred, swithAlphaBlend(drawType), SamplerState.LinearClamp, DepthStencilState.Default, XNAObject.RasterCullCounterClockwiseFaceMode, Contents.postprocessEffect);
                    XNAObject.MySpriteBatch.Draw(rtNode.Scene, Vector2.Zero, Color.White);
                }
                else
                {
                    XNAObject.MySpriteBatch.Begin(SpriteSortMode.Deferred, swithAlphaBlend(drawType), SamplerState.LinearClamp, DepthStencilState.Default, XNAObject.RasterCullCounterClockwiseFaceMode, null);
                    XNAObject.MySpriteBatch.Draw(rtNode.Scene, new Vector2(-0.5f, -0.5f), Color.White);
                }
                XNAObject.MySpriteBatch.End();
                // SpriteBatch leaves its own device states set after End, so the default
                // depth-stencil state is restored after each batch.
                MainWindow.setDefaultDepthStencilState();


                // Sketch, translucent models and the easy shadow are layered onto Last in this
                // order; the last two use Scene as scratch space and bind Last again before
                // returning.
                PropertyWindow_Sketch.Draw(drawType, false, rtNode);
                DrawModel_Alpha(rtNode, renderType, drawType);
                DrawEasyShadow(rtNode, renderType, drawType);

                //ツールの描画状況を書き込む必要がないパスはここまでで終了
                if (drawType == MainGraphicDeviceDrawType.NORMAL)
                {
                    // Clearing only depth lets the tool overlays draw over the models whatever
                    // their depth; the colour argument is ignored for a depth-only clear.
                    MainWindow.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.CornflowerBlue, 1.0f, 0);
                    MainWindow.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                    PropertyWindowAdmin.AfterDraw();

                    if (GetSilhouetteFlg(drawType))
                    {
                        // The label is drawn twice, dark at (11, 11) and then light at (10, 10),
                        // which gives it a one-pixel drop shadow.
                        XNAObject.MySpriteBatch.Begin();
                        XNAObject.MySpriteBatch.DrawString(Contents.infoFont, "Silhouette Mode", new Vector2(11, 11), new Color(20, 20, 20), 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
                        XNAObject.MySpriteBatch.DrawString(Contents.infoFont, "Silhouette Mode", new Vector2(10, 10), new Color(240, 240, 240), 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
                        XNAObject.MySpriteBatch.End();
                        MainWindow.setDefaultDepthStencilState();
                    }

                    // Depth is cleared again so that Line.AterDraw is not depth-tested against the
                    // overlays drawn just before.
                    MainWindow.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.CornflowerBlue, 1.0f, 0);
                    Line.AterDraw(drawType);
                }
                else if(GetUseCustomCameraFlg(drawType))
                {
                    // The custom camera view gets the eye-level and camera-height guides over a
                    // fresh depth buffer; NORMAL takes the branch above and never gets them.
                    MainWindow.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.CornflowerBlue, 1.0f, 0);
                    EyeLevel.DrawEyeLevel();
                    EyeLevel.DrawCameraHeight();
                }

                // Draws only when the screenshot tool for this same view is selected; see
                // DrawScreenShotEffect.
                DrawScreenShotEffect(drawType);

                Interface.GridTool.Draw(rtNode, drawType);

                // A render target cannot be sampled while it is bound, so Last is unbound before
                // anything reads it.
                MainWindow.GraphicsDevice.SetRenderTarget(null);
            }
            catch (DeviceLostException)
            {
                // A lost device aborts the rest of the frame and records in
                // MainWindow.ResetDeviceSuccessFlg that the reset has not succeeded.
                MainWindow.ResetDeviceSuccessFlg = false;
            }
        }

        /// <summary>
        /// LAYERTEXTURE output is combined with BlendState.AlphaBlend, which expects premultiplied
        /// colour; every other draw type uses NonPremultiplied.
        /// </summary>
        public static BlendState swithAlphaBlend(MainGraphicDeviceDrawType drawType)
        {
            switch (drawType)
            {
                case MainGraphicDeviceDrawType.LAYERTEXTURE:
                    return BlendState.AlphaBlend;
                default:
                    return BlendState.NonPremultiplied;
            }
        }


        /// <summary>
        /// ピクセル等倍操作時の画面描画メソッド
        /// </summary>
        /// <param name="renderTarget">画像上のRenderTarget</param>
        /// <param name="SourRect">表示する画像の範囲</param>
        /// <param name="DistRect">表示する画像の画面上の範囲</param>
        public static void DrawPresent(RenderTarget2D renderTarget, Rectangle SourRect, Rectangle DistRect)
        {
            try
            {
                // A source rectangle whose width or height is 1 or less returns before any drawing
                // and leaves the back buffer as it is.
                if (SourRect.Width <= 1 || SourRect.Height <= 1)
                {
                    return;
                }

                MainWindow.GraphicsDevice.SetRenderTarget(null);
                MainWindow.GraphicsDevice.Clear(Color.Black);

                // The whole render target is drawn at the origin of the back buffer, and Present
                // then shows only SourRect of it in DistRect of the window.
                XNAObject.MySpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                XNAObject.MySpriteBatch.Draw(renderTarget, Vector2.Zero, Color.White);
                XNAObject.MySpriteBatch.End();
                MainWindow.setDefaultDepthStencilState();

                MainWindow.GraphicsDevice.Present(SourRect, DistRect, MainWindow.window.windowHandle);
            }
            catch (DeviceLostException)
            {
                MainWindow.ResetDeviceSuccessFlg = false;
            }
        }

        /// <summary>
        /// エフェクトを使ったテクスチャ描画前の前準備
        /// </summary>
        /// <param name="renderTargetNode"></param>
        /// <param name="drawType"></param>
        /// <param name="MoveFlg"></param>
        /// <param name="mode"></param>
        private static void DrawTexture(RenderTargetNode renderTargetNode, MainGraphicDeviceDrawType drawType, bool MoveFlg, DrawTextureMode mode)
        {
            //EffectModeを見て強制的に落とすかどうか判断
            if ((!MoveFlg && Interface.Properties.Settings.Default.EffectMode <= 2) || (MoveFlg && Interface.Properties.Settings.Default.EffectMode_Move <= 2))
            {
                // An effect mode of 2 or lower for the current move state needs no effect buffers,
                // so the type becomes Non and the switch below returns before any pass.
                renderTargetNode.BeforeDrawTextureType = RenderTargetNode.DrawTextureType.Non;
            }
            else if (mode == DrawTextureMode.Blur)
            {
                renderTargetNode.BeforeDrawTextureType = RenderTargetNode.DrawTextureType.Blur;
            }
            else if (mode == DrawTextureMode.Full)
            {
                renderTargetNode.BeforeDrawTextureType = RenderTargetNode.DrawTextureType.Full;
            }
            else
            {
                // In Normal mode the NORMAL view does a Full rebuild on the first frame after a
                // Non state and Once after that, because BeforeDrawTextureType is kept on the node
                // between calls. The texture, upload, icon and layer outputs always rebuild fully,
                // and other draw types use Once.
                switch (drawType)
                {
                    case MainGraphicDeviceDrawType.NORMAL:
                        if (renderTargetNode.BeforeDrawTextureType == RenderTargetNode.DrawTextureType.Non)
                        {
                            renderTargetNode.BeforeDrawTextureType = RenderTargetNode.DrawTextureType.Full;
                        }
                        else
                        {
                            renderTargetNode.BeforeDrawTextureType = RenderTargetNode.DrawTextureType.Once;
                        }
                        break;
                    case MainGraphicDeviceDrawType.TEXTURE:
                    case MainGraphicDeviceDrawType.UPLOADTEXTURE:
                    case MainGraphicDeviceDrawType.HANDICON:
                    case MainGraphicDeviceDrawType.FOOTICON:
                    case MainGraphicDeviceDrawType.LAYERTEXTURE:
                        renderTargetNode.BeforeDrawTextureType = RenderTargetNode.DrawTextureType.Full;
                        break;
                    default:
                        renderTargetNode.BeforeDrawTextureType = RenderTargetNode.DrawTextureType.Once;
                        break;
                }
            }

            int drawCount_Pos = 0;
            int drawCount_Shadow = 0;
            int drawCount_SSAO = 0;
            int drawCountMax = 16;
            // drawCountMax caps the SSAO passes: EffectAOTextureLevel 1 gives 4, 2 gives 8, and 3
            // or any other value gives 16.
            switch (Interface.Properties.Settings.Default.EffectAOTextureLevel)
            {
                case 1:
                    drawCountMax = 4;
                    break;
                case 2:
                    drawCountMax = 8;
                    break;
                case 3:
                default:
                    drawCountMax = 16;
                    break;
            }
            switch (renderTargetNode.BeforeDrawTextureType)
            {
                //可能なら前回描画から持ってきてそのまま再利用
                case RenderTargetNode.DrawTextureType.Full:
                    // Full resets the node's pass counters and runs every step: 4 position passes,
                    // 6 shadow passes and drawCountMax SSAO passes.
                    renderTargetNode.ResetCount();
                    drawCount_Pos = 4;
                    drawCount_Shadow = 6;
                    drawCount_SSAO = drawCountMax;
                    break;
                //テクスチャ画面の初回のみ
                case RenderTargetNode.DrawTextureType.Once:
                    // Once on the NORMAL view runs the user's per-frame counts, each clamped
                    // between 1 and the Full count. For example, EffectVSMUpdateCount 0 gives 1
                    // shadow pass and 10 gives 6. Other draw types run one pass of each.
                    if (drawType == MainGraphicDeviceDrawType.NORMAL)
                    {
                        drawCount_Pos = Math.Min(4, Math.Max(1, Interface.Properties.Settings.Default.EffectPositionUpdateCount));
                        drawCount_Shadow = Math.Min(6, Math.Max(1, Interface.Properties.Settings.Default.EffectVSMUpdateCount));
                        drawCount_SSAO = Math.Min(drawCountMax, Math.Max(1, Interface.Properties.Settings.Default.EffectAOUpdateCount));
                    }
                    else
                    {
                        drawCount_Pos = 1;
                        drawCount_Shadow = 1;
                        drawCount_SSAO = 1;
                    }

                    break;
                //Blur限定
                case RenderTargetNode.DrawTextureType.Blur:
                    // Blur skips the position pass and runs one shadow pass and a full set of SSAO
                    // passes.
                    drawCount_Pos = 0;
                    drawCount_Shadow = 1;
                    drawCount_SSAO = drawCountMax;
                    break;
                default:
                    // Non, or any type not listed, draws nothing.
                    return;
            }

            // Buffer passes write raw values, so blending is off for all of them.
            MainWindow.GraphicsDevice.BlendState = BlendState.Opaque;
            for (int times = 0; times < drawCount_Pos; times++)
            {
                // Each iteration advances the node's counter first, and the node then picks the
                // target and MixInfoPositionTechnique for that step.
                renderTargetNode.NextMixInfoCount();
                MainWindow.GraphicsDevice.SetRenderTarget(renderTargetNode.GetRenderTarget_MixInfoPosition());
                MainWindow.GraphicsDevice.Clear(new Color(0, 0, 0, 0));
                MainWindow.GraphicsDevice.Viewport = renderTargetNode.viewport;
                // Only the two AO level techniques need the extra position-effect parameters.
                // Ground and models are drawn with skipSimpleModel set, so simple mode leaves the
                // simple body out of this buffer.
                if (renderTargetNode.MixInfoPositionTechnique == "MixInfo_AOLevel1" || renderTargetNode.MixInfoPositionTechnique == "MixInfo_AOLevel2")
                {
                    EffectParameterAdmin.SetMixInfoPositionEffect(renderTargetNode);
                }
                Ground.DrawForSSAO(drawType, renderTargetNode.MixInfoPositionTechnique);
                DrawAllModel(drawType, renderTargetNode.MixInfoPositionTechnique, false, false, true);
            }

            for (int times = 0; times < drawCount_Shadow; times++)
            {
                // Shadow steps follow the node's shadowTechnique. A 'GaussX' or 'GaussY' step
                // blurs the previous shadow target into the current one with gaussEffect, reading
                // ShadowBefore while ShadowDraw is bound; any other technique renders the models
                // into the current target.
                renderTargetNode.NextShadowMapCount();
                MainWindow.GraphicsDevice.SetRenderTarget(renderTargetNode.GetRenderTarget_ShadowDraw());
                MainWindow.GraphicsDevice.Clear(new Color(0, 0, 0, 0));
                MainWindow.GraphicsDevice.Viewport = renderTargetNode.shadowViewport;
                if (renderTargetNode.shadowTechnique == "GaussX" || renderTargetNode.shadowTechnique == "GaussY")
                {
                    Contents.gaussEffect.CurrentTechnique = Contents.gaussEffect.Techniques[renderTargetNode.shadowTechnique];
                    EffectParameterAdmin.SetGaussEffect(renderTargetNode.GetRenderTarget_ShadowBefore());

                    XNAObject.MySpriteBatch.Begin(SpriteSortMode.Texture, BlendState.Opaque, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullCounterClockwise, Contents.gaussEffect);
                    XNAObject.MySpriteBatch.Draw(renderTargetNode.GetRenderTarget_ShadowBefore(), Vector2.Zero, Color.White);
                    XNAObject.MySpriteBatch.End();
                    MainWindow.setDefaultDepthStencilState();
                }
                else
                {
                    DrawAllModel(drawType, renderTargetNode.shadowTechnique, false, false, true);
                }
            }

            // SSAO parameters that stay fixed across steps are set once here; SetSSAOEffectLoop
            // sets the per-step ones after the node chooses ssaoTechnique.
            EffectParameterAdmin.SetSSAOEffectOnce(renderTargetNode);
            for (int times = 0; times < drawCount_SSAO; times++)
            {
                renderTargetNode.NextSSAOCount();

                MainWindow.GraphicsDevice.SetRenderTarget(renderTargetNode.GetRenderTarget_SSAODraw());
                MainWindow.GraphicsDevice.Clear(new Color(0, 0, 0, 0));

                Contents.ssaoEffect.CurrentTechnique = Contents.ssaoEffect.Techniques[renderTargetNode.ssaoTechnique];
                EffectParameterAdmin.SetSSAOEffectLoop(renderTargetNode);

                XNAObject.MySpriteBatch.Begin(SpriteSortMode.Texture, BlendState.Opaque, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullCounterClockwise, Contents.ssaoEffect);
                // Each SSAO step samples the MixInfo buffer through ssaoEffect into the target the
                // node returns for that step.
                XNAObject.MySpriteBatch.Draw(renderTargetNode.MixInfo, Vector2.Zero, Color.White);
                XNAObject.MySpriteBatch.End();
                MainWindow.setDefaultDepthStencilState();
            }
        }

        public static void DrawScreenShotEffect(MainGraphicDeviceDrawType drawType)
        {
            int width = 0;
            int height = 0;
            // Draws only while the screenshot tool for this same view is selected; width and
            // height are the right and bottom edges of that view's source rectangle.
            if (PropertyWindowAdmin.SelectedToolType == TOOLTYPE.SCREENSHOT_MAINVIEW && drawType == MainGraphicDeviceDrawType.NORMAL)
            {
                width = ResolutionAdmin.MainCameraSourRect.Right;
                height = ResolutionAdmin.MainCameraSourRect.Bottom;
            }
            else if (PropertyWindowAdmin.SelectedToolType == TOOLTYPE.SCREENSHOT_CUSTOMCAMERAVIEW && drawType == MainGraphicDeviceDrawType.CUSTOMCAMERA)
            {
                width = ResolutionAdmin.CustomCameraSourRect.Right;
                height = ResolutionAdmin.CustomCameraSourRect.Bottom;
            }
            else
            {
                return;
            }


            // The rectangle runs from the start corner stored in ScreenShotRect to the mouse,
            // sorted so either drag direction works and clamped to the view. For example, start
            // (300, 200), mouse (100, 50) and width 800 give x 100, w 200, y 50, h 150, and a
            // mouse at x -20 clamps x to 0.
            Vector2 BeforeVec = new Vector2(MainWindow.ScreenShotRect.X, MainWindow.ScreenShotRect.Y);
            Vector2 NowVec = new Vector2(MouseInfo.BeforeState.X, MouseInfo.BeforeState.Y);
            float x = Math.Max(0, Math.Min(BeforeVec.X, NowVec.X));
            float w = Math.Min(width, Math.Max(BeforeVec.X, NowVec.X)) - x;
            float y = Math.Max(0, Math.Min(BeforeVec.Y, NowVec.Y));
            float h = Math.Min(height, Math.Max(BeforeVec.Y, NowVec.Y)) - y;

            XNAObject.MySpriteBatch.Begin();
            // The one-pixel white texture is stretched into four one-pixel edges at alpha 60 and a
            // fill at alpha 15, all tinted black.
            Color Alpha = new Color(0, 0, 0, 60);
            XNAObject.MySpriteBatch.Draw(Contents.white1x1, new Vector2(x, y), null, Alpha, 0, Vector2.Zero, new Vector2(w, 1), SpriteEffects.None, 0);
            XNAObject.MySpriteBatch.Draw(Contents.white1x1, new Vector2(x, y), null, Alpha, 0, Vector2.Zero, new Vector2(1, h), SpriteEffects.None, 0);
            XNAObject.MySpriteBatch.Draw(Contents.white1x1, new Vector2(x, y + h), null, Alpha, 0, Vector2.Zero, new Vector2(w, 1), SpriteEffects.None, 0);
            XNAObject.MySpriteBatch.Draw(Contents.white1x1, new Vector2(x + w, y), null, Alpha, 0, Vector2.Zero, new Vector2(1, h), SpriteEffects.None, 0);
            XNAObject.MySpriteBatch.Draw(Contents.white1x1, new Vector2(x, y), null, new Color(0, 0, 0, 15), 0, Vector2.Zero, new Vector2(w, h), SpriteEffects.None, 0);
            XNAObject.MySpriteBatch.End();
            MainWindow.setDefaultDepthStencilState();
        }

        /// <summary>
        /// 描画時のエフェクトのセット
        /// </summary>
        /// <param name="drawType"></param>
        /// <param name="tec"></param>
        /// <param name="WireFrameAlphaFlg"></param>
        /// <param name="WireFrameFlg"></param>
        /// <param name="skipSimpleModel"></param>
        public static void DrawAllModel(MainGraphicDeviceDrawType drawType, string tec, bool WireFrameAlphaFlg, bool WireFrameFlg, bool skipSimpleModel)
        {
            // WireFrameAlphaFlg replaces the solid tec pass with the 'WireAlpha' pass from
            // DrawModel_BeforeWireFrame.
            if (WireFrameAlphaFlg)
            {
                DrawModel_BeforeWireFrame(drawType, skipSimpleModel);
            }
            else
            {
                #region 不透明部分
                // Only visible, non-translucent MODEL nodes are drawn; translucent ones are left
                // to DrawModel_Alpha. The upload texture, both icons, and a thumbnail limited by
                // Twd.DrawThumnailSelectObjectFlg keep selected nodes only.
                foreach (UC_ObjectListNode ot in TCObject.ObjListPanel.Children)
                {
                    if (ot.type == PropertyWindowType.MODEL && ot.ObjectDrawFlg && !ot.AlphaDrawFlg)
                    {
                        if (drawType != MainGraphicDeviceDrawType.UPLOADTEXTURE || ot.IsSelected)
                        {
                            if (drawType != MainGraphicDeviceDrawType.HANDICON || ot.IsSelected)
                            {
                                if (drawType != MainGraphicDeviceDrawType.FOOTICON || ot.IsSelected)
                                {
                                    if (!Twd.DrawThumnailSelectObjectFlg || ot.IsSelected)
                                    {
                                        DrawModel(ot, tec, drawType, false, skipSimpleModel);
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
            }

            // The wireframe pass uses the same node filter and draws with the 'WireFrame'
            // technique over whatever the first pass left.
            if (WireFrameFlg)
            {
                #region ワイヤーフレーム部
                foreach (UC_ObjectListNode ot in TCObject.ObjListPanel.Children)
                {
                    if (ot.type == PropertyWindowType.MODEL && ot.ObjectDrawFlg && !ot.AlphaDrawFlg)
                    {
                        if (drawType != MainGraphicDeviceDrawType.UPLOADTEXTURE || ot.IsSelected)
                        {
                            if (drawType != MainGraphicDeviceDrawType.HANDICON || ot.IsSelected)
                            {
                                if (drawType != MainGraphicDeviceDrawType.FOOTICON || ot.IsSelected)
                                {
                                    if (!Twd.DrawThumnailSelectObjectFlg || ot.IsSelected)
                                    {
                                        DrawModel(ot, tec, drawType, true, skipSimpleModel);
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Points the shared base, hand and foot models at one technique, then loads this node's
        /// parameters and draws it. The technique is set on every call because all nodes draw
        /// through the same three model objects. With WireFrameFlg, 'WireFrame' is used instead of
        /// effectTechniqueName.
        /// </summary>
        private static void DrawModel(UC_ObjectListNode o, string effectTechniqueName, MainGraphicDeviceDrawType drawType, bool WireFrameFlg, bool skipSimpleModel)
        {
            // MeshDraw writes new vertex data into the base model's vertex buffer, and XNA does
            // not allow SetData on a buffer still bound to the device, so it is unbound first.
            MainWindow.GraphicsDevice.SetVertexBuffer(null);

            // Opaque is set for each model so that no blend state left by earlier helpers applies
            // to it.
            MainWindow.GraphicsDevice.BlendState = BlendState.Opaque;
            if (WireFrameFlg)
            {
                Contents.baseModel.Meshes[0].Effects[0].CurrentTechnique = Contents.baseModel.Meshes[0].Effects[0].Techniques["WireFrame"];
                Contents.handModel.Meshes[0].Effects[0].CurrentTechnique = Contents.handModel.Meshes[0].Effects[0].Techniques["WireFrame"];
                Contents.footModel.Meshes[0].Effects[0].CurrentTechnique = Contents.footModel.Meshes[0].Effects[0].Techniques["WireFrame"];
            }
            else
            {
                Contents.baseModel.Meshes[0].Effects[0].CurrentTechnique = Contents.baseModel.Meshes[0].Effects[0].Techniques[effectTechniqueName];
                Contents.handModel.Meshes[0].Effects[0].CurrentTechnique = Contents.handModel.Meshes[0].Effects[0].Techniques[effectTechniqueName];
                Contents.footModel.Meshes[0].Effects[0].CurrentTechnique = Contents.footModel.Meshes[0].Effects[0].Techniques[effectTechniqueName];
            }

            EffectParameterAdmin.SetModelData(o);
            MeshDraw(o, drawType, WireFrameFlg, false, false, skipSimpleModel);
        }

        /// <summary>
        /// Sets 'WireAlpha' on the shared models once with alpha blending, then draws each node
        /// that passes the same filter as DrawAllModel through MeshDraw with wireframe off.
        /// </summary>
        private static void DrawModel_BeforeWireFrame(MainGraphicDeviceDrawType drawType, bool skipSimpleModel)
        {
            MainWindow.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            Contents.baseModel.Meshes[0].Effects[0].CurrentTechnique = Contents.baseModel.Meshes[0].Effects[0].Techniques["WireAlpha"];
            Contents.handModel.Meshes[0].Effects[0].CurrentTechnique = Contents.handModel.Meshes[0].Effects[0].Techniques["WireAlpha"];
            Contents.footModel.Meshes[0].Effects[0].CurrentTechnique = Contents.footModel.Meshes[0].Effects[0].Techniques["WireAlpha"];
            foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
            {
                if (o.type == PropertyWindowType.MODEL && o.ObjectDrawFlg && !o.AlphaDrawFlg)
                {
                    //テクスチャと対象ポーズ描画の時は選択したオブジェクト以外表示しない
                    if (drawType != MainGraphicDeviceDrawType.UPLOADTEXTURE || o.IsSelected)
                    {
                        if (drawType != MainGraphicDeviceDrawType.HANDICON || o.IsSelected)
                        {
                            if (drawType != MainGraphicDeviceDrawType.FOOTICON || o.IsSelected)
                            {
                                if (!Twd.DrawThumnailSelectObjectFlg || o.IsSelected)
                                {
                                    MainWindow.GraphicsDevice.SetVertexBuffer(null);
                                    EffectParameterAdmin.SetModelData(o);
                                    MeshDraw(o, drawType, false, false, false, skipSimpleModel);
                                }
                            }
                        }
                    }
                }
            }
        }

        //据えは射影ってこと
        private static Matrix GetProjectionMatrix(Vector3 n)
        {
            Matrix m = Matrix.Identity;
            m.M11 = 1 - (n.X * n.X);
            m.M12 = -(n.X * n.Y);
            m.M13 = -(n.X * n.Z);

            m.M21 = -(n.X * n.Y);
            m.M22 = 1 - (n.Y * n.Y);
            m.M23 = -(n.Y * n.Z);

            m.M31 = -(n.X * n.Z);
            m.M32 = -(n.Y * n.Z);
            m.M33 = 1 - (n.Z * n.Z);
            return m;
        }

        /// <summary>
        /// Draws one node's body, hands and feet with whatever technique and parameters are already
        /// set on the shared models. Icon draw types skip the body, hand icons skip the feet, and
        /// foot icons skip the hands. miniWorldFlg reaches SimpleModel and the hand and foot
        /// setters, shadowFlg reaches only SimpleModel.
        /// </summary>
        public static void MeshDraw(UC_ObjectListNode o, MainGraphicDeviceDrawType drawType, bool WireFrameFlg, bool miniWorldFlg, bool shadowFlg, bool skipSimpleModel)
        {
            if (drawType != MainGraphicDeviceDrawType.HANDICON && drawType != MainGraphicDeviceDrawType.FOOTICON)
            {
                // In simple mode the body is drawn by SimpleModel unless skipSimpleModel is set,
                // as it is in the effect-buffer passes. Otherwise the node's current vertices and
                // indices are copied into the shared base mesh, which is then drawn.
                if (Interface.MainWindow.window.SimpleModeCheckBox.IsChecked == true)
                {
                    if (skipSimpleModel == false)
                    {
                        MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullCounterClockwiseFaceMode;
                        SimpleModel.Draw(o, drawType, miniWorldFlg, shadowFlg);
                    }
                }
                else
                {
                    if (WireFrameFlg)
                    {
                        // Without WireFrameFlg the body keeps the rasterizer state already on the
                        // device.
                        MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullCounterClockwiseFaceMode_WireFrame;
                    }

                    Contents.baseModel.Meshes[0].MeshParts[0].VertexBuffer.SetData(o.GetVertexData_read());
                    Contents.baseModel.Meshes[0].MeshParts[0].IndexBuffer.SetData(o.DrawIndices);
                    Contents.baseModel.Meshes[0].Draw();
                }
            }

            // Hands are drawn only when TagCount[08] is positive; VisiblePartsFlg[07] controls the
            // left hand and VisiblePartsFlg[08] the right.
            if (o.TagCount[08] > 0 && drawType != MainGraphicDeviceDrawType.FOOTICON)
            {
                #region 手の描画
                if (o.VisiblePartsFlg[07])
                {
                    // A hand icon draws one side only. A checked right-hand toggle draws only the
                    // right hand, an unchecked one only the left, and a null IsChecked neither.
                    if (!(drawType == MainGraphicDeviceDrawType.HANDICON && MainWindow.window.ToolRightHandToggleButton.IsChecked != false))
                    {
                        //エフェクトのデータを設定して
                        EffectParameterAdmin.SetHandData(o.leftHandMat, o.leftHandWorld, miniWorldFlg);
                        if (WireFrameFlg)
                        {
                            MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullCounterClockwiseFaceMode_WireFrame;
                        }
                        else
                        {
                            MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullCounterClockwiseFaceMode;
                        }
                        Contents.handModel.Meshes[0].Draw();
                    }
                }
                if (o.VisiblePartsFlg[08])
                {
                    if (!(drawType == MainGraphicDeviceDrawType.HANDICON && MainWindow.window.ToolRightHandToggleButton.IsChecked != true))
                    {
                        EffectParameterAdmin.SetHandData(o.rightHandMat, o.rightHandWorld, miniWorldFlg);
                        if (WireFrameFlg)
                        {
                            // Right-side parts cull clockwise faces where the left side culls
                            // counter-clockwise, in both solid and wireframe states.
                            MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullClockwiseFaceMode_WireFrame;
                        }
                        else
                        {
                            MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullClockwiseFaceMode;
                        }
                        Contents.handModel.Meshes[0].Draw();
                    }
                }
                #endregion
            }

            // Feet follow the same rules with TagCount[14], VisiblePartsFlg[13] for the left and
            // [14] for the right, and the right-foot toggle choosing the side in a foot icon.
            if (o.TagCount[14] > 0 && drawType != MainGraphicDeviceDrawType.HANDICON)
            {
                #region 足部分
                if (o.VisiblePartsFlg[13])
                {
                    if (!(drawType == MainGraphicDeviceDrawType.FOOTICON && MainWindow.window.ToolRightFootToggleButton.IsChecked != false))
                    {
                        EffectParameterAdmin.SetFootData(o.leftFootMat, o.leftFootWorld, miniWorldFlg);
                        if (WireFrameFlg)
                        {
                            MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullCounterClockwiseFaceMode_WireFrame;
                        }
                        else
                        {
                            MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullCounterClockwiseFaceMode;
                        }
                        Contents.footModel.Meshes[0].Draw();
                    }
                }

                if (o.VisiblePartsFlg[14])
                {
                    if (!(drawType == MainGraphicDeviceDrawType.FOOTICON && MainWindow.window.ToolRightFootToggleButton.IsChecked != true))
                    {
                        EffectParameterAdmin.SetFootData(o.rightFootMat, o.rightFootWorld, miniWorldFlg);
                        if (WireFrameFlg)
                        {
                            MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullClockwiseFaceMode_WireFrame;
                        }
                        else
                        {
                            MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullClockwiseFaceMode;
                        }
                        Contents.footModel.Meshes[0].Draw();
                    }
                }
                #endregion
            }
            // Resets to the baseline so the next draw does not inherit a clockwise or wireframe
            // state from the right-side parts.
            MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullCounterClockwiseFaceMode;
        }

        /// <summary>
        /// Draws translucent (AlphaDrawFlg) model nodes and the translucent import, box and sketch
        /// content into Scene, then blends Scene onto Last at the AlphaDrawModelOpacity setting.
        /// Returns at once when TCObject.AlphaCount is 0.
        /// </summary>
        private static void DrawModel_Alpha(RenderTargetNode renderTargetNode, RenderTargetAdmin.RenderTargetType renderType, MainGraphicDeviceDrawType drawType)
        {
            if (TCObject.AlphaCount == 0)
            {
                return;
            }

            MainWindow.GraphicsDevice.SetRenderTarget(renderTargetNode.Scene);
            // Only colour is cleared, to transparent; depth is not cleared here.
            MainWindow.GraphicsDevice.Clear(ClearOptions.Target, new Color(0, 0, 0, 0), 1.0f, 0);

            MainWindow.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
            {
                if (o.type == PropertyWindowType.MODEL && o.ObjectDrawFlg && o.AlphaDrawFlg)
                {
                    //テクスチャと対象ポーズ描画の時は選択したオブジェクト以外表示しない
                    if (drawType != MainGraphicDeviceDrawType.UPLOADTEXTURE || o.IsSelected)
                    {
                        if (drawType != MainGraphicDeviceDrawType.HANDICON || o.IsSelected)
                        {
                            if (drawType != MainGraphicDeviceDrawType.FOOTICON || o.IsSelected)
                            {
                                if (!Twd.DrawThumnailSelectObjectFlg || o.IsSelected)
                                {
                                    MainWindow.GraphicsDevice.SetVertexBuffer(null);

                                    // Technique priority for each node is silhouette first, then
                                    // the custom camera's 'LengthRangeShader', then 'Model_Easy'.
                                    // The effect mode's other techniques are not used for
                                    // translucent nodes.
                                    if (GetSilhouetteFlg(drawType))
                                    {
                                        Contents.baseModel.Meshes[0].Effects[0].CurrentTechnique = Contents.baseModel.Meshes[0].Effects[0].Techniques["Silhouette"];
                                        Contents.handModel.Meshes[0].Effects[0].CurrentTechnique = Contents.handModel.Meshes[0].Effects[0].Techniques["Silhouette"];
                                        Contents.footModel.Meshes[0].Effects[0].CurrentTechnique = Contents.footModel.Meshes[0].Effects[0].Techniques["Silhouette"];
                                    }
                                    else if (drawType == MainGraphicDeviceDrawType.CUSTOMCAMERA && CustomCamera.ShaderChangeFlg == true)
                                    {
                                        Contents.baseModel.Meshes[0].Effects[0].CurrentTechnique = Contents.baseModel.Meshes[0].Effects[0].Techniques["LengthRangeShader"];
                                        Contents.handModel.Meshes[0].Effects[0].CurrentTechnique = Contents.handModel.Meshes[0].Effects[0].Techniques["LengthRangeShader"];
                                        Contents.footModel.Meshes[0].Effects[0].CurrentTechnique = Contents.footModel.Meshes[0].Effects[0].Techniques["LengthRangeShader"];
                                    }
                                    else
                                    {
                                        Contents.baseModel.Meshes[0].Effects[0].CurrentTechnique = Contents.baseModel.Meshes[0].Effects[0].Techniques["Model_Easy"];
                                        Contents.handModel.Meshes[0].Effects[0].CurrentTechnique = Contents.handModel.Meshes[0].Effects[0].Techniques["Model_Easy"];
                                        Contents.footModel.Meshes[0].Effects[0].CurrentTechnique = Contents.footModel.Meshes[0].Effects[0].Techniques["Model_Easy"];
                                    }
                                    EffectParameterAdmin.SetModelData(o);
                                    MeshDraw(o, drawType, false, false, false, false);
                                }
                            }
                        }
                    }
                }
            }
            PropertyWindow_Import.Draw(drawType, true);
            PropertyWindow_Box.Draw(renderType, drawType, true);
            PropertyWindow_Sketch.Draw(drawType, true, null);


            MainWindow.GraphicsDevice.SetRenderTarget(renderTargetNode.Last);
            XNAObject.MySpriteBatch.Begin(SpriteSortMode.BackToFront, swithAlphaBlend(drawType), SamplerState.LinearClamp, DepthStencilState.Default, XNAObject.RasterCullCounterClockwiseFaceMode, null);
            // Opacity maps a 0-to-1 setting to alpha; for example, 0.5 gives (int)127.5 = 127, so
            // Scene is blended at about half strength.
            XNAObject.MySpriteBatch.Draw(renderTargetNode.Scene, Vector2.Zero, new Color(255, 255, 255, (int)(255 * Interface.Properties.Settings.Default.AlphaDrawModelOpacity)));
            XNAObject.MySpriteBatch.End();
            MainWindow.setDefaultDepthStencilState();
        }

        /// <summary>
        /// Draws a shadow pass of all visible models into Scene and merges it into Last through
        /// easyShadowPostEffect. It returns without drawing in these cases: the checkbox is false;
        /// the custom camera has its shader change on; the output is upload or icon; the camera for
        /// this draw is below Y 0; or light-direction shadows are chosen while LightReverseFlg is
        /// true.
        /// </summary>
        private static void DrawEasyShadow(RenderTargetNode renderTargetNode, RenderTargetAdmin.RenderTargetType renderType, MainGraphicDeviceDrawType drawType)
        {
            if (MainWindow.window.DrawEasyShadowCheckBox.IsChecked == false)
            {
                return;
            }

            if (drawType == MainGraphicDeviceDrawType.CUSTOMCAMERA && CustomCamera.ShaderChangeFlg == true)
            {
                return;
            }
            else if (drawType == MainGraphicDeviceDrawType.UPLOADTEXTURE)
            {
                return;
            }
            else if (drawType == MainGraphicDeviceDrawType.HANDICON)
            {
                return;
            }
            else if (drawType == MainGraphicDeviceDrawType.FOOTICON)
            {
                return;
            }
            else if (GetUseCustomCameraFlg(drawType)) {
                // The camera tested is the one this draw renders with: CustomCamera when
                // GetUseCustomCameraFlg holds, otherwise the main Camera.
                if (CustomCamera.cameraPos.Y < 0) {
                    return;
                }
            }
            else if (Camera.cameraPos.Y < 0)
            {
                return;
            }

            // EasyShadowDirFlg chooses 'EasyLightShadow' over 'EasyShadow'.
            if (Interface.Properties.Settings.Default.EasyShadowDirFlg)
            {
                if (MainWindow.window.LightReverseFlg == true)
                {
                    return;
                }
                Contents.baseModel.Meshes[0].Effects[0].CurrentTechnique = Contents.baseModel.Meshes[0].Effects[0].Techniques["EasyLightShadow"];
                Contents.handModel.Meshes[0].Effects[0].CurrentTechnique = Contents.handModel.Meshes[0].Effects[0].Techniques["EasyLightShadow"];
                Contents.footModel.Meshes[0].Effects[0].CurrentTechnique = Contents.footModel.Meshes[0].Effects[0].Techniques["EasyLightShadow"];
            }
            else
            {
                Contents.baseModel.Meshes[0].Effects[0].CurrentTechnique = Contents.baseModel.Meshes[0].Effects[0].Techniques["EasyShadow"];
                Contents.handModel.Meshes[0].Effects[0].CurrentTechnique = Contents.handModel.Meshes[0].Effects[0].Techniques["EasyShadow"];
                Contents.footModel.Meshes[0].Effects[0].CurrentTechnique = Contents.footModel.Meshes[0].Effects[0].Techniques["EasyShadow"];
            }

            MainWindow.GraphicsDevice.SetRenderTarget(renderTargetNode.Scene);
            MainWindow.GraphicsDevice.Clear(ClearOptions.Target, new Color(0, 0, 0, 0), 1.0f, 0);
            MainWindow.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            // Unlike the other model loops, this one includes translucent nodes and filters by
            // selection only for thumbnails, and MeshDraw runs with shadowFlg set.
            foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
            {
                if (o.type == PropertyWindowType.MODEL && o.ObjectDrawFlg)
                {
                    if (!Twd.DrawThumnailSelectObjectFlg || o.IsSelected)
                    {
                        //レンダリング対象が別のRTの場合(影とか)は先に気軽リンク解除
                        MainWindow.GraphicsDevice.SetVertexBuffer(null);
                        EffectParameterAdmin.SetModelData(o);
                        MeshDraw(o, drawType, false, false, true, false);
                    }
                }
            }

            PropertyWindow_Import.EasyShadowDraw(drawType);

            // Last cannot be sampled while it is the target, so it is first copied into
            // EasyShadow; Last is then cleared and rebuilt by drawing EasyShadow through
            // easyShadowPostEffect. LAYERTEXTURE clears to transparent and uses
            // 'LayerMode_EasyShadow', while the other path clears to white and uses 'EasyShadow'.
            if (drawType == MainGraphicDeviceDrawType.LAYERTEXTURE)
            {
                Contents.easyShadowPostEffect.CurrentTechnique = Contents.easyShadowPostEffect.Techniques["LayerMode_EasyShadow"];
                MainWindow.GraphicsDevice.SetRenderTarget(renderTargetNode.EasyShadow);
                MainWindow.GraphicsDevice.Clear(new Color(0, 0, 0, 0));

                XNAObject.MySpriteBatch.Begin(SpriteSortMode.BackToFront, swithAlphaBlend(drawType));
                XNAObject.MySpriteBatch.Draw(renderTargetNode.Last, Vector2.Zero, Color.White);
                XNAObject.MySpriteBatch.End();
                MainWindow.setDefaultDepthStencilState();

                MainWindow.GraphicsDevice.SetRenderTarget(renderTargetNode.Last);
                MainWindow.GraphicsDevice.Clear(new Color(0, 0, 0, 0));
                EffectParameterAdmin.SetEasyShadowpostprocessEffect(renderTargetNode);

                XNAObject.MySpriteBatch.Begin(SpriteSortMode.Deferred, swithAlphaBlend(drawType), SamplerState.LinearClamp, DepthStencilState.Default, XNAObject.RasterCullCounterClockwiseFaceMode, Contents.easyShadowPostEffect);
                XNAObject.MySpriteBatch.Draw(renderTargetNode.EasyShadow, Vector2.Zero, Color.White);
                XNAObject.MySpriteBatch.End();
                MainWindow.setDefaultDepthStencilState();

            }
            else
            {
                Contents.easyShadowPostEffect.CurrentTechnique = Contents.easyShadowPostEffect.Techniques["EasyShadow"];
                MainWindow.GraphicsDevice.SetRenderTarget(renderTargetNode.EasyShadow);
                MainWindow.GraphicsDevice.Clear(Color.White);

                XNAObject.MySpriteBatch.Begin(SpriteSortMode.BackToFront, swithAlphaBlend(drawType));
                XNAObject.MySpriteBatch.Draw(renderTargetNode.Last, Vector2.Zero, Color.White);
                XNAObject.MySpriteBatch.End();
                MainWindow.setDefaultDepthStencilState();

                MainWindow.GraphicsDevice.SetRenderTarget(renderTargetNode.Last);
                MainWindow.GraphicsDevice.Clear(Color.White);
                EffectParameterAdmin.SetEasyShadowpostprocessEffect(renderTargetNode);

                XNAObject.MySpriteBatch.Begin(SpriteSortMode.Deferred, swithAlphaBlend(drawType), SamplerState.LinearClamp, DepthStencilState.Default, XNAObject.RasterCullCounterClockwiseFaceMode, Contents.easyShadowPostEffect);
                XNAObject.MySpriteBatch.Draw(renderTargetNode.EasyShadow, Vector2.Zero, Color.White);
                XNAObject.MySpriteBatch.End();
                MainWindow.setDefaultDepthStencilState();
            }
        }
    }
}
