/*
 * Keeps a keyed registry of colored 3D line segments and draws the visible ones in two passes,
 * BeforeDraw and AterDraw, each handling only lines tagged with the matching DrawType. AddLine
 * registers a line and ChangeLinePos moves it. A new line starts hidden, so LineSwitch must turn
 * it on. Each pass batches its visible lines into one LineList draw through a shared BasicEffect,
 * using CustomCamera or Camera as EffectAdmin decides. After a pass, that phase's Once lines are
 * hidden again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace DesignDoll
{
    public static class Line
    {
        static Dictionary<string, LineNode> lineList;
        static BasicEffect ef3D;

        /// <summary>
        /// Runs on first use of Line, so the main window's graphics device must already exist by
        /// then. Vertex colors are enabled because each vertex carries its own color.
        /// </summary>
        static Line()
        {
            ef3D = new BasicEffect(Interface.MainWindow.GraphicsDevice);
            ef3D.VertexColorEnabled = true;

            lineList = new Dictionary<string, LineNode>();
        }

        /// <summary>
        /// キーを指定してLineの追加
        /// 同じキーが指定された場合は上書き
        /// </summary>
        public static void AddLine(string key, LineNode.DrawType drawType, LineNode.ChangeDrawFlgType changeDrawFlgType, Vector3 p1, Vector3 p2, Color col1, Color col2)
        {
            // Replacing the node rather than updating it resets drawFlg to false, so an
            // overwritten line stays hidden until LineSwitch turns it on again.
            if (lineList.ContainsKey(key) == true)
                lineList[key] = new LineNode(drawType, changeDrawFlgType, new VertexPositionColor(p1, col1), new VertexPositionColor(p2, col2));
            else
                lineList.Add(key, new LineNode(drawType, changeDrawFlgType, new VertexPositionColor(p1, col1), new VertexPositionColor(p2, col2)));
        }

        /// <summary>
        /// 座標の変更
        /// </summary>
        public static void ChangeLinePos(string key, Vector3 st, Vector3 ed)
        {
            if (lineList.ContainsKey(key) == false)
                return;

            // LineNode is a class, so these writes change the stored node's vertex positions in
            // place and keep its colors. Unknown keys are ignored.
            lineList[key].p1.Position = st;
            lineList[key].p2.Position = ed;
        }

        /// <summary>
        /// ラインの描画フラグを変更
        /// </summary>
        public static void LineSwitch(string key, bool flg)
        {
            if (lineList.ContainsKey(key) == false)
                return;
            lineList[key].drawFlg = flg;
        }

        public static void BeforeDraw(XNAObject.MainGraphicDeviceDrawType drawType)
        {
            // The first loop counts this phase's visible lines so the vertex array can be sized
            // exactly and an empty draw skipped.
            int cnt = 0;
            foreach (var val in lineList.Values)
            {
                if (val.drawFlg == true && val.drawType == LineNode.DrawType.BeforeDraw)
                    cnt++;
            }

            int num = 0;
            if (cnt != 0)
            {
                // Each line takes two vertices. With 3 visible lines the array holds 6 vertices in
                // dictionary enumeration order, and the draw call is given 3 primitives.
                VertexPositionColor[] lineArray = new VertexPositionColor[cnt * 2];
                foreach (var val in lineList.Values)
                {
                    if (val.drawFlg == true && val.drawType == LineNode.DrawType.BeforeDraw)
                    {
                        lineArray[num++] = val.p1;
                        lineArray[num++] = val.p2;
                    }
                }
                // Both passes share one effect, so view and projection are set again before every
                // draw.
                if (EffectAdmin.GetUseCustomCameraFlg(drawType))
                {
                    ef3D.View = CustomCamera.view;
                    ef3D.Projection = CustomCamera.projection;
                }
                else
                {
                    ef3D.View = Camera.view;
                    ef3D.Projection = Camera.projection;
                }
                ef3D.CurrentTechnique.Passes[0].Apply();
                Interface.MainWindow.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, lineArray, 0, cnt);
            }           

            // This loop runs whether or not anything was drawn and hides every Once line of this
            // phase. Manual lines keep their flag until LineSwitch changes it.
            foreach (var val in lineList.Values)
            {
                if (val.drawType == LineNode.DrawType.BeforeDraw && val.changeDrawFlgType == LineNode.ChangeDrawFlgType.Once)
                    val.drawFlg = false;
            }
        }

        /// <summary>
        /// Follows the same steps as BeforeDraw, but for lines whose DrawType is AfterDraw.
        /// </summary>
        public static void AterDraw(XNAObject.MainGraphicDeviceDrawType drawType)
        {
            int cnt = 0;
            foreach (var val in lineList.Values)
            {
                if (val.drawFlg == true && val.drawType == LineNode.DrawType.AfterDraw)
                    cnt++;
            }

            int num = 0;
            if (cnt != 0)
            {
                VertexPositionColor[] lineArray = new VertexPositionColor[cnt * 2];
                foreach (var val in lineList.Values)
                {
                    if (val.drawFlg == true && val.drawType == LineNode.DrawType.AfterDraw)
                    {
                        lineArray[num++] = val.p1;
                        lineArray[num++] = val.p2;
                    }
                }
                if (EffectAdmin.GetUseCustomCameraFlg(drawType))
                {
                    ef3D.View = CustomCamera.view;
                    ef3D.Projection = CustomCamera.projection;
                }
                else
                {
                    ef3D.View = Camera.view;
                    ef3D.Projection = Camera.projection;
                }
                ef3D.CurrentTechnique.Passes[0].Apply();
                Interface.MainWindow.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, lineArray, 0, cnt);
            }

            foreach (var val in lineList.Values)
            {
                if (val.drawType == LineNode.DrawType.AfterDraw && val.changeDrawFlgType == LineNode.ChangeDrawFlgType.Once)
                    val.drawFlg = false;
            }
        }
    }

    public class LineNode
    {
        public enum ChangeDrawFlgType { Once, Manual }
        public enum DrawType { AfterDraw, BeforeDraw }
        /// <summary>
        /// The constructor does not set this flag, so it starts false and the line is not drawn
        /// until switched on.
        /// </summary>
        public bool drawFlg;
        public VertexPositionColor p1;
        public VertexPositionColor p2;
        public DrawType drawType;
        public ChangeDrawFlgType changeDrawFlgType;

        public LineNode(DrawType drawType, ChangeDrawFlgType changeDrawFlgType, VertexPositionColor p1, VertexPositionColor p2)
        {
            this.p1 = p1;
            this.p2 = p2;
            this.drawType = drawType;
            this.changeDrawFlgType = changeDrawFlgType;
        }
    }
}
