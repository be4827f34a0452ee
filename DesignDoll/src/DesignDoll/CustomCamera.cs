/*
 * Keeps one static "custom camera" that mirrors the camera selected in the SelectCameraOpenBox
 * combo box, whose camera items carry a CameraTagData in their Tag and sit alongside option items
 * (new, from 3D view, duplicate, rename, delete). Each frame, Update counts down the shader-change
 * window, DrawReady turns the selected camera's orbit values into view and projection matrices and
 * hands them to EffectParameterAdmin, and Draw renders into the CustomCamera render target. User
 * actions on the combo box, the next and previous commands and the main-view copy commands are
 * each recorded as one undo group, and the recorded action is then applied by calling its After
 * delegate. Camera switching always goes through ChangeCamera, which assigns SelectCameraData
 * before it resyncs the combo box.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics.PackedVector;

using DesignDoll;
using Interface;

namespace DesignDoll
{
  /// <summary>
  /// All members are static, so there is one custom camera state for the whole application, and the
  /// fields below are read by other classes after DrawReady fills them.
  /// </summary>
  class CustomCamera
  {
    /// <summary>
    /// True while the ShaderChange countdown is still running. Update sets it from
    /// ShaderChangeTime, and DrawReady clears it again for the Normal and Orthographic projections
    /// only.
    /// </summary>
    public static bool ShaderChangeFlg = false;
    /// <summary>
    /// Remaining countdown, in the same units as the time passed to Update. It is only decremented
    /// while positive, so it ends at zero or a little below.
    /// </summary>
    static long ShaderChangeTime;
    public static void ShaderChange()
    {
      // Restarts the window from the full 3000, so calls made while a window is running extend it
      // and do not stack.
      ShaderChangeTime = 3000;
    }
    /// <summary>
    /// The camera shown in the custom view. It is compared by reference with the combo item Tags,
    /// so it must be the same object that sits in the list, not a copy.
    /// </summary>
    public static CameraTagData SelectCameraData = null;
    public static CameraTagData.PerspectiveType SelectPerspectiveType;

    public static PropertyWindow_Camera propertyWindow_Camera;

    /// <summary>
    /// The fields from here to roll are rewritten by DrawReady from SelectCameraData on every call.
    /// eye is the orbit target, len the distance from it (or the view height in orthographic mode),
    /// and cross the camera's horizontal axis.
    /// </summary>
    public static Matrix view;
    public static Matrix projection;
    public static Vector3 cameraPos;
    public static float aspect;
    public static Vector3 eye;
    public static Vector3 cross;
    public static float angleW;
    public static float angleH;
    public static float len;
    public static float roll;
    /// <summary>
    /// This runs on the first access to CustomCamera, so MainWindow.window and its controls must
    /// already exist by then. It wires the combo box, the fake-perspective center button and the
    /// expander events, and starts with a default CameraTagData.
    /// </summary>
    static CustomCamera()
    {
      MainWindow.window.SelectCameraOpenBox.SelectionChanged += (s, e) => { SelectionChanged(s, e); };
      MainWindow.window.FakePers_CenterButton.Click += (s, e) => { PropertyWindowAdmin.SelectedToolType = TOOLTYPE.PERSCENTER_CLICKONCE; };
      propertyWindow_Camera = new PropertyWindow_Camera();
      // Expanding and collapsing both record an undo step. The step toggles the expander, so the
      // same delegate works for both undo and redo.
      MainWindow.window.CustomCameraExpander.Expanded += (s, e) => { MakeCustomCameraExpanderUndo(); };
      MainWindow.window.CustomCameraExpander.Collapsed += (s, e) => { MakeCustomCameraExpanderUndo(); };
      SelectCameraData = new CameraTagData();
    }
    public static void MakeCustomCameraExpanderUndo()
    {
      UndoAdmin.StartUndo(UndoNodeType.Normal);
      UndoAdmin.AddActionData(ChangeCustomCameraExpander, ChangeCustomCameraExpander);
      UndoAdmin.EndUndo();
    }
    public static void ChangeCustomCameraExpander()
    {
      // Flips the current state and does not set a fixed value, which is why
      // MakeCustomCameraExpanderUndo can use it for both directions.
      MainWindow.window.CustomCameraExpander.IsExpanded = !MainWindow.window.CustomCameraExpander.IsExpanded;
    }
    public static void Update(long time)
    {
      #region ShaderChangeTime
      // Example: with ShaderChangeTime at 3000 and time steps of 16, the flag stays true for 188
      // updates. The next step takes the countdown to -8, and the flag turns false.
      if (ShaderChangeTime > 0) { ShaderChangeTime -= time; }
      if (ShaderChangeTime > 0) { ShaderChangeFlg = true; return; } ShaderChangeFlg = false; 
      #endregion
    }
    public static void DrawReady(Viewport DrawViewPort)
    {
      // Aspect is refreshed before the null checks, so Radius2CameraLen sees the current viewport
      // shape even when the rest of DrawReady returns early.
      aspect = (float)DrawViewPort.Width / (float)DrawViewPort.Height;

      if (SelectCameraData == null) { return; }

      Effect handeffect = Contents.handModel.Meshes[0].Effects[0] as Effect;
      Effect footeffect = Contents.footModel.Meshes[0].Effects[0] as Effect;
      Effect baseefect = Contents.baseModel.Meshes[0].Effects[0] as Effect;
      Effect groundeffect = Ground.effect as Effect;

      Effect boxeffect = Contents.boxEffect as Effect;

      Effect postprocesseffect = Contents.postprocessEffect as Effect;

      #region SetCameraPos
      // If any effect is missing or is not an Effect, the method returns before touching the
      // matrices. The previous view and projection then stay in place and no camera data is pushed
      // to the shaders.
      if (handeffect == null || footeffect == null || baseefect == null || groundeffect == null || boxeffect == null || postprocesseffect == null) { return; }

      angleW = SelectCameraData._angleW;
      angleH = SelectCameraData._angleH;
      len = SelectCameraData._len;
      roll = SelectCameraData._roll;
      eye = new Vector3(SelectCameraData._eye_x, SelectCameraData._eye_y, SelectCameraData._eye_z);
      SelectPerspectiveType = SelectCameraData._perspectiveType;

      // Starts from Vector3.Backward, which is (0,0,1), and yaws it by angleW around Y. With
      // angleW 0 the camera stays on +Z of the target.
      Vector3 camera_direction = Vector3.Transform(Vector3.Backward, Matrix.CreateRotationY(MathHelper.ToRadians(angleW)));
      // The cross product of the direction and world up gives the horizontal axis, which is then
      // the pitch axis. For the direction (0,0,1) this is (-1,0,0).
      cross = Vector3.Cross(camera_direction, Vector3.Up);
      camera_direction = Vector3.Transform(camera_direction, Matrix.CreateFromAxisAngle(cross, MathHelper.ToRadians(angleH)));
      // The camera orbits eye at distance len. With eye at the origin, both angles 0 and len 10,
      // cameraPos is (0,0,10).
      cameraPos = eye + camera_direction * len;
      Quaternion rotate = Quaternion.CreateFromAxisAngle(camera_direction, MathHelper.ToRadians(roll));
      // The up vector is cross × direction, which for the example is (0,1,0), turned by roll
      // around the view direction. CreateLookAt then points from cameraPos at eye.
      view = Matrix.CreateLookAt(cameraPos, eye, Vector3.Transform(Vector3.Cross(cross, camera_direction), rotate));

      EffectParameterAdmin.ShaderMakeProjectionType shaderMakeProjectionType = EffectParameterAdmin.ShaderMakeProjectionType.NORMAL;
      // By default the fake-perspective center is the camera position. Only the Fake case below
      // can replace it with the stored center.
      Vector3 fakePerCenter = cameraPos;
      switch (SelectPerspectiveType)
      {
        case CameraTagData.PerspectiveType.Normal:
          {
            ShaderChangeFlg = false;
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(SelectCameraData._fov), aspect, Interface.Properties.Settings.Default.View_near, MainWindow.ViewMaxfar);
            break;
          }
        case CameraTagData.PerspectiveType.Orthographic:
          {
            ShaderChangeFlg = false;
            // The orthographic view volume is len high and len * aspect wide, so len acts as the
            // visible height and not as a distance. Radius2CameraLen relies on this.
            projection = Matrix.CreateOrthographic(len * aspect, len, 0.001f, MainWindow.ViewMaxfar);
            break;
          }
        case CameraTagData.PerspectiveType.Fake:
          {
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(SelectCameraData._fov), aspect, Interface.Properties.Settings.Default.View_near, MainWindow.ViewMaxfar);
            shaderMakeProjectionType = EffectParameterAdmin.ShaderMakeProjectionType.FAKE;
            // When the center checkbox is checked, the center stays at cameraPos. Otherwise the
            // stored _FakePers_Center values are used.
            if (!MainWindow.window.FakePers_CenterBoxFlg.IsChecked)
            {
              fakePerCenter = new Vector3(SelectCameraData._FakePers_CenterX, SelectCameraData._FakePers_CenterY, SelectCameraData._FakePers_CenterZ);
            }
            break;
          }
        case CameraTagData.PerspectiveType.Real:
          {
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(SelectCameraData._fov), aspect, Interface.Properties.Settings.Default.View_near, MainWindow.ViewMaxfar);
            shaderMakeProjectionType = EffectParameterAdmin.ShaderMakeProjectionType.REAL;
            break;
          }
        case CameraTagData.PerspectiveType.Lens:
          {
            // For the Lens type, _LensPers_Range is used as the field of view in place of _fov.
            float range = MathHelper.ToRadians(SelectCameraData._LensPers_Range);
            projection = Matrix.CreatePerspectiveFieldOfView(range, aspect, Interface.Properties.Settings.Default.View_near, MainWindow.ViewMaxfar);
            shaderMakeProjectionType = EffectParameterAdmin.ShaderMakeProjectionType.LENS;
            break;
          }
      }
      EffectParameterAdmin.SetCameraData(shaderMakeProjectionType, view, projection, cameraPos, aspect, SelectCameraData, fakePerCenter);
      #endregion
    }
    public static void Draw()
    {
      #region RenderTarget
      // The render target is compared with ResolutionAdmin's custom camera size, and the call
      // reports whether it was rebuilt. A rebuild asks EyeLevel to regenerate its data.
      bool remake = RenderTargetAdmin.CheckRenderTarget(ResolutionAdmin.CustomCamera_w, ResolutionAdmin.CustomCamera_h, RenderTargetAdmin.RenderTargetType.CustomCamera);
      if (remake) { EyeLevel.OnRemakeFlg(); }

      EffectAdmin.Draw(RenderTargetAdmin.RenderTargetType.CustomCamera, XNAObject.MainGraphicDeviceDrawType.CUSTOMCAMERA);

      #endregion
    }
    #region MoveTarget
    /// <summary>
    /// Computes a look-at target and a camera distance that frame the objects. If any BOXMODEL or
    /// MODEL node is selected, only selected nodes count. Otherwise every node in the object list
    /// counts, and a selected node of some other type does not narrow the set.
    /// </summary>
    public static void MoveTargetEyeHelper(ref Vector3 target, ref float cameraLen)
    {
      Vector3 min = new Vector3(float.MaxValue);
      Vector3 max = new Vector3(float.MinValue);
      bool AllFlg = true;
      foreach (UC_ObjectListNode Fobj in TCObject.ObjListPanel.Children)
      {
        if (Fobj.IsSelected)
        {
          if (Fobj.type == PropertyWindowType.BOXMODEL || Fobj.type == PropertyWindowType.MODEL)
          {
            AllFlg = false;
          }
        }
      }
      foreach (UC_ObjectListNode Fobj in TCObject.ObjListPanel.Children)
      {
        if (Fobj.IsSelected || AllFlg)
        {
          if (Fobj.type == PropertyWindowType.BOXMODEL)
          {
            // Box nodes whose TagCount[12] entry is zero, or for which GetBoxCount returns zero,
            // add nothing to the bounds.
            if (Fobj.TagCount[12] == 0) { continue; }

            if (PropertyWindow_Box.GetBoxCount(Fobj) == 0) { continue; }

            if (Fobj.BoxVerticesData != null && Fobj.BoxVerticesData.Length > 0)
            {
              foreach (VertexPositionColor ver in Fobj.BoxVerticesData)
              {
                // Box vertices are stored in local space and are moved to world space with the
                // node's worldMatrix before they widen the min/max box.
                Vector3 pos = Vector3.Transform(ver.Position, Fobj.worldMatrix);
                if (pos.X < min.X) { min.X = pos.X; }
                if (pos.Y < min.Y) { min.Y = pos.Y; }
                if (pos.Z < min.Z) { min.Z = pos.Z; }

                if (pos.X > max.X) { max.X = pos.X; }
                if (pos.Y > max.Y) { max.Y = pos.Y; }
                if (pos.Z > max.Z) { max.Z = pos.Z; }
              }
            }
          }
          if (Fobj.type == PropertyWindowType.MODEL)
          {
            // The bounding box is rebuilt before it is read, so meshBounding reflects the model's
            // current state.
            Fobj.makeMeshBoundingObb();
            if (Fobj.meshBounding.Min.X < min.X) { min.X = Fobj.meshBounding.Min.X; }
            if (Fobj.meshBounding.Min.Y < min.Y) { min.Y = Fobj.meshBounding.Min.Y; }
            if (Fobj.meshBounding.Min.Z < min.Z) { min.Z = Fobj.meshBounding.Min.Z; }
            if (Fobj.meshBounding.Max.X > max.X) { max.X = Fobj.meshBounding.Max.X; }
            if (Fobj.meshBounding.Max.Y > max.Y) { max.Y = Fobj.meshBounding.Max.Y; }
            if (Fobj.meshBounding.Max.Z > max.Z) { max.Z = Fobj.meshBounding.Max.Z; }
          }
        }
      }
      // If any component is still at its sentinel value, nothing widened the bounds, which also
      // covers an empty list. In that case the target falls back to the origin and the distance to
      // a fixed default.
      if (min.X == float.MaxValue || min.Y == float.MaxValue || min.Z == float.MaxValue || max.X == float.MinValue || max.Y == float.MinValue || max.Z == float.MinValue)
      {
        target = Vector3.Zero;
        cameraLen = 135.70706f;
        return;
      }
      float Radius = 0f;
      // CameraFit turns the box and the current camera angles into a target and a radius. The
      // radius is then turned into a distance for the active projection type.
      CameraFit.GetCameraFitRange(min, max, angleW, angleH, roll, ref target, ref Radius);
      cameraLen = Radius2CameraLen(Radius);
    }
    /// <summary>
    /// Returns the len at which a sphere of the given radius fits the view of the current
    /// projection type. It uses the aspect left by the last DrawReady.
    /// </summary>
    public static float Radius2CameraLen(float Radius)
    {
      float cameraLen = 0f;
      switch (SelectPerspectiveType)
      {
        case CameraTagData.PerspectiveType.Normal:
          {
            // In a portrait viewport (aspect < 1) the angle is scaled down by aspect, so the
            // narrower width decides the fit. With fov 45 and aspect 0.5 the angle used is 22.5.
            float viewfov = (aspect >= 1f) ? SelectCameraData._fov : SelectCameraData._fov * aspect;
            // This is the distance at which a sphere just touches a cone with half-angle viewfov /
            // 2. For example, radius 10 and fov 45 give 10 / sin(22.5°) ≈ 26.1.
            cameraLen = Radius / (float)Math.Sin(MathHelper.ToRadians(viewfov / 2f));
            break;
          }
        case CameraTagData.PerspectiveType.Orthographic:
          {
            // len is the orthographic view height, so the diameter fits as Radius * 2. When aspect
            // < 1 the width len * aspect is narrower, so len is divided by aspect. For example,
            // radius 10 and aspect 0.5 give len 40 and width 20.
            cameraLen = (aspect >= 1f) ? Radius * 2f : Radius * 2f / aspect;
            break;
          }
        case CameraTagData.PerspectiveType.Fake:
          {
            // Fake perspective is fitted with the end field of view and not with _fov.
            float viewfov = (aspect >= 1f) ? SelectCameraData._FakePers_EndFOV : SelectCameraData._FakePers_EndFOV * aspect;
            cameraLen = Radius / (float)Math.Sin(MathHelper.ToRadians(viewfov / 2f));
            break;
          }
        case CameraTagData.PerspectiveType.Real:
          {
            float viewfov = (aspect >= 1f) ? SelectCameraData._fov : SelectCameraData._fov * aspect;
            cameraLen = Radius / (float)Math.Sin(MathHelper.ToRadians(viewfov / 2f));
            break;
          }
        case CameraTagData.PerspectiveType.Lens:
        default:
          {
            float viewfov = (aspect >= 1f) ? SelectCameraData._LensPers_Range : SelectCameraData._LensPers_Range * aspect;
            cameraLen = Radius / (float)Math.Sin(MathHelper.ToRadians(viewfov / 2f));
            break;
          }
      }
      return cameraLen;
    }
    #endregion

    /// <summary>
    /// Finds the combo item whose Tag is the selected camera object and selects it. Setting
    /// SelectedIndex raises SelectionChanged, and that handler does nothing when the camera is
    /// already selected.
    /// </summary>
    public static void SetSelectedIndex()
    {
      #region SelectedIndex
      for (int i = 0; i < MainWindow.window.SelectCameraOpenBox.Items.Count; ++i)
      {
        ComboBoxItem Fitem = MainWindow.window.SelectCameraOpenBox.Items[i] as ComboBoxItem;
        if (Fitem == null) { continue; }
        if (Fitem.Tag == SelectCameraData)
        {
          MainWindow.window.SelectCameraOpenBox.SelectedIndex = i;
          break;
        }
      }
      #endregion
    }
    public static void ChangeCamera(object item)
    {
      CameraTagData cameragData = item as CameraTagData;
      if (cameragData == null) { return; }

      // SelectCameraData must be assigned before SetSelectedIndex. Otherwise the SelectionChanged
      // raised by the resync would see a different camera and record another undo step.
      SelectCameraData = cameragData;
      SetSelectedIndex();

      EyeLevel.OnRemakeFlg();
      PropertyWindowAdmin.SelectPropertyWindowAllChanged();
    }
    public static void SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      ComboBox box = sender as ComboBox;
      if (box == null) { return; }

      // Option items have no CameraTagData in their Tag, so they fall into the branch below.
      // Camera items take the else branch.
      if (e.AddedItems.Count == 0) { return; }

      ComboBoxItem item = e.AddedItems[0] as ComboBoxItem;
      if (item == null) { return; }

      CameraTagData cameragData = item.Tag as CameraTagData;
      if (cameragData == null)
      {
        #region Option
        if (item == MainWindow.window.SelectCameraOpenBox_new)
        {
          // The argument chooses the source: 0 is a default camera, 1 is a copy of the main 3D
          // view camera, and 2 is a duplicate of the selected camera.
          AddNewCamera(0);
          CameraHistory.ChangeCustomCameraPropertyFlg = true;
        }
        else if (item == MainWindow.window.SelectCameraOpenBox_3DViewToNewCamera)
        {
          AddNewCamera(1);
          CameraHistory.ChangeCustomCameraPropertyFlg = true;
        }
        else if (item == MainWindow.window.SelectCameraOpenBox_duplicate)
        {
          AddNewCamera(2);
        }
        else if (item == MainWindow.window.SelectCameraOpenBox_rename)
        {
          string name = MyMessageBox.Show(MainWindow.window, string.Format(Interface.Properties.Resources.message_input, Interface.Properties.Resources.string_cameraName), SelectCameraData._tagName);
          // An empty input or an unchanged name records nothing. The else branch only reselects
          // the current camera, so the combo box does not stay on the rename option.
          if (name != "" && SelectCameraData._tagName != name)
          {
            UndoAction action = new UndoAction();
            action.SetBefore(ChangeCameraName, SelectCameraData, SelectCameraData._tagName);
            action.SetAfter(ChangeCameraName, SelectCameraData, name);

            UndoAction CameraChangeAction = new UndoAction();
            // Before and after are the same camera. In both directions the combo box is resynced
            // and the property windows are refreshed after the name changes.
            CameraChangeAction.SetBefore(ChangeCamera, SelectCameraData);
            CameraChangeAction.SetAfter(ChangeCamera, SelectCameraData);

            UndoAdmin.StartUndo(UndoNodeType.Normal);

            TCObject.AllClearSelectObject(false, false);
            UndoAdmin.AddActionData(action.Before, action.After);
            UndoAdmin.AddActionData(CameraChangeAction.Before, CameraChangeAction.After);

            UndoAdmin.EndUndo();

            // The rename is applied first, and then the camera change, so the refreshed combo item
            // and property windows show the new name.
            action.After();
            CameraChangeAction.After();
          }
          else
          {
            ChangeCamera(SelectCameraData);
          }
        }
        else if (item == MainWindow.window.SelectCameraOpenBox_del)
        {
          int index = 0;
          int count = 0;
          CameraTagData firstCameraTagData = null;
          #region FindIndex
          for (int i = 0; i < MainWindow.window.SelectCameraOpenBox.Items.Count; ++i)
          {
            ComboBoxItem objitem = MainWindow.window.SelectCameraOpenBox.Items[i] as ComboBoxItem;
            if (objitem == null) { continue; }

            CameraTagData objectTagData = objitem.Tag as CameraTagData;
            if (objectTagData == null) { continue; }

            // This remembers the first camera in list order that is not the selected one. That
            // camera becomes the selection after the delete.
            if (firstCameraTagData == null && objectTagData != SelectCameraData) { firstCameraTagData = objectTagData; }

            ++count;
            if (objectTagData == SelectCameraData) { index = i; }
          }
          #endregion
          // At least one camera must remain. When the delete is refused, the combo box is moved
          // back from the delete option to the current camera.
          if (count <= 1 || firstCameraTagData == null)
          {
            MyMessageBox.Show(MainWindow.window, Interface.Properties.Resources.message_removeCameraError, false);
            SetSelectedIndex();
            return;
          }
          UndoAction action = new UndoAction();
          // Undo puts the same CameraTagData object back at its old index, so the references held
          // in undo actions stay valid.
          action.SetBefore(InsertCamera, index, SelectCameraData);
          action.SetAfter(DeleteCamera, index);

          UndoAction CameraChangeAction = new UndoAction();
          CameraChangeAction.SetBefore(ChangeCamera, SelectCameraData);
          CameraChangeAction.SetAfter(ChangeCamera, firstCameraTagData);

          UndoAdmin.StartUndo(UndoNodeType.Normal);

          TCObject.AllClearSelectObject(false, false);
          UndoAdmin.AddActionData(action.Before, action.After);
          UndoAdmin.AddActionData(CameraChangeAction.Before, CameraChangeAction.After);

          UndoAdmin.EndUndo();

          // The item is removed before the camera switch, and the switch's SetSelectedIndex then
          // finds the surviving camera.
          action.After();
          CameraChangeAction.After();

          CameraHistory.ChangeCustomCameraPropertyFlg = true;
        }
        #endregion
      }
      else
      {
        // Choosing the camera that is already selected does nothing, which is why the resync done
        // by SetSelectedIndex records no extra undo.
        if (SelectCameraData != cameragData)
        {
          UndoAction CameraChangeAction = new UndoAction();
          CameraChangeAction.SetBefore(ChangeCamera, SelectCameraData);
          CameraChangeAction.SetAfter(ChangeCamera, cameragData);

          UndoAdmin.StartUndo(UndoNodeType.Normal);

          TCObject.AllClearSelectObject(false, false);
          UndoAdmin.AddActionData(CameraChangeAction.Before, CameraChangeAction.After);

          UndoAdmin.EndUndo();

          CameraChangeAction.After();

          CameraHistory.ChangeCustomCameraPropertyFlg = true;
        }
      }
    }
    public static void ChangeNextCamera(bool BackFlg)
    {
      // Switching is ignored while the main window is topmost or while the custom camera panel is
      // collapsed.
      if (MainWindow.window.Topmost) { return; }
      if (!MainWindow.window.CustomCameraExpander.IsExpanded) { return; }
      #region NextCamera
      CameraTagData nextCameraData = null;
      bool nextFlg = false;
      if (BackFlg)
      {
        // Walks the list backwards for the previous camera. The first camera item met after the
        // selected one in walk order is the next camera. There is no wrap-around, so at either end
        // nextCameraData stays null and nothing happens.
        for (int i = MainWindow.window.SelectCameraOpenBox.Items.Count - 1; i >= 0; --i)
        {
          ComboBoxItem item = MainWindow.window.SelectCameraOpenBox.Items[i] as ComboBoxItem;
          if (item == null) { continue; }

          CameraTagData TargetCameraTag = item.Tag as CameraTagData;
          if (TargetCameraTag == null) { continue; }

          if (TargetCameraTag == SelectCameraData) { nextFlg = true; continue; }

          if (nextFlg) { nextCameraData = TargetCameraTag; break; }
        }
      }
      else
      {
        for (int i = 0; i < MainWindow.window.SelectCameraOpenBox.Items.Count; ++i)
        {
          ComboBoxItem item = MainWindow.window.SelectCameraOpenBox.Items[i] as ComboBoxItem;
          if (item == null) { continue; }

          CameraTagData TargetCameraTag = item.Tag as CameraTagData;
          if (TargetCameraTag == null) { continue; }

          if (TargetCameraTag == SelectCameraData) { nextFlg = true; continue; }

          if (nextFlg) { nextCameraData = TargetCameraTag; break; }
        }
      }
      if (nextCameraData == null) { return; }

      UndoAction action = new UndoAction();

      action.SetBefore(ChangeCamera, SelectCameraData);
      action.SetAfter(ChangeCamera, nextCameraData);

      UndoAdmin.StartUndo(UndoNodeType.Normal);

      TCObject.AllClearSelectObject(false, false);
      UndoAdmin.AddActionData(action.Before, action.After);

      UndoAdmin.EndUndo();

      action.After();
      #endregion
      CameraHistory.ChangeCustomCameraPropertyFlg = true;
    }
    /// <summary>
    /// With BackFlg true, the selected custom camera is copied onto the main 3D view camera. With
    /// false, the main view is copied into the selected custom camera. Every write happens inside
    /// one undo group.
    /// </summary>
    public static void MainView2CameraView(bool BackFlg)
    {
      #region Func
      // Both directions require the custom camera panel to be expanded.
      if (!MainWindow.window.CustomCameraExpander.IsExpanded)
      {
        MyMessageBox.Show(MainWindow.window, Interface.Properties.Resources.message_cameraViewError, false);
        return;
      }
      CameraTagData Fsrc = null;
      CameraTagData Fdst = null;
      if (BackFlg)
      {
        Fsrc = SelectCameraData;
        Fdst = Camera.WorkingTagCamera;
      }
      else
      {
        Fsrc = Camera.WorkingTagCamera;
        Fdst = SelectCameraData;
      }
      UndoAdmin.StartUndo(UndoNodeType.Normal);

      // The orbit values (distance, angles, target and roll) are copied in both directions. The
      // remaining fields depend on the direction.
      AllData.SetData_NoProtect(Fdst, "_len", Fsrc._len, CameraHistoryTitle.CameraHistoryType.Etc);
      AllData.SetData_NoProtect(Fdst, "_angleW", Fsrc._angleW, CameraHistoryTitle.CameraHistoryType.Etc);
      AllData.SetData_NoProtect(Fdst, "_angleH", Fsrc._angleH, CameraHistoryTitle.CameraHistoryType.Etc);
      AllData.SetData_NoProtect(Fdst, "_eye_x", Fsrc._eye_x, CameraHistoryTitle.CameraHistoryType.Etc);
      AllData.SetData_NoProtect(Fdst, "_eye_y", Fsrc._eye_y, CameraHistoryTitle.CameraHistoryType.Etc);
      AllData.SetData_NoProtect(Fdst, "_eye_z", Fsrc._eye_z, CameraHistoryTitle.CameraHistoryType.Etc);
      AllData.SetData_NoProtect(Fdst, "_roll", Fsrc._roll, CameraHistoryTitle.CameraHistoryType.Etc);

      if (BackFlg)
      {
        AllData.SetData_NoProtect(Camera.WorkingTagCamera, "_fov", SelectCameraData._fov, CameraHistoryTitle.CameraHistoryType.Etc);
        // Only the main view's view-mode checkbox can hold the projection kind. An orthographic
        // custom camera checks it, and every other type unchecks it, each step with its own undo
        // entry.
        switch (Fsrc._perspectiveType)
        {
          case CameraTagData.PerspectiveType.Orthographic:
            {
              if (MainWindow.window.SelectViewModeCheckBox.IsChecked == false)
              {
                UndoAction ChangeIs3DAction = new UndoAction();
                ChangeIs3DAction.SetBefore(SetViewMode, false);
                ChangeIs3DAction.SetAfter(SetViewMode, true);
                UndoAdmin.AddActionData(ChangeIs3DAction.Before, ChangeIs3DAction.After);
                ChangeIs3DAction.After();
              }
              break;
            }
          case CameraTagData.PerspectiveType.Normal:
          case CameraTagData.PerspectiveType.Fake:
          case CameraTagData.PerspectiveType.Real:
          case CameraTagData.PerspectiveType.Lens:
          default:
            {
              if (MainWindow.window.SelectViewModeCheckBox.IsChecked == true)
              {
                UndoAction ChangeIs3DAction = new UndoAction();
                ChangeIs3DAction.SetBefore(SetViewMode, true);
                ChangeIs3DAction.SetAfter(SetViewMode, false);
                UndoAdmin.AddActionData(ChangeIs3DAction.Before, ChangeIs3DAction.After);
                ChangeIs3DAction.After();
              }
              break;
            }
        }
      }
      else
      {
        // The field of view comes from the main window's FOV text box, and the projection type
        // comes from the view-mode checkbox.
        AllData.SetData_NoProtect(Fdst, "_fov", float.Parse(MainWindow.window.FOV_TextBox.BindText), CameraHistoryTitle.CameraHistoryType.Etc);

        if (MainWindow.window.SelectViewModeCheckBox.IsChecked == true)
        {
          AllData.SetData_NoProtect(Fdst, "_perspectiveType", CameraTagData.PerspectiveType.Orthographic, CameraHistoryTitle.CameraHistoryType.Etc);
        }
        else
        {
          AllData.SetData_NoProtect(Fdst, "_perspectiveType", CameraTagData.PerspectiveType.Normal, CameraHistoryTitle.CameraHistoryType.Etc);
        }
        AllData.SetData_NoProtect(Fdst, "_perspectiveCenterType", CameraTagData.PerspectiveCenterType.Camera, CameraHistoryTitle.CameraHistoryType.Etc);
        // The fake, real and lens parameters are reset to fixed values, so the custom camera
        // starts from known settings.
        AllData.SetData_NoProtect(Fdst, "_FakePers_Start", 5, CameraHistoryTitle.CameraHistoryType.Etc);
        AllData.SetData_NoProtect(Fdst, "_FakePers_End", 100, CameraHistoryTitle.CameraHistoryType.Etc);
        AllData.SetData_NoProtect(Fdst, "_FakePers_StartFOV", 45, CameraHistoryTitle.CameraHistoryType.Etc);
        AllData.SetData_NoProtect(Fdst, "_FakePers_EndFOV", 80, CameraHistoryTitle.CameraHistoryType.Etc);
        AllData.SetData_NoProtect(Fdst, "_FakePers_CenterX", 0, CameraHistoryTitle.CameraHistoryType.Etc);
        AllData.SetData_NoProtect(Fdst, "_FakePers_CenterY", 0, CameraHistoryTitle.CameraHistoryType.Etc);
        AllData.SetData_NoProtect(Fdst, "_FakePers_CenterZ", 0, CameraHistoryTitle.CameraHistoryType.Etc);
        AllData.SetData_NoProtect(Fdst, "_RealPers_Far", 1000, CameraHistoryTitle.CameraHistoryType.Etc);
        AllData.SetData_NoProtect(Fdst, "_RealPers_Range", 15, CameraHistoryTitle.CameraHistoryType.Etc);
        AllData.SetData_NoProtect(Fdst, "_LensPers_Range", 80, CameraHistoryTitle.CameraHistoryType.Etc);
      }

      // The property windows are refreshed before EndUndo closes the group.
      PropertyWindowAdmin.SelectPropertyWindowAllChanged();

      UndoAdmin.EndUndo();
      #endregion
    }
    public static void AddNewCamera(int Copy3DViewFlg, string name="")
    {
      // Without a given name the user is asked for one, with a default suggestion. An empty result
      // creates nothing, and the else branch reselects the current camera.
      if (name == "")
      {
        name = MyMessageBox.Show(MainWindow.window, string.Format(Interface.Properties.Resources.message_input, Interface.Properties.Resources.string_cameraName), Interface.Properties.Resources.string_newCamera);
      }

      if (name != "")
      {
        CameraTagData newData = null;
        switch (Copy3DViewFlg)
        {
          case 1:
            {
              newData = DeepCopy.CloneDeep(Camera.WorkingTagCamera);
              // Clones keep the source's settings but are always created unprotected.
              AllData.SetData_NoProtect(newData, "_protect", false, CameraHistoryTitle.CameraHistoryType.Etc);
              if (MainWindow.window.SelectViewModeCheckBox.IsChecked == true)
              {
                AllData.SetData_NoProtect(newData, "_perspectiveType", CameraTagData.PerspectiveType.Orthographic, CameraHistoryTitle.CameraHistoryType.Etc);
              }
              break;
            }
          case 2:
            {
              newData = DeepCopy.CloneDeep(SelectCameraData);
              AllData.SetData_NoProtect(newData, "_protect", false, CameraHistoryTitle.CameraHistoryType.Etc);
              break;
            }
          default:
            {
              newData = new CameraTagData();
              break;
            }
        }
        AllData.SetData_NoProtect(newData, "_tagName", name, CameraHistoryTitle.CameraHistoryType.Etc);
        int selectIndex = 0;
        // The new camera goes in before the first entry that is not a ComboBoxItem. If every entry
        // is a ComboBoxItem, selectIndex stays 0 and the camera goes in at the top.
        for (int i = 0; i < MainWindow.window.SelectCameraOpenBox.Items.Count; ++i)
        {
          ComboBoxItem Fitem = MainWindow.window.SelectCameraOpenBox.Items[i] as ComboBoxItem;
          if (Fitem == null)
          {
            selectIndex = i;
            break;
          }
        }
        UndoAction action = new UndoAction();
        // The undo removes the item at the same index that redo inserts it at.
        action.SetBefore(DeleteCamera, selectIndex);
        action.SetAfter(InsertCamera, selectIndex, newData);

        UndoAction CameraChangeAction = new UndoAction();
        CameraChangeAction.SetBefore(ChangeCamera, SelectCameraData);
        CameraChangeAction.SetAfter(ChangeCamera, newData);

        UndoAdmin.StartUndo(UndoNodeType.Normal);

        TCObject.AllClearSelectObject(false, false);
        UndoAdmin.AddActionData(action.Before, action.After);
        UndoAdmin.AddActionData(CameraChangeAction.Before, CameraChangeAction.After);

        UndoAdmin.EndUndo();

        action.After();
        CameraChangeAction.After();
      }
      else
      {
        ChangeCamera(SelectCameraData);
      }
    }
    /// <summary>
    /// The casts assume an int index and a CameraTagData item. The item shows the camera name, uses
    /// the CameraOpenBoxItemStyle resource, and keeps the camera object in Tag so that reference
    /// lookups find it.
    /// </summary>
    public static void InsertCamera(object index, object item)
    {
      CameraTagData Ftag = item as CameraTagData;

      ComboBoxItem comboitem = new ComboBoxItem();
      comboitem.Content = Ftag._tagName;
      comboitem.Style = Application.Current.Resources["CameraOpenBoxItemStyle"] as Style;
      comboitem.Tag = Ftag;

      MainWindow.window.SelectCameraOpenBox.Items.Insert((int)index, comboitem);
    }
    /// <summary>
    /// Removes the item by position only, so the index must match the list state at the time the
    /// action was recorded.
    /// </summary>
    public static void DeleteCamera(object index)
    {
      MainWindow.window.SelectCameraOpenBox.Items.RemoveAt((int)index);
    }
    public static void ChangeCameraName(object cameraData, object name)
    {
      #region Func
      CameraTagData Fdata = cameraData as CameraTagData;

      // The data and the visible combo item are both updated, so the list text matches _tagName in
      // both directions.
      AllData.SetData_NoProtect(Fdata, "_tagName", (string)name, CameraHistoryTitle.CameraHistoryType.Etc);
      foreach (object item in MainWindow.window.SelectCameraOpenBox.Items)
      {
        ComboBoxItem Fitem = item as ComboBoxItem;
        if (Fitem == null) { continue; }
        CameraTagData objectTagData = Fitem.Tag as CameraTagData;
        if (objectTagData == cameraData)
        {
          Fitem.Content = (string)name;
          break;
        }
      }
      #endregion
    }
    /// <summary>
    /// The cast assumes a bool. This helper exists so that view-mode changes can be recorded as
    /// undo actions.
    /// </summary>
    public static void SetViewMode(object flg)
    {
      MainWindow.window.SelectViewModeCheckBox.IsChecked = (bool)flg;
    }
  }
}
