/*
 * Keeps a static debug overlay of keyed text lines and keyed coloured line segments, and draws it
 * each time Draw is called, but only while drawSwitch is on. Segments in point3DList are projected
 * with the shared Camera view and projection. Segments in point2DList go through an effect whose
 * matrices are left at their defaults. Strings are listed down the top-left corner. The static
 * constructor builds its effects from Interface.MainWindow.GraphicsDevice, so that device must
 * exist before any member of this class is first touched. A separate stopwatch pair times a block
 * of code and prints the result to the console.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;
using System.Collections.Generic;

namespace DesignDoll
{
    public static class MyDebug
    {
        /// <summary>
        /// Keyed by label, so setting the same key again replaces its text instead of adding a
        /// second line.
        /// </summary>
        private static Dictionary<string, string> debugStringList;
        private static Dictionary<int, Point3DPair> point3DList;
        /// <summary>
        /// Holds the same pair type as point3DList but is drawn through ef2D, with no camera
        /// matrices applied.
        /// </summary>
        private static Dictionary<int, Point3DPair> point2DList;
        private static BasicEffect ef3D;
        /// <summary>
        /// BasicEffect matrices default to identity, so points drawn with this effect are read as
        /// clip-space coordinates.
        /// </summary>
        private static BasicEffect ef2D;

        static Stopwatch sw = new Stopwatch();

        static MyDebug()
        {
            ef3D = new BasicEffect(Interface.MainWindow.GraphicsDevice);
            ef2D = new BasicEffect(Interface.MainWindow.GraphicsDevice);
            ef3D.VertexColorEnabled = true;
            ef2D.VertexColorEnabled = true;
            debugStringList = new Dictionary<string, string>();
            point3DList = new Dictionary<int, Point3DPair>();
            point2DList = new Dictionary<int, Point3DPair>();
            drawSwitch = false;
        }

        public static bool drawSwitch;
        public static void drawOnOff()
        {
            if(drawSwitch) drawSwitch = false;
            else drawSwitch = true;
        }

        public static void Stopwatch_Start()
        {
            sw.Start();
        }

        /// <summary>
        /// Prints the time since Stopwatch_Start, then resets to zero so the next start measures a
        /// fresh interval rather than adding to this one.
        /// </summary>
        public static void Stopwatch_Stop()
        {
            sw.Stop();
            TimeSpan dt = sw.Elapsed;
            Console.WriteLine(dt);
            sw.Reset();
        }

        public static void setString(string key, string message)
        {
            if(debugStringList.ContainsKey(key)) debugStringList[key] = message;
            else debugStringList.Add(key, message);
        }

        public static void eraseString(string key)
        {
            if(debugStringList.ContainsKey(key)) debugStringList.Remove(key);
        }

        /// <summary>
        /// The default colours run from green at p1 to yellow at p2, so the direction of each
        /// segment can be seen.
        /// </summary>
        public static void setPoint3DPair(int key, Vector3 p1, Vector3 p2)
        {
            if(point3DList.ContainsKey(key))
                point3DList[key] = new Point3DPair(new VertexPositionColor(p1, Color.Green) , new VertexPositionColor(p2  , Color.Yellow));
            else
                point3DList.Add(key, new Point3DPair(new VertexPositionColor(p1, Color.Green), new VertexPositionColor(p2, Color.Yellow)));
        }

        public static void setPoint3DPair(int key, Vector3 p1, Vector3 p2, Color col1, Color col2)
        {
            if(point3DList.ContainsKey(key))
                point3DList[key] = new Point3DPair(new VertexPositionColor(p1, col1), new VertexPositionColor(p2, col2));
            else
                point3DList.Add(key, new Point3DPair(new VertexPositionColor(p1, col1), new VertexPositionColor(p2, col2)));
        }

        public static void erasePoint3D(int key)
        {
            if(point3DList.ContainsKey(key)) point3DList.Remove(key);
        }

        public static void erasePoint2D(int key)
        {
            if(point2DList.ContainsKey(key)) point2DList.Remove(key);
        }

        public static void allErasePoint3D()
        {
            point3DList.Clear();
        }

        public static void allErasePoint2D()
        {
            point2DList.Clear();
        }

        /// <summary>
        /// Draws 3D lines first, then 2D lines, then text, so the text always ends up on top.
        /// </summary>
        public static void Draw()
        {
            if(!drawSwitch) return;

            int i = 0;
            int n = point3DList.Count;

            if(n != 0)
            {
                // Each pair gives two vertices, and a LineList takes them two at a time. For
                // example, 3 pairs fill 6 vertices and draw 3 lines, which is why n is passed as
                // the primitive count.
                VertexPositionColor[] list3D = new VertexPositionColor[n*2];
                foreach(KeyValuePair<int,Point3DPair> pair in point3DList)
                {
                    list3D[i++] = (pair.Value.p1);
                    list3D[i++] = (pair.Value.p2);
                }
                // Only the depth buffer is cleared, so the debug lines show over the scene
                // geometry while the colour already drawn stays. The colour argument has no effect
                // here.
                Interface.MainWindow.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.CornflowerBlue, 1.0f, 0);
                ef3D.View = Camera.view;
                ef3D.Projection = Camera.projection;
                ef3D.CurrentTechnique.Passes[0].Apply();
                Interface.MainWindow.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, list3D, 0, n);
            }

            if((n = point2DList.Count) != 0)
            {
                VertexPositionColor[] list2D = new VertexPositionColor[n*2];
                i = 0;
                foreach(KeyValuePair<int,Point3DPair> pair in point2DList)
                {
                    list2D[i++] = (pair.Value.p1);
                    list2D[i++] = (pair.Value.p2);
                }
                ef2D.CurrentTechnique.Passes[0].Apply();
                Interface.MainWindow.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, list2D, 0, n);
            }

             if(debugStringList.Count != 0)
             {
                XNAObject.MySpriteBatch.Begin();
                // Text starts 20 pixels from the top and moves down 20 per entry, so the third
                // entry is drawn at y = 60.
                i = 20;
                foreach(KeyValuePair<string, string> pair in debugStringList)
                {
                    XNAObject.MySpriteBatch.DrawString(Contents.debugFont, pair.Key + ":" + pair.Value, new Vector2(20.0f  , (float)i), Color.Black);
                    // The same text is drawn again one pixel right and down in white over the
                    // black copy, so the black shows as an outline that keeps it readable on any
                    // background.
                    XNAObject.MySpriteBatch.DrawString(Contents.debugFont, pair.Key + ":" + pair.Value, new Vector2(21.0f  , (float)(i+1)), Color.White);
                    i+=20;
                }
                XNAObject.MySpriteBatch.End();
                // SpriteBatch leaves its own depth-stencil state on the device, so it is set back
                // here before later 3D drawing.
                Interface.MainWindow.setDefaultDepthStencilState();
            }
        }

        private class Point3DPair
        {
            public VertexPositionColor p1;
            public VertexPositionColor p2;

            public Point3DPair(VertexPositionColor p1, VertexPositionColor p2)
            {
                this.p1 = p1;
                this.p2 = p2;
            }
        }
    }
}
