/*
 * Handles the main window's UI events: switching between the normal layout and a topmost layout
 * that hides the menu and side panels, routing button clicks by caption text to the
 * property-window operations, picking a pose controller from mouse-up on named borders or grids,
 * and the object list's click, drag and drop. Most editing actions run between UndoAdmin.StartUndo
 * and EndUndo, so one click becomes one undo step even when it calls several operations. The
 * object list handlers share _ClickObj, _ClickTag and _clickPos: MouseDown records what was hit
 * and where, MouseMove starts a drag once the cursor has moved far enough, and MouseUp clears them
 * and changes the selection.
 */
#region

using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Markup;
using System.Windows.Threading;
using DesignDoll;

#endregion


namespace Interface {
	public partial class MainWindow : Window, IComponentConnector {


		/// <summary>
		/// Sets a toggle button's checked state through the undo system. Before and after values
		/// are recorded only when the value really changes; the assignment itself always happens,
		/// so setting an equal value leaves no undo entry.
		/// </summary>
		private static void ChangeIsChecked(ToggleButton b, bool flg) {
			if (b.IsChecked != flg) {
				//Undo処理
				UndoAdmin.SetBeforeAfterData(b, "IsChecked", b.IsChecked, flg, -1, -1);
			}
			b.IsChecked = flg;
		}

		/// <summary>
		/// Deletes whatever is currently selected in the object list.
		/// </summary>
		public void Del() {
			TCObject.RemoveSelect();
		}

		#region 左ボタン


