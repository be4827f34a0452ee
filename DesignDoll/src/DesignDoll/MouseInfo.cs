/*
 * Turns raw mouse input into view-space coordinates and per-frame state for the editor, then sends
 * clicks and drags to the tool chosen in the property window. Update is meant to run once per
 * frame. It reads the current mouse into BeforeState, derives the movement deltas, hands off to a
 * helper for the view under the cursor, and re-samples the mouse into AfterState, which becomes
 * the previous state for the next call. The main-view helper builds the pick ray, records undo
 * snapshots on the frame of a left press, and calls the active tool's drag action while the button
 * stays down. Shared static fields (toolStatus, mouse_* modifiers, ScreenRay) are read and reset
 * by the property-window classes.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Interface;

namespace DesignDoll
{
	/// <summary>
	/// Holds only static state, so every caller shares one mouse context per process.
	/// </summary>
	class MouseInfo
	{
		/// <summary>
		/// The pick ray from the main camera through the cursor. It is refreshed only while the
		/// cursor is over the main view, so at other times it keeps its last value.
		/// </summary>
		public static Ray ScreenRay { get; protected set; }
		/// <summary>
		/// Despite the name, this holds the current frame's state: Update fills it first, before
		/// any other logic runs.
		/// </summary>
		public static MyMouseState BeforeState;
		/// <summary>
		/// Holds the state sampled at the end of the previous Update, so "BeforeState.LeftButton
		/// &amp;&amp; !AfterState.LeftButton" is true only on the frame the left button goes down.
		/// </summary>
		public static MyMouseState AfterState;
		/// <summary>
		/// Cursor movement since the previous Update, in view pixels. For example, previous X 100
		/// and current X 130 give 30.
		/// </summary>
		public static float MouseMoveX;
		public static float MouseMoveY;
		public static float MouseMoveWheel;

		/// <summary>
		/// Set to Drag_3DViewStart on every main-view frame while the left button is held, and
		/// reset to Non on every frame the left button is up.
		/// </summary>
		public static ToolStatus toolStatus;
		public static bool ToolActionFlg;//このフラグが立つと、ビューポート操作を行わない。

		public static bool mouse_alt;
		public static bool mouse_ctrl;
		public static bool mouse_shift;

		/// <summary>
		/// Assigned outside this class. With NoView, Update runs neither helper, so ScreenRay and
		/// the tool dispatch are skipped.
		/// </summary>
		public static MouseInfo.MouseOnViewType mouseOnViewType = MouseOnViewType.NoView;
		public enum MouseOnViewType
		{
			MainView,
			CustomCameraView,
			MainViewDragOut,
			CustomCameraViewDragOut,
			NoView
		}
		public enum ToolStatus
		{
			Non, //何もなし
			Drag_3DViewStart,//仮想カメラ(メイン)から
			Drag_CustomCameraViewStart,//カスタムカメラから
		}

		/// <summary>
		/// Both states are created here so the first Update can read AfterState. Its coordinates
		/// start at 0, so the first MouseMoveX equals the cursor's X, e.g. 500.
		/// </summary>
		static MouseInfo()
		{
			BeforeState = new MyMouseState();
			AfterState = new MyMouseState();
		}

		/// <summary>
		/// sour and dist are the source and displayed rectangles of the view. They are passed to
		/// SetState to map window pixels into render-target pixels.
		/// </summary>
		public static void Update(Point windowPosition, int wheelDelta, Rectangle sour, Rectangle dist)
		{
			MouseInfo.mouse_alt = KeyboardInfo.alt;
			MouseInfo.mouse_ctrl = KeyboardInfo.ctrl;
			MouseInfo.mouse_shift = KeyboardInfo.shift;

			// Holding Space acts as Alt+Shift. Because mouse_alt is then true, the helpers skip
			// left-click tool handling and leave the button for viewport control.
			if (KeyboardInfo.KeyboardBeforeState.IsKeyDown(Keys.Space))
			{
				mouse_alt = true;
				mouse_shift = true;
			}

			// This must run before the deltas and helpers, since they all read BeforeState as the
			// current position.
			BeforeState.SetState(XnaWindowsInput.GetMouseState(), windowPosition, sour, dist);
			
			// Subtracts the previous position from the current one, so a positive value means the
			// cursor moved right or down in screen coordinates.
			MouseMoveX = BeforeState.X - AfterState.X;
			MouseMoveY = BeforeState.Y - AfterState.Y;
			MouseMoveWheel = wheelDelta;

			//メインビュー．
			if (mouseOnViewType == MouseOnViewType.MainView || mouseOnViewType == MouseOnViewType.MainViewDragOut)
			{
				// The DragOut states are handled like their views, so a drag that started inside a
				// view keeps being served after the cursor leaves it.
				WorkingCameraMouseUpdateHelper();
			}
			//カスタムカメラビュー．
			else if (mouseOnViewType == MouseOnViewType.CustomCameraView || mouseOnViewType == MouseOnViewType.CustomCameraViewDragOut)
			{
				// Over the custom camera view, no ray is built and no drag actions run; only the
				// press-frame checks happen.
				CustomCameraMouseUpdateHelper();
			}

			//左クリック離した瞬間だけ実行
			if (!BeforeState.LeftButton)
			{
				//複数選択ツール
				if (PropertyWindow_Pose.PoseToolActionMode == PropertyWindow_Pose.PoseToolActionType.SelectBox)
				{
					// This block runs on every update in which the left button is up, not only on
					// release. A box selection is finalized whenever the pose mode is still
					// SelectBox.
					PropertyWindow_Pose.ActionSelectBox();//選択結果確定
				}

				// かべがみツール スクショ範囲指定
				if (PropertyWindowAdmin.SelectedToolType == TOOLTYPE.SCREENSHOT_MAINVIEW)
				{
					// まずはスクリーンショットされるであろう領域を決定する
					int left = Math.Min(MainWindow.ScreenShotRect.X, BeforeState.X);
					// Orders the drag corners whatever the drag direction. Example: press at
					// (300,200) and release at (100,250) give left 100, right 300, top 200, bottom
					// 250.
					int right = Math.Max(MainWindow.ScreenShotRect.X, BeforeState.X);
					int top = Math.Min(MainWindow.ScreenShotRect.Y, BeforeState.Y);
					int bottom = Math.Max(MainWindow.ScreenShotRect.Y, BeforeState.Y);

					//スクリーン外に出た場合クリッピング
					left = Math.Max(ResolutionAdmin.MainCameraSourRect.Left, left);
					// Clamps to the main camera's source rectangle. If that rectangle's left edge
					// is 120, the example above becomes left 120, giving a width of 180.
					top = Math.Max(ResolutionAdmin.MainCameraSourRect.Top, top);
					right = Math.Min(ResolutionAdmin.MainCameraSourRect.Right, right);
					bottom = Math.Min(ResolutionAdmin.MainCameraSourRect.Bottom, bottom);

					//スクリーンショットの矩形を確定
					MainWindow.ScreenShotRect = new System.Windows.Int32Rect(left, top, right - left, bottom - top);

					//再描画
					MainWindow.DrawMode = MainWindow.DrawModeType.MainViewScreenShot;
					// Resetting the tool makes this screenshot branch run only once per F12 drag.
					PropertyWindowAdmin.SelectedToolType = TOOLTYPE.Non;
				}
				else if (PropertyWindowAdmin.SelectedToolType == TOOLTYPE.SCREENSHOT_CUSTOMCAMERAVIEW)
				{
					// まずはスクリーンショットされるであろう領域を決定する
					int left = Math.Min(MainWindow.ScreenShotRect.X, BeforeState.X);
					int right = Math.Max(MainWindow.ScreenShotRect.X, BeforeState.X);
					int top = Math.Min(MainWindow.ScreenShotRect.Y, BeforeState.Y);
					int bottom = Math.Max(MainWindow.ScreenShotRect.Y, BeforeState.Y);

					//スクリーン外に出た場合クリッピング
					left = Math.Max(ResolutionAdmin.CustomCameraSourRect.Left, left);
					top = Math.Max(ResolutionAdmin.CustomCameraSourRect.Top, top);
					right = Math.Min(ResolutionAdmin.CustomCameraSourRect.Right, right);
					bottom = Math.Min(ResolutionAdmin.CustomCameraSourRect.Bottom, bottom);

					//スクリーンショットの矩形を確定
					MainWindow.ScreenShotRect = new System.Windows.Int32Rect(left, top, right - left, bottom - top);

					//再描画
					MainWindow.DrawMode = MainWindow.DrawModeType.CustomCameraScreenShot;
					PropertyWindowAdmin.SelectedToolType = TOOLTYPE.Non;
				}

				//サポート用の値を戻しておく
				toolStatus = ToolStatus.Non;
				// Clears the pose, position and sketch action modes along with toolStatus, so the
				// next press starts with no leftover mode.
				PropertyWindow_Pose.PoseToolActionMode = PropertyWindow_Pose.PoseToolActionType.NONE;
				PropertyWindow_Position.manipulatorSelectMode = PropertyWindow_Position.PositionManipulatorSelectMode.None;
				PropertyWindow_Sketch.SketchToolActionMode = PropertyWindow_Sketch.SketchToolActionType.None;
			}

			// The mouse is sampled again here rather than copied from BeforeState. This value
			// becomes next frame's previous state.
			AfterState.SetState(XnaWindowsInput.GetMouseState(), windowPosition, sour, dist);
		}

		//主にビューポートに対して使用する，マウスのアップデート処理．
		//真ん中ドラッグで視点変更，ホイールで拡大縮小などが出来て，左クリックでビューポートのオブジェクトを選択して操作できる．
		public static void WorkingCameraMouseUpdateHelper()
		{
			// Rebuilt every frame the cursor is over the main view, so hit tests and drag actions
			// in the property-window classes can read it. Tool handling below requires the left
			// button down, Alt not held (which includes Space), and no camera operation in
			// progress.
			ScreenRay = GetScreenRay(BeforeState.X, BeforeState.Y);

			if (BeforeState.LeftButton && !mouse_alt && Camera.mode == Camera.CameraMode.None)
			{
				//左ボタンを離した瞬間(クリックを行った直後)に，各ツール別の処理
				if (!AfterState.LeftButton)
				{
					//他のツールを使用してテキスト編集を終了する処理．
					UC_TextBox.TextEnterCheck();

					// Cleared on each new press, which allows viewport operations again until
					// something sets the flag.
					ToolActionFlg = false;

					// かべがみツール 決定
					if (KeyboardInfo.KeyboardBeforeState.IsKeyDown(Keys.F12))
					{
						// F12 held at press time starts a wallpaper screenshot: the corner is
						// stored with zero size, and Update completes the rectangle on a frame
						// when the button is up.
						MainWindow.ScreenShotRect = new System.Windows.Int32Rect(BeforeState.X, BeforeState.Y, 0, 0);
						PropertyWindowAdmin.SelectedToolType = TOOLTYPE.SCREENSHOT_MAINVIEW;
						toolStatus = ToolStatus.Drag_3DViewStart;
					}


					//選択中のツールでオブジェクト切り替え判定
					switch (PropertyWindowAdmin.SelectedToolType)
					{
						//ポーズツール
						case TOOLTYPE.POSE:
							// The hit test can set PoseToolActionMode, so the branch below reads
							// the mode after this call.
							PropertyWindow_Pose.PoseHitTest();

							// No undo record is taken when the press starts a box selection or
							// switches to another object.
							if (PropertyWindow_Pose.PoseToolActionMode == PropertyWindow_Pose.PoseToolActionType.SelectBox ||
								PropertyWindow_Pose.PoseToolActionMode == PropertyWindow_Pose.PoseToolActionType.ClickOtherObject)
							{

							}
							else
							{
								//アクションボードの座標をUndoで記録する
								UndoAdmin.StartUndo(UndoNodeType.PoseTool);
								// Walks every MODEL node and snapshots each selected POSE tag's
								// transforms, spine twist, control positions and, for angle IK
								// controls, both twist angles. StartUndo and PauseUndo bracket the
								// capture so the values saved are the ones from before the drag.
								foreach (UC_ObjectListNode ucNode in TCObject.ObjListPanel.Children)
								{
									if (ucNode.type == PropertyWindowType.MODEL)
									{
										bool isChanged = false;
										foreach (UC_Tag ucTag in ucNode.TagPanel.Children)
										{
											if (ucTag.type == PropertyWindowType.POSE && ucTag.IsSelected)
											{
												PoseTagData data = (PoseTagData)AllData.GetData(ucTag.DataKey);
												for (int i = 0; i < data.userTransform.Count; i++)
												{
													UndoAdmin.SetBeforeData(data, "_userTransform", data.userTransform[i], i, (-1));
													UndoAdmin.SetBeforeData(data, "_reverseTransform", data.reverseTransform[i], i, (-1));
												}
												UndoAdmin.SetBeforeData(data, "SpineTwistAngle", (float)(data.SpineTwistAngle), -1, -1);
												foreach (ControlObject controller in data.ControlList)
												{
													UndoAdmin.SetBeforeData(controller, "position", (Vector3)(controller.position), -1, -1);
													if (controller.controlType == ControlObject.ControlType.ANGLE_IK)
													{
														UndoAdmin.SetBeforeData(controller, "TwistAxisAngle", (float)(((AngleIKObject)controller).TwistAxisAngle), -1, -1);
														UndoAdmin.SetBeforeData(controller, "TwistSecondJointAngle", (float)(((AngleIKObject)controller).TwistSecondJointAngle), -1, -1);
													}
												}
												isChanged = true;
											}
										}
										// When auto-foot is checked, all FOOT tags of a node whose
										// pose was captured are saved too, not only the selected
										// ones. FOOT_BEND_COUNT sets how many bend ranges are
										// stored.
										if (isChanged && (bool)Interface.MainWindow.window.CheckBox_AutoFoot.IsChecked)
										{
											foreach (UC_Tag ucTag in ucNode.TagPanel.Children)
											{
												if (ucTag.type == PropertyWindowType.FOOT)
												{
													FootTagData data = (FootTagData)AllData.GetData(ucTag.DataKey);
													for (int i = 0; i < FootTagData.FOOT_BEND_COUNT; i++)
													{
														UndoAdmin.SetBeforeData(data, "_bendRangeList", (float)(data.bendRangeList[i]), i, (-1));
													}
												}
											}
										}

									}
								}
								// Closes the capture block that StartUndo opened.
								UndoAdmin.PauseUndo();//ポーズ終了
							}

							break;
						//スケールツール
						case TOOLTYPE.SCALE:
							// The check below reads the pose tool's action mode, even though this
							// is the scale tool.
							PropertyWindow_Scale.FirstHitTest();

							if (PropertyWindow_Pose.PoseToolActionMode == PropertyWindow_Pose.PoseToolActionType.ClickOtherObject)
							{

							}
							else
							{
								//アクションボードの座標をUndoで記録する
								UndoAdmin.StartUndo(UndoNodeType.ScaleTool);
								// Saves selected SCALE tags' scale and offset lists for MODEL
								// nodes.
								foreach (UC_ObjectListNode ucNode in TCObject.ObjListPanel.Children)
								{
									if (ucNode.type == PropertyWindowType.MODEL)
									{
										foreach (UC_Tag ucTag in ucNode.TagPanel.Children)
										{
											if (ucTag.type == PropertyWindowType.SCALE && ucTag.IsSelected)
											{
												ScaleTagData data = (ScaleTagData)AllData.GetData(ucTag.DataKey);
												for (int i = 0; i < data.scaleData.Count; i++)
												{
													UndoAdmin.SetBeforeData(data, "_scaleData", data.scaleData[i], i, (-1));
													UndoAdmin.SetBeforeData(data, "_startOffsetData", data.startOffsetData[i], i, (-1));
													UndoAdmin.SetBeforeData(data, "_endOffsetData", data.endOffsetData[i], i, (-1));
												}
											}
											// Every POSE tag is saved here whether selected or
											// not, since scaling is expected to change pose data
											// as well.
											if (ucTag.type == PropertyWindowType.POSE)
											{
												PoseTagData data = (PoseTagData)AllData.GetData(ucTag.DataKey);
												for (int i = 0; i < data.userTransform.Count; i++)
												{
													UndoAdmin.SetBeforeData(data, "_userTransform", data.userTransform[i], i, (-1));
													UndoAdmin.SetBeforeData(data, "_reverseTransform", data.reverseTransform[i], i, (-1));
												}
												UndoAdmin.SetBeforeData(data, "SpineTwistAngle", (float)(data.SpineTwistAngle), -1, -1);
												foreach (ControlObject controller in data.ControlList)
												{
													UndoAdmin.SetBeforeData(controller, "position", (Vector3)(controller.position), -1, -1);
													if (controller.controlType == ControlObject.ControlType.ANGLE_IK)
													{
														UndoAdmin.SetBeforeData(controller, "TwistAxisAngle", (float)(((AngleIKObject)controller).TwistAxisAngle), -1, -1);
														UndoAdmin.SetBeforeData(controller, "TwistSecondJointAngle", (float)(((AngleIKObject)controller).TwistSecondJointAngle), -1, -1);
													}
												}
											}
										}
									}
								}
								UndoAdmin.PauseUndo();//ポーズ終了
							}
							break;
						//ポジションツール
						case TOOLTYPE.POSITION:
							// The undo capture below covers BOXMODEL nodes as well as MODEL nodes.
							PropertyWindow_Position.FirstHitTest();

							if (PropertyWindow_Pose.PoseToolActionMode == PropertyWindow_Pose.PoseToolActionType.ClickOtherObject)
							{
							}
							else
							{
								//アクションボードの座標をUndoで記録する
								UndoAdmin.StartUndo(UndoNodeType.PositionTool);
								foreach (UC_ObjectListNode ucNode in TCObject.ObjListPanel.Children)
								{
									// Stores each selected POSITION tag's three coordinates and
									// rotation quaternion.
									if (ucNode.type == PropertyWindowType.MODEL || ucNode.type == PropertyWindowType.BOXMODEL)
									{
										foreach (UC_Tag ucTag in ucNode.TagPanel.Children)
										{
											if (ucTag.type == PropertyWindowType.POSITION && ucTag.IsSelected)
											{
												PositionTagData data = (PositionTagData)AllData.GetData(ucTag.DataKey);
												UndoAdmin.SetBeforeData(data, "Pos_X", (float)(data.Pos_X), -1, -1);
												UndoAdmin.SetBeforeData(data, "Pos_Y", (float)(data.Pos_Y), -1, -1);
												UndoAdmin.SetBeforeData(data, "Pos_Z", (float)(data.Pos_Z), -1, -1);
												UndoAdmin.SetBeforeData(data, "RotQua", data.RotQua, -1, -1);
											}
										}
									}
								}
								UndoAdmin.PauseUndo();//ポーズ終了
							}
							break;
						//箱モデル削除
						case TOOLTYPE.BOXTOOL_DEL:
							// Deleting a box takes no undo snapshot here.
							PropertyWindow_Box.DelFirstHitTest();
							break;
						// Unlike the other tools, the undo snapshot is taken before the hit test,
						// so a record is made even when nothing is hit.
						case TOOLTYPE.BOXTOOL_PEN:
						case TOOLTYPE.BOXTOOL_MOVE:
							//アクションボードの座標をUndoで記録する
							UndoAdmin.StartUndo(UndoNodeType.BoxTool);
							foreach (UC_ObjectListNode ucNode in TCObject.ObjListPanel.Children)
							{
								if (ucNode.type == PropertyWindowType.BOXMODEL)
								{
									foreach (UC_Tag ucTag in ucNode.TagPanel.Children)
									{
										if (ucTag.type == PropertyWindowType.BOX && ucTag.IsSelected)
										{
											BoxTagData data = (BoxTagData)AllData.GetData(ucTag.DataKey);
											// Saves a fixed 50 slots per selected BOX tag,
											// including their use flags and selection flags.
											for (int i = 0; i < 50; i++)
											{
												UndoAdmin.SetBeforeData(data, "_basePositionData", (Vector3)(data.basePositionData[i]), i, (-1));
												UndoAdmin.SetBeforeData(data, "_lengthData", data.lengthData[i], i, (-1));
												UndoAdmin.SetBeforeData(data, "_axisX", (Vector3)(data.axisX[i]), i, (-1));
												UndoAdmin.SetBeforeData(data, "_axisY", (Vector3)(data.axisY[i]), i, (-1));
												UndoAdmin.SetBeforeData(data, "_axisZ", (Vector3)(data.axisZ[i]), i, (-1));
												UndoAdmin.SetBeforeData(data, "_useData", (Boolean)(data.useData[i]), i, (-1));
												UndoAdmin.SetBeforeData(data, "_SelectFlg", (bool)(data.GetSelectFlg_Undo(i)), i, (-1));
											}
										}
									}
								}
							}
							UndoAdmin.PauseUndo();//ポーズ終了

							PropertyWindow_Box.FirstHitTest();
							break;
						//スケッチツール
						case TOOLTYPE.SKETCHTOOL_PEN:
						case TOOLTYPE.SKETCHTOOL_DEL:
							//Undo無しだとサムネイルの更新が面倒なので．
							UndoAdmin.StartUndo(UndoNodeType.SketchTool);
							// Opens and closes an empty undo record at once; the existing comment
							// ties this to thumbnail updates.
							UndoAdmin.PauseUndo();//ポーズ終了

							PropertyWindow_Sketch.FirstHitTest();
							break;
						case TOOLTYPE.PERSCENTER_CLICKONCE:
							Collision.HitTestAll(ScreenRay);
							if (Collision.HitObj == null)
							{
								Interface.MyMessageBox.Show(Interface.MainWindow.window, Interface.Properties.Resources.message_notFound, false);
							}
							else
							{
								//カメラパースの原点を変更
								AllData.SetData_NoProtect(CustomCamera.SelectCameraData, "_FakePers_CenterX", (float)Math.Round(Collision.HitPosition.X, 1), CameraHistoryTitle.CameraHistoryType.Perspective);
								// The hit position is rounded to one decimal before it is stored
								// as the fake perspective center. For example, 12.345 becomes
								// 12.3.
								AllData.SetData_NoProtect(CustomCamera.SelectCameraData, "_FakePers_CenterY", (float)Math.Round(Collision.HitPosition.Y, 1), CameraHistoryTitle.CameraHistoryType.Perspective);
								AllData.SetData_NoProtect(CustomCamera.SelectCameraData, "_FakePers_CenterZ", (float)Math.Round(Collision.HitPosition.Z, 1), CameraHistoryTitle.CameraHistoryType.Perspective);
								PropertyWindowAdmin.SelectPropertyWindowAllChanged();
								CustomCamera.ShaderChange();
							}
							// One-shot tool: it returns to Non whether or not anything was hit.
							PropertyWindowAdmin.SelectedToolType = TOOLTYPE.Non;
							break;

						//割り込みの移動の中で「割り込み済みならモーフ等に切り替える」
						case TOOLTYPE.MORPHING_FACE:
						case TOOLTYPE.MORPHING_CHEST:
						case TOOLTYPE.MORPHING_STOMACH:
						case TOOLTYPE.MORPHING_ARM:
						case TOOLTYPE.MORPHING_LEG:
							// Tries to switch selection to a MORPHING tag of the clicked object.
							// When the call returns false, the whole selection is cleared.
							bool flg1 = PropertyWindow_Pose.ChangeOtherObjectTag(PropertyWindowType.MORPHING, true, true);
							if(!flg1){ TCObject.AllClearSelectObject(true, true);}
							break;
						case TOOLTYPE.HAND:
							bool flg2 = PropertyWindow_Pose.ChangeOtherObjectTag(PropertyWindowType.HAND, true, true);
							if (!flg2) { TCObject.AllClearSelectObject(true,true); }
							break;
						case TOOLTYPE.FOOT:
							bool flg3 = PropertyWindow_Pose.ChangeOtherObjectTag(PropertyWindowType.FOOT, true, true);
							if (!flg3) { TCObject.AllClearSelectObject(true,true); }
							break;
                        case TOOLTYPE.IMPORT:
							//何かがヒットした場合，外部オブジェクトがヒットしたのでUndoを起動
							if(PropertyWindow_Import.FirstHitTest()){
								// Undo is recorded only when FirstHitTest returns true, and it
								// captures the localOffset of selected IMPORT tags.
								UndoAdmin.StartUndo(UndoNodeType.ImportTool);
								foreach (UC_ObjectListNode ucNode in TCObject.ObjListPanel.Children)
								{
									if (ucNode.type == PropertyWindowType.MODEL || ucNode.type == PropertyWindowType.BOXMODEL)
									{
										foreach (UC_Tag ucTag in ucNode.TagPanel.Children)
										{
											if (ucTag.type == PropertyWindowType.IMPORT && ucTag.IsSelected)
											{
												ImportTagData data = (ImportTagData)AllData.GetData(ucTag.DataKey);
												UndoAdmin.SetBeforeData(data, "localOffset", data.localOffset, -1, -1);
											}
										}
									}
								}
								UndoAdmin.PauseUndo();//ポーズ終了
							}else{
								bool flg4 = PropertyWindow_Pose.ChangeOtherObjectTag(PropertyWindowType.POSE, true, true);
								// On a miss, selection is cleared only when more than one model
								// exists, so a single model stays selected.
								if (!flg4 && TCObject.ModelCount > 1) { TCObject.AllClearSelectObject(true, true); }
							}
                            break;
						case TOOLTYPE.Non:
                        default:
							bool flg5 = PropertyWindow_Pose.ChangeOtherObjectTag(PropertyWindowType.POSE, true, true);
							if (!flg5) { TCObject.AllClearSelectObject(true,true); }
							break;
					}
				}

				toolStatus = ToolStatus.Drag_3DViewStart;

				//オブジェクトを変えたかもしれない(AnimationPanel: PropertyWindow_Pose.ChangeOtherObjectTag 等)のでActionModeを見る．
				if (PropertyWindow_Pose.PoseToolActionMode != PropertyWindow_Pose.PoseToolActionType.ClickOtherObject)
				{
					//マニピュレータ操作とその他ツール操作
					switch (PropertyWindowAdmin.SelectedToolType)
					{
						// Runs on every frame the button is held, not just the press frame. The
						// drag actions rely on ScreenRay and the movement deltas set earlier in
						// this update.
						case TOOLTYPE.Non:
							break;
						case TOOLTYPE.POSE:
							Manipulator.ActionDrag();
							break;
						case TOOLTYPE.SCALE:
							PropertyWindow_Scale.ActionScale();
							break;
						case TOOLTYPE.POSITION:
							PropertyWindow_Position.ActionMove();
							break;
						case TOOLTYPE.BOXTOOL_PEN:
						case TOOLTYPE.BOXTOOL_MOVE:
							PropertyWindow_Box.ActionDrag();
							break;
						case TOOLTYPE.IMPORT:
							PropertyWindow_Import.ActionDrag();
							break;
					}
				}
			}
		}

		//カスタムカメラビュー用のマウスアップデート．
		public static void CustomCameraMouseUpdateHelper()
		{
			// Follows the same press test as the main view but builds no ray. It only starts a
			// custom-view screenshot or, for the perspective-center tool, shows a message.
			if (BeforeState.LeftButton && !mouse_alt && Camera.mode == Camera.CameraMode.None)
			{
				if (!AfterState.LeftButton)
				{
					UC_TextBox.TextEnterCheck();

					// かべがみツール
					if (KeyboardInfo.KeyboardBeforeState.IsKeyDown(Keys.F12))
					{
						// Saves the corner in view coordinates with zero size. Update clips the
						// finished rectangle to CustomCameraSourRect.
						MainWindow.ScreenShotRect = new System.Windows.Int32Rect(BeforeState.X, BeforeState.Y, 0, 0);
						PropertyWindowAdmin.SelectedToolType = TOOLTYPE.SCREENSHOT_CUSTOMCAMERAVIEW;
						toolStatus = ToolStatus.Drag_CustomCameraViewStart;
					}

					// Only the perspective-center tool reacts here; every other tool does nothing
					// on a custom-view click.
					switch (PropertyWindowAdmin.SelectedToolType)
					{
						//奥行き確認ツール
						case TOOLTYPE.PERSCENTER_CLICKONCE:
							Interface.MyMessageBox.Show(Interface.MainWindow.window, Interface.Properties.Resources.message_fakePers, false);
							break;
					}
				}
			}
		}


		/// <summary>
		/// 正面向きのレイを作る時，ローカルで使われる．
		/// </summary>
		public static Ray GetScreenRay(float x, float y)
		{
			// x and y are render-target pixels from MyMouseState, placed at viewport depth 1.
			var nearSource = new Vector3(x, y, 1);

			// Always unprojects through the Main render target's viewport with the working
			// camera's matrices, whichever view the cursor is over.
			var nearPoint = RenderTargetAdmin.GetRenderTargetNode(RenderTargetAdmin.RenderTargetType.Main).viewport.Unproject(nearSource, Camera.projection, Camera.view, Matrix.Identity);

			// Orthographic projection needs parallel rays, so the origin is moved rather than
			// every ray starting at one point.
			if (Camera.WorkingTagCamera._perspectiveType == CameraTagData.PerspectiveType.Orthographic)
			{
				Vector3 rayDirection = Vector3.Normalize(Camera.eye - Camera.cameraPos);// cameraは正面から見た座標なので．
				//最短座標と原点を用いて現実位置を算出
				float dis = Vector3.Dot(rayDirection, nearPoint - Camera.cameraPos);
				// dis is the distance along the view direction from cameraPos to the unprojected
				// point. Moving back by it puts the origin on the plane through cameraPos that
				// faces the view, so every orthographic ray starts level with the camera.
				return new Ray(nearPoint + (-rayDirection) * dis, rayDirection);
			}
			else
			{
				// Perspective: the ray starts at the camera position and passes through the
				// unprojected point, with a unit-length direction.
				return new Ray(Camera.cameraPos, Vector3.Normalize(nearPoint - Camera.cameraPos));
			}
		}

		//モデル空間上のレイを取得．この関数の引数には通常Data.InvertMatrixを指定すればよい．
		public static Ray GetLocalScreenRay(Matrix InvertMat)
		{
			// Ray is a struct, so changing this local leaves ScreenRay as it was.
			Ray ray = ScreenRay;
			// The origin takes the full inverse transform, translation included.
			ray.Position = Vector3.Transform(ray.Position, InvertMat);
			Matrix mat = InvertMat;
			// Translation is removed so the direction gets only rotation and scale, as a direction
			// must.
			mat.Translation = Vector3.Zero;
			// The direction is not normalized again, so a scaled matrix changes its length, and
			// ray distances come out in local units.
			ray.Direction = Vector3.Transform(ray.Direction, mat);
			return ray;
		}
	}

	/// <summary>
	/// Mouse state after mapping into render-target pixels, with the left and right buttons swapped
	/// when the system setting asks for it.
	/// </summary>
	public class MyMouseState
	{
		public int X;
		public int Y;
		public bool LeftButton;
		public bool RightButton;
		public bool MiddleButton;

		public void SetState(MouseState state, Point windowPos, Rectangle sour, Rectangle dist)
		{
			// Turns screen coordinates into window-relative ones first.
			X = state.X - windowPos.X;
			Y = state.Y - windowPos.Y;

			// Scales from displayed size to source size, then adds the source offset. Example:
			// window-relative (400,300), dist 960x540 and sour 1920x1080 at origin give (800,600).
			// dist needs nonzero width and height for the mapping to mean anything.
			X = (int)((float)X * sour.Width / (dist.Width)) + sour.X;
			Y = (int)((float)Y * sour.Height / (dist.Height)) + sour.Y;

			// When buttons are swapped, the physical right button is treated as the logical left
			// button, so all tool logic keeps using LeftButton.
			if (MainWindow.SystemParametersSwapButtons)
			{
				LeftButton = (state.RightButton == ButtonState.Pressed);
				RightButton = (state.LeftButton == ButtonState.Pressed);
			}
			else
			{
				LeftButton = (state.LeftButton == ButtonState.Pressed);
				RightButton = (state.RightButton == ButtonState.Pressed);
			}
			MiddleButton = (state.MiddleButton == ButtonState.Pressed);
		}
	}



	

}
