/*
 * Owns the off-screen render targets and, for the current step of three multi-pass sequences, says
 * which target to read, which to draw into and which effect technique to run. Make builds the
 * screen-sized targets: all of them when either effect mode is above 2, otherwise only Last, Scene
 * and EasyShadow, and it drops to those three after repeated failures. MakeShadowMap builds the
 * square shadow targets, and remakeRenderTarget rebuilds the basic three at their current size.
 * The MixInfo, ShadowMap and SSAO counters are the shared state: ResetCount sets them to -1, each
 * Next method advances and wraps one, and the technique properties and GetRenderTarget methods
 * only read them. So what a getter returns depends only on the counter value at the time of the
 * call.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace DesignDoll
{
    /// <summary>
    /// レンダーターゲットをキャッシュして使い回すためのクラス
    /// </summary>
    public class RenderTargetNode
    {
        /// <summary>
        /// Last, Scene and EasyShadow are the only screen-sized targets created with the
        /// multisample count from settings; every other target here is created with a count of 0.
        /// </summary>
        public RenderTarget2D Last;
        public RenderTarget2D Scene;
        public RenderTarget2D EasyShadow;
        public RenderTarget2D MixInfo;
        /// <summary>
        /// Selected by MixInfoCount 1, 2 and 3 in GetRenderTarget_MixInfoPosition, with MixInfo at
        /// any other count.
        /// </summary>
        public RenderTarget2D Position_x;
        public RenderTarget2D Position_y;
        public RenderTarget2D Position_z;
        /// <summary>
        /// SSAO1 is the ping-pong partner in every SSAO pass. SSAO2 to SSAO5 each end up holding
        /// the result of one group of four passes (counts 0-3, 4-7, 8-11 and 12-15).
        /// </summary>
        public RenderTarget2D SSAO1;
        public RenderTarget2D SSAO2;
        public RenderTarget2D SSAO3;
        public RenderTarget2D SSAO4;
        public RenderTarget2D SSAO5;
        /// <summary>
        /// Square targets from MakeShadowMap. ShadowMap_single and ShadowMap_pow receive the last
        /// pass of the two shadow chains, and the two temp targets carry the steps in between.
        /// </summary>
        public RenderTarget2D ShadowMap_single;
        public RenderTarget2D ShadowMap_pow;
        public RenderTarget2D ShadowMap_temp1;
        public RenderTarget2D ShadowMap_temp2;
        
        /// <summary>
        /// Covers the full bounds of Last and is rebuilt whenever Make replaces the targets.
        /// shadowViewport follows the last size passed to MakeShadowMap.
        /// </summary>
        public Viewport viewport;
        public Viewport shadowViewport;
        /// <summary>
        /// Counts failed attempts in Make's effect branch. It goes back to 0 after a full success
        /// or after the fallback, and while it is above 0 CheckNull reports the targets as not
        /// ready.
        /// </summary>
        private int resetErrorCount;

        public enum DrawTextureType
        {
            Full,
            Once,
            Blur,
            Non,
        }

        public DrawTextureType BeforeDrawTextureType;

        /// <summary>
        /// Step counters read by the technique properties and GetRenderTarget methods. ResetCount
        /// sets all three to -1, which falls to the default case of every switch below.
        /// </summary>
        public int MixInfoCount;
        public int ShadowMapCount;
        public int SSAOCount;

        /// <summary>
        /// レンダーターゲットを生成する
        /// </summary>
        /// <param name="w">レンダーターゲットの幅</param>
        /// <param name="h">レンダーターゲットの高さ</param>
        public RenderTargetNode(int w, int h)
        {
            // Cleared before Make, because Make's effect branch both reads and increments it.
            resetErrorCount = 0;
            Make(w, h);
        }

        /// <summary>
        /// True when the last effect-branch attempt failed or any of the sixteen target fields is
        /// null. The check also covers the AO, position and shadow fields, which only Make's effect
        /// branch and MakeShadowMap assign.
        /// </summary>
        public bool CheckNull()
        {
            return resetErrorCount > 0 || Last == null || Scene == null || EasyShadow == null
                || MixInfo == null
                || Position_x == null || Position_y == null || Position_z == null
                || SSAO1 == null || SSAO2 == null || SSAO3 == null || SSAO4 == null || SSAO5 == null
                || ShadowMap_single == null || ShadowMap_pow == null || ShadowMap_temp1 == null || ShadowMap_temp2 == null;
        }

        /// <summary>
        /// エフェクト設定に応じてレンダーターゲットを生成する
        /// 生成に何度も失敗した場合はエフェクトを下げて基本のレンダーターゲットのみ生成する
        /// </summary>
        /// <param name="w">レンダーターゲットの幅</param>
        /// <param name="h">レンダーターゲットの高さ</param>
        public void Make(int w, int h)
        {
            //AOを使わない設定では基本のレンダーターゲットのみ
            if((Interface.Properties.Settings.Default.EffectMode <= 2) && 
                (Interface.Properties.Settings.Default.EffectMode_Move <= 2))
            {
                // With EffectMode and EffectMode_Move both at 2 or below, only the three basic
                // targets are created; MixInfo, the position targets and the SSAO targets keep
                // whatever they held before.
                Last = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, w, h, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, Info.GetMultiSample(Interface.Properties.Settings.Default.SliderMultiSampleIndex), RenderTargetUsage.PlatformContents);
                Scene = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, w, h, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, Info.GetMultiSample(Interface.Properties.Settings.Default.SliderMultiSampleIndex), RenderTargetUsage.PlatformContents);
                EasyShadow = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, w, h, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, Info.GetMultiSample(Interface.Properties.Settings.Default.SliderMultiSampleIndex), RenderTargetUsage.PlatformContents);
                viewport = new Viewport(Last.Bounds);

                //初期化
                Byte[] pixels = new byte[w * h * 4];
                // The buffer holds 4 bytes per pixel to match SurfaceFormat.Color and is
                // zero-filled by new, so each target starts as transparent black. For w=640 and
                // h=480 it is 1,228,800 bytes.
                Last.SetData<byte>(pixels);
                Scene.SetData<byte>(pixels);
                EasyShadow.SetData<byte>(pixels);
            }
            else
            {
                // Creating and clearing all twelve screen-sized targets share one try block. If
                // any step throws, the fields assigned earlier hold new targets, the later ones
                // keep their previous values, and the only other effect is that resetErrorCount
                // goes up.
                try
                {
                    Last = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, w, h, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, Info.GetMultiSample(Interface.Properties.Settings.Default.SliderMultiSampleIndex), RenderTargetUsage.PlatformContents);
                    Scene = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, w, h, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, Info.GetMultiSample(Interface.Properties.Settings.Default.SliderMultiSampleIndex), RenderTargetUsage.PlatformContents);
                    EasyShadow = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, w, h, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, Info.GetMultiSample(Interface.Properties.Settings.Default.SliderMultiSampleIndex), RenderTargetUsage.PlatformContents);
                    // The AO inputs and outputs are created with a multisample count of 0, unlike
                    // the three targets above.
                    MixInfo = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, w, h, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PlatformContents);
                    Position_x = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, w, h, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PlatformContents);
                    Position_y = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, w, h, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PlatformContents);
                    Position_z = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, w, h, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PlatformContents);
                    SSAO1 = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, w, h, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PlatformContents);
                    SSAO2 = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, w, h, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PlatformContents);
                    SSAO3 = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, w, h, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PlatformContents);
                    SSAO4 = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, w, h, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PlatformContents);
                    SSAO5 = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, w, h, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PlatformContents);
                    viewport = new Viewport(Last.Bounds);

                    //初期化

                    Byte[] pixels = new byte[w * h * 4];
                    Last.SetData<byte>(pixels);
                    Scene.SetData<byte>(pixels);
                    EasyShadow.SetData<byte>(pixels);
                    MixInfo.SetData<byte>(pixels);
                    Position_x.SetData<byte>(pixels);
                    Position_y.SetData<byte>(pixels);
                    Position_z.SetData<byte>(pixels);
                    SSAO1.SetData<byte>(pixels);
                    SSAO2.SetData<byte>(pixels);
                    SSAO3.SetData<byte>(pixels);
                    SSAO4.SetData<byte>(pixels);
                    SSAO5.SetData<byte>(pixels);

                    //エラーカウンタをリセット
                    resetErrorCount = 0;
                }
                catch
                {
                    // Any exception is swallowed here. The count persists across calls and is
                    // reset only by a success, the fallback or the constructor.
                    resetErrorCount++;
                }
                // On the eleventh failure the user sees an error message and the three basic
                // targets are rebuilt outside any try block. Both effect modes are then saved as
                // 1, so the next Make takes the basic branch.
                if (resetErrorCount > 10)
                {
                    Interface.MyMessageBox.Show(Interface.MainWindow.window, string.Format(Interface.Properties.Resources.message_error, Interface.Properties.Resources.string_makeRenderTarget), false);
                    Last = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, w, h, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, Info.GetMultiSample(Interface.Properties.Settings.Default.SliderMultiSampleIndex), RenderTargetUsage.PlatformContents);
                    Scene = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, w, h, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, Info.GetMultiSample(Interface.Properties.Settings.Default.SliderMultiSampleIndex), RenderTargetUsage.PlatformContents);
                    EasyShadow = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, w, h, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, Info.GetMultiSample(Interface.Properties.Settings.Default.SliderMultiSampleIndex), RenderTargetUsage.PlatformContents);
                    viewport = new Viewport(Last.Bounds);
                    Interface.Properties.Settings.Default.EffectMode = 1;
                    Interface.Properties.Settings.Default.EffectMode_Move = 1;
                    Interface.Properties.Settings.Default.Save();
                    // Cleared so that the counter alone no longer makes CheckNull return true.
                    resetErrorCount = 0;
                }
            }
        }
        /// <summary>
        /// シャドウマップ用のレンダーターゲットを生成
        /// </summary>
        /// <param name="size">解像度</param>
        public void MakeShadowMap(int size)
        {
            // All four shadow targets are size by size with a multisample count of 0, and they are
            // sized independently of the screen-sized targets made by Make.
            ShadowMap_single = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, size, size, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PlatformContents);
            ShadowMap_pow = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, size, size, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PlatformContents);
            ShadowMap_temp1 = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, size, size, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PlatformContents);
            ShadowMap_temp2 = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, size, size, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PlatformContents);

            //解像度を変えたらビューポートも変わる
            shadowViewport = new Viewport(0, 0, size, size);
        }

        /// <summary>
        /// Rebuilds Last, Scene and EasyShadow at their current width and height, using the
        /// multisample count now in settings. Null fields stay null, the new targets are not
        /// cleared with SetData as in Make, and viewport is left alone because the size does not
        /// change.
        /// </summary>
        public void remakeRenderTarget()
        {
            //既存のレンダーターゲットと同じサイズで再生成する
            if (Last != null)
            {
                // Last.Width and Last.Height are read from the old instance before the field is
                // overwritten, which is how the size carries over.
                Last = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, Last.Width, Last.Height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, Info.GetMultiSample(Interface.Properties.Settings.Default.SliderMultiSampleIndex), RenderTargetUsage.PlatformContents);
            }
            if (Scene != null)
            {
                Scene = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, Scene.Width, Scene.Height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, Info.GetMultiSample(Interface.Properties.Settings.Default.SliderMultiSampleIndex), RenderTargetUsage.PlatformContents);
            }
            if (EasyShadow != null)
            {
                EasyShadow = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, EasyShadow.Width, EasyShadow.Height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, Info.GetMultiSample(Interface.Properties.Settings.Default.SliderMultiSampleIndex), RenderTargetUsage.PlatformContents);
            }
        }

        /// <summary>
        /// 現在のSSAOカウンタに対応するテクニック名
        /// </summary>
        public string ssaoTechnique
        {
            get
            {
                // The count picks one of 16 channel passes: count/4 + 1 gives the SSAO group and
                // count%4 gives the channel r, g, b or a. For example, 9 gives group 3 and channel
                // g, so SSAO3_g. Counts 0, -1 and anything outside 1-15 give SSAO1_r.
                switch (SSAOCount)
                {
                    case 1:
                        return "SSAO1_g";
                    case 2:
                        return "SSAO1_b";
                    case 3:
                        return "SSAO1_a";
                    case 4:
                        return "SSAO2_r";
                    case 5:
                        return "SSAO2_g";
                    case 6:
                        return "SSAO2_b";
                    case 7:
                        return "SSAO2_a";
                    case 8:
                        return "SSAO3_r";
                    case 9:
                        return "SSAO3_g";
                    case 10:
                        return "SSAO3_b";
                    case 11:
                        return "SSAO3_a";
                    case 12:
                        return "SSAO4_r";
                    case 13:
                        return "SSAO4_g";
                    case 14:
                        return "SSAO4_b";
                    case 15:
                        return "SSAO4_a";
                    default:
                        return "SSAO1_r";
                }
            }
        }
        /// <summary>
        /// 現在のMixInfoカウンタに対応するテクニック名
        /// </summary>
        public string MixInfoPositionTechnique
        {
            get
            {
                // Counts 1-3 name one position pass per axis. Counts 0, -1 and any other value
                // render MixInfo, whose technique depends on EffectAOTextureLevel: 1 gives
                // MixInfo_AOLevel1 and every other value gives MixInfo_AOLevel2.
                switch (MixInfoCount)
                {
                    case 1:
                        return "Position_x";
                    case 2:
                        return "Position_y";
                    case 3:
                        return "Position_z";
                    default:
                        if(Interface.Properties.Settings.Default.EffectAOTextureLevel == 1)
                        {
                            return "MixInfo_AOLevel1";
                        }
                        else
                        {
                            return "MixInfo_AOLevel2";
                        }
                }
            }
        }
        /// <summary>
        /// 現在のシャドウマップカウンタに対応するテクニック名
        /// </summary>
        public string shadowTechnique
        {
            get
            {
                // Counts 0-2 and 3-5 form two chains, each starting with VSM_single (count 0) or
                // VSM_pow (count 3) followed by GaussX and then GaussY. With the draw targets
                // below, count 0 renders into temp1, count 1 blurs that into temp2, count 2 blurs
                // that into ShadowMap_single, and counts 3-5 repeat the chain ending in
                // ShadowMap_pow.
                switch (ShadowMapCount)
                {
                    case 1:
                        return "GaussX";
                    case 2:
                        return "GaussY";
                    case 3:
                        return "VSM_pow";
                    case 4:
                        return "GaussX";
                    case 5:
                        return "GaussY";
                    default:
                        return "VSM_single";
                }
            }
        }

        /// <summary>
        /// Cycles 0, 1, 2, 3, 0. Starting from -1 after ResetCount, the first call yields 0, the
        /// MixInfo pass.
        /// </summary>
        public void NextMixInfoCount()
        {
            MixInfoCount++;
            if(MixInfoCount > 3)
            {
                MixInfoCount = 0;
            }
        }
        /// <summary>
        /// キャッシュした影のレンダーターゲットのカウンタを増やす
        /// </summary>
        public void NextShadowMapCount()
        {
            // Cycles 0 to 5 and wraps to 0, covering both shadow chains once per cycle.
            ShadowMapCount++;
            if(ShadowMapCount > 5)
            {
                ShadowMapCount = 0;
            }
        }
        /// <summary>
        /// キャッシュしたAOのレンダーターゲットのカウンタを増やす
        /// 設定によって最大数は変化
        /// </summary>
        public void NextSSAOCount()
        {
            // The wrap point follows EffectAOTextureLevel: level 1 cycles counts 0-3 (SSAO1 r to
            // a), level 2 cycles 0-7, and level 3 or any other value cycles all 16. Because the
            // check is greater-than, a count above a newly lowered limit still wraps on the next
            // call; for example, 10 at level 1 becomes 11, which is above 3, so it resets to 0.
            switch (Interface.Properties.Settings.Default.EffectAOTextureLevel)
            {
                //1rgb
                case 1:
                    SSAOCount++;
                    if (SSAOCount > 3) { SSAOCount = 0; }
                    break;
                //2rgba
                case 2:
                    SSAOCount++;
                    if (SSAOCount > 7) { SSAOCount = 0; }
                    break;
                //3rgba*2
                case 3:
                default:
                    SSAOCount++;
                    if (SSAOCount > 15) { SSAOCount = 0; }
                    break;
            }
        }
        /// <summary>
        /// すべてのカウンタをリセットする
        /// </summary>
        public void ResetCount()
        {
            // A value of -1 makes the first Next call on each counter produce 0.
            MixInfoCount = -1;
            ShadowMapCount = -1;
            SSAOCount = -1;
        }

        /// <summary>
        /// 現在のSSAOカウンタで直前に描画したレンダーターゲットを取得する
        /// </summary>
        /// <returns></returns>
        public RenderTarget2D GetRenderTarget_SSAOBefore()
        {
            // Returns the texture the current SSAO pass reads. Within each group of four counts,
            // the passes alternate between SSAO1 and the group's own target (SSAO2 for 0-3, SSAO3
            // for 4-7, SSAO4 for 8-11, SSAO5 for 12-15), so this is the previous count's draw
            // target; for example, count 1 reads SSAO1, which count 0 drew. The first count of a
            // group instead reads the group's own target, which holds what that group's last pass
            // wrote in the previous cycle.
            switch (SSAOCount)
            {
                case 1:
                    return SSAO1;
                case 2:
                    return SSAO2;
                case 3:
                    return SSAO1;
                case 4:
                    return SSAO3;
                case 5:
                    return SSAO1;
                case 6:
                    return SSAO3;
                case 7:
                    return SSAO1;
                case 8:
                    return SSAO4;
                case 9:
                    return SSAO1;
                case 10:
                    return SSAO4;
                case 11:
                    return SSAO1;
                case 12:
                    return SSAO5;
                case 13:
                    return SSAO1;
                case 14:
                    return SSAO5;
                case 15:
                    return SSAO1;
                default:
                    return SSAO2;
            }
        }

        /// <summary>
        /// 現在のSSAOカウンタで描画先となるレンダーターゲットを取得する
        /// </summary>
        /// <returns></returns>
        public RenderTarget2D GetRenderTarget_SSAODraw()
        {
            // Mirror of GetRenderTarget_SSAOBefore: the write target is always the other member of
            // the pair, so a pass never reads and writes the same target. The fourth pass of each
            // group (counts 3, 7, 11, 15) lands in the group's own target; for example, count 7
            // draws into SSAO3.
            switch (SSAOCount)
            {
                case 1:
                    return SSAO2;
                case 2:
                    return SSAO1;
                case 3:
                    return SSAO2;
                case 4:
                    return SSAO1;
                case 5:
                    return SSAO3;
                case 6:
                    return SSAO1;
                case 7:
                    return SSAO3;
                case 8:
                    return SSAO1;
                case 9:
                    return SSAO4;
                case 10:
                    return SSAO1;
                case 11:
                    return SSAO4;
                case 12:
                    return SSAO1;
                case 13:
                    return SSAO5;
                case 14:
                    return SSAO1;
                case 15:
                    return SSAO5;
                default:
                    return SSAO1;
            }
        }
        /// <summary>
        /// While counts 0-3 are in progress, this returns the same target as
        /// GetRenderTarget_SSAODraw (SSAO1 at counts 0 and 2, SSAO2 at 1 and 3). At every other
        /// count, including -1, it returns SSAO2, where that group's fourth pass ends.
        /// </summary>
        public RenderTarget2D GetRenderTarget_SSAO1()
        {
            switch (SSAOCount)
            {
                case 0:
                case 2:
                    return SSAO1;
                default:
                    return SSAO2;
            }
        }
        /// <summary>
        /// Same rule for counts 4-7: SSAO1 while counts 4 and 6 draw there, otherwise SSAO3.
        /// </summary>
        public RenderTarget2D GetRenderTarget_SSAO2()
        {
            switch (SSAOCount)
            {
                case 4:
                case 6:
                    return SSAO1;
                default:
                    return SSAO3;
            }
        }
        /// <summary>
        /// Same rule for counts 8-11: SSAO1 at counts 8 and 10, otherwise SSAO4.
        /// </summary>
        public RenderTarget2D GetRenderTarget_SSAO3()
        {
            switch (SSAOCount)
            {
                case 8:
                case 10:
                    return SSAO1;
                default:
                    return SSAO4;
            }
        }
        /// <summary>
        /// Same rule for counts 12-15: SSAO1 at counts 12 and 14, otherwise SSAO5.
        /// </summary>
        public RenderTarget2D GetRenderTarget_SSAO4()
        {
            switch (SSAOCount)
            {
                case 12:
                case 14:
                    return SSAO1;
                default:
                    return SSAO5;
            }
        }

        /// <summary>
        /// Target paired with MixInfoPositionTechnique for the same count.
        /// </summary>
        public RenderTarget2D GetRenderTarget_MixInfoPosition()
        {
            switch (MixInfoCount)
            {
                case 1:
                    return Position_x;
                case 2:
                    return Position_y;
                case 3:
                    return Position_z;
                default:
                    return MixInfo;
            }
        }

        /// <summary>
        /// ガウス処理をX,Yで分けて再利用する場合、シャドウを描画するレンダーターゲットを取得する
        /// </summary>
        /// <returns></returns>
        public RenderTarget2D GetRenderTarget_ShadowDraw()
        {
            // Each chain renders into temp1, blurs into temp2, and finishes in its final map:
            // count 2 writes ShadowMap_single and count 5 writes ShadowMap_pow. Counts 0 and -1
            // fall to the default, temp1.
            switch (ShadowMapCount)
            {
                case 1:
                    return ShadowMap_temp2;
                case 2:
                    return ShadowMap_single;
                case 3:
                    return ShadowMap_temp1;
                case 4:
                    return ShadowMap_temp2;
                case 5:
                    return ShadowMap_pow;
                default:
                    return ShadowMap_temp1;
            }
        }
        
        /// <summary>
        /// ガウス処理をX,Yで分けて再利用する場合、シャドウを描画する直前を描画したレンダーターゲットを返す
        /// </summary>
        /// <returns></returns>
        public RenderTarget2D GetRenderTarget_ShadowBefore()
        {
            // Null at counts 0 and 3 (and -1 or any other default), where a chain starts with a
            // VSM pass and reads no earlier shadow target. At every other count it is the previous
            // count's draw target; for example, count 4 reads temp1, which count 3 drew.
            switch (ShadowMapCount)
            {
                case 1:
                    return ShadowMap_temp1;
                case 2:
                    return ShadowMap_temp2;
                case 3:
                    return null;
                case 4:
                    return ShadowMap_temp1;
                case 5:
                    return ShadowMap_temp2;
                default:
                    return null;
            }
        }
    }
}
