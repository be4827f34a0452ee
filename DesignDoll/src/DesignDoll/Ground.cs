using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DesignDoll
{
    using MainGraphicDeviceDrawType = XNAObject.MainGraphicDeviceDrawType;

    /// <summary>
    /// 地面(床面とマス目)の描画クラス
    /// </summary>
    public static class Ground
    {
        /// <summary>地面のシェーダー(カメラ・ライトの値はEffectParameterAdminが設定)</summary>
        public static Effect effect
        {
            get { return Contents.groundEffect; }
        }
        /// <summary>マス目1つの長さ(ボックスツールのスナップ単位)</summary>
        public static float groundUnit = 1;

        private static VertexPositionColor[] vertices;

        /// <summary>
        /// 環境設定から地面を作り直す
        /// </summary>
        public static void Init()
        {
            Interface.Properties.Settings settings = Interface.Properties.Settings.Default;
            groundUnit = settings.GroundLen / settings.GroundTileCount;
            vertices = MakeVertices(settings.GroundLen, settings.GroundTileCount, settings.ViewBackBorderColor, settings.GroundAlpha1, settings.GroundAlpha2);

            //リソースデータの時分の範囲チェック
            dynamic mainFunc = typeof(Interface.MainWindow).GetField("MainFunc").GetValue(null);
            mainFunc[16] = new System.Func<bool>(() =>
            {
                dynamic resourceData = typeof(XNAObject).GetField("ResourceData").GetValue(null);
                return (resourceData[4] <= 23) && (resourceData[5] <= 59);
            });
        }

        /// <summary>
        /// 原点を中心に一辺の長さsize、tileCount×tileCountマスの地面の頂点を作る
        /// 先頭6頂点が床面(三角形2枚、AO用)、残りがマス目の線(線分リスト、中心の線はcenterAlpha、他はlineAlphaの不透明度)
        /// </summary>
        public static VertexPositionColor[] MakeVertices(float size, int tileCount, Color color, float centerAlpha, float lineAlpha)
        {
            float half = size / 2;
            Color centerColor = new Color(color, centerAlpha);
            List<VertexPositionColor> list = new List<VertexPositionColor>();

            Vector3 p00 = new Vector3(-half, 0, -half);
            Vector3 p10 = new Vector3(half, 0, -half);
            Vector3 p01 = new Vector3(-half, 0, half);
            Vector3 p11 = new Vector3(half, 0, half);
            list.Add(new VertexPositionColor(p00, centerColor));
            list.Add(new VertexPositionColor(p10, centerColor));
            list.Add(new VertexPositionColor(p01, centerColor));
            list.Add(new VertexPositionColor(p10, centerColor));
            list.Add(new VertexPositionColor(p11, centerColor));
            list.Add(new VertexPositionColor(p01, centerColor));

            for (int i = 0; i <= tileCount; i++)
            {
                float p = -half + size * i / tileCount;
                Color lineColor = i * 2 == tileCount ? centerColor : new Color(color, lineAlpha);
                list.Add(new VertexPositionColor(new Vector3(p, 0, -half), lineColor));
                list.Add(new VertexPositionColor(new Vector3(p, 0, half), lineColor));
                list.Add(new VertexPositionColor(new Vector3(-half, 0, p), lineColor));
                list.Add(new VertexPositionColor(new Vector3(half, 0, p), lineColor));
            }
            return list.ToArray();
        }

        /// <summary>
        /// 地面(マス目)の描画
        /// </summary>
        public static void Draw(MainGraphicDeviceDrawType drawType)
        {
            if (drawType == MainGraphicDeviceDrawType.CUSTOMCAMERA && CustomCamera.ShaderChangeFlg)
            {
                effect.CurrentTechnique = effect.Techniques["LengthRangeShader"];
            }
            else
            {
                effect.CurrentTechnique = effect.Techniques["Ground"];
            }

            effect.CurrentTechnique.Passes[0].Apply();
            Interface.MainWindow.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, vertices, 6, (vertices.Length - 6) / 2);
        }

        /// <summary>
        /// AO用の位置情報テクスチャに床面を書き込み、モデルの接地部分にもAOがかかるようにする(環境設定で地面のAOが有効なときのみ)
        /// </summary>
        public static void DrawForSSAO(MainGraphicDeviceDrawType drawType, string technique)
        {
            if (!Interface.Properties.Settings.Default.GroundAOCheck || Interface.MainWindow.window.DrawGroundCheckBox.IsChecked != true)
            {
                return;
            }
            if (drawType == MainGraphicDeviceDrawType.UPLOADTEXTURE || drawType == MainGraphicDeviceDrawType.HANDICON || drawType == MainGraphicDeviceDrawType.FOOTICON)
            {
                return;
            }

            effect.CurrentTechnique = effect.Techniques[technique];
            Interface.MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterNoneCullMode;
            effect.CurrentTechnique.Passes[0].Apply();
            Interface.MainWindow.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, vertices, 0, 2);
            Interface.MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullCounterClockwiseFaceMode;
        }
    }
}
