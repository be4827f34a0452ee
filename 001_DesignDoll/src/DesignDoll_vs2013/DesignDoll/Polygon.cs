using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DesignDoll
{
    /// <summary>
    /// キーを指定して登録した多角形を面で描画するクラス(Lineの面版)
    /// カメラは地面のシェーダーに設定されたものを使う
    /// </summary>
    public static class Polygon
    {
        private static Dictionary<string, VertexPositionColor[]> polygonList = new Dictionary<string, VertexPositionColor[]>();

        /// <summary>
        /// キーを指定して多角形(同一平面上の外周の頂点を順に並べたもの)を追加
        /// 同じキーが指定された場合は上書き
        /// </summary>
        public static void AddPolygon(string key, Vector3[] points, Color color)
        {
            polygonList[key] = nGon.Triangulate(points, Enumerable.Range(0, points.Length).ToList()).Select(i => new VertexPositionColor(points[i], color)).ToArray();
        }

        public static void Draw()
        {
            if (polygonList.Count == 0)
            {
                return;
            }

            Ground.effect.CurrentTechnique = Ground.effect.Techniques["Ground"];
            Interface.MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterNoneCullMode;
            foreach (VertexPositionColor[] vertices in polygonList.Values)
            {
                Ground.effect.CurrentTechnique.Passes[0].Apply();
                Interface.MainWindow.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, vertices, 0, vertices.Length / 3);
            }
            Interface.MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullCounterClockwiseFaceMode;
        }
    }
}
