/*
 * Keeps three render-target nodes: one for the main view, one for the custom camera, and one
 * shared by every other purpose (screenshots, thumbnails, upload textures, effect icons). Each
 * public method maps a RenderTargetType to one of these nodes and forwards to it. Init must run
 * before any other call, because every method dereferences the static nodes. CheckRenderTarget
 * rebuilds a node only when the requested size differs from its last target. Shadow-map size and
 * multisampling changes are applied to all three nodes together.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace DesignDoll
{
    class RenderTargetAdmin
    {
        static RenderTargetNode main;
        static RenderTargetNode customCamera;
        /// <summary>
        /// Seven enum values share this node, so rendering a thumbnail at a different size than the
        /// previous screenshot rebuilds this one target.
        /// </summary>
        static RenderTargetNode temp;
        
        public enum RenderTargetType
        {
            Main,
            CustomCamera,
            ScreenShot,
            RenderWindowTexture,
            TwdThumbnail,
            HandLibraryThumbnail,
            FootLibraryThumbnail,
            UploadTexture,
            EffectIcon,
        }

        public static void Init()
        {
            // All nodes start at 300x300; CheckRenderTarget resizes them on demand.
            main = new RenderTargetNode(300, 300);
            customCamera = new RenderTargetNode(300, 300);
            temp = new RenderTargetNode(300, 300);
        }

        public static bool CheckRenderTarget(int w, int h, RenderTargetType type)
        {
            // Stays null only for a value outside the listed enum members; that case still goes to
            // MakeRenderTarget and returns true.
            RenderTargetNode node = null;
            switch (type)
            {
                case RenderTargetType.Main:
                    node = main;
                    break;
                case RenderTargetType.CustomCamera:
                    node = customCamera;
                    break;
                case RenderTargetType.ScreenShot:
                case RenderTargetType.RenderWindowTexture:
                case RenderTargetType.TwdThumbnail:
                case RenderTargetType.HandLibraryThumbnail:
                case RenderTargetType.FootLibraryThumbnail:
                case RenderTargetType.UploadTexture:
                case RenderTargetType.EffectIcon:
                    node = temp;
                    break;
            }

            // Example: Last is 300x300 and 640x480 is requested, so the node is rebuilt and true
            // is returned. A second request for 640x480 returns false.
            if (node == null || w != node.Last.Width || h != node.Last.Height)
            {
                MakeRenderTarget(w, h, type);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the chosen node at w by h even if it already has that size. A type outside the
        /// listed cases matches no branch and changes nothing.
        /// </summary>
        public static void MakeRenderTarget(int w, int h, RenderTargetType type)
        {
            switch (type)
            {
                case RenderTargetType.Main:
                    main.Make(w, h);
                    // Only the Main type also has Manipulator rebuild its target, so that target
                    // is remade together with the main one.
                    Manipulator.MakeRenderTarget();
                    break;
                case RenderTargetType.CustomCamera:
                    customCamera.Make(w, h);
                    break;
                case RenderTargetType.ScreenShot:
                case RenderTargetType.RenderWindowTexture:
                case RenderTargetType.TwdThumbnail:
                case RenderTargetType.HandLibraryThumbnail:
                case RenderTargetType.FootLibraryThumbnail:
                case RenderTargetType.UploadTexture:
                case RenderTargetType.EffectIcon:
                    temp.Make(w, h);
                    break;
            }
        }

        public static void CheckShadowMapSize()
        {
            // Shadow maps are only sized when at least one of the two effect modes is above 2.
            if (Interface.Properties.Settings.Default.EffectMode <= 2 && Interface.Properties.Settings.Default.EffectMode_Move <= 2) return;

            // Clamps the setting to 64–2048. For example, 4096 becomes 2048 and 10 becomes 64.
            int size = Math.Min(2048, Math.Max(64, Interface.Properties.Settings.Default.ShadowMapSize));
            // Only the main node's shadow width is checked, because all three nodes are always
            // sized together below.
            if (main.shadowViewport.Width != size)
            {
                try
                {
                    main.MakeShadowMap(size);
                    customCamera.MakeShadowMap(size);
                    temp.MakeShadowMap(size);
                }
                catch
                {
                    // If building fails, both modes drop to 1 and the stored size is halved, with
                    // a floor of 64 (2048 becomes 1024). The settings are saved and the user is
                    // told. With modes at 1, later calls return early at the mode check.
                    Interface.Properties.Settings.Default.EffectMode = 1;
                    Interface.Properties.Settings.Default.EffectMode_Move = 1;
                    Interface.Properties.Settings.Default.ShadowMapSize = Math.Max(64, Interface.Properties.Settings.Default.ShadowMapSize / 2);
                    Interface.Properties.Settings.Default.Save();
                    Interface.MyMessageBox.Show(Interface.MainWindow.window, Interface.Properties.Resources.message_shadowMap, false);
                }
            }
        }

        /// <summary>
        /// Returns the node's Last target. Unlisted enum values fall back to the main node.
        /// </summary>
        public static RenderTarget2D GetRenderTarget_Last(RenderTargetType type)
        {
            switch (type)
            {
                case RenderTargetType.Main:
                    return main.Last;
                case RenderTargetType.CustomCamera:
                    return customCamera.Last;
                case RenderTargetType.ScreenShot:
                case RenderTargetType.RenderWindowTexture:
                case RenderTargetType.TwdThumbnail:
                case RenderTargetType.HandLibraryThumbnail:
                case RenderTargetType.FootLibraryThumbnail:
                case RenderTargetType.UploadTexture:
                case RenderTargetType.EffectIcon:
                    return temp.Last;
                default:
                    return main.Last;
            }
        }

        public static RenderTargetNode GetRenderTargetNode(RenderTargetType type)
        {
            switch (type)
            {
                case RenderTargetType.Main:
                    return main;
                case RenderTargetType.CustomCamera:
                    return customCamera;
                case RenderTargetType.ScreenShot:
                case RenderTargetType.RenderWindowTexture:
                case RenderTargetType.TwdThumbnail:
                case RenderTargetType.HandLibraryThumbnail:
                case RenderTargetType.FootLibraryThumbnail:
                case RenderTargetType.UploadTexture:
                case RenderTargetType.EffectIcon:
                    return temp;
                default:
                    return main;
            }
        }

        /// <summary>
        /// Compares against the node's viewport, not its Last target as CheckRenderTarget does. The
        /// result is true only when both width and height match.
        /// </summary>
        public static bool CheckRenderTargetSize(RenderTargetType type, int w, int h)
        {
            switch (type)
            {
                case RenderTargetType.Main:
                    return main.viewport.Width == w && main.viewport.Height == h;
                case RenderTargetType.CustomCamera:
                    return customCamera.viewport.Width == w && customCamera.viewport.Height == h;
                case RenderTargetType.ScreenShot:
                case RenderTargetType.RenderWindowTexture:
                case RenderTargetType.TwdThumbnail:
                case RenderTargetType.HandLibraryThumbnail:
                case RenderTargetType.FootLibraryThumbnail:
                case RenderTargetType.UploadTexture:
                case RenderTargetType.EffectIcon:
                    return temp.viewport.Width == w && temp.viewport.Height == h;
                default:
                    return main.viewport.Width == w && main.viewport.Height == h;
            }
        }

        /// <summary>
        /// Forwards to the node's own CheckNull. What counts as null is decided in
        /// RenderTargetNode.
        /// </summary>
        public static bool CheckNull(RenderTargetType type)
        {
            switch (type)
            {
                case RenderTargetType.Main:
                    return main.CheckNull();
                case RenderTargetType.CustomCamera:
                    return customCamera.CheckNull();
                case RenderTargetType.ScreenShot:
                case RenderTargetType.RenderWindowTexture:
                case RenderTargetType.TwdThumbnail:
                case RenderTargetType.HandLibraryThumbnail:
                case RenderTargetType.FootLibraryThumbnail:
                case RenderTargetType.UploadTexture:
                case RenderTargetType.EffectIcon:
                    return temp.CheckNull();
                default:
                    return main.CheckNull();
            }
        }

        /// <summary>
        /// Asks each of the three nodes to remake its render target, in the order main, custom
        /// camera, temp.
        /// </summary>
        public static void ApplyMultiSample()
        {
            main.remakeRenderTarget();
            customCamera.remakeRenderTarget();
            temp.remakeRenderTarget();
        }
    }
}
