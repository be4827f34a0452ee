/*
 * Draws the main view's background as vertex-colored geometry at the far clip distance. The static
 * constructor sets up an orthographic 1x1 effect and builds the first buffers. ApplyColor rebuilds
 * the vertex and index buffers from the saved background type and colors, so it must run again
 * after those settings change. Draw clears the target and renders whichever buffers are current.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DesignDoll {
	using MainWindow = Interface.MainWindow;
	using Properties = Interface.Properties;

	class BackGround {
		static private BasicEffect effect;
		static private VertexPositionColor[] vData;
		static private short[] iData;
		static private VertexBuffer vb;
		static private IndexBuffer ib;
		/// <summary>
		/// Segment count of the radial layout: each step turns 11.25 degrees, giving 65 vertices
		/// and 288 indices, well within short range.
		/// </summary>
		static private int CIRCLE_COUNT = 32;
		/// <summary>
		/// Replaces vData, iData, vb and ib; types 0 and 1 build a quad, while 2 and any
		/// unrecognized type build the radial layout.
		/// </summary>
		static public void ApplyColor() {
			switch (Properties.Settings.Default.BackgroundType) {
				case 0:
					vData = new VertexPositionColor[4];
					// Triangles (0,2,1) and (1,2,3) cover the unit square, which fills the 1x1
					// orthographic view.
					iData = new short[6] { 0, 2, 1, 1, 2, 3 };
					vData[0] = new VertexPositionColor(new Vector3(-0.5f, -0.5f, -MainWindow.ViewMaxfar), Properties.Settings.Default.MainViewBackGroundColor1);
					vData[1] = new VertexPositionColor(new Vector3( 0.5f, -0.5f, -MainWindow.ViewMaxfar), Properties.Settings.Default.MainViewBackGroundColor1);
					vData[2] = new VertexPositionColor(new Vector3(-0.5f,  0.5f, -MainWindow.ViewMaxfar), Properties.Settings.Default.MainViewBackGroundColor1);
					vData[3] = new VertexPositionColor(new Vector3( 0.5f,  0.5f, -MainWindow.ViewMaxfar), Properties.Settings.Default.MainViewBackGroundColor1);
					break;
				case 1:
					vData = new VertexPositionColor[4];
					iData = new short[6] { 0, 2, 1, 1, 2, 3 };
					// The bottom edge takes the second color and the top the first, so the quad
					// shades vertically.
					vData[0] = new VertexPositionColor(new Vector3(-0.5f, -0.5f, -MainWindow.ViewMaxfar), Properties.Settings.Default.MainViewBackGroundColor2);
					vData[1] = new VertexPositionColor(new Vector3( 0.5f, -0.5f, -MainWindow.ViewMaxfar), Properties.Settings.Default.MainViewBackGroundColor2);
					vData[2] = new VertexPositionColor(new Vector3(-0.5f,  0.5f, -MainWindow.ViewMaxfar), Properties.Settings.Default.MainViewBackGroundColor1);
					vData[3] = new VertexPositionColor(new Vector3( 0.5f,  0.5f, -MainWindow.ViewMaxfar), Properties.Settings.Default.MainViewBackGroundColor1);
					break;
				default:
				case 2:
					vData = new VertexPositionColor[CIRCLE_COUNT * 2 + 1];
					// sqrt(2)/2 ≈ 0.707 is half the diagonal of the 1x1 view, so a ring at that
					// radius reaches its corners; the outer ring scales this by the radius
					// setting.
					Vector3 outerPos = new Vector3(0, (float)(Math.Sqrt(2) / 2f) * Properties.Settings.Default.BackgroundCircleRadius, -MainWindow.ViewMaxfar);
					Vector3 middlePos = new Vector3(0, (float)(Math.Sqrt(2) / 2f), -MainWindow.ViewMaxfar);
					float rad = MathHelper.ToRadians(360.0f / CIRCLE_COUNT);
					for (int i = 0 ; i < CIRCLE_COUNT ; i++) {
						// The outer ring fills indices 0..31, the middle ring 32..63, and the
						// center is 64.
						vData[i] = new VertexPositionColor(Vector3.Transform(outerPos, Quaternion.CreateFromAxisAngle(Vector3.Backward, rad * i)), Properties.Settings.Default.MainViewBackGroundColor2);
					}
					for (int i = 0 ; i < CIRCLE_COUNT ; i++) {
						vData[CIRCLE_COUNT + i] = new VertexPositionColor(Vector3.Transform(middlePos, Quaternion.CreateFromAxisAngle(Vector3.Backward, rad * i)), Properties.Settings.Default.MainViewBackGroundColor3);
					}
					vData[CIRCLE_COUNT * 2 + 0] = new VertexPositionColor(new Vector3(0, 0, -MainWindow.ViewMaxfar), Properties.Settings.Default.MainViewBackGroundColor1);
					// Nine indices per segment: outer i, center and outer i+1, then two triangles
					// joining outer i and i+1 with middle i and i+1.
					iData = new short[9 * CIRCLE_COUNT];
					short outerCenterIndex = (short)(CIRCLE_COUNT * 2);
					for (int i = 0 ; i < CIRCLE_COUNT ; i++) {
						short nextIndex = (short)(i + 1);
						short nextmiddleIndex = (short)(i + CIRCLE_COUNT);
						short nextmiddleIndex2 = (short)(i + CIRCLE_COUNT + 1);
						// The last segment wraps: for i = 31, the next outer vertex is 0 and the
						// next middle vertex is 32, not 64, which is the center.
						if (i + 1 == CIRCLE_COUNT) {
							 nextIndex = 0;
							 nextmiddleIndex2 = (short)CIRCLE_COUNT;
						}
						const int COUNT = 0;
						iData[i * 9 + 0] = (short)(i + COUNT);
						iData[i * 9 + 1] = outerCenterIndex;
						iData[i * 9 + 2] = (short)(nextIndex);
						iData[i * 9 + 3] = nextmiddleIndex;
						iData[i * 9 + 4] = (short)(i + COUNT);
						iData[i * 9 + 5] = (short)(nextmiddleIndex2);
						iData[i * 9 + 6] = (short)(nextmiddleIndex2);
						iData[i * 9 + 7] = (short)(i + COUNT);
						iData[i * 9 + 8] = (short)(nextIndex);
					}
					break;
			}
			vb = new VertexBuffer(MainWindow.GraphicsDevice, typeof(VertexPositionColor), vData.Length, BufferUsage.None);
			vb.SetData(vData);
			ib = new IndexBuffer(MainWindow.GraphicsDevice, IndexElementSize.SixteenBits, iData.Length, BufferUsage.None);
			ib.SetData(iData);
		}
		/// <summary>
		/// When the white-background box is checked, it clears to white and draws nothing else.
		/// </summary>
		static public void Draw() {
			if (MainWindow.window.WhiteBackgroundCheckBox.IsChecked == true) {
				MainWindow.GraphicsDevice.Clear(Color.White);
				return;
			}
			else {
				MainWindow.GraphicsDevice.Clear(Color.Black);
			}
			MainWindow.GraphicsDevice.SetVertexBuffer(vb);
			MainWindow.GraphicsDevice.Indices = ib;
			// エフェクトの適用
			effect.CurrentTechnique.Passes[0].Apply();
			switch (Properties.Settings.Default.BackgroundType) {
				case 0:
				case 1:
					// The length checks keep a draw from using buffers built for another type; a
					// type outside 0 to 2 draws nothing.
					if (vData.Length == 4) {
						MainWindow.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 4, 0, 2);
					}
					break;
				case 2:
					int vertexCount = CIRCLE_COUNT * 2 + 1;
					if (vData.Length == vertexCount) {
						// Draws 32*3 = 96 triangles from 65 vertices.
						MainWindow.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertexCount, 0, CIRCLE_COUNT * 3);
					}
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// Runs before the class is first used, so MainWindow.GraphicsDevice must already exist.
		/// </summary>
		static BackGround() {
			effect = new BasicEffect(MainWindow.GraphicsDevice);
			effect.VertexColorEnabled = true;
			// The camera at the origin looks down -Z, so vertices at z = -ViewMaxfar sit at the
			// projection's far distance.
			effect.View = Matrix.CreateLookAt(Vector3.Zero, Vector3.Forward, Vector3.Up);
			effect.Projection = Matrix.CreateOrthographic(1, 1, 1, MainWindow.ViewMaxfar);
			BackGround.ApplyColor();
		}
	}
}
