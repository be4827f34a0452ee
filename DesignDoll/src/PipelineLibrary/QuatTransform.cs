using System;
using Microsoft.Xna.Framework;

namespace PipelineLibrary
{
    /// <summary>
    /// 回転(クォータニオン)と平行移動だけの変換
    /// </summary>
    [Serializable]
    public struct QuatTransform
    {
        public Quaternion Rotation;
        public Vector3 Translation;

        public QuatTransform(Quaternion rotation, Vector3 translation)
        {
            Rotation = rotation;
            Translation = translation;
        }

        // a * b = a を適用してから b を適用 (XNAの行ベクトル順 M(a * b) = M(a) * M(b)、ローカル * 親のグローバル = グローバル)
        public static QuatTransform operator *(QuatTransform a, QuatTransform b)
        {
            return new QuatTransform(b.Rotation * a.Rotation, Vector3.Transform(a.Translation, b.Rotation) + b.Translation);
        }
    }
}
