/*
 * Turns mouse input in the pose tool into edits of a posed figure, and draws a small orthographic
 * side view of the selected model over the main view. MakeRenderTarget sizes an off-screen square
 * target. MakeMiniViewTexture picks the first selected model, computes the side view's matrices
 * and screen offsets, and renders into that target; Draw then blits it with a ground line, and
 * these static fields carry the results between those calls each frame. On press, ScreenMoveClick
 * fixes ClickPlane and ClickPos; ActionDrag reads them, dispatches on PoseToolActionMode to the
 * move, twist, rotate and sub-controller helpers, writes through AllData.SetData with the pose's
 * _protect flag, and runs link actions that re-fit dependent joints. Many helpers measure from
 * temp* values held from before the drag, while RotHelper and the link actions build on the
 * current pose.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PipelineLibrary;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace DesignDoll
{
    /// <summary>
    /// Holds no instance state: every member is static, so all callers share one set of click data,
    /// mini-view matrices and screen offsets, and the fields keep their values between frames until
    /// the method that owns them rewrites them.
    /// </summary>
    class Manipulator
    {
        //クリックされた座標
        public static Vector3 ClickPos;
        /// <summary>
        /// Plane through the pressed control, facing the main or mini camera, set by
        /// ScreenMoveClick. ClickPos is where the press ray met it, or the control itself when the
        /// ray missed. ActionDrag intersects later rays with this same plane and subtracts
        /// ClickPos, so a move drag keeps the control at its press depth.
        /// </summary>
        public static Plane ClickPlane;

        /// <summary>
        /// First selected MODEL node in the object list, found by MakeMiniViewTexture. It is
        /// cleared at the start of every such call, so it is non-null only while the mini view is
        /// being drawn for that frame.
        /// </summary>
        public static UC_ObjectListNode previewObj;

        /// <summary>
        /// Square off-screen target that the mini view is rendered into; MakeRenderTarget rebuilds
        /// it only when its side length changes.
        /// </summary>
        public static RenderTarget2D miniViewRenderTarget;
        /// <summary>
        /// Same size as the render target with origin at 0,0, so Project and Unproject through it
        /// give mini-texture pixels. That is why screen mouse positions are shifted by the texture
        /// offsets before unprojecting.
        /// </summary>
        public static Viewport miniViewport;
        /// <summary>
        /// True only after MakeMiniViewTexture found a selected model and rendered it this frame;
        /// Draw does nothing while it is false.
        /// </summary>
        public static bool DrawMiniViewFlg;
        /// <summary>
        /// Orthographic view and projection of the mini view. They are recomputed only outside
        /// MiniViewMove mode, so the side view stays fixed under the mouse while a control is
        /// dragged inside it.
        /// </summary>
        public static Matrix MiniView, MiniProjection;
        /// <summary>
        /// Screen x of the mini texture's left edge, chosen so the model's rightmost projected bone
        /// sits a margin inside the main view's right edge.
        /// </summary>
        public static float TextureRightOffset;
        /// <summary>
        /// Screen y of the mini texture's top edge, chosen the same way from the lowest projected
        /// bone and the main view's bottom edge.
        /// </summary>
        public static float TextureUnderOffset;
        /// <summary>
        /// Camera and eye points of the mini view; the normalized difference eye minus camera is
        /// used as its viewing direction for click planes and picking rays.
        /// </summary>
        public static Vector3 MiniViewCameraPos, MiniViewEyePos;

        /// <summary>
        /// Must run before MakeMiniViewTexture so a target exists. The target is square, so
        /// comparing only Width detects a changed size. It copies the main window's back-buffer
        /// format, depth format, sample count and usage so the mini render matches the main one.
        /// </summary>
        public static void MakeRenderTarget()
        {
            // Side length is a fraction of the main camera height, e.g. height 720 × MiniViewRange
            // 0.3 gives a 216-pixel square.
            int MiniViewWH = (int)(Interface.ResolutionAdmin.MainCamera_h * Interface.Properties.Settings.Default.MiniViewRange);
            if (miniViewRenderTarget == null || miniViewRenderTarget.Width != MiniViewWH)
            {
                miniViewRenderTarget = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, MiniViewWH, MiniViewWH, false, Interface.MainWindow.SetDeviceParameters.BackBufferFormat, Interface.MainWindow.SetDeviceParameters.DepthStencilFormat, Interface.MainWindow.SetDeviceParameters.MultiSampleCount, Interface.MainWindow.SetDeviceParameters.RenderTargetUsage);
                // The viewport is rebuilt together with the target so projections always use the
                // current size.
                miniViewport = new Viewport(0, 0, MiniViewWH, MiniViewWH);
            }
        }

        /// <summary>
        /// Runs once per frame before Draw. It clears previewObj and the draw flag first, so every
        /// early return leaves Draw disabled. It renders only in NORMAL draw passes, only with the
        /// pose tool active, and not while a selection box is being dragged.
        /// </summary>
        public static void MakeMiniViewTexture(XNAObject.MainGraphicDeviceDrawType drawType)
        {
            previewObj = null;
            DrawMiniViewFlg = false;
            if (EffectAdmin.Settings == null || Interface.MainWindow.DrawStopFlg) return;
            if (drawType != XNAObject.MainGraphicDeviceDrawType.NORMAL) return;
            if (PropertyWindowAdmin.SelectedToolType != TOOLTYPE.POSE) return;
            if (PropertyWindow_Pose.PoseToolActionMode == PropertyWindow_Pose.PoseToolActionType.SelectBox) return;

            // Switches the device to the mini target before the model search; the model found
            // below is drawn into it, and the back buffer is restored at the end.
            Interface.MainWindow.GraphicsDevice.SetRenderTarget(miniViewRenderTarget);
            // Cleared to fully transparent so the parts without model stay see-through when Draw
            // alpha-blends the texture.
            Interface.MainWindow.GraphicsDevice.Clear(new Color(0, 0, 0, 0));

            // The first selected MODEL node wins; any further selected models are ignored for the
            // mini view.
            foreach (UC_ObjectListNode ucoln in TCObject.ObjListPanel.Children)
            {
                if (ucoln.type != PropertyWindowType.MODEL) continue;
                if (!ucoln.IsSelected) continue;
                previewObj = ucoln;
                DrawMiniViewFlg = true;
                break;
            }
            if (!DrawMiniViewFlg) return;

            //射影調整
            if (PropertyWindow_Pose.PoseToolActionMode != PropertyWindow_Pose.PoseToolActionType.MiniViewMove)
            {
                // Only the rotation and scale of the model are wanted for a direction, so the
                // translation is dropped before transforming.
                Matrix rootMat = previewObj.worldMatrix;
                rootMat.Translation = Vector3.Zero;
                Vector3 vec1 = Vector3.Transform(Vector3.Right, rootMat);//ミニビューに写したいオブジェクトの横方向の単位ベクトル(Y除外)
                //ミニビューカメラのワールドに対して水平な視線ベクトル
                Vector3 vec2 = Camera.eye - Camera.cameraPos;//ミニビューカメラの視線方向の単位ベクトル(Y除外)
                // Both vectors are flattened onto the horizontal plane so the comparison only
                // concerns heading, not tilt.
                vec1.Y = 0; vec2.Y = 0;
                // A model whose right axis points straight up or down, or a camera looking
                // straight down, would leave a zero vector; fixed axes are used instead so
                // Normalize below gets a non-zero input.
                if (vec1 == Vector3.Zero) vec1 = Vector3.Right;
                if (vec2 == Vector3.Zero) vec2 = Vector3.Backward;
                //ミニビューに写したいオブジェクトの横方向のベクトル1が
                //ミニビューカメラの視線方向のベクトル2に平行か垂直かによって場合分け
                float sign = (float)Math.Sign(Vector3.Dot(Vector3.Normalize(vec1), Vector3.Normalize(vec2)));
                if (sign == 0) sign = 1;//ベクトル1がベクトル2と平行または垂直だったら補完
                float zEyeAngle;
                // The side view is placed 90 degrees from the main camera's horizontal angle, on
                // the side picked by sign. With angleW 30 and sign 1, Backward is rotated about Y
                // by 120 degrees to give the mini view direction.
                zEyeAngle = Camera.angleW + sign * 90;
                // Fills the mini view matrices and its eye and camera points for the model's
                // position; the returned len is not used here.
                ModelPosition.GetOrthographicProjection(out MiniView, out MiniProjection, out MiniViewEyePos, out MiniViewCameraPos, out float len, Vector3.Transform(Vector3.Backward, Matrix.CreateRotationY(MathHelper.ToRadians(zEyeAngle))), previewObj.modelPosition);

                //絵テクスチャを写す分の余白
                int offset = (int)(50.0f * (1 / Interface.ResolutionAdmin.MainCameraRange));
                float minX, minY, maxX, maxY;
                // Starting from the opposite extremes makes the first projected bone set all four
                // bounds.
                minX = float.MaxValue; minY = float.MaxValue; maxX = float.MinValue; maxY = float.MinValue;
                // Every bone translation is projected through the mini view with the model's world
                // matrix, which gives the model's bounding box in mini-texture pixels.
                foreach (QuatTransform transform in previewObj.AfterScaleOffsetReverseTransform)
                {
                    Screen2DMinMax(transform.Translation, previewObj.worldMatrix, ref minX, ref minY, ref maxX, ref maxY);
                }
                // With a source rectangle right edge of 1280, maxX 200 and offset 50, the
                // texture's left edge goes to 1030, so the rightmost bone lands 50 pixels inside
                // the edge.
                TextureRightOffset = Interface.ResolutionAdmin.MainCameraSourRect.Right - maxX - offset;
                TextureUnderOffset = Interface.ResolutionAdmin.MainCameraSourRect.Bottom - maxY - offset;
            }

            // The shared base, hand and foot models are switched to the "Mini" technique before
            // drawing; this method leaves that technique selected after it returns.
            Contents.baseModel.Meshes[0].Effects[0].CurrentTechnique = Contents.baseModel.Meshes[0].Effects[0].Techniques["Mini"];
            Contents.handModel.Meshes[0].Effects[0].CurrentTechnique = Contents.handModel.Meshes[0].Effects[0].Techniques["Mini"];
            Contents.footModel.Meshes[0].Effects[0].CurrentTechnique = Contents.footModel.Meshes[0].Effects[0].Techniques["Mini"];

            // Mini view matrices are handed to the effect parameters before MeshDraw, which reads
            // them for this pass.
            EffectParameterAdmin.SetMiniViewData(previewObj, MiniView, MiniProjection);
            EffectAdmin.MeshDraw(previewObj, drawType, false, true, false, false);
            // Restores the back buffer so later drawing in the frame does not go into the mini
            // texture.
            Interface.MainWindow.GraphicsDevice.SetRenderTarget(null);
        }

        /// <summary>
        /// Widens a running bounding box by one point. The point is projected through miniViewport
        /// with the mini matrices, so bounds are in mini-texture pixels with y growing downward.
        /// </summary>
        private static void Screen2DMinMax(Vector3 position, Matrix world, ref float minX, 
            ref float minY, ref float maxX, ref float maxY)
        {
            Vector3 outVec = miniViewport.Project(position, MiniProjection, MiniView, world);
            if (minX > outVec.X) minX = outVec.X;
            if (maxX < outVec.X) maxX = outVec.X;
            if (minY > outVec.Y) minY = outVec.Y;
            if (maxY < outVec.Y) maxY = outVec.Y;
        }

        /// <summary>
        /// Draws only when MakeMiniViewTexture rendered this frame. It blends the mini texture at
        /// its offsets, then a thin half-transparent black ground line, both using the
        /// MiniViewAlpha setting.
        /// </summary>
        public static void Draw()
        {
            if (DrawMiniViewFlg)
            {
                // Opens its own sprite batch; it is closed before the depth-stencil state is reset
                // below.
                XNAObject.MySpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default,
                XNAObject.RasterCullCounterClockwiseFaceMode);
                // Texture drawn unscaled at its offsets, tinted white with MiniViewAlpha as alpha.
                XNAObject.MySpriteBatch.Draw(miniViewRenderTarget,
                new Vector2(TextureRightOffset, TextureUnderOffset),
                null, new Color(1, 1, 1, Interface.Properties.Settings.Default.MiniViewAlpha));
                // A left bound still at float.MaxValue means no screen position was recorded this
                // frame, so the line starts at 0.
                if (ControlObject.TempMiniViewScreenPos_MostLeft == float.MaxValue)
                {
                    ControlObject.TempMiniViewScreenPos_MostLeft = 0;
                }
                // A right bound still at float.MinValue means the same, so the line runs to the
                // main view's right edge.
                if (ControlObject.TempMiniViewScreenPos_MostRight == float.MinValue)
                {
                    ControlObject.TempMiniViewScreenPos_MostRight = Interface.ResolutionAdmin.MainCameraSourRect.Right;
                }
                // Extra line length that scales with the main camera, e.g. 80 × 0.5 = 40 pixels.
                float bottomLineWidth = 80 * Interface.ResolutionAdmin.MainCameraRange;
                // Line width covers the recorded horizontal span plus the extra length.
                float w = ControlObject.TempMiniViewScreenPos_MostRight - ControlObject.TempMiniViewScreenPos_MostLeft + bottomLineWidth;
                // World origin projected into the mini view, shifted by TextureUnderOffset into
                // screen y, gives the height of the ground line.
                float h = miniViewport.Project(Vector3.Zero, MiniProjection, MiniView, Matrix.Identity).Y + TextureUnderOffset;
                // A 1×1 white texel stretched to w by 1 with origin (0.5, 0) is centred
                // horizontally. With left 100, right 300 and extra 40, w is 240, the centre is 200
                // and the line spans 80 to 320, so half the extra is added on each side.
                XNAObject.MySpriteBatch.Draw(Contents.white1x1,
                new Vector2(ControlObject.TempMiniViewScreenPos_MostLeft + w / 2 - bottomLineWidth / 2, h),
                null, new Color(0, 0, 0, Interface.Properties.Settings.Default.MiniViewAlpha * 0.5f),
                0, new Vector2(0.5f, 0.0f),
                new Vector2(w, 1), SpriteEffects.None, 0);
                // Bounds go back to their sentinels so the next frame's recorders start from
                // empty.
                ControlObject.TempMiniViewScreenPos_MostLeft = float.MaxValue;
                ControlObject.TempMiniViewScreenPos_MostRight = float.MinValue;
                XNAObject.MySpriteBatch.End();
                // SpriteBatch changes device state, so the default depth-stencil state is set
                // again for later 3D drawing.
                Interface.MainWindow.setDefaultDepthStencilState();
            }
        }

        /// <summary>
        /// Called on press before any drag. It builds the plane through the pressed control that
        /// faces the viewing camera and stores the point where the press ray meets it, using the
        /// main camera or, when MiniViewFlg is set, the orthographic mini view.
        /// </summary>
        public static void ScreenMoveClick(Vector3 controlPosition, bool MiniViewFlg = false)
        {
            if (!MiniViewFlg)
            {
                // The normal points from the look-at point toward the camera, so the plane faces
                // the viewer.
                Vector3 normal = Vector3.Normalize(Camera.cameraPos - Camera.eye);
                // Choosing d = -n·p puts controlPosition exactly on the plane.
                float d = -Vector3.Dot(normal, controlPosition);
                ClickPlane = new Plane(normal, d);

                Ray ray = MouseInfo.ScreenRay;
                float? intersection = ray.Intersects(ClickPlane);
                if (intersection.HasValue)
                {
                    // A ray parallel to the plane has no hit; in that case the control's own
                    // position stands in for the click point.
                    ClickPos = ray.Position + ray.Direction * intersection.Value;
                }
                else
                {
                    ClickPos = controlPosition;
                }
            }
            else
            {
                // Same plane construction as above, but facing the mini view camera.
                Vector3 normal = Vector3.Normalize(MiniViewCameraPos - MiniViewEyePos);
                float d = -Vector3.Dot(normal, controlPosition);
                ClickPlane = new Plane(normal, d);

                // The mini view is orthographic, so all picking rays share this one direction.
                Vector3 direction = Vector3.Normalize(MiniViewEyePos - MiniViewCameraPos);
                // Mouse pixels minus the texture offsets give mini-texture pixels; z = 1
                // unprojects onto the far plane.
                Vector3 screenPos = new Vector3(MouseInfo.BeforeState.X - TextureRightOffset, MouseInfo.BeforeState.Y - TextureUnderOffset, 1f);
                Vector3 worldPos = miniViewport.Unproject(screenPos, MiniProjection, MiniView, Matrix.Identity);
                // T is how far the far-plane point lies along the view direction from the mini
                // camera; subtracting it moves the ray start back to the camera's depth, so the
                // ray meets planes in front of the camera.
                float T = Vector3.Dot(direction, worldPos - MiniViewCameraPos);
                Vector3 world = worldPos - direction * T;
                Ray ray = new Ray(world, direction);
                float? intersection = ray.Intersects(ClickPlane);
                if (intersection.HasValue)
                {
                    ClickPos = ray.Position + ray.Direction * intersection.Value;
                }
                else
                {
                    ClickPos = controlPosition;
                }
            }
        }


        /// <summary>
        /// Each call applies the current mouse position to the pose, according to
        /// PoseToolActionMode. Selection boxes do nothing here, and FK mode is handed to
        /// FKManipulator.Drag. The other modes compute a world offset or angle, write it, run
        /// AutoFoot.Apply, and then re-fit linked joints when the mouse has moved since
        /// TempMousePos.
        /// </summary>
        public static void ActionDrag()
        {
            if (PropertyWindow_Pose.PoseToolActionMode == PropertyWindow_Pose.PoseToolActionType.SelectBox) return;

            if (PropertyWindow_Pose.PoseToolActionMode == PropertyWindow_Pose.PoseToolActionType.FKMnipulator)
            {
                FKManipulator.Drag();
                return;
            }

            //AngleIKが選択されているときの一時的な値の計算
            if (MouseInfo.BeforeState.X != PropertyWindow_Pose.TempMousePos.X || MouseInfo.BeforeState.Y != PropertyWindow_Pose.TempMousePos.Y)
            {
                // Before moving, each selected arm or leg IK control (indices 3 to 6) stores its
                // pre-IK state; AngleIKSupport later aims the bend from this snapshot. The
                // snapshot is skipped when any of controls 0 to 2 of the same pose is also
                // selected.
                if (PropertyWindow_Pose.PoseToolActionMode == PropertyWindow_Pose.PoseToolActionType.MiniViewMove ||
                    PropertyWindow_Pose.PoseToolActionMode == PropertyWindow_Pose.PoseToolActionType.ScreenMove)
                {
                    foreach (ControlListIndexPair iterator in PropertyWindow_Pose.TempSelectedList)
                    {
                        ReadOnlyCollection<ControlObject> cList = iterator.poseTagData.ControlList;
                        if (cList[0].IsSelected || cList[1].IsSelected || cList[2].IsSelected) continue;
                        switch (iterator.ControlIndex)
                        {
                            case 3: case 4: case 5: case 6:
                                ((AngleIKObject)cList[iterator.ControlIndex]).MakeTempBeforeIK();
                                break;
                        }
                    }
                }
            }

            // Stays zero in the rotation and sub-controller modes, so the shared translation step
            // below runs only for ScreenMove and MiniViewMove.
            Vector3 vec = Vector3.Zero;
            {
                float? intersection = null;
                switch (PropertyWindow_Pose.PoseToolActionMode)
                {
                    // Offset from ClickPos to the current ray's hit on ClickPlane. Since ClickPos
                    // is fixed at press, this is the total movement since press, not since the
                    // last call.
                    case PropertyWindow_Pose.PoseToolActionType.ScreenMove:
                        {
                            Ray ray = MouseInfo.ScreenRay;
                            intersection = ray.Intersects(ClickPlane);
                            if (intersection.HasValue)
                            {
                                vec = ray.Position + ray.Direction * intersection.Value - ClickPos;
                            }
                        }
                        break;
                    // Builds the same parallel mini-view picking ray as ScreenMoveClick, then
                    // measures the offset on ClickPlane in the same way.
                    case PropertyWindow_Pose.PoseToolActionType.MiniViewMove:
                        {
                            Vector3 direction = Vector3.Normalize(MiniViewEyePos - MiniViewCameraPos);
                            Vector3 screenPos = new Vector3(MouseInfo.BeforeState.X - TextureRightOffset, MouseInfo.BeforeState.Y - TextureUnderOffset, 1f);
                            Vector3 worldPos = miniViewport.Unproject(screenPos, MiniProjection, MiniView, Matrix.Identity);
                            float T = Vector3.Dot(direction, worldPos - MiniViewCameraPos);
                            Vector3 world = worldPos - direction * T;
                            Ray ray = new Ray(world, direction);
                            intersection = ray.Intersects(ClickPlane);
                            if (intersection.HasValue)
                            {
                                vec = ray.Position + ray.Direction * intersection.Value - ClickPos;
                            }
                        }
                        break;
                    // Only acts when the mouse moved. For every selected POSE tag on the hit
                    // object, the clicked body part chooses the helper: head, neck, shoulders,
                    // hands and feet rotate their FK control (indices 8 to 15); elbows and knees
                    // twist IK controls 3 to 6; the torso twists the spine; lower limbs roll;
                    // upper limbs swing.
                    case PropertyWindow_Pose.PoseToolActionType.Rotation:
                        if (MouseInfo.BeforeState.X != PropertyWindow_Pose.TempMousePos.X || MouseInfo.BeforeState.Y != PropertyWindow_Pose.TempMousePos.Y)
                        {
                            foreach (UC_Tag tag in Collision.HitObj.TagPanel.Children)
                            {
                                if (tag.type != PropertyWindowType.POSE) continue;
                                if (!tag.IsSelected) continue;
                                PoseTagData poseTagData = (PoseTagData)AllData.GetData(tag.DataKey);
                                switch (Collision.HitParts)
                                {
                                    case ModelParts.ClickParts.Face:
                                        RotHelper(poseTagData.ControlList[9] as FKObject, poseTagData);//头部
                                        break;
                                    case ModelParts.ClickParts.Neck:
                                        RotHelper(poseTagData.ControlList[8] as FKObject, poseTagData);//头部
                                        break;
                                    case ModelParts.ClickParts.L_Shoulder:
                                        RotHelper(poseTagData.ControlList[10] as FKObject, poseTagData);//左肩
                                        break;
                                    case ModelParts.ClickParts.R_Shoulder:
                                        RotHelper(poseTagData.ControlList[11] as FKObject, poseTagData);//右肩
                                        break;
                                    case ModelParts.ClickParts.L_Hand:
                                        RotHelper(poseTagData.ControlList[12] as FKObject, poseTagData);//左手
                                        break;
                                    case ModelParts.ClickParts.R_Hand:
                                        RotHelper(poseTagData.ControlList[13] as FKObject, poseTagData);//右手
                                        break;
                                    case ModelParts.ClickParts.L_Foot:
                                        RotHelper(poseTagData.ControlList[14] as FKObject, poseTagData);//左足
                                        break;
                                    case ModelParts.ClickParts.R_Foot:
                                        RotHelper(poseTagData.ControlList[15] as FKObject, poseTagData);//右足
                                        break;
                                    case ModelParts.ClickParts.L_Elbow:
                                        AngleIKTwistHelper(Collision.HitObj, poseTagData, poseTagData.ControlList[3] as AngleIKObject);
                                        break;
                                    case ModelParts.ClickParts.R_Elbow:
                                        AngleIKTwistHelper(Collision.HitObj, poseTagData, poseTagData.ControlList[4] as AngleIKObject);
                                        break;
                                    case ModelParts.ClickParts.L_Knee:
                                        AngleIKTwistHelper(Collision.HitObj, poseTagData, poseTagData.ControlList[5] as AngleIKObject);
                                        break;
                                    case ModelParts.ClickParts.R_Knee:
                                        AngleIKTwistHelper(Collision.HitObj, poseTagData, poseTagData.ControlList[6] as AngleIKObject);
                                        break;
                                    // Chest and stomach twist only the spine, so only the arm IK
                                    // controls 3 and 4 are re-aimed afterwards.
                                    case ModelParts.ClickParts.Chest:
                                    case ModelParts.ClickParts.Top_Stomach:
                                    case ModelParts.ClickParts.Under_Stomach:
                                        SpineTwistHelper(Collision.HitObj, poseTagData, false);
                                        SpineTwistLinkAction(Collision.HitObj, poseTagData);//腰の回転が胸の一部になってるので連動
                                        AngleIKSupport(Collision.HitObj, poseTagData, (AngleIKObject)poseTagData.ControlList[3], null);
                                        AngleIKSupport(Collision.HitObj, poseTagData, (AngleIKObject)poseTagData.ControlList[4], null);
                                        break;
                                    // A waist drag also turns the root bone, which carries the
                                    // legs, so all four limb IK controls are re-aimed.
                                    case ModelParts.ClickParts.Waist:
                                        SpineTwistHelper(Collision.HitObj, poseTagData, true);
                                        SpineTwistLinkAction(Collision.HitObj, poseTagData);
                                        AngleIKSupport(Collision.HitObj, poseTagData, (AngleIKObject)poseTagData.ControlList[3], null);
                                        AngleIKSupport(Collision.HitObj, poseTagData, (AngleIKObject)poseTagData.ControlList[4], null);
                                        AngleIKSupport(Collision.HitObj, poseTagData, (AngleIKObject)poseTagData.ControlList[5], null);
                                        AngleIKSupport(Collision.HitObj, poseTagData, (AngleIKObject)poseTagData.ControlList[6], null);
                                        break;
                                    case ModelParts.ClickParts.L_LowerArm:
                                        // The last argument is the roll limit in radians: 1.5 for
                                        // forearms, 0.5 for shins.
                                        LowerTwistRot(poseTagData, (AngleIKObject)poseTagData.ControlList[3], 1.5f);
                                        break;
                                    case ModelParts.ClickParts.R_LowerArm:
                                        LowerTwistRot(poseTagData, (AngleIKObject)poseTagData.ControlList[4], 1.5f);
                                        break;
                                    case ModelParts.ClickParts.L_LowerLeg:
                                        LowerTwistRot(poseTagData, (AngleIKObject)poseTagData.ControlList[5], 0.5f);
                                        break;
                                    case ModelParts.ClickParts.R_LowerLeg:
                                        LowerTwistRot(poseTagData, (AngleIKObject)poseTagData.ControlList[6], 0.5f);
                                        break;
                                    case ModelParts.ClickParts.L_UpperArm:
                                        UpperRotHelper(Collision.HitObj, poseTagData, (AngleIKObject)poseTagData.ControlList[3]);
                                        break;
                                    case ModelParts.ClickParts.R_UpperArm:
                                        UpperRotHelper(Collision.HitObj, poseTagData, (AngleIKObject)poseTagData.ControlList[4]);
                                        break;
                                    case ModelParts.ClickParts.L_UpperLeg:
                                        UpperRotHelper(Collision.HitObj, poseTagData, (AngleIKObject)poseTagData.ControlList[5]);
                                        break;
                                    case ModelParts.ClickParts.R_UpperLeg:
                                        UpperRotHelper(Collision.HitObj, poseTagData, (AngleIKObject)poseTagData.ControlList[6]);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        break;
                    // Sub-controller modes read mouse deltas in screen space and never set vec.
                    case PropertyWindow_Pose.PoseToolActionType.SubController_AngleIK:
                        SubController_AngleIKTwistHelper();
                        break;
                    case PropertyWindow_Pose.PoseToolActionType.SubController_SpineBend:
                        SubController_SpineBendHelper();
                        break;
                    case PropertyWindow_Pose.PoseToolActionType.SubController_Bow:
                        SubController_BowHelper();
                        break;
                }

                if (vec != Vector3.Zero)
                {
                    if (PropertyWindow_Pose.TempSelectedList.Count > 0)
                    {
                        // ToolActionFlg is raised only when there is a selection to move.
                        MouseInfo.ToolActionFlg = true;
                        foreach (ControlListIndexPair iterator in PropertyWindow_Pose.TempSelectedList)
                        {
                            // Each selected control receives the same world offset, converted into
                            // its own object's space.
                            ControlObject controler = iterator.poseTagData.ControlList[iterator.ControlIndex];

                            //ワールドベクトルをオブジェクトのローカルベクトルに変換
                            Matrix invMat = iterator.ObjectNode.InvertWorldMatrix;
                            // Removing the translation turns the inverse world matrix into a pure
                            // direction transform, so the offset is not shifted by the object's
                            // position.
                            invMat.Translation = Vector3.Zero;
                            Vector3 localVec = Vector3.Transform(vec, invMat);//単位行列に対して回転をかけるだけ

                            //追加した場合その地点が変になっていたらもとに戻す
                            Vector3 setVec = MoveVecHelper(iterator, controler.TempOldPos + localVec);
                            if (!float.IsNaN(setVec.X)) //NaNならばセットしない=フィックした状態を維持
                            {
                                AllData.SetData(controler, "position", setVec, iterator.poseTagData._protect);
                            }
                        }
                    }
                }

                // Runs after the controls are moved and before the link actions, so those see the
                // foot adjustments.
                AutoFoot.Apply();

                if (MouseInfo.BeforeState.X != PropertyWindow_Pose.TempMousePos.X || MouseInfo.BeforeState.Y != PropertyWindow_Pose.TempMousePos.Y)
                {
                    if (PropertyWindow_Pose.PoseToolActionMode == PropertyWindow_Pose.PoseToolActionType.MiniViewMove ||
                        PropertyWindow_Pose.PoseToolActionMode == PropertyWindow_Pose.PoseToolActionType.ScreenMove)
                    {
                        foreach (ControlListIndexPair iterator in PropertyWindow_Pose.TempSelectedList)
                        {
                            ReadOnlyCollection<ControlObject> cList = iterator.poseTagData.ControlList;
                            switch (iterator.ControlIndex)
                            {
                                // Left arm: the shoulder follows when the hand turns past the
                                // threshold, then the arm bend is re-aimed unless a body control
                                // is selected. The extra twist correction runs only when
                                // ShoulderLinkAction reported the downward case.
                                case 3:
                                    bool actFlg0 = ShoulderLinkAction(iterator, Vector3.Right, Vector3.Up);
                                    if (!cList[0].IsSelected && !cList[1].IsSelected && !cList[2].IsSelected)
                                    {
                                        AngleIKSupport(iterator.ObjectNode, iterator.poseTagData, (AngleIKObject)cList[3], null);
                                    }
                                    if (actFlg0)
                                    {
                                        ShoulderLinkActionEx(iterator, (AngleIKObject)cList[3]);
                                    }
                                    break;
                                // Right arm: same as the left, with the mirrored up vector and
                                // shoulder axis.
                                case 4:
                                    bool actFlg = ShoulderLinkAction(iterator, Vector3.Left, Vector3.Down);
                                    if (!cList[0].IsSelected && !cList[1].IsSelected && !cList[2].IsSelected)
                                    {
                                        AngleIKSupport(iterator.ObjectNode, iterator.poseTagData, (AngleIKObject)cList[4], null);
                                    }
                                    if (actFlg)
                                    {
                                        ShoulderLinkActionEx(iterator, (AngleIKObject)cList[4]);
                                    }
                                    break;
                                // Legs have no shoulder link; only their bend is re-aimed, again
                                // only when no body control is selected.
                                case 5:
                                    if (!cList[0].IsSelected && !cList[1].IsSelected && !cList[2].IsSelected)
                                    {
                                        AngleIKSupport(iterator.ObjectNode, iterator.poseTagData, (AngleIKObject)cList[5], null);
                                    }
                                    break;
                                case 6:
                                    if (!cList[0].IsSelected && !cList[1].IsSelected && !cList[2].IsSelected)
                                    {
                                        AngleIKSupport(iterator.ObjectNode, iterator.poseTagData, (AngleIKObject)cList[6], null);
                                    }
                                    break;
                                // Moving control 0 turns the root toward control 2, re-aligns the
                                // spine twist, and re-aims every limb that is not itself being
                                // dragged.
                                case 0:
                                    RootLinkAction(iterator.ObjectNode, iterator.poseTagData);
                                    SpineTwistLinkAction(iterator.ObjectNode, iterator.poseTagData);
                                    if (!cList[3].IsSelected)
                                    {
                                        AngleIKSupport(iterator.ObjectNode, iterator.poseTagData, (AngleIKObject)cList[3], null);
                                    }
                                    if (!cList[4].IsSelected)
                                    {
                                        AngleIKSupport(iterator.ObjectNode, iterator.poseTagData, (AngleIKObject)cList[4], null);
                                    }
                                    if (!cList[5].IsSelected)
                                    {
                                        AngleIKSupport(iterator.ObjectNode, iterator.poseTagData, (AngleIKObject)cList[5], null);
                                    }
                                    if (!cList[6].IsSelected)
                                    {
                                        AngleIKSupport(iterator.ObjectNode, iterator.poseTagData, (AngleIKObject)cList[6], null);
                                    }
                                    break;
                                // Control 1 changes the spine but does not turn the root, so only
                                // the spine alignment and limb re-aim run.
                                case 1:
                                    SpineTwistLinkAction(iterator.ObjectNode, iterator.poseTagData);
                                    if (!cList[3].IsSelected)
                                    {
                                        AngleIKSupport(iterator.ObjectNode, iterator.poseTagData, (AngleIKObject)cList[3], null);
                                    }
                                    if (!cList[4].IsSelected)
                                    {
                                        AngleIKSupport(iterator.ObjectNode, iterator.poseTagData, (AngleIKObject)cList[4], null);
                                    }
                                    if (!cList[5].IsSelected)
                                    {
                                        AngleIKSupport(iterator.ObjectNode, iterator.poseTagData, (AngleIKObject)cList[5], null);
                                    }
                                    if (!cList[6].IsSelected)
                                    {
                                        AngleIKSupport(iterator.ObjectNode, iterator.poseTagData, (AngleIKObject)cList[6], null);
                                    }
                                    break;
                                case 2:
                                    RootLinkAction(iterator.ObjectNode, iterator.poseTagData);
                                    SpineTwistLinkAction(iterator.ObjectNode, iterator.poseTagData);
                                    if (!cList[3].IsSelected)
                                    {
                                        AngleIKSupport(iterator.ObjectNode, iterator.poseTagData, (AngleIKObject)cList[3], null);
                                    }
                                    if (!cList[4].IsSelected)
                                    {
                                        AngleIKSupport(iterator.ObjectNode, iterator.poseTagData, (AngleIKObject)cList[4], null);
                                    }
                                    if (!cList[5].IsSelected)
                                    {
                                        AngleIKSupport(iterator.ObjectNode, iterator.poseTagData, (AngleIKObject)cList[5], null);
                                    }
                                    if (!cList[6].IsSelected)
                                    {
                                        AngleIKSupport(iterator.ObjectNode, iterator.poseTagData, (AngleIKObject)cList[6], null);
                                    }
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // A bow moves the body controls while leaving the legs, so both leg bends
                        // are re-aimed.
                        if (PropertyWindow_Pose.PoseToolActionMode == PropertyWindow_Pose.PoseToolActionType.SubController_Bow)
                        {
                            PoseTagData poseTagData = PropertyWindow_Pose.SubControllerHitTarget.poseTagData;
                            AngleIKSupport(PropertyWindow_Pose.SubControllerHitTarget.ObjectNode, poseTagData, (AngleIKObject)poseTagData.ControlList[5], null);
                            AngleIKSupport(PropertyWindow_Pose.SubControllerHitTarget.ObjectNode, poseTagData, (AngleIKObject)poseTagData.ControlList[6], null);
                        }
                        else if (PropertyWindow_Pose.PoseToolActionMode == PropertyWindow_Pose.PoseToolActionType.SubController_SpineBend)
                        {
                            // RootLinkAction turns the root by at most a fifth of the remaining
                            // angle per call, and it refreshes reverseTransform each time, so four
                            // calls close more of the gap before the spine and limbs are
                            // re-fitted.
                            PoseTagData poseTagData = PropertyWindow_Pose.SubControllerHitTarget.poseTagData;
                            RootLinkAction(PropertyWindow_Pose.SubControllerHitTarget.ObjectNode, poseTagData);
                            RootLinkAction(PropertyWindow_Pose.SubControllerHitTarget.ObjectNode, poseTagData);
                            RootLinkAction(PropertyWindow_Pose.SubControllerHitTarget.ObjectNode, poseTagData);
                            RootLinkAction(PropertyWindow_Pose.SubControllerHitTarget.ObjectNode, poseTagData);
                            SpineTwistLinkAction(PropertyWindow_Pose.SubControllerHitTarget.ObjectNode, poseTagData);
                            AngleIKSupport(PropertyWindow_Pose.SubControllerHitTarget.ObjectNode, poseTagData, (AngleIKObject)poseTagData.ControlList[3], null);
                            AngleIKSupport(PropertyWindow_Pose.SubControllerHitTarget.ObjectNode, poseTagData, (AngleIKObject)poseTagData.ControlList[4], null);
                            AngleIKSupport(PropertyWindow_Pose.SubControllerHitTarget.ObjectNode, poseTagData, (AngleIKObject)poseTagData.ControlList[5], null);
                            AngleIKSupport(PropertyWindow_Pose.SubControllerHitTarget.ObjectNode, poseTagData, (AngleIKObject)poseTagData.ControlList[6], null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clamps a proposed local position for one control and returns it. IK controls are held
        /// within reach of their limb, and spine controls 0 and 1 are held at least MinSpineLen
        /// apart. It may return NaN components, which the caller treats as "do not write".
        /// </summary>
        static Vector3 MoveVecHelper(ControlListIndexPair item, Vector3 setVec)
        {
            ControlObject controler = item.poseTagData.ControlList[item.ControlIndex];

            //AngleIKが選択されているとき、PrevLocalPositionから制限オーバー動かした時の補正
            if (controler.controlType == ControlObject.ControlType.ANGLE_IK)
            {
                // Only a single selected IK control is clamped to its reach.
                if (PropertyWindow_Pose.TempSelectedList.Count == 1)
                {
                    AngleIKObject ao = (AngleIKObject)controler;
                    Vector3 tempToSetVec = ao.tempRootBonePos - setVec;
                    // If the target is farther from the root bone than the two bones together, it
                    // is pulled back along the same direction to 0.01 short of full reach. With
                    // bones 10 and 8 and a target 25 away, it lands 17.99 away.
                    if (tempToSetVec.Length() - ao.tempFirstBoneLength - ao.tempSecondBoneLength > 0)
                    {
                        setVec = ao.tempRootBonePos + Vector3.Normalize(setVec - ao.tempRootBonePos) * (ao.tempFirstBoneLength + ao.tempSecondBoneLength - 0.01f);
                    }
                }
            }

            //背骨の長さの添え木
            if (item.ControlIndex == 0 || item.ControlIndex == 1)
            {
                // World position of the other spine control, taken from the drag-start snapshot.
                Vector3 opponentVec;
                if (item.ControlIndex == 0)
                {
                    opponentVec = item.poseTagData.ControlList[1].TempWorldPosition;
                }
                else
                {
                    opponentVec = item.poseTagData.ControlList[0].TempWorldPosition;
                }
                Vector3 tempTargetVec = Vector3.Transform(setVec, item.ObjectNode.worldMatrix);
                // Too close: the target is rebuilt on the sphere of radius MinSpineLen around the
                // other control.
                if ((opponentVec - tempTargetVec).Length() < item.ObjectNode.MinSpineLen)
                {
                    Vector3 cameraDirection = MouseInfo.ScreenRay.Direction;
                    if (PropertyWindow_Pose.PoseToolActionMode == PropertyWindow_Pose.PoseToolActionType.MiniViewMove)
                    {
                        cameraDirection = Vector3.Normalize(Manipulator.MiniViewEyePos - Manipulator.MiniViewCameraPos);
                    }
                    // kyorihenitiku is the part of the gap along the view direction. It is smaller
                    // than the gap, which is smaller than MinSpineLen, so the ratio passed to Asin
                    // stays within −1 to 1.
                    float kyorihenitiku = Vector3.Dot(opponentVec - tempTargetVec, cameraDirection);
                    float o1 = (float)Math.Asin(kyorihenitiku / item.ObjectNode.MinSpineLen);
                    Vector3 axis2 = -cameraDirection;
                    // If the gap lies along the view direction the cross product is zero and
                    // Normalize yields NaN, which then reaches the caller's NaN check.
                    Vector3 axis1 = Vector3.Normalize(Vector3.Cross(axis2, opponentVec - tempTargetVec));
                    Vector3 axis3 = Vector3.Normalize(Vector3.Cross(axis2, axis1));
                    // axis3 lies in the screen plane at right angles to axis1; rotating it about
                    // axis1 by o1 tilts it out of that plane. The result lies exactly MinSpineLen
                    // from the other control, in the plane spanned by axis3 and the view
                    // direction.
                    setVec = opponentVec + Vector3.Transform(axis3 * item.ObjectNode.MinSpineLen, Quaternion.CreateFromAxisAngle(axis1, o1));
                    // The rebuilt point is in world space, so the full inverse world matrix,
                    // translation included, brings it back to local space.
                    setVec = Vector3.Transform(setVec, item.ObjectNode.InvertWorldMatrix);
                }
            }

            return setVec;
        }

        /// <summary>
        /// Twists an elbow or knee around its limb by dragging on it. The drag-start hit and the
        /// current hit are projected onto the twist plane through the root bone, and the signed
        /// angle between them is added to the twist angle held at drag start.
        /// </summary>
        static void AngleIKTwistHelper(UC_ObjectListNode ObjectNode, PoseTagData poseTagData, AngleIKObject ao)
        {
            if (ao == null) return;
            // The camera is moved into the hit object's local space so it can be compared with the
            // IK temp points.
            Vector3 localCameraPos = Vector3.Transform(Camera.cameraPos, Collision.HitObj.InvertWorldMatrix);

            //カメラとオブジェクトの位置認識頑健性向上
            bool far = (ao.tempTwistCenter - localCameraPos).Length() - (ao.tempTarget1 - localCameraPos).Length() > -0.5f;
            Collision.MoveHitPlane(far);

            Ray ray = MouseInfo.ScreenRay;
            float? intersection = ray.Intersects(Collision.HitPlane);
            // No hit on the plane means no twist this call.
            if (!intersection.HasValue) return;

            Vector3 vec1 = ray.Position + ray.Direction * intersection.Value;
            // The original hit stays fixed during the drag, so the angle is measured from the drag
            // start.
            Vector3 vec2 = Vector3.Transform(Collision.HitPosition, Collision.HitObj.InvertWorldMatrix);
            Vector3 rVec1 = Vector3.Transform(vec1, Collision.HitObj.InvertWorldMatrix);

            // Both points lose their component along TwistPlaneNormal relative to the root bone,
            // which puts them in the plane the twist turns in.
            vec2 += ao.TwistPlaneNormal * Vector3.Dot(ao.TwistPlaneNormal, ao.tempRootBonePos - vec2);
            rVec1 += ao.TwistPlaneNormal * Vector3.Dot(ao.TwistPlaneNormal, ao.tempRootBonePos - rVec1);

            vec2 = Vector3.Normalize(vec2 - ao.tempRootBonePos);
            rVec1 = Vector3.Normalize(rVec1 - ao.tempRootBonePos);

            // Acos gives only an unsigned angle; the cross product's side of TwistPlaneNormal
            // supplies the sign. Changes under 0.0005 rad are ignored as jitter.
            float ausReturnAngle = -(float)Math.Acos(Vector3.Dot(vec2, rVec1));
            if (Math.Abs(ausReturnAngle) > 0.0005f)
            {
                if (Vector3.Dot(ao.TwistPlaneNormal, Vector3.Cross(vec2, rVec1)) > 0)
                {
                    ausReturnAngle = -ausReturnAngle;
                }
                float angle = ao.tempOldTwistAxisAngle + ausReturnAngle;
                if (!float.IsNaN(angle)) //捻りのNaN発生条件 MaxAngleが0で高速マウス移動
                {
                    MouseInfo.ToolActionFlg = true;
                    AllData.SetData(ao, "TwistAxisAngle", angle, poseTagData._protect);
                    // Update refreshes the IK object's derived values so later helpers in this
                    // call see the new twist.
                    ao.Update(ObjectNode, poseTagData);
                }
            }
        }

        /// <summary>
        /// Sets the twist of an arm or leg so its bend points toward targetVec, or, when null,
        /// toward a target built from the pre-IK snapshot. The result is written as a wrapped 0 to
        /// 360 degree value, stored in radians.
        /// </summary>
        static void AngleIKSupport(UC_ObjectListNode ObjectNode, PoseTagData poseTagData, AngleIKObject ao, Vector3? targetVec)
        {
            Vector3 vec;
            if (!targetVec.HasValue)
            {
                // The default target starts at the snapshot root bone and extends 100 units toward
                // where the first target was, relative to the current end position.
                float alfa = 100;
                vec = ao.TempBeforeIK_RootBonePos + Vector3.Normalize(ao.TempBeforeIK_Target1 - ao.position) * alfa;
                float maxBoneLength = ao.tempFirstBoneLength + ao.tempSecondBoneLength;
                // When the limb is within a twentieth of full reach, e.g. farther than 17.1 for
                // bones of 10 and 8, its bend direction is unstable, so the target is pushed along
                // the snapshot's rotation-axis × twist-normal direction.
                if (maxBoneLength - (ao.TempBeforeIK_RootBonePos - ao.position).Length() < maxBoneLength / 20)
                {
                    vec += Vector3.Cross(ao.TempBeforeIK_RotationAxis, ao.TempBeforeIK_TwistPlaneNormal) * alfa;
                }
            }
            else
            {
                vec = targetVec.Value;
            }

            // Update first so tempTwistCenter, tempRotationAxis and TwistPlaneNormal match the
            // control's current position.
            ao.Update(ObjectNode, poseTagData);

            float ausReturnAngle = 0.0f;
            // The target is projected onto the twist plane through the twist centre.
            vec += ao.TwistPlaneNormal * Vector3.Dot(ao.TwistPlaneNormal, ao.tempTwistCenter - vec);
            // Reference direction in the twist plane; the angle from it to the target is the
            // correction.
            Vector3 axis = Vector3.Normalize(Vector3.Cross(ao.tempRotationAxis, ao.TwistPlaneNormal));
            Vector3 vec2 = Vector3.Normalize(vec - ao.tempTwistCenter);
            ausReturnAngle = -(float)Math.Acos(Vector3.Dot(axis, vec2));
            if (Vector3.Dot(ao.TwistPlaneNormal, Vector3.Cross(axis, vec2)) < 0)
            {
                ausReturnAngle = -ausReturnAngle;
            }

            if (!float.IsNaN(ausReturnAngle))
            {
                MouseInfo.ToolActionFlg = true;

                //角度を整理(0~360)してセットする
                float angle = MathHelper.ToDegrees(ao.TwistAxisAngle - ausReturnAngle);
                if (angle < 0) angle += 360;
                angle %= 360;

                AllData.SetData(ao, "TwistAxisAngle", MathHelper.ToRadians(angle), poseTagData._protect);
                ao.Update(ObjectNode, poseTagData);
            }
        }

        /// <summary>
        /// Rolls a forearm or shin around the line from its first to its second target by dragging
        /// on it. The angle comes from the drag-start and current hits, projected across that line,
        /// and is added to the held start value. It is written only while its magnitude stays under
        /// max radians.
        /// </summary>
        static void LowerTwistRot(PoseTagData poseTagData, AngleIKObject ao, float max)
        {
            if (ao == null) return;
            // The hit plane is moved with far set to true before intersecting.
            Collision.MoveHitPlane(true);


            Ray ray = MouseInfo.ScreenRay;
            float? intersection = ray.Intersects(Collision.HitPlane);

            if (intersection.HasValue)
            {
                Vector3 vec1 = ray.Position + ray.Direction * intersection.Value;
                Vector3 vec2 = Vector3.Transform(Collision.HitPosition, Collision.HitObj.InvertWorldMatrix);
                Vector3 rVec1 = Vector3.Transform(vec1, Collision.HitObj.InvertWorldMatrix);

                // The lower segment's axis; both hits lose their component along it relative to
                // the first target.
                Vector3 axis = Vector3.Normalize(ao.tempTarget2 - ao.tempTarget1);
                vec2 += axis * Vector3.Dot(axis, ao.tempTarget1 - vec2);
                rVec1 += axis * Vector3.Dot(axis, ao.tempTarget1 - rVec1);

                vec2 = Vector3.Normalize(vec2 - ao.tempTarget1);
                rVec1 = Vector3.Normalize(rVec1 - ao.tempTarget1);
                // Unlike the other twist helpers the unsigned angle starts positive here and is
                // negated when the cross product points along the axis.
                float ausReturnAngle = (float)Math.Acos(Vector3.Dot(vec2, rVec1));

                if (Math.Abs(ausReturnAngle) > 0.0005f)
                {
                    if (Vector3.Dot(axis, Vector3.Cross(vec2, rVec1)) > 0)
                    {
                        ausReturnAngle = -ausReturnAngle;
                    }
                    float angle = ao.tempOldTwistSecondJointAngle + ausReturnAngle;
                    // Past the limit the write is skipped, so the last accepted roll stays.
                    if (!float.IsNaN(angle) && Math.Abs(angle) < max)
                    {
                        MouseInfo.ToolActionFlg = true;
                        AllData.SetData(ao, "TwistSecondJointAngle", angle, poseTagData._protect);
                    }
                }
            }
        }

        /// <summary>
        /// Swings an upper arm or leg around the root bone about the local view direction, like
        /// turning it in the screen plane. The end control and the held bend target are rotated by
        /// the same quaternion, so the bend follows the swing.
        /// </summary>
        static void UpperRotHelper(UC_ObjectListNode ObjectNode, PoseTagData poseTagData, AngleIKObject ao)
        {
            if (ao == null) return;

            Ray ray = MouseInfo.ScreenRay;
            float? intersection = ray.Intersects(Collision.HitPlane);
            if (!intersection.HasValue) return;

            Vector3 vec1 = ray.Position + ray.Direction * intersection.Value;
            // The view direction in object space serves as the rotation axis; both hits lose their
            // component along it relative to the root bone.
            Vector3 ndir = MouseInfo.GetLocalScreenRay(Collision.HitObj.InvertWorldMatrix).Direction;
            Vector3 vec2 = Vector3.Transform(Collision.HitPosition, Collision.HitObj.InvertWorldMatrix);
            Vector3 rVec1 = Vector3.Transform(vec1, Collision.HitObj.InvertWorldMatrix);
            vec2 += ndir * Vector3.Dot(ndir, ao.tempRootBonePos - vec2);
            rVec1 += ndir * Vector3.Dot(ndir, ao.tempRootBonePos - rVec1);
            vec2 = Vector3.Normalize(vec2 - ao.tempRootBonePos);
            rVec1 = Vector3.Normalize(rVec1 - ao.tempRootBonePos);

            float ausReturnAngle = -(float)Math.Acos(Vector3.Dot(vec2, rVec1));
            if (Math.Abs(ausReturnAngle) > 0.0005f)
            {
                if (Vector3.Dot(ndir, Vector3.Cross(vec2, rVec1)) > 0)
                {
                    ausReturnAngle = -ausReturnAngle;
                }
                if (!float.IsNaN(ausReturnAngle))
                {
                    MouseInfo.ToolActionFlg = true;
                    Quaternion quat1 = Quaternion.CreateFromAxisAngle(ndir, ausReturnAngle);
                    // Rotates the drag-start end position about the root bone, so the result is
                    // absolute relative to the drag start.
                    Vector3 setVec = Vector3.Transform(ao.TempOldPos - ao.tempRootBonePos, quat1) + ao.tempRootBonePos;
                    AllData.SetData(ao, "position", setVec, poseTagData._protect);
                    // The bend target is rotated the same way and passed to AngleIKSupport, which
                    // re-aims the twist toward it.
                    AngleIKSupport(ObjectNode, poseTagData, ao, Vector3.Transform(ao.TempClickAngleTarget - ao.tempRootBonePos, quat1) + ao.tempRootBonePos);
                }
            }
        }

        /// <summary>
        /// Twists an IK limb from a screen-space sub-controller. The delta comes from the settings'
        /// SliderMouseMoveAxis: Spin uses the turn of the mouse around the control's screen
        /// position, and X, Y and XY use pixel movement from TempMousePos, halved, as degrees.
        /// </summary>
        static void SubController_AngleIKTwistHelper()
        {
            if (PropertyWindow_Pose.SubControllerHitTarget == null) return;
            if (PropertyWindow_Pose.SubControllerHitTarget.poseTagData == null) return;
            PoseTagData poseTagData = PropertyWindow_Pose.SubControllerHitTarget.poseTagData;
            AngleIKObject ao = PropertyWindow_Pose.SubControllerHitTarget.poseTagData.ControlList[
                PropertyWindow_Pose.SubControllerHitTarget.ControlIndex] as AngleIKObject;
            if (ao == null) return;
            Vector2 mouseBeforeVec = new Vector2(MouseInfo.BeforeState.X, MouseInfo.BeforeState.Y);
            Vector2 setVec = ao.TempScreenPos;
            Vector2 tempSubControllerVec = PropertyWindow_Pose.TempSubControllerVec;
            Vector2 newVec = Vector2.Normalize(mouseBeforeVec - setVec);
            // Within 10 pixels of the control the direction is unreliable, so only the stored
            // direction is updated and nothing is rotated.
            if ((mouseBeforeVec - setVec).Length() < 10)
            {
                PropertyWindow_Pose.TempSubControllerVec = newVec;
                return;
            }

            float ausReturnAngle = 0;
            switch ((AngleIKObject.AngleIKMouseMoveAxisType)Interface.Properties.Settings.Default.SliderMouseMoveAxis)
            {
                case AngleIKObject.AngleIKMouseMoveAxisType.Spin:
                    // Signed angle from the previous to the new direction via atan2(cross, dot),
                    // in degrees, scaled by 0.42. From (1,0) to (0,1) that is 90 degrees, giving
                    // 37.8.
                    ausReturnAngle = MathHelper.ToDegrees((float)Math.Atan2(tempSubControllerVec.X * newVec.Y - tempSubControllerVec.Y * newVec.X, Vector2.Dot(tempSubControllerVec, newVec)));
                    ausReturnAngle *= 0.42f;
                    Vector3 targetRootBonePos = Vector3.Transform(ao.tempRootBonePos, PropertyWindow_Pose.SubControllerHitTarget.ObjectNode.worldMatrix);
                    // When the control points away from the main camera relative to its root bone,
                    // the screen turn appears reversed, so the sign is flipped.
                    if (Vector3.Dot(Vector3.Normalize(ao.TempWorldPosition - targetRootBonePos), Vector3.Normalize(Camera.eye - Camera.cameraPos)) < 0)
                    {
                        ausReturnAngle *= -1;
                    }
                    break;
                case AngleIKObject.AngleIKMouseMoveAxisType.X:
                    ausReturnAngle = -(mouseBeforeVec.Y - PropertyWindow_Pose.TempMousePos.Y) / 2;
                    break;
                case AngleIKObject.AngleIKMouseMoveAxisType.Y:
                    ausReturnAngle = (mouseBeforeVec.X - PropertyWindow_Pose.TempMousePos.X) / 2;
                    break;
                case AngleIKObject.AngleIKMouseMoveAxisType.XY:
                    // XY mixes both axes; moving 20 right and 10 up gives (20 − (−10)) / 2 = 15
                    // degrees.
                    ausReturnAngle = ((mouseBeforeVec.X - PropertyWindow_Pose.TempMousePos.X) - (mouseBeforeVec.Y - PropertyWindow_Pose.TempMousePos.Y)) / 2;
                    break;
            }

            if (!float.IsNaN(ausReturnAngle) && ausReturnAngle != 0)
            {
                MouseInfo.ToolActionFlg = true;
                float angle = 0;
                // Setting 0 adds to the current twist, which suits a delta taken from the previous
                // direction. Other settings add to the drag-start twist, which suits deltas
                // measured from TempMousePos.
                if (Interface.Properties.Settings.Default.SliderMouseMoveAxis == 0)
                {
                    angle = MathHelper.ToDegrees(ao.TwistAxisAngle) + ausReturnAngle;
                }
                else
                {
                    angle = MathHelper.ToDegrees(ao.tempOldTwistAxisAngle) + ausReturnAngle;
                }
                if (angle < 0) angle += 360;
                angle %= 360;
                AllData.SetData(ao, "TwistAxisAngle", MathHelper.ToRadians(angle), poseTagData._protect);
                ao.Update(PropertyWindow_Pose.SubControllerHitTarget.ObjectNode, poseTagData);
                // The stored direction is updated only after a rotation, so the next Spin delta
                // starts from here.
                PropertyWindow_Pose.TempSubControllerVec = newVec;
            }
        }

        /// <summary>
        /// Bends the spine from a sub-controller by blending controls 1 and 2 from their drag-start
        /// positions toward target poses, with t = min(1, |delta| / 150). A delta of −75 gives t =
        /// 0.5. Negative deltas curl forward; positive deltas straighten and lengthen.
        /// </summary>
        static void SubController_SpineBendHelper()
        {
            if (PropertyWindow_Pose.SubControllerHitTarget == null) return;
            if (PropertyWindow_Pose.SubControllerHitTarget.poseTagData == null) return;
            PoseTagData poseTagData = PropertyWindow_Pose.SubControllerHitTarget.poseTagData;
            Vector2 mouseBeforeVec = new Vector2(MouseInfo.BeforeState.X, MouseInfo.BeforeState.Y);

            float ausReturnAngle = 0;
            switch ((AngleIKObject.AngleIKMouseMoveAxisType)Interface.Properties.Settings.Default.SliderMouseMoveAxis)
            {
                case AngleIKObject.AngleIKMouseMoveAxisType.Spin:
                case AngleIKObject.AngleIKMouseMoveAxisType.X:
                    ausReturnAngle = -(mouseBeforeVec.Y - PropertyWindow_Pose.TempMousePos.Y) / 2;
                    break;
                case AngleIKObject.AngleIKMouseMoveAxisType.Y:
                    ausReturnAngle = (mouseBeforeVec.X - PropertyWindow_Pose.TempMousePos.X) / 2;
                    break;
                case AngleIKObject.AngleIKMouseMoveAxisType.XY:
                    ausReturnAngle = ((mouseBeforeVec.X - PropertyWindow_Pose.TempMousePos.X) - (mouseBeforeVec.Y - PropertyWindow_Pose.TempMousePos.Y)) / 2;
                    break;
            }

            if (ausReturnAngle != 0)
            {
                MouseInfo.ToolActionFlg = true;
                float t = MathHelper.Lerp(0, 1, Math.Min(1, (Math.Abs(ausReturnAngle) / 150)));
                Vector3 axisSpineDirection = Vector3.Normalize(poseTagData.ControlList[1].TempOldPos - poseTagData.ControlList[0].TempOldPos);
                // Bend axis: the root bone's right direction.
                Vector3 axis = Vector3.Transform(Vector3.Right, poseTagData.reverseTransform[1].Rotation);
                Vector3 backQuat;
                Vector3 handQuat;
                if (ausReturnAngle < 0)
                {
                    // For a curl, control 1 aims 55 degrees one way and control 2 28 degrees the
                    // other way from the held spine direction, both MinSpineLen from control 0.
                    backQuat = Vector3.Transform(axisSpineDirection, Quaternion.CreateFromAxisAngle(axis, MathHelper.ToRadians(-55)));
                    handQuat = Vector3.Transform(axisSpineDirection, Quaternion.CreateFromAxisAngle(axis, MathHelper.ToRadians(28)));
                    backQuat = poseTagData.ControlList[0].TempOldPos + backQuat * PropertyWindow_Pose.SubControllerHitTarget.ObjectNode.MinSpineLen;
                    handQuat = poseTagData.ControlList[0].TempOldPos + handQuat * PropertyWindow_Pose.SubControllerHitTarget.ObjectNode.MinSpineLen;
                }
                else
                {
                    // For a stretch neither is rotated; control 1 goes to 1.4 times MinSpineLen
                    // along the spine and control 2 to MinSpineLen.
                    backQuat = Vector3.Transform(axisSpineDirection, Quaternion.CreateFromAxisAngle(axis, MathHelper.ToRadians(0)));
                    handQuat = Vector3.Transform(axisSpineDirection, Quaternion.CreateFromAxisAngle(axis, MathHelper.ToRadians(0)));
                    backQuat = poseTagData.ControlList[0].TempOldPos + backQuat * PropertyWindow_Pose.SubControllerHitTarget.ObjectNode.MinSpineLen * 1.4f;
                    handQuat = poseTagData.ControlList[0].TempOldPos + handQuat * PropertyWindow_Pose.SubControllerHitTarget.ObjectNode.MinSpineLen;
                }
                // Linear blend from the drag-start positions, so the result depends only on the
                // current delta.
                Vector3 setVec0 = poseTagData.ControlList[1].TempOldPos + (backQuat - poseTagData.ControlList[1].TempOldPos) * t;
                Vector3 setVec1 = poseTagData.ControlList[2].TempOldPos + (handQuat - poseTagData.ControlList[2].TempOldPos) * t;

                // 脊柱の長さが短くならないようにする
                if ((setVec0 - poseTagData.ControlList[0].TempOldPos).Length() < PropertyWindow_Pose.SubControllerHitTarget.ObjectNode.MinSpineLen)
                {
                    Vector3 intToExt = Vector3.Normalize(setVec0 - poseTagData.ControlList[0].TempOldPos);
                    setVec0 = poseTagData.ControlList[0].TempOldPos + intToExt * PropertyWindow_Pose.SubControllerHitTarget.ObjectNode.MinSpineLen;
                }
                if ((setVec1 - poseTagData.ControlList[0].TempOldPos).Length() < PropertyWindow_Pose.SubControllerHitTarget.ObjectNode.MinSpineLen)
                {
                    Vector3 intToExt = Vector3.Normalize(setVec1 - poseTagData.ControlList[0].TempOldPos);
                    setVec1 = poseTagData.ControlList[0].TempOldPos + intToExt * PropertyWindow_Pose.SubControllerHitTarget.ObjectNode.MinSpineLen;
                }
                AllData.SetData(poseTagData.ControlList[1], "position", setVec0, poseTagData._protect);
                AllData.SetData(poseTagData.ControlList[2], "position", setVec1, poseTagData._protect);
                // The spine twist fades toward zero as the bend grows: old × (1 − t), e.g. half
                // the twist at t = 0.5.
                AllData.SetData(poseTagData, "SpineTwistAngle", (poseTagData.tempOldSpineTwistAngle - poseTagData.tempOldSpineTwistAngle * t), poseTagData._protect);

                //ヒップが背骨に近づいたら、背骨をヒップの回転に合わせて起動する
                if (ausReturnAngle < 0)
                {
                    // Uses the positions just written, so the check sees the new spine direction.
                    Vector3 tempSpineDirection = Vector3.Normalize(poseTagData.ControlList[1].position - poseTagData.ControlList[0].position);
                    float theta = Vector3.Dot(tempSpineDirection, Vector3.Transform(Vector3.Forward, poseTagData.reverseTransform[1].Rotation));
                    float p = MathHelper.ToDegrees((float)Math.Acos(theta));
                    int standard = 90;
                    // If the spine leans less than 90 degrees from the root's forward axis, the
                    // root turns about Right by the missing part scaled by t; e.g. 60 degrees at t
                    // = 0.5 turns it 15 degrees. This rotation multiplies onto the current root,
                    // not the drag-start one.
                    if (p < standard)
                    {
                        p = (standard - p) * t;
                        Quaternion q = poseTagData.userTransform[1].Rotation * Quaternion.CreateFromAxisAngle(Vector3.Right, MathHelper.ToRadians(p));
                        PropertyWindow_Pose.SetUserTransformRot(poseTagData, 1, q);
                        PropertyWindow_Pose.RecalculationReverse(PropertyWindow_Pose.SubControllerHitTarget.ObjectNode, poseTagData);
                    }
                }

            }
        }

        /// <summary>
        /// Bows the whole upper body from a sub-controller. The root is rotated about its own right
        /// axis by the mouse delta in degrees, and controls 0 to 4 are swung about control 0 by the
        /// same angle. For example, moving up 20 pixels in X mode gives 10 degrees.
        /// </summary>
        static void SubController_BowHelper()
        {
            if (PropertyWindow_Pose.SubControllerHitTarget == null) return;
            if (PropertyWindow_Pose.SubControllerHitTarget.poseTagData == null) return;
            PoseTagData poseTagData = PropertyWindow_Pose.SubControllerHitTarget.poseTagData;
            Vector2 mouseBeforeVec = new Vector2(MouseInfo.BeforeState.X, MouseInfo.BeforeState.Y);

            float ausReturnAngle = 0;
            switch ((AngleIKObject.AngleIKMouseMoveAxisType)Interface.Properties.Settings.Default.SliderMouseMoveAxis)
            {
                case AngleIKObject.AngleIKMouseMoveAxisType.Spin:
                case AngleIKObject.AngleIKMouseMoveAxisType.X:
                    ausReturnAngle = -(mouseBeforeVec.Y - PropertyWindow_Pose.TempMousePos.Y) / 2;
                    break;
                case AngleIKObject.AngleIKMouseMoveAxisType.Y:
                    ausReturnAngle = (mouseBeforeVec.X - PropertyWindow_Pose.TempMousePos.X) / 2;
                    break;
                case AngleIKObject.AngleIKMouseMoveAxisType.XY:
                    ausReturnAngle = ((mouseBeforeVec.X - PropertyWindow_Pose.TempMousePos.X) - (mouseBeforeVec.Y - PropertyWindow_Pose.TempMousePos.Y)) / 2;
                    break;
            }

            float angle = MathHelper.ToRadians(ausReturnAngle);
            if (angle != 0)
            {
                MouseInfo.ToolActionFlg = true;
                // Right axis of the root as held at drag start; the result is the drag-start
                // rotation turned about it, so repeated calls do not accumulate.
                Vector3 axis = Vector3.Transform(Vector3.Right, poseTagData.tempOldRootRotation);
                Quaternion q = Quaternion.CreateFromAxisAngle(axis, angle) * poseTagData.tempOldRootRotation;
                PropertyWindow_Pose.SetUserTransformRot(poseTagData, 1, q);
                PropertyWindow_Pose.RecalculationReverse(PropertyWindow_Pose.SubControllerHitTarget.ObjectNode, poseTagData);
                // Built after RecalculationReverse, so the axis reflects the new root orientation.
                Quaternion q2 = Quaternion.CreateFromAxisAngle(Vector3.Transform(Vector3.Right, poseTagData.reverseTransform[1].Rotation), angle);
                // Pivot is control 0's current position; each control's drag-start offset from it
                // is rotated. Legs 5 and 6 are not moved here and are re-aimed by ActionDrag
                // afterwards.
                Vector3 rp = poseTagData.ControlList[0].position;
                AllData.SetData(poseTagData.ControlList[0], "position", Vector3.Transform(poseTagData.ControlList[0].TempOldPos - rp, q2) + rp, poseTagData._protect);
                AllData.SetData(poseTagData.ControlList[1], "position", Vector3.Transform(poseTagData.ControlList[1].TempOldPos - rp, q2) + rp, poseTagData._protect);
                AllData.SetData(poseTagData.ControlList[2], "position", Vector3.Transform(poseTagData.ControlList[2].TempOldPos - rp, q2) + rp, poseTagData._protect);
                AllData.SetData(poseTagData.ControlList[3], "position", Vector3.Transform(poseTagData.ControlList[3].TempOldPos - rp, q2) + rp, poseTagData._protect);
                AllData.SetData(poseTagData.ControlList[4], "position", Vector3.Transform(poseTagData.ControlList[4].TempOldPos - rp, q2) + rp, poseTagData._protect);
            }
        }

        /// <summary>
        /// Rotates one FK bone by dragging. The angle between the pivot-to-previous-hit and
        /// pivot-to-current-hit directions is halved to damp it, and is applied about their cross
        /// product in the bone's frame. Because HitPosition is then moved to the current hit, each
        /// call adds only the movement since the last one.
        /// </summary>
        static void RotHelper(FKObject fo, PoseTagData tagData)
        {
            if (fo == null) return;
            int bone = fo.RootBone;
            Ray ray = MouseInfo.ScreenRay;
            float? intersection = ray.Intersects(Collision.HitPlane);
            if (intersection.HasValue)
            {
                // Bone pivot in world space, from the hit object's bone transform.
                Vector3 vec2 = Vector3.Transform(Collision.HitObj.AfterScaleOffsetReverseTransform[bone].Translation,
                    Collision.HitObj.worldMatrix);
                Vector3 vec3 = ray.Position + ray.Direction * intersection.Value;
                Vector3 axis = Vector3.Normalize(Collision.HitPosition - vec2);
                Vector3 axis1 = Vector3.Normalize(vec3 - vec2);
                // Halving damps the rotation; an on-screen turn of 20 degrees rotates the bone 10.
                float theta = (float)Math.Acos(Vector3.Dot(axis, axis1)) * 0.5f;
                if (Math.Abs(theta) > 0.0005f)
                {
                    Vector3 axis2 = Vector3.Normalize(Vector3.Cross(axis, axis1));
                    // Parallel directions give a zero cross product and a NaN axis; such calls are
                    // skipped.
                    if (!float.IsNaN(axis2.X))
                    {
                        MouseInfo.ToolActionFlg = true;
                        Quaternion rotParent = Collision.HitObj.AfterScaleOffsetReverseTransform[bone].Rotation;
                        Matrix invMat = Collision.HitObj.InvertWorldMatrix;
                        // Translation removed so the axis is converted as a direction from world
                        // to object space.
                        invMat.Translation = Vector3.Zero;
                        Vector3 worldVec = Vector3.Transform(axis2, invMat);
                        // Converted again into the bone's own frame so it can be post-multiplied
                        // onto the bone's user rotation.
                        Vector3 localVec = Vector3.Normalize(Vector3.Transform(worldVec, Quaternion.Inverse(rotParent)));
                        Quaternion quat = Quaternion.CreateFromAxisAngle(localVec, theta);
                        // Normalized each time so repeated small rotations do not drift from unit
                        // length.
                        Quaternion quat2 = Quaternion.Normalize(tagData.userTransform[bone].Rotation * quat);
                        PropertyWindow_Pose.SetUserTransformRot(tagData, bone, quat2);
                        Collision.HitPosition = vec3;
                        RotLinlkAction(tagData, bone, quat, quat2);
                    }
                }
            }
        }
        /// <summary>
        /// Passes parts of an FK rotation to neighbouring joints. For bone 7 the roll about
        /// Backward is copied to bone 6. For leg bones 21 and 25 the turn about Y is added to the
        /// lower-leg twist. For arm bones 12 and 17, with hand link checked, the arm's lower twist
        /// is eased toward the hand's total roll.
        /// </summary>
        public static void RotLinlkAction(PoseTagData poseTagData, int bone, Quaternion addQua, Quaternion setQua)
        {
            if (bone == 7)//手から先にねじりを追加した時の補正
            {
                // Right rotated by the added rotation and flattened onto XY shows its roll: a pure
                // 0.2 rad turn about Backward gives (cos 0.2, sin 0.2, 0), so returnTheta is 0.2
                // and bone 6 rolls 0.2 as well.
                Vector3 upVec = Vector3.Transform(Vector3.Right, addQua);
                upVec.Z = 0;
                if (upVec != Vector3.Zero)
                {
                    float upDown = (float)Math.Sign(upVec.Y);
                    if (upDown == 0) upDown = 1;
                    float returnTheta;
                    returnTheta = (float)Math.Acos(Vector3.Dot(Vector3.Right, Vector3.Normalize(upVec))) * upDown;
                    if (!float.IsNaN(returnTheta) && Math.Abs(returnTheta) > 0.0005f)
                    {
                        PropertyWindow_Pose.SetUserTransformRot(poseTagData, 6, poseTagData.userTransform[6].Rotation * Quaternion.CreateFromAxisAngle(Vector3.Backward, returnTheta));
                    }
                }
            }

            //隣のボーンとねじりを連動させる
            AngleIKObject ao = null;
            // Bone to IK control: 12 → 3, 17 → 4, 21 → 5, 25 → 6; any other bone leaves ao null
            // and skips the linking.
            switch (bone)
            {
                case 12:
                    ao = poseTagData.ControlList[3] as AngleIKObject;
                    break;
                case 17:
                    ao = poseTagData.ControlList[4] as AngleIKObject;
                    break;
                case 21:
                    ao = poseTagData.ControlList[5] as AngleIKObject;
                    break;
                case 25:
                    ao = poseTagData.ControlList[6] as AngleIKObject;
                    break;
            }

            if (ao != null)
            {
                if (bone == 21 || bone == 25)
                {
                    //Upper
                    Vector3 upVec;
                    // Backward rotated and flattened onto XZ measures the turn about Y, signed by
                    // X; it is added to the lower-leg twist only while the sum stays under 0.5
                    // rad.
                    upVec = Vector3.Transform(Vector3.Backward, addQua);
                    upVec.Y = 0;
                    if (upVec != Vector3.Zero)
                    {
                        float upDown = (float)Math.Sign(upVec.X);
                        if (upDown == 0) upDown = 1;
                        float returnTheta;
                        returnTheta = (float)Math.Acos(Vector3.Dot(Vector3.Backward, Vector3.Normalize(upVec))) * upDown;
                        if (!float.IsNaN(returnTheta) && Math.Abs(returnTheta) > 0.0005f)
                        {
                            float angle = ao.TwistSecondJointAngle + returnTheta;
                            if (Math.Abs(angle) < 0.5f)
                            {
                                AllData.SetData(ao, "TwistSecondJointAngle", angle, poseTagData._protect);
                            }
                        }
                    }
                }

                if (bone == 12 || bone == 17)
                {
                    if (Interface.MainWindow.window.CheckBox_HandLink.IsChecked)
                    {
                        Vector3 upVec;
                        // Uses setQua, the bone's whole user rotation, so the roll measured here
                        // is absolute rather than this call's increment.
                        upVec = Vector3.Transform(Vector3.Right, setQua);
                        upVec.Z = 0;
                        if (upVec != Vector3.Zero)
                        {
                            float upDown = (float)Math.Sign(upVec.Y);
                            if (upDown == 0) upDown = 1;
                            float returnTheta;
                            returnTheta = (float)Math.Acos(Vector3.Dot(Vector3.Right, Vector3.Normalize(upVec))) * upDown;
                            if (!float.IsNaN(returnTheta) && Math.Abs(returnTheta) > 0.0005f)
                            {
                                float p = 0;
                                // Positive rolls pass a quarter and negative rolls double, e.g.
                                // −0.5 gives p = −1.0.
                                if (returnTheta > 0)
                                {
                                    p = returnTheta * 0.25f;
                                }
                                else
                                {
                                    p = returnTheta * 2;
                                }
                                // Moves the twist 10 percent of the way toward p per call; from 0
                                // toward −1.0 it becomes −0.1, then −0.19, and so on. Nothing
                                // changes once |p| reaches 1.5.
                                float angle = (p - ao.TwistSecondJointAngle) * 0.1f;
                                if (Math.Abs(p) < 1.5f)
                                {
                                    AllData.SetData(ao, "TwistSecondJointAngle", ao.TwistSecondJointAngle + angle, poseTagData._protect);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Twists the spine about the line from bone 0 toward bone 4 by dragging on the torso,
        /// measuring from the drag-start hit and the held twist and clamping to ±80 degrees. For
        /// chest and stomach the angle is added. For the waist it is subtracted, and the root is
        /// turned 1.5 times the drag angle about Backward.
        /// </summary>
        static void SpineTwistHelper(UC_ObjectListNode ObjectNode, PoseTagData poseTagData, bool spineFlg)
        {
            float maxSpinAngle = MathHelper.ToRadians(80);

            Ray ray = MouseInfo.ScreenRay;
            float? intersection = ray.Intersects(Collision.HitPlane);
            if (intersection.HasValue)
            {
                Vector3 vec1 = ray.Position + ray.Direction * intersection.Value;
                Vector3 vec2 = Vector3.Transform(Collision.HitPosition, Collision.HitObj.InvertWorldMatrix);
                Vector3 rVec1 = Vector3.Transform(vec1, Collision.HitObj.InvertWorldMatrix);

                Vector3 point1 = Collision.HitObj.AfterScaleOffsetReverseTransform[0].Translation;//骨盤の位置
                Vector3 axis = Vector3.Normalize(Collision.HitObj.AfterScaleOffsetReverseTransform[4].Translation - point1);//脊柱の向き
                // Both hits lose their component along the spine relative to the pelvis, so only
                // rotation about the spine is measured.
                vec2 += axis * Vector3.Dot(axis, point1 - vec2);
                rVec1 += axis * Vector3.Dot(axis, point1 - rVec1);
                vec2 = Vector3.Normalize(vec2 - point1);
                rVec1 = Vector3.Normalize(rVec1 - point1);

                float ausReturnAngle = (float)Math.Acos(Vector3.Dot(vec2, rVec1));
                if (Vector3.Dot(axis, Vector3.Cross(vec2, rVec1)) > 0)
                {
                    ausReturnAngle = -ausReturnAngle;
                }

                if (Math.Abs(ausReturnAngle) > 0.0005f)
                {
                    float angle = poseTagData.tempOldSpineTwistAngle;

                    if (!spineFlg)
                    {
                        angle += ausReturnAngle;
                        float sign = (float)Math.Sign(angle);
                        if (sign == 0) sign = 1;
                        // Magnitude is clamped to 80 degrees with the sign kept; a zero angle is
                        // treated as positive.
                        angle = Math.Min(Math.Abs(angle), maxSpinAngle) * sign;
                        if (!float.IsNaN(angle)) //捻りのNaN発生条件 MaxAngleが0で高速マウス移動
                        {
                            MouseInfo.ToolActionFlg = true;
                            AllData.SetData(poseTagData, "SpineTwistAngle", angle, poseTagData._protect);
                        }
                    }
                    else
                    {
                        angle -= ausReturnAngle;
                        float sign = (float)Math.Sign(angle);
                        if (sign == 0) sign = 1;
                        angle = Math.Min(Math.Abs(angle), maxSpinAngle) * sign;
                        // The strict comparison means a clamped value of exactly 80 degrees is not
                        // written, so dragging past the limit keeps the last value.
                        if (!float.IsNaN(angle) && Math.Abs(angle) < maxSpinAngle) //捻りのNaN発生条件 MaxAngleが0で高速マウス移動
                        {
                            MouseInfo.ToolActionFlg = true;
                            AllData.SetData(poseTagData, "SpineTwistAngle", angle, poseTagData._protect);
                            // A 10 degree drag turns the root 15 degrees from its drag-start
                            // rotation; RecalculationReverse then updates the derived transforms.
                            float returnAngle = ausReturnAngle * 1.5f;
                            Quaternion q = poseTagData.tempOldRootRotation *
                                Quaternion.CreateFromAxisAngle(Vector3.Backward, returnAngle);
                            if (!float.IsNaN(q.X))
                            {
                                PropertyWindow_Pose.SetUserTransformRot(poseTagData, 1, q);
                                PropertyWindow_Pose.RecalculationReverse(ObjectNode, poseTagData);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Turns the root bone a fraction of the way toward control 2: a fifth of the angle between
        /// the root's forward axis and the direction to control 2, further scaled by a dot product.
        /// With 30 degrees and a factor of 0.5 that is 3 degrees. RecalculationReverse runs after
        /// each turn, so repeated calls build on the result.
        /// </summary>
        public static void RootLinkAction(UC_ObjectListNode ObjectNode, PoseTagData poseTagData)
        {
            Vector3 axisPoint = poseTagData.reverseTransform[1].Translation;
            Vector3 axisDir = Vector3.Normalize(Vector3.Transform(Vector3.Forward, poseTagData.reverseTransform[1].Rotation));
            Vector3 targetDir = Vector3.Normalize(poseTagData.ControlList[2].position - axisPoint);
            float theta = (float)Math.Acos(Vector3.Dot(axisDir, targetDir)) * 0.2f;//世界移動の影響をうけにくくする
            // The rotation axis is built in the common space and moved into the root's frame so it
            // can be post-multiplied onto its user rotation.
            Vector3 axis = Vector3.Normalize(Vector3.Cross(axisDir, targetDir));
            axis = Vector3.Transform(axis, Quaternion.Inverse(poseTagData.reverseTransform[1].Rotation));
            // Parallel directions give a NaN axis and tiny angles are ignored; either case leaves
            // the root unchanged.
            if (!float.IsNaN(theta) && !float.IsNaN(axis.X) && Math.Abs(theta) > 0.0005f)
            {
                // The factor is how well the direction to control 2 lines up with the bone 2 to
                // bone 5 direction. When that is not positive, the root's forward alignment with
                // the same direction is used instead.
                float coefficient = Vector3.Dot(targetDir, Vector3.Normalize(poseTagData.reverseTransform[5].Translation - poseTagData.reverseTransform[2].Translation));
                if (coefficient > 0)
                {
                    theta *= coefficient;
                }
                else
                {
                    theta *= Vector3.Dot(axisDir, Vector3.Normalize(poseTagData.reverseTransform[5].Translation - poseTagData.reverseTransform[2].Translation));
                }
                Quaternion q = poseTagData.userTransform[1].Rotation * Quaternion.CreateFromAxisAngle(axis, theta);
                if (!float.IsNaN(q.X))
                {
                    MouseInfo.ToolActionFlg = true;
                    PropertyWindow_Pose.SetUserTransformRot(poseTagData, 1, q);
                    PropertyWindow_Pose.RecalculationReverse(ObjectNode, poseTagData);
                }
            }
        }

        public static void SpineTwistLinkAction(UC_ObjectListNode ObjectNode, PoseTagData poseTagData)
        {
            //3D空間上に、腰から胸まで通る一つの平面を求める
            Vector3 point = poseTagData.reverseTransform[1].Translation;
            // Cross product of the directions from bone 5 to bones 23 and 19 gives the normal.
            Vector3 normal = Vector3.Cross(poseTagData.reverseTransform[23].Translation - poseTagData.reverseTransform[5].Translation,
                    poseTagData.reverseTransform[19].Translation - poseTagData.reverseTransform[5].Translation);//太もも
            // Despite its name, normal becomes a point 1000 units from the root along that normal,
            // which each spine bone below is turned to face.
            normal = point + normal * 1000;
            // Share of SpineTwistAngle applied per bone: 0.1 for bone 2, 0.5 for bone 3 and 0.9
            // for bone 4, rising by 0.4 each step.
            float s = 0.1f;

            for (int i = 2; i < 5; i++)//背骨の数はいつか増やしたいのでForで書く
            {
                //凡向ベクトルをポイントに射影して凡向ベクトルを導出
                Vector3 axis = Vector3.Normalize(Vector3.Transform(Vector3.Forward, poseTagData.reverseTransform[i].Rotation));
                // tempOrigin lies at the bone's own level along the axis, so the direction toward
                // it is perpendicular to the axis.
                Vector3 tempOrigin = normal + axis * Vector3.Dot(axis, poseTagData.reverseTransform[i].Translation - normal);

                Vector3 targetDir = Vector3.Normalize(tempOrigin - poseTagData.reverseTransform[i].Translation);
                Vector3 baseDir = Vector3.Normalize(Vector3.Transform(Vector3.Down, poseTagData.reverseTransform[i].Rotation *
                    Quaternion.CreateFromAxisAngle(Vector3.Forward, poseTagData.SpineTwistAngle * s)));//ひねりの軸の上下で補正を0にしたい

                //回転量
                s += 0.4f;
                float k = Vector3.Dot(targetDir, baseDir);
                // Only a fifth of the misalignment is corrected per call, and the sign comes from
                // which side of the axis the cross product falls.
                float theta = -(float)Math.Acos(k) * 0.2f;// 世界移動の影響をうけにくくする
                if (Vector3.Dot(Vector3.Cross(targetDir, baseDir), axis) > 0)
                {
                    theta = -theta;
                }

                if (!float.IsNaN(theta) && Math.Abs(theta) > 0.0005f)
                {
                    Quaternion q = poseTagData.userTransform[i].Rotation * Quaternion.CreateFromAxisAngle(Vector3.Backward, theta);
                    if (!float.IsNaN(q.X))
                    {
                        MouseInfo.ToolActionFlg = true;
                        // Each bone is recalculated before the next one, so later bones measure
                        // against the updated chain.
                        PropertyWindow_Pose.SetUserTransformRot(poseTagData, i, q);
                        PropertyWindow_Pose.RecalculationReverse(ObjectNode, poseTagData);
                    }
                }
            }
        }

        //肩の連動
        public static bool ShoulderLinkAction(ControlListIndexPair item, Vector3 UpVector, Vector3 localAxis)
        {
            // Returns false unless the control is an IK object and shoulder link is checked.
            // Otherwise it turns the parent of the limb's root bone, taken from the skeleton
            // hierarchy, depending on how the root bone's user rotation faces UpVector. It returns
            // true only in the case below −5.
            AngleIKObject ao = item.poseTagData.ControlList[item.ControlIndex] as AngleIKObject;
            if (ao == null) return false;

            float upDownAngle = 0;

            if (!Interface.MainWindow.window.CheckBox_ShoulderLink.IsChecked) return false;

            int Bone = Contents.baseBoneData.SkeletonHierarchy[ao.RootBone];
            // yubiVec is Backward rotated by the root bone's user rotation.
            Vector3 yubiVec = Vector3.Transform(Vector3.Backward, item.poseTagData.userTransform[ao.RootBone].Rotation);


            float upDown = Vector3.Dot(UpVector, yubiVec);

            float sign = (float)Math.Sign(upDown);
            if (sign == 0) sign = 1;

            // The cosine from −1 to 1 is passed through ToDegrees, giving −57.3 to 57.3, so the ±5
            // thresholds equal a dot of about ±0.087.
            upDownAngle = MathHelper.ToDegrees(upDown);
            // A dot of −0.5 gives −28.6 and a level of 0.318; the level is never above about 0.64.
            float upDownLevel = Math.Abs(upDownAngle / 90);

            //指が上に向いている
            if (upDownAngle < -5)
            {
                SetShoulderLinkRot(item.ObjectNode, item.poseTagData, Bone, sign, localAxis, upDownLevel);
            }
            else if (upDownAngle > 5)
            {
                // Above +5 the parent bone's own direction is checked instead.
                Vector3 yubiVec2 = Vector3.Transform(Vector3.Backward, item.poseTagData.userTransform[Bone].Rotation);

                float upDown2 = Vector3.Dot(UpVector, yubiVec2);

                float sign2 = (float)Math.Sign(upDown2);
                if (sign2 == 0) sign2 = 1;

                float theta2;
                // Acos is never negative, so theta2 is below −0.0005 only when the parent's dot is
                // negative; only then is it turned back, using the positive sign.
                theta2 = (float)Math.Acos(upDown2) * sign2;

                if (theta2 < -0.0005f)
                {
                    SetShoulderLinkRot(item.ObjectNode, item.poseTagData, Bone, sign, localAxis, upDownLevel);
                }
            }
            return upDownAngle < -5;
        }
        /// <summary>
        /// Post-multiplies a rotation of 0.07 rad × sign × range about the given local axis onto
        /// the bone's user rotation, then rebuilds the derived transforms. With sign −1 and range
        /// 0.318 that is −0.0223 rad.
        /// </summary>
        static void SetShoulderLinkRot(UC_ObjectListNode o, PoseTagData poseTagData, int Bone, float UpDownSign, Vector3 axis, float range)
        {
            float returnAngle = 0.07f * UpDownSign * range;
            Quaternion q = poseTagData.userTransform[Bone].Rotation * Quaternion.CreateFromAxisAngle(axis, returnAngle);
            PropertyWindow_Pose.SetUserTransformRot(poseTagData, Bone, q);
            PropertyWindow_Pose.RecalculationReverse(o, poseTagData);
        }
        public static void ShoulderLinkActionEx(ControlListIndexPair item, AngleIKObject ao)
        {
            // Cosine between the two bone directions from the root bone; it nears 1 as the limb
            // straightens.
            float dot = Vector3.Dot(Vector3.Normalize(ao.tempTarget1 - ao.tempRootBonePos),
                                          Vector3.Normalize(ao.tempTarget2 - ao.tempRootBonePos));
            // Only cosines above 0.8 act; the excess is scaled to a nudge of 0 to 2 degrees, e.g.
            // 0.9 gives 1 degree.
            dot = 10 * Math.Max(0, dot - 0.8f);
            if (!float.IsNaN(dot) && dot != 0)
            {
                float angle = MathHelper.ToDegrees(ao.TwistAxisAngle);
                if (angle < 0) angle += 360;
                angle %= 360;
                // Left arm, index 3: angles between 140 and 270 are nudged down, and those between
                // 0 and 40 or above 270 are nudged up; && binds before ||, and other angles are
                // left alone.
                if (item.ControlIndex == 3)
                {
                    //特異点を受ける範囲であれば補正
                    if (angle > 140 && angle < 270)
                    {
                        angle -= dot;
                    }
                    else if (angle > 0 && angle < 40 || angle > 270)
                    {
                        angle += dot;
                    }
                }
                else if (item.ControlIndex == 4)
                {
                    // Right arm, index 4, uses mirrored ranges: 90 to 220 is nudged up, and 0 to
                    // 90 or above 320 is nudged down.
                    if (angle > 90 && angle < 220)
                    {
                        angle += dot;
                    }
                    else if (angle > 0 && angle < 90 || angle > 320)
                    {
                        angle -= dot;
                    }
                }
                AllData.SetData(ao, "TwistAxisAngle", MathHelper.ToRadians(angle), item.poseTagData._protect);
                // Update refreshes the IK object's derived values after the new twist is stored.
                ao.Update(item.ObjectNode, item.poseTagData);
            }
        }
    }
}
