namespace TCCore
{
    public class MyDll
    {
        /// <summary>
        /// VisiblePartsFlgの番号 (見る側から見た左右 = ModelParts.DrawPartsの反対側)
        /// </summary>
        public enum DRAW_PARTS
        {
            RightHand = 7,
            LeftHand = 8,
            RightFoot = 13,
            LeftFoot = 14,
        }
    }
}