		/// <summary>
		/// With setFlg true, hides the menu and side panels, stretches the main grid over rows 1
		/// and 2, and makes the window topmost; with false, it restores the normal layout. Which
		/// panels change depends on whether the custom camera expander is open. The restore branch
		/// tests the same flag, so the expander must be in the same state as when the layout was
		/// changed, or the other layout's values get reset instead.
		/// </summary>
		public void ChangeTopMost(bool setFlg) {
			
			// Calls within half a second of the last accepted call are ignored. beforeChangeTime
			// moves only on accepted calls: accepted at 10.0 s, a call at 10.3 s is dropped, and
			// one at 10.6 s passes because it is 0.6 s after 10.0 s.
			DateTime nowTime = DateTime.Now;
			TimeSpan ts = nowTime - beforeChangeTime;
			if(ts.TotalSeconds < 0.5) {
				return;
			}
			beforeChangeTime = nowTime;


			if (setFlg) {
				// With the custom camera view open, the camera expander and its grid widen across
				// two columns and the left grid spans all three, so the camera view takes the
				// space of the hidden center and right panels.
				if (window.CustomCameraExpander.IsExpanded) {
					this.CustomCameraExpander.HorizontalAlignment = HorizontalAlignment.Stretch;
					this.CustomCameraGrid.SetValue(Grid.ColumnSpanProperty, 2);
					// ExpandSite and HeaderSite are parts of the expander's control template,
					// found by name. Either can be missing from a template, hence the null checks.
					// Widening the content part lets it fill both columns, and hiding the header
					// hides the expander's toggle while in this layout.
					ContentPresenter r = CustomCameraExpander.Template.FindName("ExpandSite", CustomCameraExpander) as ContentPresenter;
					ToggleButton t = CustomCameraExpander.Template.FindName("HeaderSite", CustomCameraExpander) as ToggleButton;
					if (r != null) {
						r.SetValue(Grid.ColumnSpanProperty, 2);
					}
					if (t != null) {
						t.Visibility = Visibility.Hidden;
					}

					this.LeftGrid.SetValue(Grid.ColumnSpanProperty, 3);
					this.CameraViewGroup.SetValue(Grid.RowSpanProperty, 2);

					this.ViewRightGrid.Visibility = Visibility.Hidden;

					this.CenterGrid.Visibility = Visibility.Hidden;
					this.CameraToolGroup.Visibility = Visibility.Hidden;
					this.ToolSplitter1.Visibility = Visibility.Hidden;
					this.ToolSplitter4.Visibility = Visibility.Hidden;
				}
				else {
					// With no custom camera view, the center grid moves to column 0 and spans all
					// three columns while the left, right and bottom panels are hidden.
					this.CenterGrid.SetValue(Grid.ColumnProperty, 0);
					this.CenterGrid.SetValue(Grid.ColumnSpanProperty, 3);
					this.CenterBottomGrid.Visibility = System.Windows.Visibility.Hidden;
					this.LeftGrid.Visibility = Visibility.Hidden;
					this.ViewRightGrid.Visibility = Visibility.Hidden;
				}

				this.MenuGrid.Visibility = System.Windows.Visibility.Hidden;
				// The main grid moves up into row 1 and spans two rows, taking the space the
				// hidden menu grid leaves.
				this.MainGrid.SetValue(Grid.RowProperty, 1);
				this.MainGrid.SetValue(Grid.RowSpanProperty, 2);
			}
			else {
				// Undoes each change made above for the same expander state, putting the spans
				// back to 1 and the hidden parts back to Visible.
				if (window.CustomCameraExpander.IsExpanded) {
					this.CustomCameraExpander.HorizontalAlignment = HorizontalAlignment.Left;
					Grid.SetColumnSpan(CustomCameraGrid, 1);
					ContentPresenter r = CustomCameraExpander.Template.FindName("ExpandSite", CustomCameraExpander) as ContentPresenter;
					ToggleButton t = CustomCameraExpander.Template.FindName("HeaderSite", CustomCameraExpander) as ToggleButton;
					if (r != null) {
						r.SetValue(Grid.ColumnSpanProperty, 1);
					}
					if (t != null) {
						t.Visibility = Visibility.Visible;
					}

					Grid.SetColumnSpan(LeftGrid, 1);
					Grid.SetRowSpan(CameraViewGroup, 1);
					this.ViewRightGrid.Visibility = Visibility.Visible;

					this.CenterGrid.Visibility = Visibility.Visible;
					this.CameraToolGroup.Visibility = Visibility.Visible;
					this.ToolSplitter1.Visibility = Visibility.Visible;
					this.ToolSplitter4.Visibility = Visibility.Visible;
				}
				else {
					Grid.SetColumn(CenterGrid, 1);
					Grid.SetColumnSpan(CenterGrid, 1);
					this.CenterBottomGrid.Visibility = System.Windows.Visibility.Visible;
					this.LeftGrid.Visibility = Visibility.Visible;
					this.ViewRightGrid.Visibility = Visibility.Visible;
				}

				this.MenuGrid.Visibility = System.Windows.Visibility.Visible;
				// Puts the main grid back in row 2 with a span of 1.
				Grid.SetRow(MainGrid, 2);
				Grid.SetRowSpan(MainGrid, 1);
			}


			if (setFlg) {
				this.Topmost = true;
			}
			else {
				this.Topmost = false;
			}
		}

		/// <summary>
		/// ツールボタン
		/// </summary>
		/// <param name="sender">押されたボタン</param>
		/// <param name="e">イベント引数</param>
		private void ToolButton_Click(object sender, RoutedEventArgs e) {
			// A ToggleButton flips IsChecked before raising Click, so this reverses the flip and
			// leaves the checked state to the tool logic. A button that has just become checked is
			// unchecked again, and ChangeTool runs only when no tool operation is in progress. A
			// button that has just been unchecked (clicking the active tool) is checked again, so
			// the active tool can't be switched off this way. A null state is left as it is.
			ToggleButton b = sender as ToggleButton;
			if (b == null) {
				return;
			}

			if (b.IsChecked == true) {
				b.IsChecked = false;
				if (MouseInfo.toolStatus != MouseInfo.ToolStatus.Non) {
					return;
				}
				ChangeTool(b.Name);
			}
			else if (b.IsChecked == false) {
				b.IsChecked = true;
			}
			return;
		}

