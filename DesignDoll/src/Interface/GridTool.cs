/*
 * Draws translucent black bars that mask the parts of the render target outside the aspect ratio
 * given by the grid X and Y boxes. Icon and texture-upload draws are skipped. Whether bars appear
 * depends on the grid box index and on whether the custom camera is used for this draw type.
 * Sprite drawing is bracketed by MySpriteBatch Begin/End, and the default depth-stencil state is
 * restored afterward.
 */
using static DesignDoll.XNAObject;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Interface
{
    /// <summary>
    /// グリッド
    /// </summary>
    class GridTool
    {
        /// <summary>
        /// Black at alpha 192 of 255.
        /// </summary>
        static Color blackAlpha = new Color( 0,0,0,192);

        /// <summary>
        /// グリッドの描画
        /// </summary>
        public static void Draw(DesignDoll.RenderTargetNode renderTargetNode, MainGraphicDeviceDrawType drawType)
        {                  
            // テクスチャ画像取り込みは黒縁されると編集しにくいので除く
            if (drawType == MainGraphicDeviceDrawType.UPLOADTEXTURE)
            {
                return;
            }

            if (drawType == MainGraphicDeviceDrawType.HANDICON)
            {
                return;
            }

            if (drawType == MainGraphicDeviceDrawType.FOOTICON)
            {
                return;
            }

            // From the checks below: -1 and 3 never draw; 0 draws only without the custom camera;
            // 1 only with it; 2 in both cases.
            int index = MainWindow.window.GridToolBox.SelectedIndex;

            // 指定しなかったらグリッド表示なし
            if (index == -1)
            {
                return;
            }

            // アスペクト比固定はグリッド表示なし
            if (index == 3)
            {
                return;
            }

            // カスタムカメラを使用しないならグリッド表示なし
            if(!DesignDoll.EffectAdmin.GetUseCustomCameraFlg(drawType))
            {
                if(index != 0 && index != 2)
                {
                    return;
                }
            }
            else
            {
                if (index!=1 && index!=2)
                {
                    return;
                }
            }

            // X and Y give only a ratio; their absolute size does not matter.
            float gridX = DesignDoll.DeepCopy.floatParse(MainWindow.window.GridTool_X_TextBox.BindText, 1);
            float gridY = DesignDoll.DeepCopy.floatParse(MainWindow.window.GridTool_Y_TextBox.BindText, 1);
            
            float width  = renderTargetNode.viewport.Width;
            float height = renderTargetNode.viewport.Height;

            // ゼロ及びNaNチェック
            if (gridX == 0   || float.IsNaN(gridX) ||
                gridY == 0   || float.IsNaN(gridY) ||
                width == 0   || float.IsNaN(width) ||
                height == 0  || float.IsNaN(height))
            {
                return;
            }

            // カメラの縦横サイズとグリッドのサイズが一致している場合は何もしない
            if (height / width == gridY / gridX)
            {
                return;
            }
            
            // The ratios are compared with exact float equality, so only an exact match skips
            // drawing.
            MySpriteBatch.Begin();

            // カメラの縦横サイズより、グリッドの縦横サイズが小さい場合は左右に半透明の黒帯表示
            if ( height / width < gridY / gridX)
            {
                // The target is wider than the grid ratio, so the excess width is split into two
                // side bars. For a 1000×500 viewport and a 1:1 grid: sa = 1000 − 500 = 500, so two
                // bars 250 wide sit at x = 0 and x = 750.
                float sa = (width - ((height) * (gridX / gridY)));
                Vector2 scale = new Vector2(sa/2, height);
                // The 1×1 white texture is scaled to the bar size and tinted with blackAlpha.
                MySpriteBatch.Draw(DesignDoll.Contents.white1x1, Vector2.Zero, null, blackAlpha, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                MySpriteBatch.Draw(DesignDoll.Contents.white1x1, new Vector2(width - scale.X, 0), null, blackAlpha, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            }
            // カメラの縦横サイズより、グリッドの縦横サイズが大きい場合は上下に半透明の黒帯表示
            else
            {
                // The target is taller than the grid ratio. For a 500×1000 viewport and a 1:1
                // grid: sa = 500, so two bars 250 tall sit at y = 0 and y = 750.
                float sa = (height - ((width) * (gridY / gridX)));
                Vector2 scale = new Vector2(width, sa/2);
                MySpriteBatch.Draw(DesignDoll.Contents.white1x1, Vector2.Zero, null, blackAlpha, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                MySpriteBatch.Draw(DesignDoll.Contents.white1x1, new Vector2(0, height - scale.Y), null, blackAlpha, 0, Vector2.Zero, scale, SpriteEffects.None, 0);

            }
            
            MySpriteBatch.End();

            // ここでデプスステートを正常に戻す
            MainWindow.setDefaultDepthStencilState();
            

        }
    }
}
