/*
 * Corrects the legs of selected poses while the user drags. It lifts a leg IK target so the foot
 * stays above a stored height. It rotates each foot bone so the toe and the sole meet the ground
 * plane Y = 0, nudges the knee twist of the leg IK and adjusts toe bend values. Apply is the entry
 * point: it filters by tool mode, then makes three passes over every selected pose tag, left leg
 * before right. readyHelper fills the shared static fields (bone index, world-space ankle, sole,
 * toe and side points, finger joints), and FitHeight, FitGroundAngle and setFingerHelper then read
 * them, so it must run before each of them for the same leg. getAngle supplies the geometry that
 * every correction uses: the two points where a circle around an axis crosses Y = 0.
 */
using System;
using System.Windows.Controls;
using DesignDoll;
using PipelineLibrary;
using Microsoft.Xna.Framework;

namespace DesignDoll
{
    class AutoFoot
    {
        /// <summary>
        /// Foot offsets in bone-local units, multiplied by the bone's scale in readyHelper.
        /// FOOT_OFFSET_Y drops from the ankle to the sole, TOE_OFFSET_Z moves forward to the toe,
        /// and TOE_OFFSET_Y (negated there) raises the toe point 3.2 above the sole.
        /// </summary>
        private static float FOOT_OFFSET_Y = 5.5f;
        private static float TOE_OFFSET_Z  = 7.0f;
        private static float TOE_OFFSET_Y = -3.2f;

        /// <summary>
        /// World-space points written by readyHelper for the leg it last prepared: the ankle, the
        /// sole point below it, the toe point, and a point 10 units to the foot's right. The
        /// direction from footPos to crossPos is the toe-lift axis.
        /// </summary>
        private static Vector3 footRootPos;
        private static Vector3 footPos;
        private static Vector3 toePos;
        private static Vector3 crossPos;

        /// <summary>
        /// The leg FK and angle-IK controls and the foot bone index from the last readyHelper call.
        /// targetBone stays -1 until the first successful call; 21 and 25 select the left or right
        /// data used elsewhere.
        /// </summary>
        private static FKObject fo;
        private static AngleIKObject ao;
        private static int targetBone = -1;

        /// <summary>
        /// The inverses of the foot bone's pose rotation and of the object's world rotation.
        /// Applied world first, then pose, they carry a world-space axis into the foot bone's own
        /// frame.
        /// </summary>
        private static Quaternion poseClearQua;
        private static Quaternion worldClearQua;

        /// <summary>
        /// World-space tip and root positions and neutral bend axes for each toe, taken from the
        /// foot skinning data. They are refreshed only when targetBone is 21 or 25; otherwise they
        /// keep their earlier values.
        /// </summary>
        private static Vector3 fingerPos1, fingerPos2, fingerPos3, fingerPos4, fingerPos5;
        private static Vector3 fingerRootPos1, fingerRootPos2, fingerRootPos3, fingerRootPos4, fingerRootPos5;
        private static Vector3 fingerAxis1, fingerAxis2, fingerAxis3, fingerAxis4, fingerAxis5;

