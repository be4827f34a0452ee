using Microsoft.Xna.Framework;

namespace DesignDoll
{
    /// <summary>
    /// 共通の定数と変換
    /// </summary>
    public static class Info
    {
        /// <summary>マニピュレータの軸の色</summary>
        public static readonly Vector3 MANIPULATOR_X_COLOR = new Vector3(1.0f, 0.2f, 0.2f);
        public static readonly Vector3 MANIPULATOR_Y_COLOR = new Vector3(0.2f, 1.0f, 0.2f);
        public static readonly Vector3 MANIPULATOR_Z_COLOR = new Vector3(0.2f, 0.4f, 1.0f);
        public static readonly Vector3 MANIPULATOR_XZ_COLOR = new Vector3(1.0f, 1.0f, 0.2f);

        /// <summary>
        /// アンチエイリアスの選択番号（None, 2x, 4x, 8x）からマルチサンプル数へ
        /// </summary>
        public static int GetMultiSample(int index)
        {
            return index <= 0 ? 0 : 1 << index;
        }

        /// <summary>
        /// マルチサンプル数から選択番号へ
        /// </summary>
        public static int GetMultiSampleIndex(int multiSample)
        {
            int index = 0;
            while (index < 3 && (2 << index) <= multiSample)
            {
                index++;
            }
            return index;
        }
    }
}
