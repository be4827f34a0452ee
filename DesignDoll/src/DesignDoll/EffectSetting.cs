using System;
using Microsoft.Xna.Framework;

namespace DesignDoll
{
    /// <summary>
    /// エフェクト(質感・光の色)の設定。エフェクトファイル(.nef)とTwdに保存される
    /// 強さ・大きさは0～1の値で持ち、シェーダーに渡すときに範囲を変換する
    /// </summary>
    [Serializable]
    public class EffectSetting
    {
        /// <summary>ベースモデルの色</summary>
        public Vector3 BaseColor = new Vector3(0.8f);
        /// <summary>HumanLight(光の当たる方にあるライト)の色</summary>
        public Vector3 LightLenColor = new Vector3(0.4f);
        /// <summary>リムライトの色</summary>
        public Vector3 RimColor = new Vector3(1f);
        /// <summary>カメラライトの色</summary>
        public Vector3 CameraLenColor = new Vector3(0.2f);
        /// <summary>影の色</summary>
        public Vector3 ShadowColor = new Vector3(0.35f, 0.35f, 0.45f);
        /// <summary>ハイライトの色</summary>
        public Vector3 SpecularColor = new Vector3(1f);
        /// <summary>ワイヤーフレームの色</summary>
        public Vector3 WireFrameBaseColor = new Vector3(0.6f);
        /// <summary>ワイヤーフレームの影の色</summary>
        public Vector3 WireFrameShadowColor = new Vector3(0.3f);

        /// <summary>影の濃さ</summary>
        public float VSM_Intensity = 0.6f;
        /// <summary>リムライトの強さ</summary>
        public float RIM_Intensity = 0.2f;
        /// <summary>リムライトの幅</summary>
        public float RIM_Size = 0.5f;
        /// <summary>ハイライトの強さ</summary>
        public float Specular_Intensity = 0.3f;
        /// <summary>ハイライトの大きさ</summary>
        public float Specular_Size = 0.8f;
        /// <summary>ハイライトの位置のずれ(0.5でずれなし)</summary>
        public float SpecularOffset = 0.5f;
        /// <summary>環境マップの映り込みの強さ</summary>
        public float SpecularEnvMapIntensity = 0f;

        /// <summary>
        /// この設定を描画に反映する
        /// </summary>
        public void Apply()
        {
            EffectAdmin.baseColor = BaseColor;
            EffectAdmin.lightLenColor = LightLenColor;
            EffectAdmin.RimColor = RimColor;
            EffectAdmin.cameraLenColor = CameraLenColor;

            EffectParameterAdmin.SetEffectSetting(Contents.baseModel.Meshes[0].Effects[0], this);
        }
    }
}