		/// <summary>
		/// 各種ボタン
		/// </summary>
		/// <param name="sender">押されたボタン</param>
		/// <param name="e">イベント引数</param>
		private void Button_Click(object sender, RoutedEventArgs e) {
			// Chooses the action by comparing the clicked Button's or CheckBox's Content text with
			// localized resource strings. Captions must match those strings exactly, and Content
			// must not be null because ToString is called on it. A caption that matches nothing
			// does nothing.
			string name = "";
			Button b = sender as Button;
			CheckBox c = sender as CheckBox;
			if (b != null) {
				name = b.Content.ToString();
			}
			else if(c != null) {
				name = c.Content.ToString();
			}
			else {
				return;
			}

			// Library load and save act only for the HAND and FOOT tool types; any other selected
			// tool type does nothing.
			if(name.Equals(Properties.Resources.string_loadLibrary)) {
				//Library読み込み
				switch (PropertyWindowAdmin.SelectedToolType) {
					case TOOLTYPE.HAND:
						HandLibrary.OpenLibrary("", true);
						break;
					case TOOLTYPE.FOOT:
						FootLibrary.OpenLibrary("", true);
						break;
				}
			}
			else if (name.Equals(Properties.Resources.string_saveLibrary)) {
				//Library保存
				switch (PropertyWindowAdmin.SelectedToolType) {
					case TOOLTYPE.HAND:
						HandLibrary.Save();
						break;
					case TOOLTYPE.FOOT:
						FootLibrary.Save();
						break;
				}
			}
			else if (name.Equals(Properties.Resources.string_importModel)) {
				//外部のポリゴンモデルの読み込み
				PropertyWindow_Import.Import();
			}
			else if (name.Equals(Properties.Resources.string_undo)) {
				UndoAdmin.GoUndo(this);
			}
			else if (name.Equals(Properties.Resources.string_redo)) {
				UndoAdmin.GoRedo(this);
			}
			else if (name.Equals(Properties.Resources.string_moveGround)) {
				// The pose and the boxes are moved in one undo group, so a single undo reverts
				// both.
				UndoAdmin.StartUndo(UndoNodeType.Normal);
				//床についてないものを置かす
				PropertyWindow_Pose.MoveGround(0);
				PropertyWindow_Box.MoveGround(0);
				UndoAdmin.EndUndo();
			}
			else if (name.Equals(Properties.Resources.string_M2C)) {
				// This branch calls MoveGround(1) and then centers, while the C2M branch below
				// centers first and then calls MoveGround(2); the order and the arguments differ
				// between the two.
				UndoAdmin.StartUndo(UndoNodeType.Normal);
				//床についてないものを置かす
				PropertyWindow_Pose.MoveGround(1);
				PropertyWindow_Pose.MovePositionCenter(false, false);

				PropertyWindow_Box.MoveGround(1);
				PropertyWindow_Box.MoveCenter(false, false);
				UndoAdmin.EndUndo();
			}
			else if (name.Equals(Properties.Resources.string_C2M)) {
				UndoAdmin.StartUndo(UndoNodeType.Normal);
				//床についてないものを置かす
				PropertyWindow_Pose.MovePositionCenter(false, true);
				PropertyWindow_Pose.MoveGround(2);

				PropertyWindow_Box.MoveCenter(false, true);
				PropertyWindow_Box.MoveGround(2);
				UndoAdmin.EndUndo();
			}
			else if(name.Equals(Properties.Resources.string_C2MC)) {
				// Centers both the pose and the boxes, passing true for both flags, without a
				// ground move.
				UndoAdmin.StartUndo(UndoNodeType.Normal);
				PropertyWindow_Pose.MovePositionCenter(true, true);
				PropertyWindow_Box.MoveCenter(true, true);
				UndoAdmin.EndUndo();
			}
			else if (name.Equals(Properties.Resources.string_height)) {
				//情報のリセット
				UndoAdmin.StartUndo(UndoNodeType.Normal);
				PropertyWindow_Position.ResetEX(1);
				UndoAdmin.EndUndo();
			}
			else if (name.Equals(Properties.Resources.string_rot)) {
				//情報のリセット
				UndoAdmin.StartUndo(UndoNodeType.Normal);
				PropertyWindow_Position.ResetEX(2);
				UndoAdmin.EndUndo();
			}
			else if (name.Equals(Properties.Resources.string_flip)) {
				//左右反転
				switch (PropertyWindowAdmin.SelectedToolType) {
					case TOOLTYPE.POSE:
						UndoAdmin.StartUndo(UndoNodeType.Normal);
						PropertyWindow_Pose.MirrorAction(0);
						UndoAdmin.EndUndo();
						break;
					case TOOLTYPE.HAND:
						UndoAdmin.StartUndo(UndoNodeType.Normal);
						PropertyWindow_Hand.MirrorAction(0);
						UndoAdmin.EndUndo();
						break;
					case TOOLTYPE.FOOT:
						UndoAdmin.StartUndo(UndoNodeType.Normal);
						PropertyWindow_Foot.MirrorAction(0);
						UndoAdmin.EndUndo();
						break;
				}
			}
			else if (name.Equals(Properties.Resources.string_L2R)) {
				//左から右へ
				switch (PropertyWindowAdmin.SelectedToolType) {
					case TOOLTYPE.POSE:
						UndoAdmin.StartUndo(UndoNodeType.Normal);
						PropertyWindow_Pose.MirrorAction(1);
						UndoAdmin.EndUndo();
						break;
					case TOOLTYPE.HAND:
						UndoAdmin.StartUndo(UndoNodeType.Normal);
						PropertyWindow_Hand.MirrorAction(1);
						UndoAdmin.EndUndo();
						break;
					case TOOLTYPE.FOOT:
						UndoAdmin.StartUndo(UndoNodeType.Normal);
						PropertyWindow_Foot.MirrorAction(1);
						UndoAdmin.EndUndo();
						break;
				}
			}
			else if (name.Equals(Properties.Resources.string_R2L)) {
				//右から左へ
				switch (PropertyWindowAdmin.SelectedToolType) {
					case TOOLTYPE.POSE:
						UndoAdmin.StartUndo(UndoNodeType.Normal);
						PropertyWindow_Pose.MirrorAction(2);
						UndoAdmin.EndUndo();
						break;
					case TOOLTYPE.HAND:
						UndoAdmin.StartUndo(UndoNodeType.Normal);
						PropertyWindow_Hand.MirrorAction(2);
						UndoAdmin.EndUndo();
						break;
					case TOOLTYPE.FOOT:
						UndoAdmin.StartUndo(UndoNodeType.Normal);
						PropertyWindow_Foot.MirrorAction(2);
						UndoAdmin.EndUndo();
						break;
				}
			}
			else if (name.Equals(Properties.Resources.string_reset)) {
				// Several buttons share the reset caption. A Button named CameraResetButton resets
				// the camera and returns early. A CheckBox or any other button falls through to
				// reset whichever property window is selected.
				if (b != null) {
					if (b.Name == "CameraResetButton") {
						//カメラを元に戻す
						UndoAdmin.StartUndo(UndoNodeType.Normal);
						PropertyWindow_Camera.Reset();
						UndoAdmin.EndUndo();
						return;
					}
				}
				//各ウィンドウのリセット
				switch (PropertyWindowAdmin.SelectPropertyWindow) {
					case 0://スケール
						UndoAdmin.StartUndo(UndoNodeType.Normal);
						PropertyWindow_Scale.Reset(0);
						UndoAdmin.EndUndo();
						break;
					case 1://モーフィング
						UndoAdmin.StartUndo(UndoNodeType.Normal);
						// Passes -1, unlike the per-part morph resets further down, which pass 0
						// to 4.
						PropertyWindow_Morphing.Reset(-1);
						UndoAdmin.EndUndo();
						break;
					case 2://ポーズ
						UndoAdmin.StartUndo(UndoNodeType.Normal);
						PropertyWindow_Pose.Reset();
						UndoAdmin.EndUndo();
						break;
					case 3://ポジション
						UndoAdmin.StartUndo(UndoNodeType.Normal);
						PropertyWindow_Position.Reset();
						UndoAdmin.EndUndo();
						break;
					case 6://スケッチ
						UndoAdmin.StartUndo(UndoNodeType.Normal);
						PropertyWindow_Sketch.Reset();
						UndoAdmin.EndUndo();
						break;
					case 8://手のひら
						UndoAdmin.StartUndo(UndoNodeType.Normal);
						PropertyWindow_Hand.Reset();
						UndoAdmin.EndUndo();
						break;
					case 12://ボックス
						UndoAdmin.StartUndo(UndoNodeType.Normal);
						PropertyWindow_Box.Reset();
						UndoAdmin.EndUndo();
						break;
					case 14://足
						UndoAdmin.StartUndo(UndoNodeType.Normal);
						PropertyWindow_Foot.Reset(0);
						UndoAdmin.EndUndo();
						break;
				}
			}
			else if (name.Equals(Properties.Resources.string_length)) {
				//スケールパースのリセット
				UndoAdmin.StartUndo(UndoNodeType.Normal);
				PropertyWindow_Scale.Reset(1);
				UndoAdmin.EndUndo();
			}
			else if (name.Equals(Properties.Resources.string_thickness)) {
				//スケール太さのリセット
				UndoAdmin.StartUndo(UndoNodeType.Normal);
				PropertyWindow_Scale.Reset(2);
				UndoAdmin.EndUndo();
			}
			else if (name.Equals(Properties.Resources.string_offset)) {
				//スケールオフセットのリセット
				UndoAdmin.StartUndo(UndoNodeType.Normal);
				PropertyWindow_Scale.Reset(3);
				UndoAdmin.EndUndo();
			}
			else if (name.Equals(Properties.Resources.string_position)) {
				//インポートポジションのリセット
				UndoAdmin.StartUndo(UndoNodeType.Normal);
				PropertyWindow_Import.Reset(1);
				UndoAdmin.EndUndo();
			}
			else if (name.Equals(Properties.Resources.string_size)) {
				//インポートサイズのリセット
				UndoAdmin.StartUndo(UndoNodeType.Normal);
				PropertyWindow_Import.Reset(2);
				UndoAdmin.EndUndo();
			}
			else if (name.Equals(Properties.Resources.string_importSetSize)) {
				//インポートサイズの設定
				UC_TextBox.TextEnterCheck();
				ImportScaleDialog.Show(window, true);
			}
			else if (name.Equals(Properties.Resources.string_xAxis)) {
				//ｘ軸合わせ
				UndoAdmin.StartUndo(UndoNodeType.Normal);
				PropertyWindow_Position.Align(true);
				UndoAdmin.EndUndo();
			}
			else if (name.Equals(Properties.Resources.string_zAxis)) {
				//ｚ軸合わせ
				UndoAdmin.StartUndo(UndoNodeType.Normal);
				PropertyWindow_Position.Align(false);
				UndoAdmin.EndUndo();
			}
			else if (name.Equals(Properties.Resources.string_face)) {
				//顔のリセット
				UndoAdmin.StartUndo(UndoNodeType.Normal);
				PropertyWindow_Morphing.Reset(0);
				UndoAdmin.EndUndo();
			}
			else if (name.Equals(Properties.Resources.string_chest)) {
				//胸のリセット
				UndoAdmin.StartUndo(UndoNodeType.Normal);
				PropertyWindow_Morphing.Reset(1);
				UndoAdmin.EndUndo();
			}
			else if (name.Equals(Properties.Resources.string_stomach)) {
				//お腹のリセット
				UndoAdmin.StartUndo(UndoNodeType.Normal);
				PropertyWindow_Morphing.Reset(2);
				UndoAdmin.EndUndo();
			}
			else if (name.Equals(Properties.Resources.string_arm)) {
				//腕のリセット
				UndoAdmin.StartUndo(UndoNodeType.Normal);
				PropertyWindow_Morphing.Reset(3);
				UndoAdmin.EndUndo();
			}
			else if (name.Equals(Properties.Resources.string_leg)) {
				//足のリセット
				UndoAdmin.StartUndo(UndoNodeType.Normal);
				PropertyWindow_Morphing.Reset(4);
				UndoAdmin.EndUndo();
			}
			else if (name.Equals(Properties.Resources.string_ResetAnkle)) {
				//足首のリセット
				UndoAdmin.StartUndo(UndoNodeType.Normal);
				PropertyWindow_Foot.Reset(3);
				UndoAdmin.EndUndo();
			}
			else if (name.Equals(Properties.Resources.string_ResetFootPose)) {
				//足ポーズのリセット
				int h = 1;
				if (window.ToolRightFootToggleButton.IsChecked == true)
					h = 2;
				UndoAdmin.StartUndo(UndoNodeType.Normal);
				PropertyWindow_Foot.Reset(h);
				UndoAdmin.EndUndo();
			}
			else if (name.Equals(Properties.Resources.string_dollAtelier)) {
				//フォーラム
				try {
					// Opens the forum address through the shell, so the system's default handler
					// opens it. Any exception from the launch shows an error message formatted
					// with the browser string and does not propagate.
					System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://forum.example") { UseShellExecute = true });
				}
				catch {
					MyMessageBox.Show(window, string.Format(Properties.Resources.message_error, Properties.Resources.string_brouser), false);
				}
			}
			else if (name.Equals(Properties.Resources.string_setHeight)) {
				//身長設定
				UC_TextBox.TextEnterCheck();
				ScaleHeightDialog.Show(window);
			}
		}

