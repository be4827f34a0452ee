using System.Collections.Generic;

namespace PipelineLibrary
{
    /// <summary>
    /// スキンモデルの骨データ (Model.Tag)
    /// </summary>
    public class BoneData
    {
        /// <summary>親に対するバインドポーズ</summary>
        public QuatTransform[] BindPose { get; private set; }
        /// <summary>モデル空間でのバインドポーズの逆変換</summary>
        public QuatTransform[] InverseBindPose { get; private set; }
        /// <summary>親ボーンの番号</summary>
        public int[] SkeletonHierarchy { get; private set; }
        /// <summary>子ボーンの番号(昇順)</summary>
        public int[][] ChildList { get; private set; }

        public int BoneCount { get { return BindPose.Length; } }

        public BoneData(QuatTransform[] bindPose, QuatTransform[] inverseBindPose, int[] skeletonHierarchy)
        {
            BindPose = bindPose;
            InverseBindPose = inverseBindPose;
            SkeletonHierarchy = skeletonHierarchy;

            List<int>[] children = new List<int>[bindPose.Length];
            for (int i = 0; i < children.Length; i++)
            {
                children[i] = new List<int>();
            }
            for (int i = 1; i < children.Length; i++)
            {
                children[skeletonHierarchy[i]].Add(i);
            }
            ChildList = new int[children.Length][];
            for (int i = 0; i < children.Length; i++)
            {
                ChildList[i] = children[i].ToArray();
            }
        }
    }
}
