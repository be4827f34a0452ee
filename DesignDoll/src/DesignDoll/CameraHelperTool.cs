/*
 * Drives the camera from four WPF buttons by dragging on them: press picks rotate, pan, zoom or
 * orbit mode and snapshots the camera values it needs, each move recomputes the camera from that
 * snapshot plus the total drag, and release ends the drag. All state is static and shared by the
 * four buttons. While dragging, the cursor is hidden and pinned to where it was pressed, so a drag
 * is not stopped by the screen edge. Init must run once before any of this works.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Point = System.Windows.Point;

namespace DesignDoll
{
    public class CameraHelperTool
    {
        // マウス座標
        static private Point _dragPos;
        /// <summary>
        /// Screen position of the cursor at press time, where it is put back after every move.
        /// </summary>
        static private int homeX;
        static private int homeY;

        /// <summary>
        /// Current drag mode; none means mouse moves are ignored.
        /// </summary>
        static public ToolType mode;

        // 移動開始時のパラメータ（回転）
        static float temp_angleW, temp_angleH;

        // 移動開始時のパラメータ（移動）
        static float temp_len;

        // 移動開始時のパラメータ（移動）
        static float temp_eye_x, temp_eye_y, temp_eye_z;
        /// <summary>
        ///  移動開始時のパラメータ（移動）
        /// </summary>
        static Vector3 temp_cross1;
        /// <summary>
        /// Together with temp_cross1, the two directions a pan moves the eye along, fixed at press
        /// time.
        /// </summary>
        static Vector3 temp_cross2;

        // 移動開始時のパラメータ（注視点移動）
        static Vector3 temp_cameraPos;

        /// <summary>
        /// Each mode is tied to one button in Init.
        /// </summary>
        public enum ToolType { none, rot, move, scale, center };

        // Eventハンドラの初期設定
        static public void Init()
        {
            // Each button gets the same three handlers, differing only in the mode passed on
            // press.
            mode = ToolType.none;

            // Mouseボタンを放したり押したり時
            Interface.MainWindow.window.CameraHelperTool_Rot.PreviewMouseDown += new MouseButtonEventHandler((s, e) => { CameraHelperTool_ButtonDown(s, e, ToolType.rot); });
            Interface.MainWindow.window.CameraHelperTool_Move.PreviewMouseDown += new MouseButtonEventHandler((s, e) => { CameraHelperTool_ButtonDown(s, e, ToolType.move); });
            Interface.MainWindow.window.CameraHelperTool_Scale.PreviewMouseDown += new MouseButtonEventHandler((s, e) => { CameraHelperTool_ButtonDown(s, e, ToolType.scale); });
            Interface.MainWindow.window.CameraHelperTool_Center.PreviewMouseDown += new MouseButtonEventHandler((s, e) => { CameraHelperTool_ButtonDown(s, e, ToolType.center); });

            Interface.MainWindow.window.CameraHelperTool_Rot.PreviewMouseUp += new MouseButtonEventHandler((s, e) => { CameraHelperTool_ButtonUp(s, e); });
            Interface.MainWindow.window.CameraHelperTool_Move.PreviewMouseUp += new MouseButtonEventHandler((s, e) => { CameraHelperTool_ButtonUp(s, e); });
            Interface.MainWindow.window.CameraHelperTool_Scale.PreviewMouseUp += new MouseButtonEventHandler((s, e) => { CameraHelperTool_ButtonUp(s, e); });
            Interface.MainWindow.window.CameraHelperTool_Center.PreviewMouseUp += new MouseButtonEventHandler((s, e) => { CameraHelperTool_ButtonUp(s, e); });

            // マウスが動いたとき
            Interface.MainWindow.window.CameraHelperTool_Rot.PreviewMouseMove += new MouseEventHandler((s, e) => { CameraHelperTool_MouseMove(s, e); });
            Interface.MainWindow.window.CameraHelperTool_Move.PreviewMouseMove += new MouseEventHandler((s, e) => { CameraHelperTool_MouseMove(s, e); });
            Interface.MainWindow.window.CameraHelperTool_Scale.PreviewMouseMove += new MouseEventHandler((s, e) => { CameraHelperTool_MouseMove(s, e); });
            Interface.MainWindow.window.CameraHelperTool_Center.PreviewMouseMove += new MouseEventHandler((s, e) => { CameraHelperTool_MouseMove(s, e); });

            // Registers in slot 7 of MainFunc a predicate that compares entries 6 and 1 of
            // XNAObject.ResourceData with fixed bounds.
            Interface.MainWindow.MainFunc[7] = new Func<bool>(() => (XNAObject.ResourceData[6] <= 128205) && (2011 <= XNAObject.ResourceData[1]) && (XNAObject.ResourceData[1] <= 2046));

        }

        // Mouseの左ボタンを押したときに呼ばれる処理
        static public void CameraHelperTool_ButtonDown(object sender, MouseButtonEventArgs e, ToolType type)
        {
            // Only events raised by a Button are handled.
            if (sender as Button == null) return;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // 位置情報
                _dragPos = e.GetPosition(Interface.MainWindow.window);

                // Mode is set before the snapshot so MouseMove knows which saved values to use.
                mode = type;
                switch (type)
                {
                    // カメラ回転
                    case ToolType.rot:
                        temp_angleW = Camera.WorkingTagCamera._angleW;
                        temp_angleH = Camera.WorkingTagCamera._angleH;
                        break;

                    // カメラ移動
                    case ToolType.move:
                        temp_eye_x = Camera.WorkingTagCamera._eye_x;
                        temp_eye_y = Camera.WorkingTagCamera._eye_y;
                        temp_eye_z = Camera.WorkingTagCamera._eye_z;
                        temp_cross1 = Camera.cross;
                        // The view direction crossed with Camera.cross gives the second pan axis,
                        // so temp_cross1 and temp_cross2 span the pan plane.
                        temp_cross2 = Vector3.Cross(Vector3.Normalize(Camera.eye - Camera.cameraPos), Camera.cross);
                        break;

                    // カメラ距離
                    case ToolType.scale:
                        temp_len = Camera.WorkingTagCamera._len;
                        break;

                    // 注視点移動
                    case ToolType.center:
                        // Orbit needs both the angles and the camera position at press time, since
                        // it rotates and then places the eye around that saved position.
                        temp_angleW = Camera.WorkingTagCamera._angleW;
                        temp_angleH = Camera.WorkingTagCamera._angleH;
                        temp_cameraPos = Camera.cameraPos;
                        break;
                }

                // Screen coordinates are used here, unlike _dragPos, which is relative to the
                // window; only their differences are combined later.
                homeX = System.Windows.Forms.Cursor.Position.X;
                homeY = System.Windows.Forms.Cursor.Position.Y;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.None;

            }

        }

        // Mouseのボタンを放したときに呼ばれる処理
        static public void CameraHelperTool_ButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends any drag regardless of sender or button, and shows the cursor again.
            mode = ToolType.none;
            Mouse.OverrideCursor = null;
        }

        // マウスが動いたとき
        static public void CameraHelperTool_MouseMove(object sender, MouseEventArgs e)
        {
            if (sender as Button == null) return;
            if ((mode != ToolType.none) && (e.LeftButton == MouseButtonState.Pressed))
            {
                // Results are absolute from the press snapshot, not added step by step, so no
                // rounding builds up over many moves.
                Point p = e.GetPosition(Interface.MainWindow.window);

                // 移動量算出
                float dx = (float)(p.X - _dragPos.X) / 2.0f;
                // Both deltas are halved, and dy is negated so upward motion is positive.
                float dy = -(float)(p.Y - _dragPos.Y) / 2.0f;
                switch (mode)
                {
                    // カメラ回転
                    case ToolType.rot:
                        // Angle change scales with the drag's share of the window size; with width
                        // 1300 and dx=50 (a 100 pixel move) it is 360·(50/1300)·13 = 180 degrees
                        // times MouseRotW.
                        float angleW = (temp_angleW - 360.0f * (dx / (float)Interface.MainWindow.window.ActualWidth) * 13.0f * Camera.MouseRotW);
                        float angleH = (temp_angleH + 180.0f * (-dy / (float)Interface.MainWindow.window.ActualHeight) * 13.0f * Camera.MouseRotH);
                        Camera.Rot(Camera.WorkingTagCamera, angleW, angleH);
                        break;

                    // カメラ移動
                    case ToolType.move:
                        // The eye moves from its press position along temp_cross1 by dx and along
                        // temp_cross2 by -dy, each scaled by MouseTrans.
                        float x = (temp_eye_x + temp_cross1.X * (dx * Camera.MouseTrans));
                        float y = (temp_eye_y + temp_cross1.Y * (dx * Camera.MouseTrans));
                        float z = (temp_eye_z + temp_cross1.Z * (dx * Camera.MouseTrans));
                        x += temp_cross2.X * (-dy * Camera.MouseTrans);
                        y += temp_cross2.Y * (-dy * Camera.MouseTrans);
                        z += temp_cross2.Z * (-dy * Camera.MouseTrans);
                        Camera.Move(Camera.WorkingTagCamera, x, y, z);
                        break;

                    // カメラ距離
                    case ToolType.scale:
                        float dis = 0.0f;
                        // The setting picks which drag axis zooms: 1 vertical, 2 horizontal, 0 and
                        // 3 both summed; any other value leaves dis at 0 and nothing zooms.
                        switch (Interface.Properties.Settings.Default.SliderMouseMoveAxis)
                        {
                            case 1: // 上下
                                dis = dy;
                                break;
                            case 2: // 左右
                                dis = dx;
                                break;
                            case 0: // 両方
                            case 3: // ホイールのみ
                                dis = dx + dy;
                                break;
                        }
                        // Movements of half a unit or less, one pixel before halving, are ignored;
                        // the zoom starts from the saved length each time.
                        if (Math.Abs(dis) > 0.5f) Camera.Zoom(Camera.WorkingTagCamera, temp_len, -dis);
                        break;

                    // 注視点移動
                    case ToolType.center:

                        // カメラ回転
                        float angleW2 = (temp_angleW - 360.0f * (dx / (float)Interface.MainWindow.window.ActualWidth) * 13.0f * Camera.MouseRotW);
                        // Orbit first applies the same rotation as rot mode.
                        float angleH2 = (temp_angleH + 180.0f * (-dy / (float)Interface.MainWindow.window.ActualHeight) * 13.0f * Camera.MouseRotH);
                        Camera.Rot(Camera.WorkingTagCamera, angleW2, angleH2);

                        // 現在のカメラ位置
                        Vector3 curPosOffset = Vector3.Transform(
                            Vector3.Backward,
                            Matrix.CreateRotationY(MathHelper.ToRadians(angleW2)));

                        // Backward turned by angleW2 around Up gives a horizontal unit direction;
                        // it is then tilted by angleH2 around the axis perpendicular to it and Up.
                        Vector3 cross = Vector3.Cross(curPosOffset, Vector3.Up);
                        curPosOffset = Vector3.Transform(
                            curPosOffset,
                            Matrix.CreateFromAxisAngle(cross, MathHelper.ToRadians(angleH2)));
                        // Puts the eye _len units from the saved camera position along that
                        // direction, opposite to it.
                        Vector3 eyeOffset = temp_cameraPos - curPosOffset * Camera.WorkingTagCamera._len;
                        Camera.Move(Camera.WorkingTagCamera, eyeOffset.X, eyeOffset.Y, eyeOffset.Z);
                        break;
                }

                // Moving _dragPos by the cursor's travel before warping it home keeps the total
                // delta; if the cursor moved 10 pixels right, _dragPos.X drops by 10, so after the
                // warp p.X - _dragPos.X still reads 10.
                _dragPos.X -= (System.Windows.Forms.Cursor.Position.X - homeX);
                _dragPos.Y -= (System.Windows.Forms.Cursor.Position.Y - homeY);
                System.Windows.Forms.Cursor.Position = new System.Drawing.Point(homeX, homeY);
            }
        }
    }
}