		#endregion



		#region マウスクリック処理

		/// <summary>
		/// ライブラリの閉じるボタンを押したとき
		/// </summary>
		/// <param name="sender">押されたボタン</param>
		/// <param name="e">イベント引数</param>
		private void BorderLeftButtonUp(object sender, MouseButtonEventArgs e) {
			// Closes the hand or foot library window. The ON and OFF actions are recorded as one
			// undo step before the flag is cleared, and the assignment itself is outside the undo
			// group. Other border names are ignored.
			Border border = sender as Border;
			if (border == null) {
				return;
			}

			switch (border.Name) {
				case "HandLibraryCloseButton":
					UndoAdmin.StartUndo(UndoNodeType.Normal);
					UndoAdmin.AddActionData(PropertyWindow_Hand.LibraryWindowOpenFlg_ON, PropertyWindow_Hand.LibraryWindowOpenFlg_OFF);
					UndoAdmin.EndUndo();
					PropertyWindow_Hand.LibraryWindowOpenFlg = false;
					break;
				case "FootLibraryCloseButton":
					UndoAdmin.StartUndo(UndoNodeType.Normal);
					UndoAdmin.AddActionData(PropertyWindow_Foot.LibraryWindowOpenFlg_ON, PropertyWindow_Foot.LibraryWindowOpenFlg_OFF);
					UndoAdmin.EndUndo();
					PropertyWindow_Foot.LibraryWindowOpenFlg = false;
					break;
			}
		}

