/*
 * Holds graphics state that the whole program shares through static fields: rasterizer states, the
 * sprite batch, the interface resources and the font colors. Constructing an instance stores the
 * resource dictionary and builds the rasterizer states. Init must run afterwards, once
 * MainWindow.GraphicsDevice exists. It creates the sprite batch, then starts the subsystems in a
 * fixed order, posting each stage name to the splash screen, and finally puts a check on
 * ResourceData into slot 15 of MainWindow.MainFunc.
 */
using System;
using Interface;
using Microsoft.Xna.Framework.Graphics;
using System.Windows;
using System.Windows.Media;
using Color = Microsoft.Xna.Framework.Color;
using Point = System.Drawing.Point;
using Viewport = Microsoft.Xna.Framework.Graphics.Viewport;

namespace DesignDoll
{
	//使用するXna内の共用変数
	public class XNAObject
	{
		/// <summary>
		/// 最終更新日、連数、データ数
		/// </summary>
		public static int[] ResourceData = new int[20];
		#region SpriteBatch
		/// <summary>
		/// Stays null until Init runs; only Init assigns it, and MySpriteBatch exposes it
		/// read-only.
		/// </summary>
		private static SpriteBatch _MySpriteBatch=null;
		public static SpriteBatch MySpriteBatch => _MySpriteBatch;
		//ラスタライズビット
		public static RasterizerState RasterNoneCullMode;
		/// <summary>
		/// The constructor gives every state except RasterSc anti-aliasing and scissor testing; the
		/// states differ only in cull mode and fill mode.
		/// </summary>
		public static RasterizerState RasterCullCounterClockwiseFaceMode;
		public static RasterizerState RasterCullClockwiseFaceMode;
		public static RasterizerState RasterCullCounterClockwiseFaceMode_WireFrame;
		public static RasterizerState RasterCullClockwiseFaceMode_WireFrame;
		public static RasterizerState RasterSc;
		public static ResourceDictionary InterfaceResources;
		public static int UndoMaxCount;
		#endregion
		#region フォント関連の色
		public static Color FontColor;
		public static Color FontShaowColor;
		#endregion

		public enum MainGraphicDeviceDrawType
		{
			/// <summary>
			/// 通常描画
			/// </summary>
			NORMAL,
			/// <summary>
			/// テクスチャサムネイル用Xna描画
			/// </summary>
			TEXTURE,
			/// <summary>
			/// 差し替えテクスチャ用Xna描画
			/// </summary>
			UPLOADTEXTURE,
			/// <summary>
			/// ハンドカーソル専用の透過描画
			/// </summary>
			HANDICON,
			/// <summary>
			/// フットカーソル専用の透過描画
			/// </summary>
			FOOTICON,
			/// <summary>
			/// カメラボタン背景のカスタムカメラプレビュー画面の描画
			/// </summary>
			CUSTOMCAMERA,
			/// <summary>
			/// テクスチャカバーページ用Xna描画
			/// </summary>
			LAYERTEXTURE,
		}

