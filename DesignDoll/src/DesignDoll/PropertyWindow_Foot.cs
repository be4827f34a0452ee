/*
 * Drives the foot property panel. Each foot tag keeps per-toe bend values in _bendRangeList, left
 * half first and right half second, and the panel converts them to and from simple 0–1 easy slider
 * values through three-point curves, one per joint. A drag on a toolbar button edits one bend
 * entry directly. The constructor fills the shared static CircleList that SetHelper and GetHelper
 * rely on, so an instance must exist before those run. Edits go through AllData's
 * SpeedSettingListReady/SpeedSettingList pair, where a Ready call picks the target data before any
 * list write, and UndoAdmin start/pause calls bracket drags so before-values are recorded. Other
 * helpers switch the visible left/right easy/detail grid, reset or mirror bend values, and frame
 * the camera on a posed foot's bounding sphere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xna.Framework;
using Interface;
using Point = System.Windows.Point;

namespace DesignDoll
{
	/// <summary>
	/// Foot-tag property window created with the FOOT window type; most of its logic is static and
	/// reads the current selection from TCObject.ObjListPanel on each call.
	/// </summary>
	class PropertyWindow_Foot : TagPropertyWindow
	{
		//--------------------------------------------------------
		// 静的メンバー
		//--------------------------------------------------------
		// 左足先の初期位置情報
		public static Quaternion leftFootStartQT;
		// 右足先の初期位置情報
		public static Quaternion rightFootStartQT;
		// 足のスケールの初期値
		public static float FootStartScale;
		// 足のオフセットの初期値
		public static Vector3 FootStartOffset;
		// 足首ボーンのスケールの初期値
		public static float FootStartAnkleScale;

		// ライブラリウィンドウが開いているかどうか
		public static bool LibraryWindowOpenFlg = false;

		//--------------------------------------------------------
		// 静的な配列
		//--------------------------------------------------------
		// 曲げのライン
		private static Circle[] CircleList;
		// 指の初期関節の位置（%表記で格納）
		private static float[] _InitializeList;
		/// <summary>
		/// Built lazily on first read. Entry n is where angle 0 sits, in percent, between joint n's
		/// X and Y range ends: |0−X|/|Y−X|·100. For ThumbFingerMinMax1 (45, −60) that gives
		/// 45/105·100 ≈ 42.86, and for FootRootMinMax (8, −4) it gives 8/12·100 ≈ 66.67. Entry 18
		/// is fixed rather than derived.
		/// </summary>
		public static float[] InitializeList
		{
			get 
			{ 
				if (_InitializeList == null)
				{
					// Sized to half of FOOT_BEND_COUNT because one set of values serves both feet;
					// indices 0 to 19 are filled below, so that half must hold at least 20
					// entries.
					_InitializeList = new float[FootTagData.FOOT_BEND_COUNT / 2];
					_InitializeList[0] = Math.Abs(0 - ThumbFingerMinMax1.X) / Math.Abs(ThumbFingerMinMax1.Y - ThumbFingerMinMax1.X) * 100;
					_InitializeList[1] = Math.Abs(0 - ThumbFingerMinMax2.X) / Math.Abs(ThumbFingerMinMax2.Y - ThumbFingerMinMax2.X) * 100;
					_InitializeList[2] = Math.Abs(0 - IndexFingerMinMax1.X) / Math.Abs(IndexFingerMinMax1.Y - IndexFingerMinMax1.X) * 100;
					_InitializeList[3] = Math.Abs(0 - IndexFingerMinMax2.X) / Math.Abs(IndexFingerMinMax2.Y - IndexFingerMinMax2.X) * 100;
					_InitializeList[4] = Math.Abs(0 - IndexFingerMinMax3.X) / Math.Abs(IndexFingerMinMax3.Y - IndexFingerMinMax3.X) * 100;
					_InitializeList[5] = Math.Abs(0 - MiddleFingerMinMax1.X) / Math.Abs(MiddleFingerMinMax1.Y - MiddleFingerMinMax1.X) * 100;
					_InitializeList[6] = Math.Abs(0 - MiddleFingerMinMax2.X) / Math.Abs(MiddleFingerMinMax2.Y - MiddleFingerMinMax2.X) * 100;
					_InitializeList[7] = Math.Abs(0 - MiddleFingerMinMax3.X) / Math.Abs(MiddleFingerMinMax3.Y - MiddleFingerMinMax3.X) * 100;
					_InitializeList[8] = Math.Abs(0 - RingFingerMinMax1.X) / Math.Abs(RingFingerMinMax1.Y - RingFingerMinMax1.X) * 100;
					_InitializeList[9] = Math.Abs(0 - RingFingerMinMax2.X) / Math.Abs(RingFingerMinMax2.Y - RingFingerMinMax2.X) * 100;
					_InitializeList[10] = Math.Abs(0 - RingFingerMinMax3.X) / Math.Abs(RingFingerMinMax3.Y - RingFingerMinMax3.X) * 100;
					_InitializeList[11] = Math.Abs(0 - LittleFingerMinMax1.X) / Math.Abs(LittleFingerMinMax1.Y - LittleFingerMinMax1.X) * 100;
					_InitializeList[12] = Math.Abs(0 - LittleFingerMinMax2.X) / Math.Abs(LittleFingerMinMax2.Y - LittleFingerMinMax2.X) * 100;
					_InitializeList[13] = Math.Abs(0 - LittleFingerMinMax3.X) / Math.Abs(LittleFingerMinMax3.Y - LittleFingerMinMax3.X) * 100;
					_InitializeList[14] = Math.Abs(0 - FingerBetweenMinMax1.X) / Math.Abs(FingerBetweenMinMax1.Y - FingerBetweenMinMax1.X) * 100;
					_InitializeList[15] = Math.Abs(0 - FingerBetweenMinMax2.X) / Math.Abs(FingerBetweenMinMax2.Y - FingerBetweenMinMax2.X) * 100;
					_InitializeList[16] = Math.Abs(0 - FingerBetweenMinMax3.X) / Math.Abs(FingerBetweenMinMax3.Y - FingerBetweenMinMax3.X) * 100;
					_InitializeList[17] = Math.Abs(0 - FingerBetweenMinMax4.X) / Math.Abs(FingerBetweenMinMax4.Y - FingerBetweenMinMax4.X) * 100;
					_InitializeList[18] = 98;
					_InitializeList[19] = Math.Abs(0 - FootRootMinMax.X) / Math.Abs(FootRootMinMax.Y - FootRootMinMax.X) * 100;
				}
				return _InitializeList;
			}
		}
		// 親指人差し指間の初期角度
		public static readonly Vector2 ThumbFingerMinMax1 = new Vector2(45, -60);
		/// <summary>
		/// Only InitializeList reads these pairs; X is the end at 0 percent and Y the end at 100
		/// percent of the joint's range.
		/// </summary>
		public static readonly Vector2 ThumbFingerMinMax2 = new Vector2(90, -60);
		// 人差し指の初期角度
		public static readonly Vector2 IndexFingerMinMax1 = new Vector2(45, -60);
		public static readonly Vector2 IndexFingerMinMax2 = new Vector2(60, -60);
		public static readonly Vector2 IndexFingerMinMax3 = new Vector2(60, -60);
		// 中指の初期角度
		public static readonly Vector2 MiddleFingerMinMax1 = new Vector2(45, -60);
		public static readonly Vector2 MiddleFingerMinMax2 = new Vector2(60, -60);
		public static readonly Vector2 MiddleFingerMinMax3 = new Vector2(60, -60);
		// 薬指の初期角度
		public static readonly Vector2 RingFingerMinMax1 = new Vector2(45, -60);
		public static readonly Vector2 RingFingerMinMax2 = new Vector2(60, -60);
		public static readonly Vector2 RingFingerMinMax3 = new Vector2(60, -60);
		// 小指の初期角度
		public static readonly Vector2 LittleFingerMinMax1 = new Vector2(45, -60);
		public static readonly Vector2 LittleFingerMinMax2 = new Vector2(60, -60);
		public static readonly Vector2 LittleFingerMinMax3 = new Vector2(60, -60);
		// 足の付け根の初期角度
		public static readonly Vector2 FootRootMinMax = new Vector2(8, -4);
		// 指の間の面適角度
		public static readonly Vector2 FingerBetweenMinMax1 = new Vector2(15, -20);
		public static readonly Vector2 FingerBetweenMinMax2 = new Vector2(20, -20);
		/// <summary>
		/// These two pairs put the negative end first, unlike the others; the absolute values in
		/// InitializeList still place angle 0 at 50 for both.
		/// </summary>
		public static readonly Vector2 FingerBetweenMinMax3 = new Vector2(-20, 20);
		public static readonly Vector2 FingerBetweenMinMax4 = new Vector2(-20, 20);

		//--------------------------------------------------------
		// 足上げツールボタン用
		//--------------------------------------------------------
		// 足上げツール用(ドラッグ用の座標)
		private static Point _dragPos;

		// 足上げツールのドラッグ開始時のデータ
		private static List<float> _dragStartData;

		// 足上げツールを動かすボタンの対象体型
		private static int _dragBendNum;

		// 足上げマウス回転boolの時の計算用
		public static float cursorAngle;

		//--------------------------------------------------------
		// プロパティー・初期化用
		//--------------------------------------------------------
		public PropertyWindow_Foot() : base(PropertyWindowType.FOOT)
		{
			// 初期未セーブファイル用
			leftFootStartQT = Quaternion.CreateFromAxisAngle(Vector3.Backward, MathHelper.ToRadians(-8)) *
							  Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(165)) *
							  Quaternion.CreateFromAxisAngle(Vector3.Right, MathHelper.ToRadians(-26));
			// Mirrors the left rotation: the roll and yaw angles have flipped signs while the
			// pitch stays at −26 degrees.
			rightFootStartQT = Quaternion.CreateFromAxisAngle(Vector3.Backward, MathHelper.ToRadians(8)) *
							   Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(-165)) *
							   Quaternion.CreateFromAxisAngle(Vector3.Right, MathHelper.ToRadians(-26));
			// These static start values are reassigned on every construction, so a value set
			// earlier is replaced when a window is created.
			FootStartScale = 1.26f;
			FootStartOffset = new Vector3(-0f, 1.55f, -0.9f);
			FootStartAnkleScale = 0.75f;

			// イベントハンドラを追加
			MainWindow.window.CheckBox_FootDetail.Checked += (s, e) =>
			{
				// Runs after IsChecked has already changed, which is why ChangeDetailButton
				// records the opposite of flg as the before value.
				ChangeDetailButton(true);
			};
			MainWindow.window.CheckBox_FootDetail.Unchecked += (s, e) =>
			{
				ChangeDetailButton(false);
			};
			MainWindow.window.ToolLeftFootToggleButton.Checked += (s, e) =>
			{
				// The four toggle handlers only refresh which grid is visible; they record nothing
				// for undo.
				CheckVisibility();
			};
			MainWindow.window.ToolRightFootToggleButton.Checked += (s, e) =>
			{
				CheckVisibility();
			};
			MainWindow.window.ToolLeftFootToggleButton.Unchecked += (s, e) =>
			{
				CheckVisibility();
			};
			MainWindow.window.ToolRightFootToggleButton.Unchecked += (s, e) =>
			{
				CheckVisibility();
			};

			// カーブ情報を配列に格納
			CircleList = new Circle[FootTagData.FOOT_BEND_COUNT / 2];

			// 親指人差し指間
			CircleList[0] = CircleHepler(28, InitializeList[0], 54);
			// Each curve is built from (0,start), (50,InitializeList[n]) and (100,end). SetHelper
			// evaluates it at slider·100, so an easy slider at 0.5 probes x = 50, the point that
			// holds joint n's rest position.
			CircleList[1] = CircleHepler(40, InitializeList[1], 85);

			// 人差し指の関節の曲げ
			CircleList[2] = CircleHepler(20, InitializeList[2], 53);
			CircleList[3] = CircleHepler(28, InitializeList[3], 65);
			CircleList[4] = CircleHepler(36, InitializeList[4], 70);

			// 中指の関節の曲げ
			CircleList[5] = CircleHepler(18, InitializeList[5], 53);
			CircleList[6] = CircleHepler(35, InitializeList[6], 70);
			CircleList[7] = CircleHepler(41, InitializeList[7], 70);

			// 薬指の関節の曲げ
			CircleList[8] = CircleHepler(20, InitializeList[8], 52);
			CircleList[9] = CircleHepler(35, InitializeList[9], 70);
			CircleList[10] = CircleHepler(42, InitializeList[10], 70);

			// 小指の関節の曲げ
			CircleList[11] = CircleHepler(20, InitializeList[11], 51);
			CircleList[12] = CircleHepler(38, InitializeList[12], 65);
			CircleList[13] = CircleHepler(44, InitializeList[13], 70);

			// 指の間
			CircleList[14] = CircleHepler(33.5f, InitializeList[14], 75);
			CircleList[15] = CircleHepler(46.5f, InitializeList[15], 56);
			CircleList[16] = CircleHepler(42.5f, InitializeList[16], 58);
			CircleList[17] = CircleHepler(42.5f, InitializeList[17], 60);

			// 足上げの仕様
			CircleList[18] = CircleHepler(70, InitializeList[18], 100);

			// 足の付け根の柔軟性
			CircleList[19] = CircleHepler(59, InitializeList[19], 67);

			// Fetched through reflection and held as dynamic, so a missing field or a wrong
			// element type fails only at run time.
			dynamic MainFunc = typeof(MainWindow).GetField("MainFunc").GetValue(null);
			// Slot 4 gets a predicate that is true only when ResourceData element 7 equals 55 and
			// element 0 lies between 1 and 31 inclusive; ResourceData is read afresh on every
			// call.
			MainFunc[4] = new Func<bool>(() =>
			{
				dynamic ResourceData = typeof(XNAObject).GetField("ResourceData").GetValue(null);
				return ResourceData[7] == 55	// 7番が55なら
					&& ResourceData[0] >= 1		// 0番が1以上
					&& ResourceData[0] <= 31;	// かつ31以下なら
			});
		}

		//--------------------------------------------------------
		// 静的メソッド
		//--------------------------------------------------------
		// AnkleScaleTextBoxのイベントハンドラーは、TextChanged_ControlStringProcess()に記述
		// Foot左右の移行は、ToolLeftHandRadioButton_Checked()に記述

		// 足先のCTRLによって、足の指の開け閉めの度合いを変える
		public double L_EasyFoot
		{
			// Returns the mean over the selected foot tags' left-half bend entries, each mapped
			// back to 0–1 through its curve.
			get { return GetHelper(false); }
			// Writes every left-half entry from its curve evaluated at value·100.
			set { SetHelper(this, "L_EasyFoot", false, value); }
		}
		public double R_EasyFoot
		{
			get { return GetHelper(true); }
			set { SetHelper(this, "R_EasyFoot", true, value); }
		}

		// 足先の大きさ
		public string AnkleScale
		{
			// Read through the base helper together with AnkleScaleTextBox; the setter applies the
			// string to all selected tags with MakeUndoType.Once.
			get { return this.GetHelper("AnkleScale", MainWindow.window.AnkleScaleTextBox); }
			set { SetAllProperty(MakeUndoType.Once, UndoNodeType.Normal, "AnkleScale", "AnkleScale", value); }
		}

		// 曲線データを元に、初期関節位置を返す
		private Circle CircleHepler(float start, float mid, float end)
		{
			// The x coordinates are fixed at 0, 50 and 100 so the curve's x axis matches the 0–100
			// percent scale of the easy slider.
			return new Circle(new Vector2(0, start), new Vector2(50, mid), new Vector2(100, end));
		}

		// 足指のコントロールの値に合わせて、足の角度を変更する
		// 右足ならインデックスを足す、左足ならインデックスそのまま
		// インデックスが0の時は親指
		private static void SetHelper(PropertyWindow_Foot w,string propertyName, bool rightFootFlg, double value)
		{
			// The offset selects the half: 0 for the left foot and FOOT_BEND_COUNT/2 for the
			// right, so entry n of the right foot sits at n plus half.
			int i = 0;
			if (rightFootFlg)
			{
				i += FootTagData.FOOT_BEND_COUNT / 2;
			}

			for (int n = 0; n < FootTagData.FOOT_BEND_COUNT / 2; ++n)
			{
				// The 0..1 slider is scaled to 0..100 before evaluating the curve; for example,
				// value 0.5 evaluates CircleList[n] at x 50 and writes the result to index n + i.
				w.SetAllProperty<float>(MakeUndoType.NoUndo, UndoNodeType.Normal, propertyName, "_bendRangeList", CircleList[n].getY((float)value * 100), n + i);
			}
		}

		// 左足コントロールで選択しているタグの値を読み込む
		private static double GetHelper(bool rightFootFlg)
		{
			// 返す値
			double re = 0;

			// 配列参照インデックス
			int k = 0;
			if (rightFootFlg)
			{
				k += FootTagData.FOOT_BEND_COUNT / 2;
			}

			// 計算式のLastに使う、選択タグ数
			double taggedObjectCount = 0;

			// Unlike the drag tools, this scan requires neither a selected owner object nor the
			// MODEL type; any selected FOOT tag counts.
			foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
			{
				foreach (UC_Tag tag in o.TagPanel.Children)
				{
					if (tag.type == PropertyWindowType.FOOT &&
						tag.IsSelected)
					{
						// 選択している足に対して各骨格に触れる
						Data d = AllData.GetData(tag.DataKey);
						// _bendRangeList is looked up by reflection on the runtime type and read
						// as dynamic, so the indexer below binds at run time.
						var pInfo = d.GetType().GetProperty("_bendRangeList",
								System.Reflection.BindingFlags.Public |
								System.Reflection.BindingFlags.NonPublic |
								System.Reflection.BindingFlags.Instance |
								System.Reflection.BindingFlags.Static);
						dynamic value = pInfo.GetValue(d, null);

						// 足の配列を若干調べる
						for (int n = 0; n < FootTagData.FOOT_BEND_COUNT / 2; ++n)
						{
							// Each stored value is mapped back to curve x (0–100), scaled by 0.01
							// and clamped to 0–1, so an x of 130 becomes 1 and an x of −5 becomes
							// 0.
							float sec = value[n + k];

							// 0以下は0，100以上は1
							re += Math.Min(1, Math.Max(0, CircleList[n].getX(sec) * 0.01f));

							// 選択タグカウント
							taggedObjectCount += 1;
						}
					}
				}
			}

			// 最後に選択タグ数で割る
			if (taggedObjectCount != 0)
			{
				// The count grows once per bend entry, not once per tag, so this is the mean over
				// every entry of every selected foot; one tag whose half holds 20 entries divides
				// the sum by 20. With nothing selected the result stays 0.
				re /= taggedObjectCount;
			}

			return  re;
		}

		//--------------------------------------------------------
		// お試し足上げスライダー
		//--------------------------------------------------------
		public static bool SelectFootTag(bool leftFootFlg)
		{
			// The first-tag selection and any toggle switch fall into one undo step, closed by
			// EndUndo.
			UndoAdmin.StartUndo(UndoNodeType.Normal);

			TCObject.SelectFirstTag(PropertyWindowType.FOOT);

			// The toggles change only while the foot window is the active one; otherwise only the
			// first-tag selection happens.
			if (PropertyWindowAdmin.SelectPropertyWindow == (byte)PropertyWindowType.FOOT)
			{
				if (leftFootFlg && MainWindow.window.ToolLeftFootToggleButton.IsChecked == false)
				{
					// Before/after values are recorded before the assignment below; setting
					// IsChecked fires the toggle handlers, which re-run CheckVisibility.
					UndoAdmin.SetBeforeAfterData(MainWindow.window.ToolLeftFootToggleButton, "IsChecked", false, true);
					UndoAdmin.SetBeforeAfterData(MainWindow.window.ToolRightFootToggleButton, "IsChecked", true, false);

					MainWindow.window.ToolLeftFootToggleButton.IsChecked = true;
					MainWindow.window.ToolRightFootToggleButton.IsChecked = false;
				}
				if (!leftFootFlg && MainWindow.window.ToolRightFootToggleButton.IsChecked == false)
				{
					UndoAdmin.SetBeforeAfterData(MainWindow.window.ToolLeftFootToggleButton, "IsChecked", true, false);
					UndoAdmin.SetBeforeAfterData(MainWindow.window.ToolRightFootToggleButton, "IsChecked", false, true);

					MainWindow.window.ToolLeftFootToggleButton.IsChecked = false;
					MainWindow.window.ToolRightFootToggleButton.IsChecked = true;
				}
			}

			UndoAdmin.EndUndo();
			return true;
		}

		// Detailモードへの切り替え
		public static void ChangeDetailButton(bool flg)
		{
			// Records the checkbox change for undo without setting it, because the calling handler
			// runs after IsChecked has already changed.
			UndoAdmin.StartUndo(UndoNodeType.Normal);

			UndoAdmin.SetBeforeAfterData(MainWindow.window.CheckBox_FootDetail, "IsChecked", !flg, flg);

			UndoAdmin.EndUndo();

			CheckVisibility();
		}

		public static void CheckVisibility()
		{
			// Afterwards exactly one of the four grids is visible. The left toggle picks the side,
			// and the right side is used whenever it is unchecked; the checkbox picks easy or
			// detail.
			if (MainWindow.window.ToolLeftFootToggleButton.IsChecked.Value)
			{
				if (MainWindow.window.CheckBox_FootDetail.IsChecked.Value)
				{
					// 左足が有効でDetailがチェックされている場合
					MainWindow.window.LeftFootEasyGrid.Visibility = Visibility.Collapsed;
					MainWindow.window.RightFootEasyGrid.Visibility = Visibility.Collapsed;
					MainWindow.window.LeftFootDetailGrid.Visibility = Visibility.Visible;
					MainWindow.window.RightFootDetailGrid.Visibility = Visibility.Collapsed;
					MainWindow.window.CheckBox_FootDetail.HorizontalAlignment = HorizontalAlignment.Left;
				}
				else
				{
					// 左足が有効でDetailがチェックされていない場合
					MainWindow.window.LeftFootEasyGrid.Visibility = Visibility.Visible;
					MainWindow.window.RightFootEasyGrid.Visibility = Visibility.Collapsed;
					MainWindow.window.LeftFootDetailGrid.Visibility = Visibility.Collapsed;
					MainWindow.window.RightFootDetailGrid.Visibility = Visibility.Collapsed;
					MainWindow.window.CheckBox_FootDetail.HorizontalAlignment = HorizontalAlignment.Left;
				}
			}
			else
			{
				if (MainWindow.window.CheckBox_FootDetail.IsChecked.Value)
				{
					// 右足が有効でDetailがチェックされている場合
					MainWindow.window.LeftFootEasyGrid.Visibility = Visibility.Collapsed;
					MainWindow.window.RightFootEasyGrid.Visibility = Visibility.Collapsed;
					MainWindow.window.LeftFootDetailGrid.Visibility = Visibility.Collapsed;
					MainWindow.window.RightFootDetailGrid.Visibility = Visibility.Visible;
					MainWindow.window.CheckBox_FootDetail.HorizontalAlignment = HorizontalAlignment.Right;
				}
				else
				{
					// 右足が有効でDetailがチェックされていない場合
					MainWindow.window.LeftFootEasyGrid.Visibility = Visibility.Collapsed;
					MainWindow.window.RightFootEasyGrid.Visibility = Visibility.Visible;
					MainWindow.window.LeftFootDetailGrid.Visibility = Visibility.Collapsed;
					MainWindow.window.RightFootDetailGrid.Visibility = Visibility.Collapsed;
					MainWindow.window.CheckBox_FootDetail.HorizontalAlignment = HorizontalAlignment.Right;
				}
			}
			PropertyWindowAdmin.ChangePropertyWindow(); // タイトルのColumnの幅を変えるには再度呼ぶ必要がある
		}

		/// <summary>
		/// Skins the foot model's vertices with one foot's bone matrices and takes their
		/// world-space bounding box. It then moves the working tag camera to the box centre, at a
		/// distance that fits the box's enclosing sphere. leftFlg picks which of o's two feet is
		/// used.
		/// </summary>
		public static void GetSphereData(UC_ObjectListNode o, bool leftFlg)
		{
			// 変換後の各頂点座標（XNAのバイト配列から復元）
			// メッシュチェックを見たところ、最初のMeshPartしかないっぽい

			Microsoft.Xna.Framework.Graphics.ModelMeshPart MMP = Contents.footModel.Meshes[0].MeshParts[0];

			// Nullable so the first vertex seeds both the min and max values. At least one vertex
			// is needed, because casting a null value further down throws.
			float? MinX = null;
			float? MinY = null;
			float? MinZ = null;
			float? MaxX = null;
			float? MaxY = null;
			float? MaxZ = null;

			// 左足右足でデータを変える（CreateSelectedTagRangeDataと同じノリで
			Matrix[] footMats;
			Matrix footWorld;

			if (leftFlg)
			{
				footMats = o.leftFootMat;
				footWorld = o.leftFootWorld;
			}
			else
			{
				footMats = o.rightFootMat;
				footWorld = o.rightFootWorld;
			}

			// 足パーツの全ての頂点で
			for (int k = 0; k < MMP.NumVertices; ++k)
			{
				// Byte offset of vertex k in the raw vertex data; the position, blend index and
				// blend weight offsets are each added to it.
				int index0 = k * MMP.VertexBuffer.VertexDeclaration.VertexStride;

				int samplePointOffset = Collision.footModel_PosOffset + index0;
				int boneIndicesOffset = Collision.footModel_BlendIndicesOffset + index0;
				int boneWeightsOffset = Collision.footModel_BlendWeightOffset + index0;

				// 頂点を取る座標を格納する変数
				Vector3 samplePoint = Vector3.Zero;

				// それぞれのオフセット位置から、適切な情報を見つけてくる
				samplePoint.X = BitConverter.ToSingle(Collision.footVertexData, samplePointOffset);
				// The position is read as three consecutive floats starting at the position
				// offset.
				samplePoint.Y = BitConverter.ToSingle(Collision.footVertexData, samplePointOffset + sizeof(float));
				samplePoint.Z = BitConverter.ToSingle(Collision.footVertexData, samplePointOffset + sizeof(float) + sizeof(float));

				// 頂点にウェイト掛けて、ボーンを掛ける
				Matrix accumulatedMatrix = new Matrix();
				// new Matrix() is all zeros, so after these four additions it holds the weighted
				// sum of four bone matrices. Each bone index is one byte and each weight a float;
				// weights 0.75 and 0.25 give 0.75·M[a] + 0.25·M[b].
				accumulatedMatrix +=
					footMats[(int)Collision.footVertexData[boneIndicesOffset]] *
					BitConverter.ToSingle(Collision.footVertexData, boneWeightsOffset);
				accumulatedMatrix +=
					footMats[(int)Collision.footVertexData[boneIndicesOffset + 1]] *
					BitConverter.ToSingle(Collision.footVertexData, boneWeightsOffset + sizeof(float));
				accumulatedMatrix +=
					footMats[(int)Collision.footVertexData[boneIndicesOffset + 2]] *
					BitConverter.ToSingle(Collision.footVertexData, boneWeightsOffset + sizeof(float) + sizeof(float));
				accumulatedMatrix +=
					footMats[(int)Collision.footVertexData[boneIndicesOffset + 3]] *
					BitConverter.ToSingle(Collision.footVertexData, boneWeightsOffset + sizeof(float) + sizeof(float) + sizeof(float));

				// さっき取った頂点に、ボーンの情報を掛ける
				Vector3 result;
				// Skinning is applied first and the foot's placement second; swapping the two
				// transforms would give a different point.
				result = Vector3.Transform(samplePoint, accumulatedMatrix);

				// さらに設置箇所情報を掛ける
				result = Vector3.Transform(result, footWorld);

				// 取れた結果xの最未値と最大値を格納する
				if (MinX == null || result.X < MinX)
					MinX = result.X;
				if (MinY == null || result.Y < MinY)
					MinY = result.Y;
				if (MinZ == null || result.Z < MinZ)
					MinZ = result.Z;

				if (MaxX == null || result.X > MaxX)
					MaxX = result.X;
				if (MaxY == null || result.Y > MaxY)
					MaxY = result.Y;
				if (MaxZ == null || result.Z > MaxZ)
					MaxZ = result.Z;
			}

			// 取れた結果のAABBを囲む球をBoundBoxとする

			// モデルパーツの中心はこれ
			Vector3 center = Vector3.Zero;

			// 外接球（というのか）の半径
			float boundingRadius = 0;

			// 原点からのx距離
			float distX = (float)(MaxX + MinX) / 2;
			// y距離
			float distY = (float)(MaxY + MinY) / 2;
			//Z距離
			float distZ = ((float)MaxZ + (float)MinZ) / 2;
			// 球中心
			center = new Vector3(distX, distY, distZ);

			// 三辺の長さ
			float boxWidth = (float)MaxX - (float)MinX;
			// The sphere encloses the box, so its radius is half the box diagonal; a 2×2×1 box has
			// diagonal √9 = 3 and radius 1.5.
			float boxHeight = (float)MaxY - (float)MinY;
			float boxDepth = (float)MaxZ - (float)MinZ;
			// 外接球半径
			boundingRadius = (float)(Math.Sqrt(boxWidth * boxWidth + boxHeight * boxHeight + boxDepth * boxDepth) / 2);

			// カメラ距離を算出
			float _len;
			// With the view-mode box checked, the distance is twice the radius, divided by the
			// aspect when the aspect is below 1; radius 1.5 at aspect 0.5 gives 6.
			if (MainWindow.window.SelectViewModeCheckBox.IsChecked == true)
			{
				if (Camera.aspect >= 1)
					_len = boundingRadius * 2f;
				else
					_len = boundingRadius * 2f / Camera.aspect;
			}
			else
			{
				// 実際に写している角度
				float fov;

				// For an aspect below 1 the usable angle shrinks by the aspect, so fov 60 at
				// aspect 0.5 becomes 30. The distance is then radius / sin(fov/2), so radius 1.5
				// at fov 60 gives 1.5/0.5 = 3.
				if (Camera.aspect >= 1)
					fov = Camera.WorkingTagCamera._fov;
				else
					fov = Camera.WorkingTagCamera._fov * Camera.aspect;

				// カメラ距離=損径/フィールドの半分の角度のsin
				_len = (float)(boundingRadius / Math.Sin(MathHelper.ToRadians(fov / 2)));
			}

			// カメラのパラメータに値を設定
			string propertyName; 
			propertyName = "_len";
			// Each write goes through SetData_NoProtect tagged CameraHistoryType.Etc: the distance
			// first, then the eye point set to the sphere centre.
			AllData.SetData_NoProtect(Camera.WorkingTagCamera, propertyName, _len, CameraHistoryTitle.CameraHistoryType.Etc);

			propertyName = "_eye_x";
			AllData.SetData_NoProtect(Camera.WorkingTagCamera, propertyName, center.X, CameraHistoryTitle.CameraHistoryType.Etc);

			propertyName = "_eye_y";
			AllData.SetData_NoProtect(Camera.WorkingTagCamera, propertyName, center.Y, CameraHistoryTitle.CameraHistoryType.Etc);

			propertyName = "_eye_z";
			AllData.SetData_NoProtect(Camera.WorkingTagCamera, propertyName, center.Z, CameraHistoryTitle.CameraHistoryType.Etc);
		}

		// スライダー操作開始時
		public static void FootSliderButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Opens a FootTool undo record and stores every bend entry of each selected foot tag
			// on MODEL objects as before-data. It then pauses the stack and raises ToolActionFlg,
			// leaving the record open while the slider is dragged.
			UndoAdmin.StartUndo(UndoNodeType.FootTool);

			// 変更前データを取っておく
			foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
			{
				if (o.type == PropertyWindowType.MODEL)
				{
					foreach (UC_Tag tag in o.TagPanel.Children)
					{
						if (tag.type == PropertyWindowType.FOOT &&
							tag.IsSelected)
						{
							FootTagData d = (FootTagData)AllData.GetData(tag.DataKey);
							for (int i = 0; i < FootTagData.FOOT_BEND_COUNT; ++i)
							{
								UndoAdmin.SetBeforeData(d, "_bendRangeList", d.bendRangeList[i], i);
							}
						}
					}
				}
			}

			// この状態でアンドゥスタックを止める
			UndoAdmin.PauseUndo();
			MouseInfo.ToolActionFlg = true;
		}

		//--------------------------------------------------------
		// 足上げツールボタン
		//--------------------------------------------------------
		public static void FootToolButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Senders that are not Buttons are ignored.
			Button button = sender as Button;
			if (button != null)
			{
				// 最初のクリックポイントを保存
				_dragPos = e.GetPosition(MainWindow.window);

				// 選択タグ各自の足指の初期位置を記憶しておく
				_dragStartData = new List<float>();

				foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
				{
					if (o.IsSelected)
					{
						foreach (UC_Tag tag in o.TagPanel.Children)
						{
							if (tag.type == PropertyWindowType.FOOT &&
								tag.IsSelected)
							{
								FootTagData footData = (FootTagData)AllData.GetData(tag.DataKey);
								// _dragBendNum comes from the last FootToolMouseMove, which parses
								// it from the button under the cursor, so a move over this button
								// must come first. Start values are added in panel order for the
								// selected foot tags of selected objects, the same order
								// FootToolMouseMove walks with its counter k.
								_dragStartData.Add(footData.bendRangeList[_dragBendNum]);
							}
						}
					}
				}

				// 変更前データを取っておく
				UndoAdmin.StartUndo(UndoNodeType.FootTool);
				// This capture matches FootSliderButtonDown, filtering by MODEL type rather than
				// by object selection.
				foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
				{
					if (o.type == PropertyWindowType.MODEL)
					{
						foreach (UC_Tag tag in o.TagPanel.Children)
						{
							if (tag.type == PropertyWindowType.FOOT &&
								tag.IsSelected)
							{
								FootTagData d = (FootTagData)AllData.GetData(tag.DataKey);
								for (int i = 0; i < FootTagData.FOOT_BEND_COUNT; ++i)
								{
									UndoAdmin.SetBeforeData(d, "_bendRangeList", d.bendRangeList[i], i);
								}
							}
						}
					}
				}
				// Left paused, so the drag writes made in FootToolMouseMove fall into this open
				// FootTool record.
				UndoAdmin.PauseUndo();
			}
		}

		// 足上げドラッグ用計算
		public static void FootToolMouseMove(object sender, MouseEventArgs e)
		{
			Button button = sender as Button;

			// 左足ならLeftのあとにフェースの数字が入っている
			// 右足なら_Rightの後にフェースの数字
			// Tag変数を元にドラッグするフェースを計算
			string tagStr = button.Tag.ToString();
			// An empty Tag leaves _dragBendNum and the cursor unchanged.
			if (tagStr == "") { 
				return;
			}

			// 左右：Left or R;
			if (tagStr[0] == 'l')
			{
				// こいつでっかいな・・・（Left
				tagStr = tagStr.Remove(0, 4);
				// When the Tag starts with 'l', the first four characters are dropped and the rest
				// is parsed as a left-half index.
				_dragBendNum = int.Parse(tagStr);
			}
			else
			{
				// こいつも・・・(_Right
				tagStr = tagStr.Remove(0, 5);
				// Otherwise five characters are dropped and half of FOOT_BEND_COUNT is added, so a
				// parsed 3 targets entry 3 + half.
				_dragBendNum = int.Parse(tagStr) + FootTagData.FOOT_BEND_COUNT / 2;
			}

			// 掛け算用のカーソル表示
			Point xy = e.GetPosition(MainWindow.window.FootToolCursorCanvas);
			// The cursor follows the mouse on every move, even when no drag is in progress.
			Canvas.SetTop(MainWindow.window.FootToolCursor, xy.Y);
			Canvas.SetLeft(MainWindow.window.FootToolCursor, xy.X);

			if (button != null &&
				_dragStartData != null &&
				_dragStartData.Count > 0 &&
				e.LeftButton == MouseButtonState.Pressed)
			{
				// クリック始点と終点（現在地）の差分を取る
				Point nowPoint = e.GetPosition(MainWindow.window);
				// The deltas are halved and Y is negated, so moving 40 px up and 10 px right gives
				// _x = 5 and _y = 20.
				float _x = (float)(nowPoint.X - _dragPos.X) / 2;
				float _y = (float)-(nowPoint.Y - _dragPos.Y) / 2; // 方向が逆なのでマイナスにしとく

				// 適用される数値
				float argValue = 0;
				// The setting selects the axis. Case 0 projects the delta onto (0,1) rotated by
				// −cursorAngle, case 1 uses vertical only, case 2 horizontal only, and case 3
				// their sum. With the example above, case 3 gives 25 and case 0 at cursorAngle 0
				// gives 20. Any other value leaves 0, which the threshold discards.
				switch (Interface.Properties.Settings.Default.SliderMouseMoveAxis)
				{
					case 0:
						Vector2 _t = Vector2.Transform(new Vector2(0, 1), Matrix.CreateRotationZ(MathHelper.ToRadians(-cursorAngle)));
						argValue = Vector2.Dot(_t, new Vector2(_x, _y));
						break;
					case 1:
						argValue = _y;
						break;
					case 2:
						argValue = _x;
						break;
					case 3:
						argValue = _x + _y;
						break;
				}

				// 小さすぎたスルー
				if (!(float.IsNaN(argValue)))
				if (Math.Abs(argValue) > 0.5f)
				{

					// 見つけた足に対して、値を変更する
					// 全選択タグをポジションに変更
					MouseInfo.ToolActionFlg = true;
					// k must follow the same order as _dragStartData, so both loops filter
					// selected objects and selected FOOT tags the same way. Each new value is the
					// tag's start value plus the total delta, not a running sum.
					int k = 0;
					foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
					{
						if (o.IsSelected)
						{
							// o:選択タグが属するオブジェク
							foreach (UC_Tag tag in o.TagPanel.Children)
							{
								if (tag.type == PropertyWindowType.FOOT &&
									tag.IsSelected)
								{
									// o and tag: SelectedTag;
									// データをもとに、ドラッグされた足のフェースだけ、ドラッグ数値を適用
									FootTagData data = (FootTagData)AllData.GetData(tag.DataKey);
									// 選択する足、変更する足数値のそれぞれで、Undo用の値を格納する(FootTool用のアンドゥ)
									AllData.SpeedSettingListReady(data, "_bendRangeList", data._protect);

									// The result is rounded and clamped to 0–100: start 90 with
									// delta 25 gives 115, stored as 100, and start 40 with delta
									// −12.4 gives 28.
									float outSt = (float)Math.Round(_dragStartData[k] + argValue);
									outSt = Math.Max(0, Math.Min(100, outSt));
									AllData.SpeedSettingList<float>(_dragBendNum, outSt);
									k += 1;
								}
							}
						}
					}
				}
			}
		}

		// マウスを離した時の終了ツール
		public static void FootToolButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Clearing the start values makes later moves skip the edit branch until the next
			// button press.
			if (_dragStartData != null && _dragStartData.Count > 0)
			{
				_dragStartData.Clear();
			}
		}

		//--------------------------------------------------------
		// Init用
		//--------------------------------------------------------
		// 足のタグの初期化（入ってないタグは初期化するべきではない）
		public static void InitializeTagPose(UC_Tag tag, int flg)
		{
			// The Ready call must come before the SpeedSettingList writes in the helper, since
			// those writes go to the data chosen here.
			FootTagData footTagData = (FootTagData)AllData.GetData(tag.DataKey);
			// 左右の足が初期化対象なので、Speedで統一
			AllData.SpeedSettingListReady(footTagData, "_bendRangeList");

			switch (flg)
			{
				// Unrecognised modes fall through to the full reset of both feet plus the ankle
				// scale.
				default:
				case 0: // Normal
					InitializeTagPoseHelper(false);
					InitializeTagPoseHelper(true);
					AllData.SetData(footTagData, "AnkleScale", "100", footTagData._protect);
					break;
				case 1: // リセット▲　左
					InitializeTagPoseHelper(false);
					break;
				case 2: // リセット▲　右
					InitializeTagPoseHelper(true);
					break;
				case 3: // 足首スケール
					AllData.SetData(footTagData, "AnkleScale", "100", footTagData._protect);
					break;
				case 4: // リセット▲
					InitializeTagPoseHelper(false);
					InitializeTagPoseHelper(true);
					break;
			}
		}

		// 左右の足は共通の関数を利用する。
		private static void InitializeTagPoseHelper(bool right)
		{
			// rightFootFlgがTrueならIndexを随時プラスする
			int i = 0;
			if (right)
			{
				i = FootTagData.FOOT_BEND_COUNT / 2;
			}

			for (int n = 0; n < FootTagData.FOOT_BEND_COUNT / 2; ++n)
			{
				// Writes joint n's rest position to index n of the chosen half; only bend entries
				// change.
				AllData.SpeedSettingList<float>(n + i, InitializeList[n]);
			}
		}


		//--------------------------------------------------------
		// 足ボタン系
		//--------------------------------------------------------

		// mode1（左足初期化），mode2（右足初期化），mode0（全般初期化）
		// mode3（足のスケールをデフォルト状態の1倍にする初期化）
		public static void Reset(int mode)
		{
			// Every object is scanned, selected or not; only the tag's selection and its data's
			// base type decide whether it is reset.
			foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
			{
				foreach (UC_Tag tag in o.TagPanel.Children)
				{
					if (tag.IsSelected == true)
					{
						Data data = AllData.GetData(tag.DataKey);
						if (data.BaseDataType == PropertyWindowType.FOOT)
						{
							InitializeTagPose(tag, mode);
						}
					}
				}
			}
			// Refreshes the property window once, after all resets are done.
			PropertyWindowAdmin.SelectPropertyWindowAllChanged();
		}

		// 足の値を左右反転させる
		public static void MirrorAction(int flg = 0)
		{
			foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
			{
				// Only the selected FOOT tags of selected MODEL objects are changed.
				if (o.type == PropertyWindowType.MODEL &&
					o.IsSelected)
				{
					foreach (UC_Tag tag in o.TagPanel.Children)
					{
						if (tag.IsSelected &&
							tag.type == PropertyWindowType.FOOT)
						{
							FootTagData data = (FootTagData)AllData.GetData(tag.DataKey);
							AllData.SpeedSettingListReady(data, "_bendRangeList");

							// Tag数値を左右逆にする
							int rightFootFlgIndexValue = FootTagData.FOOT_BEND_COUNT / 2;

							// 0:左右反転 1：右足反転 2：左足反転
							if (flg == 0)
							{
								// 一時的に右足の値を保管
								float[] rightFoot = new float[rightFootFlgIndexValue];
								// The right half is copied first, so the swap still reads the
								// original right values after the left values have been written
								// over them.
								for (int k = 0; k < rightFootFlgIndexValue; ++k)
								{
									rightFoot[k] = data.bendRangeList[k + rightFootFlgIndexValue];
								}
								// 左足を右足の場所に入れる
								for (int j = 0; j < rightFootFlgIndexValue; j++)
								{ 
									AllData.SpeedSettingList<float>(j + rightFootFlgIndexValue, data.bendRangeList[j]);
								}
								// 一時保管右足を左足の場所に入れる
								for (int j = 0; j < rightFootFlgIndexValue; j++)
								{
									AllData.SpeedSettingList<float>(j, rightFoot[j]);
								}
							}
							else if (flg == 1)
							{
								// 左足の値を右足の場所に入れる
								for (int i = 0; i < rightFootFlgIndexValue; ++i)
								{
									// Mode 1 copies left into right and leaves the left half as it
									// is; flg values other than 0, 1 and 2 change nothing after
									// the Ready call.
									AllData.SpeedSettingList<float>(i + rightFootFlgIndexValue, data.bendRangeList[i]);
								}
							}
							else if (flg == 2)
							{
								// 右足の値を左足の場所に入れる
								for (int i = 0; i < rightFootFlgIndexValue; ++i)
								{
									// Mode 2 copies right into left and leaves the right half as
									// it is.
									AllData.SpeedSettingList<float>(i, data.bendRangeList[i + rightFootFlgIndexValue]);
								}
							}
						}
					}
				}
			}
		}


		// ライブラリ用に予約
		public static void LibraryWindowOpenFlg_ON()
		{
			// Sets the shared static flag to show that the library window is open.
			LibraryWindowOpenFlg = true;
		}
		// ライブラリ用に予約
		public static void LibraryWindowOpenFlg_OFF()
		{
			// Clears the shared static flag again.
			LibraryWindowOpenFlg = false;
		}

	}
	// クラスここまで
}