        /// <summary>
        /// Leaves early unless the option is on and the mouse has moved since the stored position,
        /// and continues only for the tool modes accepted below. The transform update before the
        /// first pass makes the foot positions current. The second update runs only when a height
        /// changed, so that the angle pass sees the lifted IK.
        /// </summary>
        public static void Apply()
        {
            if (!Interface.MainWindow.window.CheckBox_AutoFoot.IsChecked) { return; }

            // マウス移動が無ければ終了（指たての開閉操作で有効にすると、操作上気持ち悪い結果になるため）
            if (MouseInfo.BeforeState.X == PropertyWindow_Pose.TempMousePos.X) 
                if (MouseInfo.BeforeState.Y == PropertyWindow_Pose.TempMousePos.Y) { return; }

            // 操作項目がFKかIKか姿勢操作値の場合のみ、処理に進む
            switch (PropertyWindow_Pose.PoseToolActionMode)
            {
                case PropertyWindow_Pose.PoseToolActionType.ScreenMove:
                case PropertyWindow_Pose.PoseToolActionType.MiniViewMove:
                    // キャラ全体を操作中ならば、IK以外では処理を行わない
                    bool isFKIK = false;
                    // Continues if any selected control has index 0, 2, 5 or 6; 5 and 6 are the
                    // same angle-IK indices passed as aoNum below.
                    foreach (var v in PropertyWindow_Pose.TempSelectedList) { switch (v.ControlIndex) { case 0: case 2: case 5: case 6: isFKIK = true; break; } }
                    if(!isFKIK) { return; } break;

                case PropertyWindow_Pose.PoseToolActionType.SubController_AngleIK:
                    switch (PropertyWindow_Pose.SubControllerHitTarget.ControlIndex)
                    {
                        case 5:
                        case 6:
                            // IKのみ処理に進む
                            break;
                        default:
                            return;
                    }
                    break;

                case PropertyWindow_Pose.PoseToolActionType.SelectBox:
                case PropertyWindow_Pose.PoseToolActionType.ClickOtherObject:
                case PropertyWindow_Pose.PoseToolActionType.FKMnipulator:
                    return;

                case PropertyWindow_Pose.PoseToolActionType.Rotation:
                    // 背骨、足のFKのみ処理に進む
                    switch (Collision.HitParts)
                    {
                        case ModelParts.ClickParts.Under_Stomach:
                        case ModelParts.ClickParts.Waist:

                        case ModelParts.ClickParts.L_UpperLeg:
                        case ModelParts.ClickParts.R_UpperLeg:

                        case ModelParts.ClickParts.L_Knee:
                        case ModelParts.ClickParts.R_Knee:

                        case ModelParts.ClickParts.L_LowerLeg:
                        case ModelParts.ClickParts.R_LowerLeg:
                            break;
                        default:
                            return;
                    }
                    break;

                // Spine bend and bow controls always continue.
                case PropertyWindow_Pose.PoseToolActionType.SubController_SpineBend:
                case PropertyWindow_Pose.PoseToolActionType.SubController_Bow:
                    break;

                // Any mode not listed above stops here.
                default:
                    return;
            }

            // 処理開始
            PropertyWindowAdmin.AfterScaleOffsetReverseTransformUpdate();

            // Becomes true if either leg of any selected pose had its IK lifted.
            bool isChanged = false;
            // 足を使って身体位置の高さ補正
            foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
            {
                foreach (UC_Tag t in o.TagPanel.Children)
                {
                    if (t.type == PropertyWindowType.POSE && t.IsSelected)
                    {
                        // The pairs (14, 5) and (15, 6) are the FK and angle-IK indices of the
                        // left and right leg in ControlList.
                        PoseTagData tagData = (PoseTagData)AllData.GetData(t.DataKey);

                        // 左足による補正
                        if (FitHeight(o, tagData, 14, 5)) isChanged = true;

                        // 右足による補正
                        if (FitHeight(o, tagData, 15, 6)) isChanged = true;
                    }
                }
            }

            // Transforms are recomputed only after a lift, so FitGroundAngle measures the foot at
            // its new height.
            if (isChanged)
            {
                PropertyWindowAdmin.AfterScaleOffsetReverseTransformUpdate();
            }

            // 足を接地させる角度
            foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
            {
                foreach (UC_Tag t in o.TagPanel.Children)
                {
                    if (t.type == PropertyWindowType.POSE && t.IsSelected)
                    {
                        PoseTagData tagData = (PoseTagData)AllData.GetData(t.DataKey);

                        // 左足による補正
                        FitGroundAngle(o, tagData, 14, 5);

                        // 右足による補正
                        FitGroundAngle(o, tagData, 15, 6);
                    }
                }
            }

            // 足首のオフセット位置を更新する
            foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
            {
                foreach (UC_Tag t in o.TagPanel.Children)
                {
                    if (t.type == PropertyWindowType.POSE && t.IsSelected)
                    {
                        // Stores the vertical ankle-to-sole distance for each leg, which the next
                        // Apply's FitHeight uses as the minimum IK height. Example: an ankle at Y
                        // 12 and a sole at 6.5 give 5.5.
                        PoseTagData tagData = (PoseTagData)AllData.GetData(t.DataKey);

                        // 左足
                        if (readyHelper(o, tagData, 14, 5)) { tagData.footHeightOffset_left = Math.Abs(footRootPos.Y - footPos.Y); }

                        // 右足
                        if (readyHelper(o, tagData, 15, 6)) { tagData.footHeightOffset_right = Math.Abs(footRootPos.Y - footPos.Y); }
                    }
                }
            }
        }

