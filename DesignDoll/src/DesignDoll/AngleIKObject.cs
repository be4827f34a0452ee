using Microsoft.Xna.Framework;
using PipelineLibrary;
using System;

namespace DesignDoll
{
    /// <summary>
    /// 2ボーンのIK (上腕-前腕-手首 / 太もも-すね-足首)。positionが手首(足首)の目標
    /// </summary>
    [Serializable]
    public class AngleIKObject : ControlObject
    {
        /// <summary>
        /// ひじ・ひざのひねりをマウスのどの動きで回すか（設定 SliderMouseMoveAxis の値）
        /// </summary>
        public enum AngleIKMouseMoveAxisType { Spin, X, Y, XY }

        /// <summary>
        /// 根元→目標の軸(TwistPlaneNormal)まわりの肘(膝)の向き (ラジアン、増やすと右回り)
        /// </summary>
        public float TwistAxisAngle { get; protected set; }

        /// <summary>
        /// 前腕(すね)の自軸まわりのひねり (ラジアン)
        /// </summary>
        public float TwistSecondJointAngle { get; protected set; }

        /// <summary>
        /// Updateで求めた値 根元の関節, 肘(膝), 手首(足首), 肘が回る円の中心, 肘の曲げ面の法線, 骨の長さ
        /// </summary>
        public Vector3 tempRootBonePos, tempTarget1, tempTarget2, tempTwistCenter, tempRotationAxis;
        public float tempFirstBoneLength, tempSecondBoneLength;

        /// <summary>
        /// ドラッグ開始時の値
        /// </summary>
        public float tempOldTwistAxisAngle, tempOldTwistSecondJointAngle;
        public Vector3 TempClickAngleTarget;

        /// <summary>
        /// 目標を動かす前の値
        /// </summary>
        public Vector3 TempBeforeIK_RootBonePos, TempBeforeIK_Target1, TempBeforeIK_RotationAxis, TempBeforeIK_TwistPlaneNormal;

        public AngleIKObject(int rootBone, int endBone)
            : base(ControlType.ANGLE_IK, Vector3.One, endBone, Quaternion.Identity)
        {
            RootBone = rootBone;
        }

        public void MakeTempBeforeIK()
        {
            TempBeforeIK_RootBonePos = tempRootBonePos;
            TempBeforeIK_Target1 = tempTarget1;
            TempBeforeIK_RotationAxis = tempRotationAxis;
            TempBeforeIK_TwistPlaneNormal = TwistPlaneNormal;
        }

        public override void Update(UC_ObjectListNode o, PoseTagData tagData)
        {
            base.Update(o, tagData);

            BoneData bone = Contents.baseBoneData;
            int midBone = bone.SkeletonHierarchy[DrawTargetBone];
            QuatTransform mid = bone.BindPose[midBone];
            tempRootBonePos = tagData.reverseTransform[RootBone].Translation;
            tempFirstBoneLength = (tagData.reverseTransform[midBone].Translation - tempRootBonePos).Length();
            tempSecondBoneLength = (tagData.reverseTransform[DrawTargetBone].Translation - tagData.reverseTransform[midBone].Translation).Length();

            // ユーザー回転なしの根元ボーンの向き(親に付いて回る)と、バインドポーズでの骨の向き・曲げ軸(根元ボーンのローカル)
            Quaternion rootBase = tagData.reverseTransform[bone.SkeletonHierarchy[RootBone]].Rotation * bone.BindPose[RootBone].Rotation;
            Vector3 dir1 = Vector3.Normalize(mid.Translation);
            Vector3 dir2 = Vector3.Normalize(bone.BindPose[DrawTargetBone].Translation);
            Vector3 bend = Vector3.Cross(dir1, Vector3.Transform(dir2, mid.Rotation));
            bend = Vector3.Normalize(bend.LengthSquared() < 1e-6f ? Vector3.Right : bend); // バインドポーズで伸びている場合

            Vector3 normal;
            tempTarget1 = Solve(tempRootBonePos, position, tempFirstBoneLength, tempSecondBoneLength,
                Vector3.Transform(Vector3.Cross(dir1, bend), rootBase), TwistAxisAngle,
                out tempTarget2, out normal, out tempTwistCenter, out tempRotationAxis);
            TwistPlaneNormal = normal;

            // 曲げ軸を合わせて骨を向け、前腕(すね)はひねりを加える
            Vector3 lowerDir = Vector3.Normalize(tempTarget2 - tempTarget1);
            Quaternion rootRot = AlignRotation(dir1, bend, tempTarget1 - tempRootBonePos, -tempRotationAxis);
            Quaternion midRot = Quaternion.CreateFromAxisAngle(lowerDir, -TwistSecondJointAngle) *
                AlignRotation(dir2, Vector3.Transform(bend, Quaternion.Inverse(mid.Rotation)), lowerDir, -tempRotationAxis);

            PropertyWindow_Pose.SetUserTransformRot(tagData, RootBone, Quaternion.Inverse(rootBase) * rootRot);
            PropertyWindow_Pose.SetUserTransformRot(tagData, midBone, Quaternion.Inverse(rootRot * mid.Rotation) * midRot);
            PropertyWindow_Pose.RecalculationReverse(o, tagData);
        }

