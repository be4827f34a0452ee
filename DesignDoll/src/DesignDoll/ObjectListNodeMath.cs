namespace DesignDoll
{
    using System;
    using System.Collections.Generic;

    using Microsoft.Xna.Framework;

    using PipelineLibrary;

    /// <summary>
    /// UC_ObjectListNode・UC_Tagの計算部分（WPFに触れない）
    /// </summary>
    public static class ObjectListNodeMath
    {
        //タグの実効の種類（無効ならNONE）
        public static PropertyWindowType EffectiveType(Data data)
        {
            return data._enable ? data.BaseDataType : PropertyWindowType.NONE;
        }

        //実効の種類ごとのタグ数
        public static void CountTags(int[] count, IEnumerable<Data> dataList)
        {
            Array.Clear(count, 0, count.Length);
            foreach (Data data in dataList)
            {
                count[(int)EffectiveType(data)]++;
            }
        }

        //Collision.HitTestHelperが飛ばす三角形か・OBJ出力で省く三角形か（隠した手・足の頂点、表示しないパーツの頂点を含む。visiblePartsがnullならパーツは見ない）
        public static bool HiddenTriangle(int index0, int index1, int index2, bool hideHand, bool hideFoot, bool[] visibleParts,
            bool[] handFlg, bool[] footFlg, ModelParts.DrawParts[] drawParts)
        {
            return hideHand && (handFlg[index0] || handFlg[index1] || handFlg[index2])
                || hideFoot && (footFlg[index0] || footFlg[index1] || footFlg[index2])
                || visibleParts != null && !(visibleParts[(int)drawParts[index0]] && visibleParts[(int)drawParts[index1]] && visibleParts[(int)drawParts[index2]]);
        }

        //描画するインデックス：HiddenTriangleの三角形を縮退させる（三つとも同じ頂点、数は変えない）
        public static ushort[] VisibleIndices(ushort[] indices, bool hideHand, bool hideFoot, bool[] visibleParts,
            bool[] handFlg, bool[] footFlg, ModelParts.DrawParts[] drawParts)
        {
            ushort[] result = (ushort[])indices.Clone();
            for (int i = 0; i < result.Length; i += 3)
            {
                if (HiddenTriangle(result[i], result[i + 1], result[i + 2], hideHand, hideFoot, visibleParts, handFlg, footFlg, drawParts))
                {
                    result[i + 1] = result[i + 2] = result[i];
                }
            }
            return result;
        }

        //スケールを反映したポーズなしの骨（ModelSize.Recalculationでも使う）
        public static QuatTransform[] ScaledBindPose(BoneData bone, Vector3[] scale, Vector3[] startOffset, Vector3[] endOffset)
        {
            QuatTransform[] transform = new QuatTransform[bone.BoneCount];
            transform[0] = bone.BindPose[0];
            for (int i = 1; i < bone.BoneCount; i++)
            {
                QuatTransform pose = bone.BindPose[i];
                int parent = bone.SkeletonHierarchy[i];
                float length = pose.Translation.Length() * scale[parent].Z + startOffset[parent].Z + endOffset[parent].Z;
                pose.Translation = Vector3.Normalize(pose.Translation) * length;
                transform[i] = pose * transform[parent];
            }
            return transform;
        }

        //複数ポーズの等分ブレンド：親からの相対変換を平均して組み直す
        public static QuatTransform[] BlendPoses(IList<IList<QuatTransform>> poses, BoneData bone)
        {
            QuatTransform[] result = new QuatTransform[bone.BoneCount];
            if (poses.Count == 1)
            {
                poses[0].CopyTo(result, 0);
                return result;
            }
            for (int i = 0; i < bone.BoneCount; i++)
            {
                Vector3 translation = Vector3.Zero;
                Quaternion rotation = Quaternion.Identity;
                for (int k = 0; k < poses.Count; k++)
                {
                    QuatTransform local = poses[k][i];
                    if (i > 0)
                    {
                        QuatTransform parent = poses[k][bone.SkeletonHierarchy[i]];
                        Quaternion inverse = Quaternion.Inverse(parent.Rotation);
                        local = new QuatTransform(inverse * local.Rotation, Vector3.Transform(local.Translation - parent.Translation, inverse));
                    }
                    translation += local.Translation / poses.Count;
                    rotation = k == 0 ? local.Rotation : Quaternion.Slerp(rotation, local.Rotation, 1f / (k + 1));
                }
                QuatTransform blend = new QuatTransform(Quaternion.Normalize(rotation), translation);
                result[i] = i == 0 ? blend : blend * result[bone.SkeletonHierarchy[i]];
            }
            return result;
        }

        //スキニング行列（ModelSize.Recalculationでも使う）
        public static void SkinMatrices(IList<Matrix> inverseBindPose, Vector3[] scale, QuatTransform[] transform, Matrix[] result)
        {
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = inverseBindPose[i] * Matrix.CreateScale(scale[i])
                    * (Matrix.CreateFromQuaternion(transform[i].Rotation) * Matrix.CreateTranslation(transform[i].Translation));
            }
        }

        //スキニングした頂点をワールドに置いた時の軸平行ボックス
        public static BoundingBox SkinnedBounds(VertexC4D_baseModel[] vertex, Matrix[] boneMat, Matrix world)
        {
            Vector3 min = new Vector3(float.MaxValue);
            Vector3 max = new Vector3(float.MinValue);
            foreach (VertexC4D_baseModel v in vertex)
            {
                Matrix m = boneMat[v.BlendIndices_0] * v.BlendWeight.X + boneMat[v.BlendIndices_1] * v.BlendWeight.Y
                    + boneMat[v.BlendIndices_2] * v.BlendWeight.Z + boneMat[v.BlendIndices_3] * v.BlendWeight.W;
                Vector3 p = Vector3.Transform(Vector3.Transform(v.Position, m), world);
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            return new BoundingBox(min, max);
        }
    }
}