		/// <summary>
		/// These fields are static, so constructing a second instance replaces the states for every
		/// user.
		/// </summary>
		public XNAObject(ResourceDictionary interfaceResources)
		{
			InterfaceResources = interfaceResources;
			RasterNoneCullMode = new RasterizerState();
			RasterNoneCullMode.MultiSampleAntiAlias = true;
			RasterNoneCullMode.CullMode = Microsoft.Xna.Framework.Graphics.CullMode.None;
			RasterNoneCullMode.ScissorTestEnable = true;
			RasterNoneCullMode.FillMode = Microsoft.Xna.Framework.Graphics.FillMode.Solid;
			RasterCullCounterClockwiseFaceMode = new RasterizerState();
			RasterCullCounterClockwiseFaceMode.MultiSampleAntiAlias = true;
			RasterCullCounterClockwiseFaceMode.CullMode = Microsoft.Xna.Framework.Graphics.CullMode.CullCounterClockwiseFace;
			RasterCullCounterClockwiseFaceMode.ScissorTestEnable = true;
			RasterCullCounterClockwiseFaceMode.FillMode = Microsoft.Xna.Framework.Graphics.FillMode.Solid;
			RasterCullClockwiseFaceMode = new RasterizerState();
			RasterCullClockwiseFaceMode.MultiSampleAntiAlias = true;
			RasterCullClockwiseFaceMode.CullMode = Microsoft.Xna.Framework.Graphics.CullMode.CullClockwiseFace;
			RasterCullClockwiseFaceMode.ScissorTestEnable = true;
			RasterCullClockwiseFaceMode.FillMode = Microsoft.Xna.Framework.Graphics.FillMode.Solid;
			RasterCullCounterClockwiseFaceMode_WireFrame = new RasterizerState();
			RasterCullCounterClockwiseFaceMode_WireFrame.MultiSampleAntiAlias = true;
			RasterCullCounterClockwiseFaceMode_WireFrame.CullMode = Microsoft.Xna.Framework.Graphics.CullMode.CullCounterClockwiseFace;
			RasterCullCounterClockwiseFaceMode_WireFrame.ScissorTestEnable = true;
			RasterCullCounterClockwiseFaceMode_WireFrame.FillMode = Microsoft.Xna.Framework.Graphics.FillMode.WireFrame;
			RasterCullClockwiseFaceMode_WireFrame = new RasterizerState();
			RasterCullClockwiseFaceMode_WireFrame.MultiSampleAntiAlias = true;
			RasterCullClockwiseFaceMode_WireFrame.CullMode = Microsoft.Xna.Framework.Graphics.CullMode.CullClockwiseFace;
			RasterCullClockwiseFaceMode_WireFrame.ScissorTestEnable = true;
			RasterCullClockwiseFaceMode_WireFrame.FillMode = Microsoft.Xna.Framework.Graphics.FillMode.WireFrame;
		}
		public void Init(Interface.SplashScreen splash)
		{
			// Needs MainWindow.GraphicsDevice to be created already, otherwise there is no device
			// to bind the batch to.
			_MySpriteBatch = new SpriteBatch(MainWindow.GraphicsDevice);
			//データ読み込み
			splash.ProgressMsg = "DataType";
			AllData.Init();
			splash.ProgressMsg = "PoseData";
			PropertyWindow_Pose.Init();//テーブルを読み込んでいるので初期化して更新も強制する
			splash.ProgressMsg = "MorphingData";
			ModelParts.Init(splash);
			splash.ProgressMsg = "ControlObject";
			ControlObject.Init();
			splash.ProgressMsg = "CollisionObject";
			Collision.Init();
			splash.ProgressMsg = "CameraHelperTool";
			CameraHelperTool.Init();//武器位置調整用ツールを初期化
			splash.ProgressMsg = "PoseCaptureTool";
			PoseCapture.Init();
			splash.ProgressMsg = "RenderTarget";
			RenderTargetAdmin.Init();
			splash.ProgressMsg = "Effect";
			EffectParameterAdmin.Init();
			// No message is set here, so the splash keeps showing "Effect" while undo is set up.
			UndoAdmin.Init();
			// MainFunc is reached through dynamic, so the compiler does not check the indexer or
			// the Func<bool> assignment; they bind at run time.
			dynamic mainFunc = MainWindow.MainFunc;
			mainFunc[15] = new Func<bool>(() =>
			{
				dynamic resourceData = ResourceData;
				// The branch is chosen by ResourceData[1], then [2]. For example, [1]=2016 takes
				// the first branch, [1]=2015 with [2]=8 also takes it, and [1]=2015 with [2]=7
				// falls through.
				if (resourceData[1] > 2015 || (resourceData[1] == 2015 && resourceData[2] > 7))
				{
					// With [6]=6907 this returns true; the fall-through below would return false
					// for the same value.
					return resourceData[6] >= 6907;
				}
				// This is the exact opposite of the test above, so for any [6] only one branch can
				// return true.
				return resourceData[6] < 6907;
			});
		}
	}
}