		/// <summary>
		/// 回転マウスボタン離した
		/// </summary>
		/// <param name="sender">動作させたデザインドール</param>
		/// <param name="e">イベント引数</param>
		private void BorderMouseUp(object sender, MouseButtonEventArgs e) {
			// Selects a pose controller when a named Border or Grid is released. This is skipped
			// while a tool operation is in progress, and senders of other types are ignored.
			if (MouseInfo.toolStatus != MouseInfo.ToolStatus.Non) {
				return;
			}

			string controllerName = "";
			Grid gri = null;
			Border bor = sender as Border;
			if (bor != null) {
				controllerName = bor.Name;
			}
			else {
				gri = sender as Grid;
				if (gri != null) {
					controllerName = gri.Name;
				}
				else {
					return;
				}
			}

			// Element names don't match controller names one to one: Move_Root maps to the waist,
			// Rot_Head to the neck, Rot_Neck to the spine, shoulders to the arms and feet to the
			// legs. Names that are not listed select nothing.
			switch (controllerName) {
				case "HumanControl_Move_Neck":
					PropertyWindow_Pose.ChangeControlSelected((int)DesignDoll.EditDoll.ControllPosition.Neck_Pos);
					break;
				case "HumanControl_Move_RightHand":
					PropertyWindow_Pose.ChangeControlSelected((int)DesignDoll.EditDoll.ControllPosition.RightHand_Pos);
					break;
				case "HumanControl_Move_Body":
					PropertyWindow_Pose.ChangeControlSelected((int)DesignDoll.EditDoll.ControllPosition.Body_Pos);
					break;
				case "HumanControl_Move_LeftHand":
					PropertyWindow_Pose.ChangeControlSelected((int)DesignDoll.EditDoll.ControllPosition.LeftHand_Pos);
					break;
				case "HumanControl_Move_Root":
					PropertyWindow_Pose.ChangeControlSelected((int)DesignDoll.EditDoll.ControllPosition.Waist_Pos);
					break;
				case "HumanControl_Move_RightFoot":
					PropertyWindow_Pose.ChangeControlSelected((int)DesignDoll.EditDoll.ControllPosition.RightFoot_Pos);
					break;
				case "HumanControl_Move_LeftFoot":
					PropertyWindow_Pose.ChangeControlSelected((int)DesignDoll.EditDoll.ControllPosition.LeftFoot_Pos);
					break;

				case "HumanControl_Rot_Root":
					PropertyWindow_Pose.ChangeControlSelected((int)DesignDoll.EditDoll.ControllPosition.Waist_Rot);
					break;
				case "HumanControl_Rot_Head":
					PropertyWindow_Pose.ChangeControlSelected((int)DesignDoll.EditDoll.ControllPosition.Neck_Rot);
					break;
				case "HumanControl_Rot_Neck":
					PropertyWindow_Pose.ChangeControlSelected((int)DesignDoll.EditDoll.ControllPosition.Spine_Rot);
					break;
				case "HumanControl_Rot_RightShoulder":
					PropertyWindow_Pose.ChangeControlSelected((int)DesignDoll.EditDoll.ControllPosition.RightArm_Rot);
					break;
				case "HumanControl_Rot_LeftShoulder":
					PropertyWindow_Pose.ChangeControlSelected((int)DesignDoll.EditDoll.ControllPosition.LeftArm_Rot);
					break;
				case "HumanControl_Rot_RightHand":
					PropertyWindow_Pose.ChangeControlSelected((int)DesignDoll.EditDoll.ControllPosition.RightHand_Rot);
					break;
				case "HumanControl_Rot_LeftHand":
					PropertyWindow_Pose.ChangeControlSelected((int)DesignDoll.EditDoll.ControllPosition.LeftHand_Rot);
					break;
				case "HumanControl_Rot_RightFoot":
					PropertyWindow_Pose.ChangeControlSelected((int)DesignDoll.EditDoll.ControllPosition.RightLeg_Rot);
					break;
				case "HumanControl_Rot_LeftFoot":
					PropertyWindow_Pose.ChangeControlSelected((int)DesignDoll.EditDoll.ControllPosition.LeftLeg_Rot);
					break;
				case "HumanControl_Rot_Body":
					// Body rotation selects three controllers at once: the main body rotation plus
					// its X and Z parts.
					PropertyWindow_Pose.ChangeControlSelected((int)DesignDoll.EditDoll.ControllPosition.Body_Rot
						, (int)DesignDoll.EditDoll.ControllPosition.BodyX_Rot, (int)DesignDoll.EditDoll.ControllPosition.BodyZ_Rot);
					break;
			}
		}

