/*
 * Keeps the orbit-camera state for the main view and the selected custom camera. Each camera is a
 * CameraTagData holding a look-at point, a horizontal angle, a vertical angle, a distance and a
 * roll, and DrawReady turns the working camera's values into view and projection matrices before
 * drawing. MoveUpdate runs during the draw loop. It reads mouse buttons and modifier keys from
 * MouseInfo, latches a drag mode with a snapshot of the starting values, and feeds Rot, Move or
 * Zoom with values computed from the total drag. Those methods, the fit-to-selection methods and
 * the preset-direction method all write through AllData.SetData_NoProtect with a history type. The
 * static fields are shared by every caller: DrawReady refreshes angleW, angleH, len, roll, eye,
 * cross, cameraPos and aspect, and the fit code reads several of them back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using Interface;
using PipelineLibrary;
using Matrix = Microsoft.Xna.Framework.Matrix;

namespace DesignDoll
{
	/// <summary>
	/// Holds only static members, so the whole application shares a single set of camera fields and
	/// drag state.
	/// </summary>
	public static class Camera
	{
        /// <summary>
        /// Number of decimal places Rot keeps when it stores angles; with 1, a dragged angle of
        /// 36.04 is stored as 36.0.
        /// </summary>
        public const int decimals = 1;

        /// <summary>
        /// Drag mode latched by MoveUpdate when a button first goes down. MainView values act on
        /// WorkingTagCamera and CameraView values act on CustomCamera.SelectCameraData. R orbits
        /// around the look-at point, T pans it, S changes the distance, and CR turns the camera
        /// about its own position.
        /// </summary>
        public enum CameraMode
        {
            MainView_R,     // 回転
            MainView_T,     // 移動
            MainView_S,     // ズーム

            MainView_CR,    // FKの回転

            CameraView_R,   // 回転
            CameraView_T,   // 移動
            CameraView_S,   // ズーム

            CameraView_CR,  // FKの回転

            /// <summary>
            /// Means no drag is in progress; MoveUpdate's switch has no case for it, so nothing is
            /// written.
            /// </summary>
            None
        };

        /// <summary>
        /// Built by DrawReady from the working camera; the static constructor starts it as
        /// identity.
        /// </summary>
        public static Matrix view;
        /// <summary>
        /// Chosen in DrawReady from the working camera's perspective type.
        /// </summary>
        public static Matrix projection;
        /// <summary>
        /// World position of the working camera, eye + direction × len, recomputed in each
        /// DrawReady; pan and CR drags on the main view snapshot it.
        /// </summary>
        public static Vector3 cameraPos;
        /// <summary>
        /// Viewport width over height from the last DrawReady; Radius2WorkingCameraLen and
        /// AppStartCameraLenApply also divide or choose by it.
        /// </summary>
        public static float aspect;

        /// <summary>
        /// Filled from WorkingTagCamera's _eye_x, _eye_y and _eye_z in each DrawReady.
        /// </summary>
        public static Vector3 eye;          // 注視点
        /// <summary>
        /// Side axis Cross(direction, Up) from DrawReady; main-view pan drags use it as the
        /// horizontal drag axis.
        /// </summary>
        public static Vector3 cross;        // 外積

        /// <summary>
        /// Camera data that DrawReady renders from and that the MainView drag modes edit. Move,
        /// Rot, Zoom and CameraSet compare against it by reference to decide whether to notify the
        /// custom camera property window.
        /// </summary>
        public static CameraTagData WorkingTagCamera;

        public static PropertyWindow_WorkingCamera propertyWindow_WorkingCamera;

        // マウスカメラ挙動用
        public static float MouseRotW;
        /// <summary>
        /// Together with MouseRotW, these are sensitivity multipliers, all set to 0.1 by the static
        /// constructor. MouseRotW and MouseRotH scale orbit drags, MouseScale scales every zoom
        /// step, and MouseTrans scales pan drags.
        /// </summary>
        public static float MouseRotH;
        public static float MouseScale;
        public static float MouseTrans;

        // カメラ用
        public static float angleW;
        /// <summary>
        /// Together with angleW, these are copies of the working camera's values taken at the start
        /// of each DrawReady, with angles in degrees; MoveTargetEyeHelper reads angleW, angleH and
        /// roll from here when fitting.
        /// </summary>
        public static float angleH;
        public static float len;
        public static float roll;
        /// <summary>
        /// Orientation saved by the preset-direction MoveTargetEye before it jumps to a preset, so
        /// pressing the same preset again goes back.
        /// </summary>
        public static float beforeW;
        public static float beforeH;

        /// <summary>
        /// Current drag mode; MoveUpdate resets it to None whenever no mouse button is down.
        /// </summary>
        public static CameraMode mode;

        /// <summary>
        /// Snapshot taken when a drag starts: the mouse position and the camera values at that
        /// moment. Each frame computes the new value from this snapshot plus the total mouse
        /// offset, so rounding in Rot does not accumulate across frames.
        /// </summary>
        private static int temp_x;
        private static int temp_y;
        private static float temp_angleW;
        private static float temp_angleH;
        private static float temp_len;
        private static float temp_eye_x;
        private static float temp_eye_y;
        private static float temp_eye_z;
        /// <summary>
        /// Pan axes captured at drag start: the side axis and Cross(forward, side), which is the
        /// camera's up axis without roll.
        /// </summary>
        private static Vector3 temp_cross1;
        private static Vector3 temp_cross2;
        /// <summary>
        /// Camera position at drag start; CR mode keeps the camera there while turning it.
        /// </summary>
        private static Vector3 temp_cameraPos;

        /// <summary>
        /// AppStartCameraLenApply returns without changing anything while this is true.
        /// </summary>
        public static bool AppStartCameraLenApplyFlg;

        public delegate void TextEnterDelegate();

        /// <summary>
        /// Sets every sensitivity to 0.1, clears the drag mode, starts view at identity and creates
        /// the working camera data and its property window, so WorkingTagCamera is non-null before
        /// any other member of the class runs.
        /// </summary>
        static Camera()
        {
            MouseRotW = 0.1f;
            MouseRotH = 0.1f;
            MouseScale = 0.1f;
            MouseTrans = 0.1f;

            mode = CameraMode.None;
            view = Matrix.Identity;

            Camera.WorkingTagCamera = new CameraTagData();

            Camera.propertyWindow_WorkingCamera = new PropertyWindow_WorkingCamera();
        }

        /*===============================================================
         * 関数名：DrawReady
         * 説明　：描画前にビュー, プロジェクションセットする関数
         *===============================================================*/
        public static void DrawReady(XNAObject.MainGraphicDeviceDrawType drawType, Viewport viewport)
        {
            // ワーキングカメラが設定されていなかったら
            if (Camera.WorkingTagCamera == null)
            {
                // やめ
                return;
            }

            // アスペクト比
            aspect = (float)viewport.Width / (float)viewport.Height;

            //---------------------------------------------
            //シェーダーチェック

            Effect handModelEffect = Contents.handModel.Meshes[0].Effects[0];
            // DrawReady returns here if any of the six effects is null. View and projection then
            // keep their previous values, and the shader camera data is not updated.
            Effect footModelEffect = Contents.footModel.Meshes[0].Effects[0];
            Effect baseModelEffect = Contents.baseModel.Meshes[0].Effects[0];
            Effect groundEffect = Ground.effect;
            Effect boxEffect = Contents.boxEffect;
            Effect postEffect = Contents.postprocessEffect;

            // エフェクトが読み込めていなかったら
            if (handModelEffect == null || footModelEffect == null || baseModelEffect == null || groundEffect == null || boxEffect == null || postEffect == null)
            {
                // やめ
                return;
            }

            // カメラの位置を角度と距離から再計算
            angleW = WorkingTagCamera._angleW;
            // Copies the working camera into the shared static fields, so MoveUpdate and the fit
            // code see the values this frame was drawn with.
            angleH = WorkingTagCamera._angleH;
            len = WorkingTagCamera._len;
            roll = WorkingTagCamera._roll;
            eye = new Vector3(WorkingTagCamera._eye_x, WorkingTagCamera._eye_y, WorkingTagCamera._eye_z);


            // Direction from the look-at point to the camera: Backward (0,0,1) turned about Y by
            // angleW, then tilted about the side axis by angleH. For angleW 90 and angleH 0, v
            // becomes (1,0,0) and cross becomes (0,0,1); with eye at the origin and len 10 the
            // camera sits at (10,0,0). A positive angleH lifts the camera above the look-at point.
            Vector3 v = Vector3.Backward;
            v = Vector3.Transform(v, Matrix.CreateRotationY(MathHelper.ToRadians(angleW)));
            // Cross is taken before the tilt, so it depends only on angleW and stays horizontal
            // with unit length.
            cross = Vector3.Cross(v, Vector3.Up);
            v = Vector3.Transform(v, Matrix.CreateFromAxisAngle(cross, MathHelper.ToRadians(angleH)));
            cameraPos = eye + v * len;

            // Roll turns the up vector about the viewing axis. Before roll, the up vector
            // Cross(cross, v) is (0,1,0) for angleW 90 and angleH 0.
            Quaternion rollQ = Quaternion.CreateFromAxisAngle(v, MathHelper.ToRadians(roll));

            // カメラの位置と注視点からビュー行列とプロジェクション行列算出
            view = Matrix.CreateLookAt(cameraPos, eye, Vector3.Transform(Vector3.Cross(cross, v), rollQ));

            // The view-mode checkbox decides the projection: checked means Orthographic, and
            // unchecked or null means Normal. The stored type is written only when it differs, so
            // a stored Real type is replaced by Normal while the box is unchecked.
            if (Interface.MainWindow.window.SelectViewModeCheckBox.IsChecked == true)
            {
                if (WorkingTagCamera._perspectiveType != CameraTagData.PerspectiveType.Orthographic)
                {
                    AllData.SetData_NoProtect(
                        Camera.WorkingTagCamera,
                        "_perspectiveType",
                        CameraTagData.PerspectiveType.Orthographic,
                        CameraHistoryTitle.CameraHistoryType.Perspective);
                }
            }
            else
            {
                if (WorkingTagCamera._perspectiveType != CameraTagData.PerspectiveType.Normal)
                {
                    AllData.SetData_NoProtect(
                        Camera.WorkingTagCamera,
                        "_perspectiveType",
                        CameraTagData.PerspectiveType.Normal,
                        CameraHistoryTitle.CameraHistoryType.Perspective);
                }
            }

            // Normal, and any type without its own case, uses a perspective projection with _fov
            // in degrees. Orthographic sizes the view volume from len, so zooming changes the
            // visible area: len 20 at aspect 1.5 shows 30 by 20 units.
            switch (WorkingTagCamera._perspectiveType)
            {
                case CameraTagData.PerspectiveType.Normal:
                default:
                    projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(WorkingTagCamera._fov), aspect, Interface.Properties.Settings.Default.View_near, Interface.MainWindow.ViewMaxfar);
                    break;
                case CameraTagData.PerspectiveType.Orthographic:
                    // The orthographic range uses fixed near and far planes instead of the
                    // settings used for perspective.
                    projection = Matrix.CreateOrthographic(len * aspect, len, 0.001f, 10000);
                    break;
            }


            // Upload and icon renders pass their own windows' view and projection, but still the
            // working camera's cameraPos and aspect. Every other draw type uses the matrices built
            // above.
            if (drawType == XNAObject.MainGraphicDeviceDrawType.UPLOADTEXTURE)
                EffectParameterAdmin.SetCameraData(
                    EffectParameterAdmin.ShaderMakeProjectionType.NORMAL,
                    Interface.UploadWindow.view,
                    Interface.UploadWindow.projection,
                    cameraPos, aspect, null, Vector3.Zero);
            else if (drawType == XNAObject.MainGraphicDeviceDrawType.HANDICON)
                EffectParameterAdmin.SetCameraData(
                    EffectParameterAdmin.ShaderMakeProjectionType.NORMAL,
                    Interface.HandLibrary.view,
                    Interface.HandLibrary.projection,
                    cameraPos, aspect, null, Vector3.Zero);
            else if (drawType == XNAObject.MainGraphicDeviceDrawType.FOOTICON)
                EffectParameterAdmin.SetCameraData(
                    EffectParameterAdmin.ShaderMakeProjectionType.NORMAL,
                    Interface.FootLibrary.view,
                    Interface.FootLibrary.projection,
                    cameraPos, aspect, null, Vector3.Zero);
            else
                EffectParameterAdmin.SetCameraData(
                    EffectParameterAdmin.ShaderMakeProjectionType.NORMAL, 
                    view, 
                    projection,
                    cameraPos, aspect, null, Vector3.Zero);

            // Runs last, after the shader camera data is set, on every DrawReady that gets past
            // the two early returns.
            AppStartFunction.AfterCameraSetting();
        }

        /*===============================================================
         * 関数名：MoveUpdate
         * 説明　：マウス移動に応じたカメラ移動関数(DrawLoop中呼ばれる)
         *===============================================================*/
        public static void MoveUpdate()
        {
            // ホイール あれバックかな　移動は出来ないけどズーム
            if (MouseInfo.MouseMoveWheel != 0.0f)
            {
                // A wheel turn zooms only the view under the mouse, starting from the current
                // distance. The step is half the wheel value with the sign flipped. For example, a
                // wheel value of 1 at fov 45 with MouseScale 0.1 gives −0.5 × 1 × 0.1 = −0.05, so
                // len 10 becomes 9.95.
                if (MouseInfo.mouseOnViewType == MouseInfo.MouseOnViewType.MainView)
                {
                    Zoom(WorkingTagCamera, WorkingTagCamera._len, -MouseInfo.MouseMoveWheel * 0.5f);
                }
                else if (MouseInfo.mouseOnViewType == MouseInfo.MouseOnViewType.CustomCameraView)
                {
                    // The custom camera zooms from its own stored distance; when the mouse is over
                    // neither view, nothing changes.
                    Zoom(CustomCamera.SelectCameraData, CustomCamera.SelectCameraData._len, -MouseInfo.MouseMoveWheel * 0.5f);
                }
                // Returning here skips the drag code for this frame, even while a button is held.
                return;
            }
            else
            {
                // All three buttons and the position are read from MouseInfo.BeforeState, together
                // with the modifier flags.
                bool alt = MouseInfo.mouse_alt;
                bool shift = MouseInfo.mouse_shift;
                bool ctrl = MouseInfo.mouse_ctrl;

                // 左クリック
                bool mouse_l_pressed = MouseInfo.BeforeState.LeftButton;
                // 右クリック
                bool mouse_r_pressed = MouseInfo.BeforeState.RightButton;
                // ホイール
                bool mouse_m_pressed = MouseInfo.BeforeState.MiddleButton;

                // どのボタンも押されていない状態なら
                if (!mouse_l_pressed && !mouse_r_pressed && !mouse_m_pressed)
                {
                    // モードを無しに
                    mode = CameraMode.None;
                }
                else
                {
                    // 現在カメラモード無しなら
                    if (mode == CameraMode.None)
                    {
                        // alt + shift + ctrl キーが押されていて &&左クリック又は右クリック
                        if (alt && shift && ctrl && (mouse_r_pressed || mouse_l_pressed))
                        {
                            // A mode is chosen only while mode is None. The first matching branch
                            // is therefore latched until every button is released, and changing
                            // keys mid-drag has no effect. Alt+Shift+Ctrl with either button is
                            // checked first and starts CR mode.
                            if (MouseInfo.mouseOnViewType == MouseInfo.MouseOnViewType.MainView)
                            {
                                // FKの回転モードに
                                mode = CameraMode.MainView_CR;

                                // CR needs the angles, the distance and the camera position so the
                                // camera can turn in place around where it stands.
                                temp_x = MouseInfo.BeforeState.X;
                                temp_y = MouseInfo.BeforeState.Y;
                                temp_angleW = WorkingTagCamera._angleW;
                                temp_angleH = WorkingTagCamera._angleH;
                                temp_len = WorkingTagCamera._len;
                                temp_cameraPos = cameraPos;
                            }
                            else if (MouseInfo.mouseOnViewType == MouseInfo.MouseOnViewType.CustomCameraView)
                            {
                                // FKの回転モードに
                                mode = CameraMode.CameraView_CR;

                                temp_x = MouseInfo.BeforeState.X;
                                temp_y = MouseInfo.BeforeState.Y;
                                temp_angleW = CustomCamera.SelectCameraData._angleW;
                                temp_angleH = CustomCamera.SelectCameraData._angleH;
                                temp_len = CustomCamera.SelectCameraData._len;
                                temp_cameraPos = CustomCamera.cameraPos;
                            }
                        }
                        // 右クリック 又は 左右同時押し又は alt+左クリック+shiftキー  もしくは alt+右クリック &&設定に応じてshift or ctrl込み
                        else if ((mouse_l_pressed && mouse_r_pressed) 
                            || (mouse_l_pressed && alt && !shift && ctrl)
                            || (mouse_r_pressed && alt && !shift && !ctrl && !Interface.Properties.Settings.Default.AltAndRightMouseCheckFlg)
                            || (mouse_r_pressed && alt && shift && !ctrl)
                            || (mouse_r_pressed && !alt && !shift && ctrl))
                        {
                            // The branches are tested in order, so a combination matching several
                            // takes the first. These combinations start a zoom drag: both buttons,
                            // Alt+Ctrl+left, Alt+right when AltAndRightMouseCheckFlg is false,
                            // Alt+Shift+right, and Ctrl+right. Only the start distance is stored.
                            if (MouseInfo.mouseOnViewType == MouseInfo.MouseOnViewType.MainView)
                            {
                                mode = CameraMode.MainView_S;
                                temp_x = MouseInfo.BeforeState.X;
                                temp_y = MouseInfo.BeforeState.Y;
                                temp_len = WorkingTagCamera._len;
                            }
                            else if (MouseInfo.mouseOnViewType == MouseInfo.MouseOnViewType.CustomCameraView)
                            {
                                mode = CameraMode.CameraView_S;
                                temp_x = MouseInfo.BeforeState.X;
                                temp_y = MouseInfo.BeforeState.Y;
                                temp_len = CustomCamera.SelectCameraData._len;
                            }
                        }
                        // 右クリック
                        else if (mouse_r_pressed && !alt && !shift && !ctrl
                            // 左クリック ※keyにaltとか入ってるからそれは除外
                            || (mouse_l_pressed && alt && !shift && !ctrl))
                        {
                            // Right button alone or Alt+left alone starts an orbit; the start
                            // angles are stored.
                            if (MouseInfo.mouseOnViewType == MouseInfo.MouseOnViewType.MainView)
                            {
                                mode = CameraMode.MainView_R;
                                temp_x = MouseInfo.BeforeState.X;
                                temp_y = MouseInfo.BeforeState.Y;
                                temp_angleW = WorkingTagCamera._angleW;
                                temp_angleH = WorkingTagCamera._angleH;
                            }
                            else if (MouseInfo.mouseOnViewType == MouseInfo.MouseOnViewType.CustomCameraView)
                            {
                                mode = CameraMode.CameraView_R;
                                temp_x = MouseInfo.BeforeState.X;
                                temp_y = MouseInfo.BeforeState.Y;
                                temp_angleW = CustomCamera.SelectCameraData._angleW;
                                temp_angleH = CustomCamera.SelectCameraData._angleH;
                            }
                        }
                        // ホイール又は 左クリック＋ shift又はalt+左クリック+ shiftキー 又は左クリック＋alt＋設定に応じてshift
                        else if ((mouse_m_pressed && !shift && !ctrl)
                            || (mouse_l_pressed && alt && shift && !ctrl) 
                            || (mouse_r_pressed && alt && !shift && !ctrl && Interface.Properties.Settings.Default.AltAndRightMouseCheckFlg))
                        {
                            // Middle button without Shift or Ctrl, Alt+Shift+left, or Alt+right
                            // when AltAndRightMouseCheckFlg is true starts a pan. Any other
                            // combination, such as Shift+left, leaves mode at None, so the drag
                            // does nothing.
                            if (MouseInfo.mouseOnViewType == MouseInfo.MouseOnViewType.MainView)
                            {
                                mode = CameraMode.MainView_T;
                                temp_x = MouseInfo.BeforeState.X;
                                temp_y = MouseInfo.BeforeState.Y;
                                temp_eye_x = WorkingTagCamera._eye_x;
                                temp_eye_y = WorkingTagCamera._eye_y;
                                temp_eye_z = WorkingTagCamera._eye_z;

                                // The pan axes are frozen at drag start, so the pan direction
                                // stays fixed for the whole drag.
                                temp_cross1 = cross;

                                // Uses eye and cameraPos from the last DrawReady. At angleW 0 and
                                // angleH 0 the forward vector is (0,0,−1) and the side axis is
                                // (−1,0,0), so this axis is (0,1,0).
                                temp_cross2 = Vector3.Cross(Vector3.Normalize(eye - cameraPos), cross);
                            }
                            else if (MouseInfo.mouseOnViewType == MouseInfo.MouseOnViewType.CustomCameraView)
                            {
                                mode = CameraMode.CameraView_T;
                                temp_x = MouseInfo.BeforeState.X;
                                temp_y = MouseInfo.BeforeState.Y;
                                temp_eye_x = CustomCamera.SelectCameraData._eye_x;
                                temp_eye_y = CustomCamera.SelectCameraData._eye_y;
                                temp_eye_z = CustomCamera.SelectCameraData._eye_z;

                                temp_cross1 = CustomCamera.cross;

                                // The custom camera's pan axes come from CustomCamera's own eye,
                                // camera position and cross instead of the static fields here.
                                temp_cross2 = Vector3.Cross(Vector3.Normalize(CustomCamera.eye - CustomCamera.cameraPos), CustomCamera.cross);
                            }
                        }
                    }
                }
            }

            // Pixel offsets from the drag start. When mode is None these hold leftover values, but
            // the switch below has no None case.
            float wheel_x = MouseInfo.BeforeState.X - temp_x;
            float wheel_y = MouseInfo.BeforeState.Y - temp_y;

            // When a ResolutionX setting is present, offsets are rescaled against a width of 1024;
            // with MainCamera_w 2048, a 100 pixel drag counts as 50.
            if (Interface.Properties.Settings.Default.ResolutionX != 0)
            {
                float inchScale = 1024f / ResolutionAdmin.MainCamera_w; 
                wheel_x = wheel_x * inchScale;
                wheel_y = wheel_y * inchScale;
            }

            // カメラモード認可
            switch (mode)
            {
                case CameraMode.MainView_R:
                    // A drag across the full window width changes the angle by 360 × 13 ×
                    // MouseRotW degrees. With MouseRotW 0.1 and a 1300 pixel wide window, a 100
                    // pixel drag to the right lowers angleW by 36. Vertical offsets use 180 and
                    // the window height, and a positive wheel_y raises angleH.
                    float cameraW = temp_angleW - 360 * ((float)(wheel_x) / (float)MainWindow.window.ActualWidth) * 13 * MouseRotW;
                    float cameraH = temp_angleH + 180 * ((float)(wheel_y) / (float)MainWindow.window.ActualHeight) * 13 * MouseRotH;
                    Rot(WorkingTagCamera, cameraW, cameraH);
                    break;

                case CameraMode.MainView_T:
                    // The look-at point moves from its start by wheel_x along the side axis and
                    // wheel_y along the up axis, scaled by MouseTrans; at 0.1, a 10 pixel
                    // horizontal drag shifts it one unit along temp_cross1.
                    float x = temp_eye_x + wheel_x * temp_cross1.X * MouseTrans;
                    float y = temp_eye_y + wheel_x * temp_cross1.Y * MouseTrans;
                    float z = temp_eye_z + wheel_x * temp_cross1.Z * MouseTrans;
                    x += wheel_y * temp_cross2.X * MouseTrans;
                    y += wheel_y * temp_cross2.Y * MouseTrans;
                    z += wheel_y * temp_cross2.Z * MouseTrans;

                    Move(WorkingTagCamera, x, y, z);
                    break;

                case CameraMode.MainView_S:
                    // The distance changes by wheel_y − wheel_x from the start length, so moving
                    // down or left zooms out and moving up or right zooms in. Zoom then applies
                    // the field-of-view factor and MouseScale.
                    Zoom(WorkingTagCamera, temp_len, (wheel_y - wheel_x));

                    break;

                case CameraMode.CameraView_R:
                    float cameraW2 = temp_angleW - 360 * ((float)(wheel_x) / (float)MainWindow.window.ActualWidth) * 13 * MouseRotW;
                    float cameraH2 = temp_angleH + 180 * ((float)(wheel_y) / (float)MainWindow.window.ActualHeight) * 13 * MouseRotH;
                    // Same orbit formula as the main view, applied to the selected custom camera.
                    Rot(CustomCamera.SelectCameraData, cameraW2, cameraH2);
                    break;

                case CameraMode.CameraView_T:
                    float x2 = temp_eye_x + wheel_x * temp_cross1.X * MouseTrans;
                    float y2 = temp_eye_y + wheel_x * temp_cross1.Y * MouseTrans;
                    float z2 = temp_eye_z + wheel_x * temp_cross1.Z * MouseTrans;
                    x2 += wheel_y * temp_cross2.X * MouseTrans;
                    y2 += wheel_y * temp_cross2.Y * MouseTrans;
                    z2 += wheel_y * temp_cross2.Z * MouseTrans;

                    // Same pan formula, using the custom camera's axes captured at drag start.
                    Move(CustomCamera.SelectCameraData, x2, y2, z2);
                    break;

                case CameraMode.CameraView_S:
                    Zoom(CustomCamera.SelectCameraData, temp_len, wheel_y - wheel_x);
                    break;

                case CameraMode.MainView_CR:
                    //カメラパッドの回転
                    float cameraW3 = temp_angleW - (float)(360 * ((float)(wheel_x) * 0.5f / (float)MainWindow.window.ActualWidth) * 13 * MouseRotW);
                    // CR turns at half the orbit rate. It then moves the look-at point to
                    // temp_cameraPos − v2 × temp_len. Because DrawReady places the camera at eye +
                    // v × len, the camera stays at its start position and only its direction
                    // changes.
                    float cameraH3 = temp_angleH + (float)(180 * ((float)(wheel_y) * 0.5f / (float)MainWindow.window.ActualHeight) * 13 * MouseRotH);
                    Camera.Rot(WorkingTagCamera, cameraW3, cameraH3);

                    Vector3 v2 = Vector3.Backward;
                    v2 = Vector3.Transform(v2, Matrix.CreateRotationY(MathHelper.ToRadians(cameraW3)));
                    Vector3 cross2 = Vector3.Cross(v2, Vector3.Up);
                    v2 = Vector3.Transform(v2, Matrix.CreateFromAxisAngle(cross2, MathHelper.ToRadians(cameraH3)));
                    Vector3 newpos2 = temp_cameraPos + -v2 * temp_len;

                    Camera.Move(WorkingTagCamera, newpos2.X, newpos2.Y, newpos2.Z);
                    break;

                case CameraMode.CameraView_CR:
                    //カメラパッドの回転
                    float cameraW22 = temp_angleW - (float)(360 * ((float)(wheel_x) * 0.5f / (float)MainWindow.window.ActualWidth) * 13 * MouseRotW);
                    float cameraH22 = temp_angleH + (float)(180 * ((float)(wheel_y) * 0.5f / (float)MainWindow.window.ActualHeight) * 13 * MouseRotH);
                    Camera.Rot(CustomCamera.SelectCameraData, cameraW22, cameraH22);

                    Vector3 v22 = Vector3.Backward;
                    v22 = Vector3.Transform(v22, Matrix.CreateRotationY(MathHelper.ToRadians(cameraW22)));
                    Vector3 cross22 = Vector3.Cross(v22, Vector3.Up);
                    v22 = Vector3.Transform(v22, Matrix.CreateFromAxisAngle(cross22, MathHelper.ToRadians(cameraH22)));
                    Vector3 newpos22 = temp_cameraPos + -v22 * temp_len;

                    Camera.Move(CustomCamera.SelectCameraData, newpos22.X, newpos22.Y, newpos22.Z);
                    break;
            }



        }

        /// <summary>
        /// Stores absolute look-at coordinates on c with the Move history type. Pan drags pass
        /// offsets already added to the start point, and CR mode passes a point computed to keep
        /// the camera in place.
        /// </summary>
        public static void Move(CameraTagData c, float x, float y, float z)
        {
            // 数値入力中ならエンター強制
            UC_TextBox.TextEnterCheck();

            AllData.SetData_NoProtect(c, "_eye_x", x, CameraHistoryTitle.CameraHistoryType.Move);
            AllData.SetData_NoProtect(c, "_eye_y", y, CameraHistoryTitle.CameraHistoryType.Move);
            AllData.SetData_NoProtect(c, "_eye_z", z, CameraHistoryTitle.CameraHistoryType.Move);

            // Only a camera other than the working one raises these notifications on
            // CustomCamera's property window.
            if (c != Camera.WorkingTagCamera)
            {
                CustomCamera.propertyWindow_Camera.firePropertyChanged("Eye_x");
                CustomCamera.propertyWindow_Camera.firePropertyChanged("Eye_y");
                CustomCamera.propertyWindow_Camera.firePropertyChanged("Eye_z");
            }
        }

        //注視点中心のカメラの回転処理
        public static void Rot(CameraTagData c, float w, float h)
        {
            // 数値入力中ならエンター強制
            UC_TextBox.TextEnterCheck();

            // Wraps angleW once by 360, so 200 becomes −160. angleH is clamped to ±89, so 95
            // becomes 89. Both are rounded to the number of decimals before storing.
            if (w > 180)
                w -= 360;
            if (w < -180)
                w += 360;
            h = Math.Min(Math.Max(h, -89), 89); //なんか85の時にy軸真正面から見る時ビュー行列の計算が狂うことがあるから89に・・

            AllData.SetData_NoProtect(c, "_angleW", (float)Math.Round((double)w, decimals), CameraHistoryTitle.CameraHistoryType.Rotation);
            AllData.SetData_NoProtect(c, "_angleH", (float)Math.Round((double)h, decimals), CameraHistoryTitle.CameraHistoryType.Rotation);

            if (c != Camera.WorkingTagCamera)
            {
                CustomCamera.propertyWindow_Camera.firePropertyChanged("AngleW");
                CustomCamera.propertyWindow_Camera.firePropertyChanged("AngleH");
            }
        }

        /// <summary>
        /// Adds add to beforeLen after scaling it and stores the result as _len. Drags pass the
        /// start length and wheel turns pass the current one. For Normal and Real types the step is
        /// multiplied by max(0.5, 1/tan(fov)): about 1.73 at fov 30, 1 at fov 45 and about 0.58 at
        /// fov 60. Orthographic steps are not scaled. MouseScale applies last, so a drag add of 50
        /// at fov 45 changes len by 5.
        /// </summary>
        public static void Zoom(CameraTagData c, float beforeLen, float add)
        {
            // 数値入力中ならエンター強制
            UC_TextBox.TextEnterCheck();

            if ((c._perspectiveType == CameraTagData.PerspectiveType.Normal)
                || (c._perspectiveType == CameraTagData.PerspectiveType.Real))
            {
                // The 0.5 floor takes over above roughly 63.4 degrees, where 1/tan falls below
                // 0.5.
                float scale = Math.Max(0.5f, 1 / (float)Math.Tan(MathHelper.ToRadians(c._fov)));
                add *= scale;
            }


            add *= MouseScale;

            float nextLen = beforeLen + add;
            // The floor keeps the distance at least 0.005, so the camera never reaches or passes
            // the look-at point.
            nextLen = Math.Max(0.005f, nextLen);
            AllData.SetData_NoProtect(c, "_len", nextLen, CameraHistoryTitle.CameraHistoryType.Zoom);

            if (c != Camera.WorkingTagCamera)
            {
                CustomCamera.propertyWindow_Camera.firePropertyChanged("Len");
            }
        }

        //-----------------------------------------------------------
        //全選択物を画面上に納める処理
        //トランスフォームによるものじゃなく、カメラを動かす方式
        //-----------------------------------------------------------
        public static void MoveTargetEye()
        {
            //対象になるモデルが一つも無かった時用の値
            Vector3 selectTargetPos = Vector3.Zero;
            // Start values passed by ref to whichever fit helper runs; the helper in this class
            // overwrites both immediately.
            float distanceTargetToCamera = 0.001f;

            // The custom camera is fitted only when its expander is open and the mouse is over
            // CameraViewBorder by both a hit test and IsMouseOver. Otherwise the working camera is
            // fitted.
            if (Interface.MainWindow.window.CustomCameraExpander.IsExpanded
                && System.Windows.Media.VisualTreeHelper.HitTest(
                    MainWindow.window.CameraViewBorder, System.Windows.Input.Mouse.GetPosition(MainWindow.window.CameraViewBorder)) != null
                && Interface.MainWindow.window.CameraViewBorder.IsMouseOver)
            {
                // カスタムカメラ操作中ならここに来てほしいな

                CustomCamera.MoveTargetEyeHelper(ref selectTargetPos, ref distanceTargetToCamera);
                // CameraSet with a distance keeps the custom camera's angles and writes only its
                // look-at point and distance.
                CameraSet(CustomCamera.SelectCameraData, selectTargetPos, distanceTargetToCamera);
            }
            else
            {
                MoveTargetEyeHelper(ref selectTargetPos, ref distanceTargetToCamera);

                // ポーズウィンドウならモデルアルファに応じて範囲を絞る
                if (PropertyWindowAdmin.SelectPropertyWindow == (int)PropertyWindowType.POSE)
                {
                    // ワーキングカメラの場合
                    float abs = Math.Abs(WorkingTagCamera._len - distanceTargetToCamera);
                    // In the pose window a second press widens the fit. If the working camera
                    // already sits within 0.001 of the computed look-at point and distance, the
                    // fit is recomputed with modelViewFlg true, which frames the whole selected
                    // models.
                    float dis = (new Vector3(WorkingTagCamera._eye_x, WorkingTagCamera._eye_y, WorkingTagCamera._eye_z) - selectTargetPos).Length();

                    // 既に目標位置と距離に収まっているなら
                    if (abs < 0.001f && dis < 0.001f)
                    {
                        // 選択モデル全体を収める
                        MoveTargetEyeHelper(ref selectTargetPos, ref distanceTargetToCamera, true);
                    }
                }

                // The working camera keeps its viewing angles; only the look-at point and distance
                // change.
                CameraSet(Camera.WorkingTagCamera, selectTargetPos, distanceTargetToCamera);
            }

            EffectAdmin.OneDrawFlg = true;
        }
        /// <summary>
        /// Computes a look-at point and a camera distance for the current property window,
        /// resetting both first so caller values never leak through. In the box window,
        /// PropertyWindow_Box.CheckTargetEye may supply the values first. The pose window fits
        /// models, a single pose's controls or several selected controls. Any other window fits the
        /// selected models and box models, or all of them when none is selected.
        /// </summary>
        private static void MoveTargetEyeHelper(ref Vector3 target, ref float cameraLen, bool modelViewFlg = false)
        {
            target = Vector3.Zero;
            // Default distance kept when nothing else sets it; the empty-result case below uses
            // the same value.
            cameraLen = 135.70706f;

            // ボックス
            if (PropertyWindowAdmin.SelectPropertyWindow == (int)PropertyWindowType.BOX
                && PropertyWindow_Box.CheckTargetEye(ref target, ref cameraLen))
                return;

            if (PropertyWindowAdmin.SelectPropertyWindow == (int)PropertyWindowType.POSE)
            {
                // Starting radius; the searches below only grow it.
                float radius = 0.001f;
                // ポーズカメラなら
                //選択ポーズが複数なら一番遠いポーズの位置を半径にする

                // 選択ポーズが0 or モデル表示中(全部丸見えにしろって意図での処置)
                if (PropertyWindow_Pose.TempSelectedList.Count <= 0 || modelViewFlg)
                {
                    // 選択モデルの中心を注視点と定める
                    target = Vector3.Zero;

                    // min and max start at zero and are replaced by the first selected model's
                    // box. With no selected model they stay zero, and the fit is made around the
                    // origin.
                    Vector3 min = Vector3.Zero;
                    Vector3 max = Vector3.Zero;

                    bool flg = true;
                    // モデルノードを回して、表示されてるモデルのバウンディングボックスを含むように
                    foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
                    {
                        // 選択＆モデルなら
                        if (node.IsSelected && node.type == PropertyWindowType.MODEL)
                        {
                            // とりあえずバウンディングボックス作っとこう
                            node.makeMeshBoundingObb();
                            
                            // The first box seeds min and max, and later ones widen them per axis,
                            // giving the axis-aligned box around every selected model.
                            if (flg)
                            {
                                flg = false;

                                min = node.meshBounding.Min;
                                max = node.meshBounding.Max;
                            }
                            else
                            {
                                // 各座標調査
                                if (node.meshBounding.Min.X < min.X)
                                    min.X = node.meshBounding.Min.X;
                                if (node.meshBounding.Min.Y < min.Y)
                                    min.Y = node.meshBounding.Min.Y;
                                if (node.meshBounding.Min.Z < min.Z)
                                    min.Z = node.meshBounding.Min.Z;

                                if (node.meshBounding.Max.X > max.X)
                                    max.X = node.meshBounding.Max.X;
                                if (node.meshBounding.Max.Y > max.Y)
                                    max.Y = node.meshBounding.Max.Y;
                                if (node.meshBounding.Max.Z > max.Z)
                                    max.Z = node.meshBounding.Max.Z;
                            }
                        }
                    }

                    // GetCameraFitRange uses the static angleW, angleH and roll from the last
                    // DrawReady, so the framing follows the working camera's current direction.
                    CameraFit.GetCameraFitRange(min, max, angleW, angleH, roll, ref target, ref radius);
                }
                // シングルタグの時
                 else if(PropertyWindow_Pose.TempSelectedList.Count == 1)
                {
                    // 選択ポーズの中心を注視点と定める
                    target = PropertyWindow_Pose.ControlTotalCenter;

                    // 選択ポーズの一番遠い位置から半径を導出
                    foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
                    {
                        // With one selected pose, the radius is the farthest distance from
                        // ControlTotalCenter to any reverseTransform translation of a selected
                        // pose tag on a selected node, taken into world space through that node's
                        // worldMatrix.
                        if (node.IsSelected)
                        {
                            foreach (UC_Tag tag in node.TagPanel.Children)
                            {
                                if (tag.type == PropertyWindowType.POSE && tag.IsSelected)
                                {
                                    // ポーズタグを取り出して
                                    PoseTagData p = (PoseTagData)AllData.GetData(tag.DataKey);

                                    // 逆トランスフォームに入ってる変換データ求めて
                                    foreach (QuatTransform Q in p.reverseTransform)
                                    {
                                        Vector3 d = target - Vector3.Transform(Q.Translation, node.worldMatrix);
                                        float m = d.Length();

                                        // より遠いなら半径更新
                                        if (m > radius)
                                            radius = m;
                                    }
                                }
                            }
                        }
                    }
                    // The single-pose radius is halved before conversion; the multi-select radius
                    // below is not.
                    radius *= 0.5f;
                }
                 else
                {
                    //複数選択並べて見る奴
                    
                    // 選択ポーズの中心を注視点と定める
                    target = PropertyWindow_Pose.ControlTotalCenter;

                    // 一番遠いポーズはどこかな
                    foreach (var v in PropertyWindow_Pose.TempSelectedList)
                    {
                        // For several selected controls, the radius is the farthest world-space
                        // control position from ControlTotalCenter. The local len hides the static
                        // field inside this loop.
                        Vector3 after = Vector3.Transform(v.poseTagData.ControlList[v.ControlIndex].position, v.ObjectNode.worldMatrix);
                        float len = (target - after).Length();

                        // より遠いなら半径更新
                        if (len > radius)
                            radius = len;
                    }
                }

                // Converts the pose radius to a working-camera distance with the working camera's
                // fov and the last aspect.
                cameraLen = Camera.Radius2WorkingCameraLen(radius);
            }
            else
            {
                // モデルかボックス

                bool modelncheck = true;

                // モデル選択あるならモデル優先、無ければボックス対象

                foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
                {
                    // モデルがひとつでも選択中なら
                    if (node.IsSelected)
                    {
                        // Only a selected MODEL or BOXMODEL node turns off modelncheck; when none
                        // is selected, every node takes part in the fit below.
                        if (node.type == PropertyWindowType.BOXMODEL || node.type == PropertyWindowType.MODEL)
                        {
                            // 選択中のものだけを対象にする
                            modelncheck = false;
                        }
                    }
                }

                // 注視点の中心を0にして中心点の半径分を調査してって
                target = Vector3.Zero;
                

                // それぞれの座標の最大値と最小値を持ってってやって
                Vector3 min = new Vector3(float.MaxValue);
                // Sentinels: any axis still at float.MaxValue or float.MinValue after the loop
                // means no vertex or box contributed.
                Vector3 max = new Vector3(float.MinValue);

                // Box nodes contribute their BoxVerticesData transformed by worldMatrix, and are
                // skipped when the box tag count or PropertyWindow_Box.GetBoxCount is zero. Model
                // nodes contribute their meshBounding after makeMeshBoundingObb rebuilds it.
                foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
                {
                    // 選択中なら

                    if (node.IsSelected || modelncheck)
                    {
                        // ボックスノード処理
                        if (node.type == PropertyWindowType.BOXMODEL)
                        {
                            // チェックが外れているか中にボックスが一個もないなら飛ばす
                            if (node.TagCount[(int)PropertyWindowType.BOX] == 0 || PropertyWindow_Box.GetBoxCount(node) == 0)
                                continue;

                            // 配列が定義されてたなら
                            if (node.BoxVerticesData != null && node.BoxVerticesData.Length > 0)
                            {
                                // ボックスの中の配列見てって
                                foreach (var v in node.BoxVerticesData)
                                {
                                    // 座標をmodelのトランスフォームを加味して取得して、各座標を見ていく
                                    Vector3 vertex = Vector3.Transform(v.Position, node.worldMatrix);

                                    // 値検査
                                    if (vertex.X < min.X)
                                        min.X = vertex.X;
                                    if (vertex.Y < min.Y)
                                        min.Y = vertex.Y;
                                    if (vertex.Z < min.Z)
                                        min.Z = vertex.Z;
                                    if (vertex.X > max.X)
                                        max.X = vertex.X;
                                    if (vertex.Y > max.Y)
                                        max.Y = vertex.Y;
                                    if (vertex.Z > max.Z)
                                        max.Z = vertex.Z;
                                }
                            }
                        }
                        if (node.type == PropertyWindowType.MODEL)
                        {
                            // モデル毎にBoundingBox作る。(向き問わず正しくボックス判定でカメラ動いて欲しい)
                            node.makeMeshBoundingObb();

                            // 各座標調査
                            if (node.meshBounding.Min.X < min.X)
                                min.X = node.meshBounding.Min.X;
                            if (node.meshBounding.Min.Y < min.Y)
                                min.Y = node.meshBounding.Min.Y;
                            if (node.meshBounding.Min.Z < min.Z)
                                min.Z = node.meshBounding.Min.Z;

                            if (node.meshBounding.Max.X > max.X)
                                max.X = node.meshBounding.Max.X;
                            if (node.meshBounding.Max.Y > max.Y)
                                max.Y = node.meshBounding.Max.Y;
                            if (node.meshBounding.Max.Z > max.Z)
                                max.Z = node.meshBounding.Max.Z;
                        }
                    }
                }

                // Any untouched sentinel means nothing was measured, so the fit falls back to the
                // origin and the default distance.
                if (min.X == float.MaxValue || min.Y == float.MaxValue || min.Z == float.MaxValue
                    || max.X == float.MinValue || max.Y == float.MinValue || max.Z == float.MinValue)
                {
                    // 値が取れなかったならモデルボックスなにもないッス
                    target = Vector3.Zero;
                    cameraLen = 135.70706f;
                    return;
                }

                float len = 0;

                CameraFit.GetCameraFitRange(min, max, angleW, angleH, roll, ref target, ref len);
                // The radius from GetCameraFitRange is turned into a distance by the same
                // conversion the pose branch uses.
                cameraLen = Radius2WorkingCameraLen(len);

            }
        }

        /// <summary>
        /// 中心を0に決めた半径から、カメラ距離を算出する
        /// </summary>
        /// <param name="Radius">モデルの距離(画面内にほぼ納まる数値)</param>
        public static float Radius2WorkingCameraLen(float Radius)
        {
            // Perspective uses distance = radius / sin(fov/2): fov 60 and radius 10 give 20. When
            // aspect is below 1, fov × aspect replaces fov, so aspect 0.5 gives 30 degrees and
            // about 38.6. Orthographic uses twice the radius, divided by aspect when aspect is
            // below 1, which matches DrawReady's len-by-len×aspect volume; radius 10 at aspect 0.5
            // gives 40.
            float res = 0;

            // 透視投影法での対応
            if (Interface.MainWindow.window.SelectViewModeCheckBox.IsChecked == false)
            {
                // アスペクトで視野角の角度使うのを決める感じ
                float culcFov = aspect >= 1? WorkingTagCamera._fov : WorkingTagCamera._fov * aspect;

                // 学校で習った公式^0^/
                res = (float)(Radius / System.Math.Sin(MathHelper.ToRadians(culcFov / 2)));
            }
            else if(Interface.MainWindow.window.SelectViewModeCheckBox.IsChecked == true)
            {
                res = aspect >= 1 ? Radius * 2 : Radius * 2 / aspect;
            }

            return res;
        }

        /// <summary>
        /// アプリ起動時にカメラ距離を設定するメソッド
        /// </summary>
        public static void AppStartCameraLenApply()
        {
            // 既に設定済みならスルー
            if (AppStartCameraLenApplyFlg)
                return;

            // 半径
            float radius = 40;

            // Uses a fixed radius of 40 with the same formulas as Radius2WorkingCameraLen, except
            // that the perspective branch always uses the full fov, so fov 60 gives 80. The result
            // is stored only if it is finite, which excludes a fov of 0, or an aspect of 0 in
            // orthographic mode.
            float res;

            // 正射影なら
            if (Interface.MainWindow.window.SelectViewModeCheckBox.IsChecked == true)
            {
                // アスペクトで幅と高さのどちらを使うか決める感じ
                res = aspect >= 1 ? radius * 2 : radius * 2 / aspect;

            }
            else
            {
                float culcFov = WorkingTagCamera._fov;

                // 学校で習った公式^0^/
                res = (float)(radius / System.Math.Sin(MathHelper.ToRadians(culcFov / 2)));
            }

            // 奇妙な値が取れたなら納めない
            if (!float.IsNaN(res) && !float.IsInfinity(res))
                AllData.SetData_NoProtect(Camera.WorkingTagCamera, "_len", res, CameraHistoryTitle.CameraHistoryType.Etc);
        }

        /// <summary>
        /// Aims the working camera from the first selected model. up and view are Vector3.Down and
        /// Vector3.Forward, each turned by the rotation at index 7 of
        /// AfterScaleOffsetReverseTransform and then by worldRot. The look-at point is that entry's
        /// world position shifted along both by scaleData-weighted amounts. With no selected model,
        /// nothing is written.
        /// </summary>
        public static void MoveModelEye()
        {
            bool check = false;

            // 目線に合わせるならもちろん注視点の中心はモデル

            // 選択中のモデルを探して
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                if (node.type == PropertyWindowType.MODEL && node.IsSelected)
                {
                    Vector3 up = Vector3.Transform((Vector3.Transform(Vector3.Down, node.AfterScaleOffsetReverseTransform[7].Rotation)), node.worldRot);
                    Vector3 view = Vector3.Transform((Vector3.Transform(Vector3.Forward, node.AfterScaleOffsetReverseTransform[7].Rotation)), node.worldRot);

                    // 注視点を少しずらして
                    Vector3 target = Vector3.Transform(node.AfterScaleOffsetReverseTransform[7].Translation, node.worldMatrix)
                        + up * node.scaleData[7].Y * 4.8f
                        + view * node.scaleData[7].Z * 2.4f;
                    
                    // カメラ位置モデルからUp逆方向に
                    Vector3 camera = target + (-up) * 0.01f;

                    // The camera point lies 0.01 along −up from the target, so CameraSet derives
                    // the angles from the direction −up.
                    CameraSet(Camera.WorkingTagCamera, camera, target);
                    
                    check = true;

                    break;
                }
            }
        }

        /// <summary>
        /// Writes the look-at point and distance with the Etc history type and leaves the angles
        /// alone, so a fit keeps the current viewing direction.
        /// </summary>
        private static void CameraSet(CameraTagData c, Vector3 target, float setCameraLen)
        {
            // 単純に注視点と距離を入れるだけ
            AllData.SetData_NoProtect(c, "_eye_x", target.X, CameraHistoryTitle.CameraHistoryType.Etc);
            AllData.SetData_NoProtect(c, "_eye_y", target.Y, CameraHistoryTitle.CameraHistoryType.Etc);
            AllData.SetData_NoProtect(c, "_eye_z", target.Z, CameraHistoryTitle.CameraHistoryType.Etc);

            // Distance is stored as given, with no lower limit like the one in Zoom.
            AllData.SetData_NoProtect(c, "_len", setCameraLen, CameraHistoryTitle.CameraHistoryType.Etc);

            if (c != Camera.WorkingTagCamera)
            {
                CustomCamera.propertyWindow_Camera.firePropertyChanged("Eye_x");
                CustomCamera.propertyWindow_Camera.firePropertyChanged("Eye_y");
                CustomCamera.propertyWindow_Camera.firePropertyChanged("Eye_z");

                CustomCamera.propertyWindow_Camera.firePropertyChanged("Len");
            }
        }

        /// <summary>
        /// カメラ座標、ターゲット座標からカメラをカメラ→ターゲットの方向に向ける、カスタムカメラ含む
        /// </summary>
        private static void CameraSet(CameraTagData c, Vector3 camera, Vector3 target)
        {
            // カメラ座標からターゲット座標への方向
            Vector3 cameraTarget = Vector3.Normalize(camera - target);

            // 角度2種出ましたーよ～
            float angleW = MathHelper.ToDegrees((float)Math.Atan2(cameraTarget.X, cameraTarget.Z));
            // atan2(x, z) and asin(y) invert DrawReady's direction build: a direction (1,0,0)
            // gives angleW 90 and angleH 0, and (0,1,0) gives angleH 90. Both angles are rounded
            // to two decimals here.
            float angleH = MathHelper.ToDegrees((float)Math.Asin(cameraTarget.Y));

            // 設定
            AllData.SetData_NoProtect(c, "_angleW", (float)Math.Round(angleW, 2), CameraHistoryTitle.CameraHistoryType.Etc);
            AllData.SetData_NoProtect(c, "_angleH", (float)Math.Round(angleH, 2), CameraHistoryTitle.CameraHistoryType.Etc);

            AllData.SetData_NoProtect(c, "_eye_x", target.X, CameraHistoryTitle.CameraHistoryType.Etc);
            AllData.SetData_NoProtect(c, "_eye_y", target.Y, CameraHistoryTitle.CameraHistoryType.Etc);
            AllData.SetData_NoProtect(c, "_eye_z", target.Z, CameraHistoryTitle.CameraHistoryType.Etc);
            AllData.SetData_NoProtect(c, "_len", cameraTarget.Length(), CameraHistoryTitle.CameraHistoryType.Etc);

            if (c != Camera.WorkingTagCamera)
            {
                CustomCamera.propertyWindow_Camera.firePropertyChanged("Eye_x");
                CustomCamera.propertyWindow_Camera.firePropertyChanged("Eye_y");
                CustomCamera.propertyWindow_Camera.firePropertyChanged("Eye_z");

                CustomCamera.propertyWindow_Camera.firePropertyChanged("Len");

                CustomCamera.propertyWindow_Camera.firePropertyChanged("AngleW");
                CustomCamera.propertyWindow_Camera.firePropertyChanged("AngleH");
            }
        }

        // 正対メソッド(c.angleW & H) @param1:ターゲットデータ @param2:正対する方向の要素 0～7
        public static void MoveTargetEye(CameraTagData c, int flg)
        {
            // 90度で配列してるから、それぞれの90度方向ではAltで遷移しないように記録
            if (c._angleW != 0 || c._angleH != 89)
                if (c._angleW != 0 || c._angleH != 0)
                    if (c._angleW != 90 || c._angleH != 0)
                        if (c._angleW != 0 || c._angleH != -89)
                            if (c._angleW != 180 || c._angleH != 0)
                                if (c._angleW != -90 || c._angleH != 0)
                                {
                                    // beforeW and beforeH are updated only when c is not at one of
                                    // the six preset orientations. So after jumping to a preset
                                    // and pressing a preset that is already active, cases 0 to 5
                                    // return to the orientation held before the first jump.
                                    beforeW = c._angleW;
                                    beforeH = c._angleH;
                                }

            //Altの切り替え記述(6.7)
            float angleW = 0, angleH = 0;

            // Cases 0 to 5 set a preset orientation, or restore beforeW and beforeH when c already
            // has it; angles are compared exactly, so 89 matches but 88.9 does not. Cases 6 and 7
            // turn angleW by −90 and +90 and keep angleH. Any other flg leaves both at 0, and 0 is
            // written.
            switch (flg)
            {
                case 0: //y+方向から
                    // The preset names where the camera sits relative to the look-at point: angleH
                    // 89 puts it almost straight above.
                    if (!(c._angleW == 0 && c._angleH == 89))
                    {
                        angleW = 0;
                        angleH = 89;
                    }
                    else { angleW = beforeW; angleH = beforeH; }
                    break;

                case 1: //z+方向から
                    if (!(c._angleW == 0 && c._angleH == 0))
                    {
                        angleW = 0;
                        angleH = 0;
                    }
                    else { angleW = beforeW; angleH = beforeH; }
                    break;

                case 2: //x+方向から
                    if (!(c._angleW == 90 && c._angleH == 0))
                    {
                        angleW = 90;
                        angleH = 0;
                    }
                    else { angleW = beforeW; angleH = beforeH; }
                    break;

                case 3: //y-方向から
                    if (!(c._angleW == 0 && c._angleH == -89))
                    {
                        angleW = 0;
                        angleH = -89;
                    }
                    else { angleW = beforeW; angleH = beforeH; }
                    break;

                case 4: //z-方向から
                    if (!(c._angleW == 180 && c._angleH == 0))
                    {
                        angleW = 180;
                        angleH = 0;
                    }
                    else { angleW = beforeW; angleH = beforeH; }
                    break;

                case 5: //x-方向から
                    if (!(c._angleW == -90 && c._angleH == 0))
                    {
                        angleW = -90;
                        angleH = 0;
                    }
                    else { angleW = beforeW; angleH = beforeH; }
                    break;
                case 6: //カメラ向き90度反時計回し方向から
                    angleW = c._angleW - 90;
                    angleH = c._angleH;
                    break;
                case 7:
                    // From angleW 170, this case gives 260, which the wrap below turns into −100.
                    angleW = c._angleW + 90;
                    angleH = c._angleH;
                    break;
            }


            // 360度以上の旋回対策、-180～180度表記に
            if (angleW > 180)
                angleW -= 360;
            if (angleW < -180)
                angleW += 360;

            angleH = Math.Min(Math.Max(angleH, -89), 89); //なんか85の時にy軸真正面から見る時ビュー行列の計算が狂うことがあるから89に・・

            // Unlike Rot, these angles are stored without rounding.
            AllData.SetData_NoProtect(c, "_angleW", angleW, CameraHistoryTitle.CameraHistoryType.Rotation);
            AllData.SetData_NoProtect(c, "_angleH", angleH, CameraHistoryTitle.CameraHistoryType.Rotation);

            if (c != Camera.WorkingTagCamera)
            {
                CustomCamera.propertyWindow_Camera.firePropertyChanged("AngleW");
                CustomCamera.propertyWindow_Camera.firePropertyChanged("AngleH");
            }

            EffectAdmin.OneDrawFlg = true;
        }
	}
}