        /// <summary>
        /// 足が接地するように姿勢を高さ方向に補正する
        /// </summary>
        private static bool FitHeight(UC_ObjectListNode o, PoseTagData tagData, int foNum, int aoNum)
        {
            // 続行可能な状態かどうか
            if (!readyHelper(o, tagData, foNum, aoNum)) { return false; }

            // 足の高さを取得し、IK位置をワールド座標に変換
            float footHeight = 0;
            // Bones other than 21 and 25 keep footHeight at 0, so for them the IK is only kept out
            // of negative Y.
            if (targetBone == 21) { footHeight = tagData.footHeightOffset_left; }
            else if (targetBone == 25) { footHeight = tagData.footHeightOffset_right; }
            // The IK position is stored in object space, so it is tested in world space against
            // the stored ankle-to-sole height.
            Vector3 wPos = Vector3.Transform(ao.position, o.worldMatrix);

            // IK位置が足の高さより低ければ、足の高さまで持ち上げる
            if (wPos.Y < footHeight)
            {
                // Example: footHeight 5.5 and a world Y of 3 raise the target to 5.5, keeping X
                // and Z. The result is converted back to object space before it is stored, and
                // true makes Apply refresh the transforms.
                wPos.Y = footHeight;
                AllData.SetData(ao, "position", Vector3.Transform(wPos, o.InvertWorldMatrix), tagData._protect);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 足角の自動調整
        /// </summary>
        private static void FitGroundAngle(UC_ObjectListNode o, PoseTagData tagData, int foNum, int aoNum)
        {
            // 続行可能な状態かどうか
            if (!readyHelper(o, tagData, foNum, aoNum)) { return; }

            //////////////////////////////////////////////////////////////////////
            // つま先を立てる（足首回転）

            // 結果姿勢設定値初期化
            Quaternion setQua = Quaternion.Identity;

            // 球判定
            Vector3 start = Vector3.Zero;
            // First step: the toe swings around the foot's side axis through the sole point, and
            // getAngle returns the two points where that circle meets Y = 0. If the circle doesn't
            // reach the ground, this step is skipped.
            Vector3 end = Vector3.Zero;
            Vector3 down = Vector3.Normalize(crossPos - footPos);
            if (getAngle(footPos, down, (toePos - footPos).Length(), ref start, ref end))
            {
                // 各ベクトルを取得
                Vector3 dScale = Vector3.Zero;
                Vector3 dTarget = Vector3.Zero;

                // The crossing nearer the current toe is chosen, so the rotation is the smaller of
                // the two.
                if ((start - toePos).Length() < (end - toePos).Length())
                {
                    dScale = Vector3.Normalize(start - footPos);
                }
                else
                {
                    dScale = Vector3.Normalize(end - footPos);
                }

                // angle is the unsigned turn from the current toe direction to the ground
                // crossing. Its sign is then set by which way their cross product points along the
                // axis.
                dTarget = Vector3.Normalize(toePos - footPos);

                // 回転角度
                float angle = (float)Math.Acos(Vector3.Dot(dScale, dTarget));

                // 回転方向を調整
                if (Vector3.Dot(down, Vector3.Normalize(Vector3.Cross(dScale, dTarget))) > 0) { angle = -angle; }

                // この処理の後に、回転の適用処理が行われないですので、NaNを検出し次第、Returnで抜けます
                if (float.IsNaN(angle)) { return; }

                // 角度がある程度あれば、
                if (Math.Abs(angle) > 0.0005f)
                {
                    // 親がいても回転の向きが狂わないように、親の向きを考慮する
                    Vector3 axisLocal = Vector3.Normalize(Vector3.Transform(Vector3.Transform(down, worldClearQua), poseClearQua));

                    // 結果
                    setQua *= Quaternion.CreateFromAxisAngle(axisLocal, angle);
                }
            }

            //////////////////////////////////////////////////////////////////////
            // つま先を接地させる（足首回転）

            down = Vector3.Normalize(Vector3.Transform(Vector3.Transform(Vector3.Backward, o.AfterScaleOffsetReverseTransform[targetBone].Rotation), o.worldRot));

            // 球判定
            Vector3 dLocal = crossPos - footPos;
            // Second step: the side vector (crossPos minus footPos) circles the foot's world
            // backward axis around the origin. Its Y = 0 crossings are where the side vector lies
            // level, so turning to one rolls the sole flat across. A NaN return here also discards
            // the rotation from the first step.
            if (getAngle(Vector3.Zero, down, dLocal.Length(), ref start, ref end))
            {
                // 各ベクトルを取得
                Vector3 dScale = Vector3.Zero;
                Vector3 dTarget = Vector3.Zero;

                if ((start - dLocal).Length() < (end - dLocal).Length())
                {
                    dScale = Vector3.Normalize(start);
                }
                else
                {
                    dScale = Vector3.Normalize(end);
                }

                dTarget = Vector3.Normalize(dLocal);

                // 回転角度
                float angle = (float)Math.Acos(Vector3.Dot(dScale, dTarget));

                // 回転方向を調整
                if (Vector3.Dot(down, Vector3.Normalize(Vector3.Cross(dScale, dTarget))) > 0) { angle = -angle; }

                // この処理の後に、回転の適用処理が行われないですので、NaNを検出し次第、Returnで抜けます
                if (float.IsNaN(angle)) { return; }

                // 角度を補正( (-1 ～ 1) = 垂直ほど大きくつま先が上がる, ( 1 ～ 0) = 垂直以上ならば大きくつま先が下がる)
                float zPower = 1 - Math.Min(1f, Math.Max(0, footPos.Y) / (toePos - footPos).Length());
                // zPower fades the roll as the sole rises: it is 1 when footPos.Y is at or below 0
                // and 0 at one toe length or more (a toe length of 7 and a height of 3.5 give
                // 0.5). yPower is at most 0.5 and falls to 0 as the toe points straight down.
                float yPower = 1 - Math.Min(1f, Math.Max(0.5f, Vector3.Dot(Vector3.Down, Vector3.Normalize(toePos - footPos))));
                // Example: an angle of 0.4 with zPower 0.5 and yPower 0.5 becomes 0.1.
                angle = angle * zPower * yPower;

                // 角度がある程度あれば、
                if (Math.Abs(angle) > 0.0005f)
                {
                    // 親がいても回転の向きが狂わないように、親の向きを考慮する
                    Vector3 axisLocal = Vector3.Normalize(Vector3.Transform(Vector3.Transform(down, worldClearQua), poseClearQua));

                    // 結果
                    setQua *= Quaternion.CreateFromAxisAngle(axisLocal, angle);
                }
            }

            //////////////////////////////////////////////////////////////////////
            // 結果を適用

            if (setQua != Quaternion.Identity)
            {
                // Combines setQua with the pose's user rotation and renormalizes; this is skipped
                // when both steps left setQua at identity.
                Quaternion userQua = Quaternion.Normalize(tagData.userTransform[targetBone].Rotation * setQua);
                PropertyWindow_Pose.SetUserTransformRot(tagData, targetBone, userQua);
            }

            //////////////////////////////////////////////////////////////////////
            // IK操作 - 足甲の角度を補正する

            // 足甲方向を調べる
            Vector3 setForward = Vector3.Transform(Vector3.Backward, setQua);

            // ICを補正（足甲のY方向が0になったらOK）
            setForward.Y = 0;
            // The rotated backward direction is flattened to the horizontal plane, and its yaw
            // from Backward becomes extra knee twist; a zero X sign counts as positive. Example:
            // setForward (0.1, 0, 0.995) gives about 0.1 rad.
            if (setForward != Vector3.Zero)
            {
                float sign = Math.Sign(setForward.X);
                if (sign == 0) { sign = 1f; }
                float angle = (float)Math.Acos(Vector3.Dot(Vector3.Backward, Vector3.Normalize(setForward))) * sign;
                if (!float.IsNaN(angle) && Math.Abs(angle) > 0.0005f)
                {
                    // 膝ひねり角度調整
                    float TwistSecondJointAngle = ao.TwistSecondJointAngle + angle;

                    // 膝ひねり角度が0.5未満ならば調整を反映
                    if (Math.Abs(TwistSecondJointAngle) < 0.5f)
                    {
                        // The new twist is written only while its magnitude stays under 0.5;
                        // otherwise the twist is left unchanged.
                        AllData.SetData(ao, "TwistSecondJointAngle", TwistSecondJointAngle, tagData._protect);
                    }
                }
            }

            //////////////////////////////////////////////////////////////////////
            // 指の自動補正

            foreach (UC_Tag t in o.TagPanel.Children)
            {
                // Adjusts every FOOT tag on the object, selected or not, using the finger data
                // readyHelper just computed for this leg. SpeedSettingListReady must run before
                // setFingerHelper writes through SpeedSettingList. unit is one hundredth of a
                // finger's min-max span, so a span of 90 gives 0.9 degrees per bend point.
                if (t.type == PropertyWindowType.FOOT)
                {
                    // 足指制御タグ取得
                    FootTagData fTagData = (FootTagData)AllData.GetData(t.DataKey);

                    // リストの準備
                    AllData.SpeedSettingListReady(fTagData, "_bendRangeList");

                    // 各指の値を指定する

                    // 第一指（親指）
                    setFingerHelper(fTagData, 0, fingerPos1, fingerRootPos1, fingerAxis1, Math.Abs(PropertyWindow_Foot.ThumbFingerMinMax1.X - PropertyWindow_Foot.ThumbFingerMinMax1.Y) / 100f);
                    // 第二指（人差し指）
                    setFingerHelper(fTagData, 2, fingerPos2, fingerRootPos2, fingerAxis2, Math.Abs(PropertyWindow_Foot.IndexFingerMinMax1.X - PropertyWindow_Foot.IndexFingerMinMax1.Y) / 100f);
                    // 第三指（中指）
                    setFingerHelper(fTagData, 5, fingerPos3, fingerRootPos3, fingerAxis3, Math.Abs(PropertyWindow_Foot.MiddleFingerMinMax1.X - PropertyWindow_Foot.MiddleFingerMinMax1.Y) / 100f);
                    // 第四指（薬指）
                    setFingerHelper(fTagData, 8, fingerPos4, fingerRootPos4, fingerAxis4, Math.Abs(PropertyWindow_Foot.RingFingerMinMax1.X - PropertyWindow_Foot.RingFingerMinMax1.Y) / 100f);
                    // 第五指（小指）
                    setFingerHelper(fTagData, 11, fingerPos5, fingerRootPos5, fingerAxis5, Math.Abs(PropertyWindow_Foot.LittleFingerMinMax1.X - PropertyWindow_Foot.LittleFingerMinMax1.Y) / 100f);
                }
            }
        }

        /// <summary>
        /// 足指の補正値を調整
        /// </summary>
        private static void setFingerHelper(FootTagData tagData, int fingerNum, Vector3 fingerPos, Vector3 fingerRootPos, Vector3 fingerAxis, float unit)
        {
            // 左右足判定
            int fingerLR = 0;
            // Right-foot fingers use the second half of bendRangeList, so their IDs are offset by
            // half of FOOT_BEND_COUNT.
            if (targetBone == 25) { fingerLR += FootTagData.FOOT_BEND_COUNT / 2; }

            // 指の調整ID
            int fingerID = fingerNum + fingerLR;

            // 球判定
            Vector3 start = Vector3.Zero;
            Vector3 end = Vector3.Zero;
            // Uses the same circle test as the toe step: the fingertip swings around its neutral
            // axis through its root, and the crossing nearer the current tip is the target.
            if (getAngle(fingerRootPos, fingerAxis, (fingerPos - fingerRootPos).Length(), ref start, ref end))
            {
                // 各ベクトルを取得
                Vector3 dScale = Vector3.Zero;
                Vector3 dTarget = Vector3.Zero;

                if ((start - fingerPos).Length() < (end - fingerPos).Length())
                {
                    dScale = Vector3.Normalize(start - fingerRootPos);
                }
                else
                {
                    dScale = Vector3.Normalize(end - fingerRootPos);
                }

                dTarget = Vector3.Normalize(fingerPos - fingerRootPos);

                // 回転角度
                float angle = (float)Math.Acos(Vector3.Dot(dScale, dTarget));

                // 回転方向を調整
                if (Vector3.Dot(fingerAxis, Vector3.Normalize(Vector3.Cross(dScale, dTarget))) > 0) { angle = -angle; }

                // この処理の後に、回転の適用処理が行われないですので、NaNを検出し次第、Returnで抜けます
                if (float.IsNaN(angle)) { return; }

                // 角度がある程度あれば、
                if (Math.Abs(angle) > 0.0005f)
                {
                    // 角度補正( -1 ～ 1 Normalize)
                    float angleNorm = MathHelper.ToDegrees(angle) / unit;

                    // 調整した結果を指のデータに反映する
                    float setValue = tagData.bendRangeList[fingerID] + angleNorm;
                    // Example: with unit 0.9, an angle of 0.1 rad (about 5.73°) adds about 6.37 to
                    // the current bend. The sum is clamped between the finger's InitializeList
                    // value and 100.
                    setValue = Math.Min(100, Math.Max(PropertyWindow_Foot.InitializeList[fingerNum], setValue));
                    AllData.SpeedSettingList<float>(fingerID, setValue);
                }
            }
        }

        /// <summary>
        /// 高速球判定
        /// </summary>
        /// <param name="center"></param>
        /// <param name="axis"></param>
        /// <param name="radius"></param>
        private static bool getAngle(Vector3 center, Vector3 axis, float radius, ref Vector3 v1, ref Vector3 v2)
        {
            // 上方向と軸の角度
            float t = (float)Math.Acos(Vector3.Dot(Vector3.Up, axis));

            // 中央線平行移動
            float rd2 = Math.Abs(center.Y) / (float)Math.Sin(t);
            // t is the angle between Up and axis (axis must be unit length). rd2 is the in-plane
            // distance from center to the Y = 0 line, |center.Y| / sin t. If rd2 exceeds radius,
            // the circle never reaches the ground.
            if (rd2 > radius) { return false; }

            Vector3 UVec = Vector3.Normalize(Vector3.Cross(Vector3.Up, axis));

            // An axis parallel to Up gives a zero cross product, and normalizing it yields NaN, so
            // no result is returned.
            if (float.IsNaN(UVec.X)) { return false; }

            // dVec lies in the circle's plane and points straight downhill; with a non-negative
            // center.Y, tCenter lands on Y = 0.
            Vector3 dVec = Vector3.Normalize(Vector3.Cross(UVec, axis));

            if (float.IsNaN(dVec.X)) { return false; }

            // R2 is half the chord, and the results are tCenter ± UVec·R2. Example: center
            // (0,3,0), axis (1,0,0) and radius 5 give rd2 3, R2 4, v1 (0,0,-4) and v2 (0,0,4).
            float R2 = (float)Math.Sqrt(radius * radius - rd2 * rd2);

            // 円上の二か所を調べる
            Vector3 tCenter = center + dVec * rd2;

            v1 = tCenter + UVec * R2;
            v2 = tCenter - UVec * R2;

            return true;
        }

        /// <summary>
        /// 準備
        /// </summary>
        private static bool readyHelper(UC_ObjectListNode o, PoseTagData tagData, int foNum, int aoNum)
        {
            //////////////////////////////////////////////////////////////////////
            // 足を接地可能な状態が作られているか

            // FKを取得
            fo = tagData.ControlList[foNum] as FKObject;

            // AngleIKを取得
            ao = tagData.ControlList[aoNum] as AngleIKObject;

            // 足FK操作値が取れていなかったら補正処理中止
            if (fo == null || ao == null) { return false; }

            // 姿勢を適用した足ボーンのFKを動かす
            targetBone = fo.RootBone;

            // 影響変換行列からFKと身体を動かしているベクトルを格納する

            // 姿勢情報除去クォータニオン
            poseClearQua = Quaternion.Inverse(o.AfterScaleOffsetReverseTransform[targetBone].Rotation);
            // FitGroundAngle uses both inverses to map a world axis into the foot bone frame.
            worldClearQua = Quaternion.Inverse(o.worldRot);

            // 足首根元
            footRootPos = Vector3.Transform(o.AfterScaleOffsetReverseTransform[targetBone].Translation, o.worldMatrix);
            // Works in object space from the ankle: footPos2 moves down to the sole along the
            // bone's Up, and each derived point is then taken to world space with worldMatrix.
            Vector3 footPos2 = o.AfterScaleOffsetReverseTransform[targetBone].Translation;
            Quaternion footRot2 = o.AfterScaleOffsetReverseTransform[targetBone].Rotation;
            Vector3 footRight = Vector3.Normalize(Vector3.Transform(Vector3.Right, footRot2));
            Vector3 footUp = Vector3.Normalize(Vector3.Transform(Vector3.Up, footRot2));
            Vector3 footBackward = Vector3.Normalize(Vector3.Transform(Vector3.Backward, footRot2));

            // 足首から足の裏へ垂直に線を下す
            footPos2 += footUp * -FOOT_OFFSET_Y * o.scaleData[targetBone].Y;

            // 相対位置から行列計算の結果を格納
            footPos = Vector3.Transform(footPos2, o.worldMatrix);

            // つま先位置（足甲位置）
            Vector3 toeOffset = footBackward * -TOE_OFFSET_Z * o.scaleData[targetBone].Z;
            // Negating TOE_OFFSET_Y turns -3.2 into 3.2 upward; with unit scale the toe sits 7
            // forward of the sole and 3.2 above it.
            toeOffset += footUp * -TOE_OFFSET_Y * o.scaleData[targetBone].Y;
            toePos = Vector3.Transform(footPos2 + toeOffset, o.worldMatrix);

            //　足首の水平可動域から「足甲」を調べる
            crossPos = Vector3.Transform(footPos2 + footRight * 10f, o.worldMatrix);

            //////////////////////////////////////////////////////////////////////
            // 指データの用意

            QuatTransform[] skinningData = null;
            Matrix ts = Matrix.Identity;
            Matrix invers = Matrix.Identity;
            Vector3 fingerUp = Vector3.Zero;

            // Bone 21 uses the left foot skinning data with a Down bend axis, and bone 25 uses the
            // right foot data with Up. invers is the foot world matrix with its translation
            // cleared, so it turns directions without moving them.
            if (targetBone == 21)
            {
                skinningData = o.leftFootRT;
                ts = o.leftFootWorld;
                invers = o.leftFootWorld;
                invers.Translation = Vector3.Zero;
                fingerUp = Vector3.Down;
            }
            else if (targetBone == 25)
            {
                skinningData = o.rightFootRT;
                ts = o.rightFootWorld;
                invers = o.rightFootWorld;
                invers.Translation = Vector3.Zero;
                fingerUp = Vector3.Up;
            }

            // Uses fixed skinning indices: tips 5, 10, 14, 19 and 23 and roots 3, 7, 11, 16 and
            // 20, one of each per toe in order.
            if (skinningData != null)
            {
                // 姿勢時
                fingerPos1 = Vector3.Transform(skinningData[5].Translation, ts);
                fingerPos2 = Vector3.Transform(skinningData[10].Translation, ts);
                fingerPos3 = Vector3.Transform(skinningData[14].Translation, ts);
                fingerPos4 = Vector3.Transform(skinningData[19].Translation, ts);
                fingerPos5 = Vector3.Transform(skinningData[23].Translation, ts);

                // 指の根元のワールド座標を取得
                fingerRootPos1 = Vector3.Transform(skinningData[3].Translation, ts);
                fingerRootPos2 = Vector3.Transform(skinningData[7].Translation, ts);
                fingerRootPos3 = Vector3.Transform(skinningData[11].Translation, ts);
                fingerRootPos4 = Vector3.Transform(skinningData[16].Translation, ts);
                fingerRootPos5 = Vector3.Transform(skinningData[20].Translation, ts);

                // 指の中立姿勢
                fingerAxis1 = Vector3.Transform(Vector3.Transform(fingerUp, skinningData[3].Rotation), invers);
                fingerAxis2 = Vector3.Transform(Vector3.Transform(fingerUp, skinningData[7].Rotation), invers);
                fingerAxis3 = Vector3.Transform(Vector3.Transform(fingerUp, skinningData[11].Rotation), invers);
                fingerAxis4 = Vector3.Transform(Vector3.Transform(fingerUp, skinningData[16].Rotation), invers);
                fingerAxis5 = Vector3.Transform(Vector3.Transform(fingerUp, skinningData[20].Rotation), invers);
            }

            // Returns true once both controls exist, whether or not finger data was available.
            return true;
        }
    }
}