		/// <summary>
		/// オブジェクトリスト表示に乗せたデータを離した時
		/// </summary>
		/// <param name="sender">移動先</param>
		/// <param name="e">イベント引数</param>
		private void ObjectNodeDragLeave(object sender, DragEventArgs e) {
			// Removes the insertion marker drawn during a drag once the drag leaves the list.
			TCObject.ClearInsertEffect();
		}

		/// <summary>
		/// オブジェクトリスト表示にオブジェクトノードを落としたとき
		/// </summary>
		/// <param name="sender">落とした場所</param>
		/// <param name="e">イベント引数</param>
		private void ObjectDropEvent(object sender, DragEventArgs e) {
			// Passes whether Ctrl was held at the drop, tested by masking the ControlKey bit out
			// of KeyStates.
			TCObject.Drop(sender, (e.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey);
		}

		#endregion

		#region オブジェクトリストの動き

		/// <summary>
		/// Commits pending text entry, then records what was pressed for a possible drag. Tags are
		/// tested before nodes, so a tag inside a node wins over the node, and the first hit ends
		/// the search. Mouse.GetPosition gives a point relative to each element, and a non-null hit
		/// test means the point lies on its rendered content.
		/// </summary>
		private void ObjectListMouseDown(object sender, MouseButtonEventArgs e) {
			UC_TextBox.TextEnterCheck();

			//クリックオブジェクトの確認
			_ClickObj = null;
			_ClickTag = null;
			// The screen cursor position is kept as the drag origin that ObjectListMouseMove
			// measures from.
			_clickPos = CursorInfo.GetPosition();
			foreach (UC_ObjectListNode nodeObj in TCObject.ObjListPanel.Children) {
				foreach (UC_Tag node in nodeObj.TagPanel.Children) {
					Point p = Mouse.GetPosition(node);
					if (VisualTreeHelper.HitTest(node, p) != null) {
						_ClickTag = node;
						return;
					}
				}
			}
			foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children) {
				Point p = Mouse.GetPosition(node);
				if (VisualTreeHelper.HitTest(node, p) != null) {
					_ClickObj = node;
					return;
				}
			}
		}

