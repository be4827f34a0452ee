namespace DesignDoll
{
    /// <summary>
    /// ポーズ操作の対象
    /// </summary>
    public class EditDoll
    {
        /// <summary>
        /// 人型パネルのボタンとPoseTagData.ControlListの番号
        /// </summary>
        public enum ControllPosition
        {
            Waist_Pos = 0,
            Neck_Pos = 1,
            Body_Pos = 2,
            LeftHand_Pos = 3,
            RightHand_Pos = 4,
            LeftFoot_Pos = 5,
            RightFoot_Pos = 6,
            Waist_Rot = 7,
            Spine_Rot = 8,
            Neck_Rot = 9,
            LeftArm_Rot = 10,
            RightArm_Rot = 11,
            LeftHand_Rot = 12,
            RightHand_Rot = 13,
            LeftLeg_Rot = 14,
            RightLeg_Rot = 15,
            //16～18はControlList(0～15)に無い番号：体の回転ボタン(HumanControl_Rot_Body)は人型パネルに無く、選べば選択が外れるだけ
            Body_Rot = 16,
            BodyX_Rot = 17,
            BodyZ_Rot = 18,
        }
    }
}
