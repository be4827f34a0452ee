using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Collections.ObjectModel;
using PipelineLibrary;

namespace DesignDoll
{
    [Serializable()]
    public class PoseTagData : Data
    {
        //ボーン毎のユーザー回転 (グローバル = ユーザー * バインドポーズ * 親のグローバル)
        private List<QuatTransform> _userTransform { get; set; }

        public ReadOnlyCollection<QuatTransform> userTransform { get; protected set; }

        //ボーン毎のグローバル変換 (オブジェクトのローカル空間、スケールオフセット前)
        private List<QuatTransform> _reverseTransform { get; set; }

        public ReadOnlyCollection<QuatTransform> reverseTransform { get; protected set; }

        //0:腰 1:首(背骨の先) 2:体(背骨の中ほど) 3,4:左右の手(AngleIK) 5,6:左右の足(AngleIK) 7:腰の回転 8:首 9:頭 10,11:左右の肩 12,13:左右の手 14,15:左右の足 (FK)
        public ReadOnlyCollection<ControlObject> ControlList { get; protected set; }

        //背骨のひねり
        public float SpineTwistAngle { get; protected set; }

        public float tempOldSpineTwistAngle;
        public Quaternion tempOldRootRotation;

        //足首から足の裏までの高さ
        public float footHeightOffset_left, footHeightOffset_right;

        public override void CheckOldVersion(int version)
        {
        }

        public PoseTagData()
            : base(PropertyWindowType.POSE)
        {
            BoneData bone = Contents.baseBoneData;
            _userTransform = new List<QuatTransform>();
            _reverseTransform = new List<QuatTransform>();
            for (int i = 0; i < bone.BoneCount; i++)
            {
                _userTransform.Add(new QuatTransform(Quaternion.Identity, Vector3.Zero));
                _reverseTransform.Add(i == 0 ? bone.BindPose[0] : bone.BindPose[i] * _reverseTransform[bone.SkeletonHierarchy[i]]);
            }
            userTransform = new ReadOnlyCollection<QuatTransform>(_userTransform);
            reverseTransform = new ReadOnlyCollection<QuatTransform>(_reverseTransform);

            ControlList = new ReadOnlyCollection<ControlObject>(new ControlObject[] {
                new ControlObject(ControlObject.ControlType.IK_FIRST, Vector3.One, 0, Quaternion.Identity),
                new ControlObject(ControlObject.ControlType.IK_SECOND, Vector3.One, 6, Quaternion.Identity),
                new ControlObject(ControlObject.ControlType.IK_SECOND, Vector3.One, 5, Quaternion.Identity),
                new AngleIKObject(10, 12),
                new AngleIKObject(15, 17),
                new AngleIKObject(19, 21),
                new AngleIKObject(23, 25),
                new FKObject(1),
                new FKObject(6),
                new FKObject(7),
                new FKObject(9),
                new FKObject(14),
                new FKObject(12),
                new FKObject(17),
                new FKObject(21),
                new FKObject(25),
            });
        }
    }
}
