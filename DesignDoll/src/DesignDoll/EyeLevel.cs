using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DesignDoll
{
    /// <summary>
    /// カメラビューにアイレベル(地平線)とカメラの高さを表示するクラス
    /// </summary>
    public static class EyeLevel
    {
        private static readonly Color LineColor = new Color(255, 80, 80, 200);

        private static bool remakeFlg = true;
        /// <summary>アイレベルの両端(正規化デバイス座標)。nullなら表示しない</summary>
        private static Vector2[] line;
        private static string heightText;

        /// <summary>
        /// カメラが変わったので次の描画で表示内容を作り直す
        /// </summary>
        public static void OnRemakeFlg()
        {
            remakeFlg = true;
        }

        public static void DrawEyeLevel()
        {
            if (!Interface.Properties.Settings.Default.DrawEyeLevelCheck)
            {
                return;
            }
            Remake();
            if (line == null)
            {
                return;
            }

            Viewport viewport = Interface.MainWindow.GraphicsDevice.Viewport;
            Vector2 p1 = ToScreen(line[0], viewport);
            Vector2 d = ToScreen(line[1], viewport) - p1;

            XNAObject.MySpriteBatch.Begin();
            XNAObject.MySpriteBatch.Draw(Contents.white1x1, p1, null, LineColor, (float)Math.Atan2(d.Y, d.X), Vector2.Zero, new Vector2(d.Length(), 1), SpriteEffects.None, 0);
            XNAObject.MySpriteBatch.End();
            Interface.MainWindow.setDefaultDepthStencilState();
        }

        public static void DrawCameraHeight()
        {
            if (!Interface.Properties.Settings.Default.DrawCameraHeightCheck)
            {
                return;
            }
            Remake();

            Vector2 pos = new Vector2(10, Interface.MainWindow.GraphicsDevice.Viewport.Height - 10 - Contents.infoFont.LineSpacing);
            XNAObject.MySpriteBatch.Begin();
            XNAObject.MySpriteBatch.DrawString(Contents.infoFont, heightText, pos + Vector2.One, new Color(20, 20, 20));
            XNAObject.MySpriteBatch.DrawString(Contents.infoFont, heightText, pos, new Color(240, 240, 240));
            XNAObject.MySpriteBatch.End();
            Interface.MainWindow.setDefaultDepthStencilState();
        }

        private static void Remake()
        {
            if (!remakeFlg)
            {
                return;
            }
            remakeFlg = false;
            line = GetEyeLevelLine(CustomCamera.view, CustomCamera.projection);
            heightText = "Camera Height : " + Math.Round(CustomCamera.cameraPos.Y * PropertyWindow_Scale.UserUnitRange, 1).ToString("0.0") + Interface.Properties.Settings.Default.BaseModelHeightUnit;
        }

        /// <summary>
        /// 水平な方向の消失点を結んだ線(アイレベル)を画面の外まで延ばした両端を正規化デバイス座標で返す
        /// 真上・真下を向いたカメラと平行投影ではnull
        /// </summary>
        public static Vector2[] GetEyeLevelLine(Matrix view, Matrix projection)
        {
            Vector3 forward = Matrix.Invert(view).Forward;
            forward.Y = 0;
            if (forward.LengthSquared() < 1e-6f)
            {
                return null;
            }
            forward.Normalize();
            Vector3 right = Vector3.Cross(forward, Vector3.Up);

            Vector4 a = Vector4.Transform(new Vector4(forward + right, 0), view * projection);
            Vector4 b = Vector4.Transform(new Vector4(forward - right, 0), view * projection);
            if (a.W < 1e-4f || b.W < 1e-4f)
            {
                return null;
            }
            Vector2 pa = new Vector2(a.X, a.Y) / a.W;
            Vector2 pb = new Vector2(b.X, b.Y) / b.W;
            Vector2 dir = Vector2.Normalize(pb - pa);
            float len = pa.Length() + 3;
            return new Vector2[] { pa - dir * len, pa + dir * len };
        }

        private static Vector2 ToScreen(Vector2 ndc, Viewport viewport)
        {
            return new Vector2((ndc.X + 1) * 0.5f * viewport.Width, (1 - ndc.Y) * 0.5f * viewport.Height);
        }
    }
}