		/// <summary>
		/// The click fields are cleared before the capture check, so the end of a drag also resets
		/// them.
		/// </summary>
		private void ObjectListMouseUp(object sender, MouseButtonEventArgs e) {
			//クリックオブジェクトの消去
			_ClickObj = null;
			_ClickTag = null;

			bool flg = false;
			//ドラッグ中は以下の処理をさせない
			if (Mouse.Captured != null) {
				return;
			}

			// Only the first node under the cursor is handled. A left click always goes through
			// TCObject.Click. A right click does so only when the node is not already selected,
			// which keeps an existing selection intact.
			foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children) {
				Point p = Mouse.GetPosition(node);
				if (VisualTreeHelper.HitTest(node, p) != null) {
					flg = true;
					if (e.ChangedButton == MouseButton.Left) {
						//選択の変化
						TCObject.Click(node);
					}
					else if (e.ChangedButton == MouseButton.Right) {
						//右クリック
						if (!node.IsSelected) {
							//選択の変化
							TCObject.Click(node);
						}
					}
					break;
				}
			}

			// Releasing over empty list space clears the whole selection.
			if (flg == false) {
				//全選択オフ
				TCObject.AllClearSelectObject(false, true);
			}
		}

		/// <summary>
		/// Starts a drag when the left button is held after pressing on a node or tag and the
		/// cursor has moved past the system drag distance on either axis. Both axes use the
		/// horizontal threshold. For example, if the threshold were 4 and the press was at (100,
		/// 100), a move to (103, 105) gives |dy| = 5 &gt; 4 and calls Drag. Each later move past
		/// the threshold calls it again until the click fields are cleared.
		/// </summary>
		private void ObjectListMouseMove(object sender, MouseEventArgs e) {
			if (MouseInfo.toolStatus != MouseInfo.ToolStatus.Non) {
				return;
			}
			if (e.LeftButton != MouseButtonState.Pressed) {
				return;
			}

			if (_ClickObj == null && _ClickTag == null){
				return;
			}

			Point pos = CursorInfo.GetPosition();
			Vector v = new Vector(pos.X - _clickPos.X, pos.Y - _clickPos.Y);
			if ((Math.Abs(v.X) > SystemParameters.MinimumHorizontalDragDistance) || (Math.Abs(v.Y) > SystemParameters.MinimumHorizontalDragDistance)) {
				TCObject.Drag();
			}
		}
		#endregion


	}
}