        /// <summary>
        /// 2ボーンIK。rootから長さfirstLength, secondLengthの2本でgoalを目指し(届かなければgoalの方へ伸ばす)、
        /// 肘(膝)をroot→goal軸まわりにswivelZeroの方向からswivelAngleだけ右回りに回した位置に置く。戻り値は肘(膝)の位置
        /// </summary>
        /// <param name="end">手首(足首)の位置</param>
        /// <param name="planeNormal">root→goalの単位ベクトル</param>
        /// <param name="twistCenter">肘が回る円の中心</param>
        /// <param name="rotationAxis">曲げ面の法線 Cross(rotationAxis, planeNormal)が円の中心から肘への向き</param>
        public static Vector3 Solve(Vector3 root, Vector3 goal, float firstLength, float secondLength, Vector3 swivelZero, float swivelAngle,
            out Vector3 end, out Vector3 planeNormal, out Vector3 twistCenter, out Vector3 rotationAxis)
        {
            float dist = (goal - root).Length();
            planeNormal = dist > 1e-5f ? (goal - root) / dist : Perpendicular(Vector3.Down, Vector3.Normalize(swivelZero));
            dist = MathHelper.Clamp(dist, Math.Abs(firstLength - secondLength), firstLength + secondLength);

            // 余弦定理 根元から円の中心までの距離と円の半径
            float a = dist > 1e-5f ? (firstLength * firstLength + dist * dist - secondLength * secondLength) / (2 * dist) : 0;
            float r = (float)Math.Sqrt(Math.Max(0, firstLength * firstLength - a * a));
            Vector3 toMiddle = Vector3.Transform(Perpendicular(swivelZero, planeNormal), Quaternion.CreateFromAxisAngle(planeNormal, swivelAngle));

            twistCenter = root + planeNormal * a;
            rotationAxis = Vector3.Cross(planeNormal, toMiddle);
            end = root + planeNormal * dist;
            return twistCenter + toMiddle * r;
        }

        /// <summary>
        /// ローカルのfromDir, fromSideをそれぞれtoDir, toSideに重ねる回転 (sideはdirに直交化する)
        /// </summary>
        public static Quaternion AlignRotation(Vector3 fromDir, Vector3 fromSide, Vector3 toDir, Vector3 toSide)
        {
            return Quaternion.CreateFromRotationMatrix(Matrix.Transpose(Basis(fromDir, fromSide)) * Basis(toDir, toSide));
        }

        private static Matrix Basis(Vector3 dir, Vector3 side)
        {
            dir = Vector3.Normalize(dir);
            side = Perpendicular(side, dir);
            Vector3 third = Vector3.Cross(dir, side);
            return new Matrix(dir.X, dir.Y, dir.Z, 0, side.X, side.Y, side.Z, 0, third.X, third.Y, third.Z, 0, 0, 0, 0, 1);
        }

        // nに垂直なvの成分(単位ベクトル)
        private static Vector3 Perpendicular(Vector3 v, Vector3 n)
        {
            Vector3 p = v - n * Vector3.Dot(v, n);
            if (p.LengthSquared() < 1e-8f)
            {
                p = Vector3.Cross(n, Math.Abs(n.X) < 0.9f ? Vector3.UnitX : Vector3.UnitY);
            }
            return Vector3.Normalize(p);
        }
    }
}
