/*
 * Stores the camera state for a scene: orbit distance and angles, eye position, field of view,
 * roll, and the projection mode together with the settings for the fake, real and lens modes. The
 * constructor fills a default view. CheckOldVersion backfills the real and lens settings for data
 * saved before version 3950, and CheckData clamps the lens range. CloneShallow and ApplyUndo form
 * a snapshot-and-restore pair: a clone holds a copy of every property, and ApplyUndo writes them
 * back one by one.
 */
using Microsoft.Xna.Framework;
using System;

namespace DesignDoll
{
    [Serializable()]
    public class CameraTagData : Data
    {

        /// <summary>
        /// カメラの注視点からの距離
        /// </summary>
        public float _len { get; protected set; }
        /// <summary>
        /// カメラの横回転角度
        /// </summary>
        public float _angleW { get; protected set; }
        /// <summary>
        /// カメラの縦回転角度
        /// </summary>
        public float _angleH { get; protected set; }
        /// <summary>
        /// カメラの位置
        /// </summary>
        public float _eye_x { get; protected set; }
        public float _eye_y { get; protected set; }
        public float _eye_z { get; protected set; }
        /// <summary>
        /// 視界のFOV値
        /// </summary>
        public float _fov { get; protected set; }
        /// <summary>
        /// 視界の傾き
        /// </summary>
        public float _roll { get; protected set; }
        /// <summary>
        /// Of these five modes, only Fake, Real and Lens have their own settings below.
        /// </summary>
        public enum PerspectiveType
        {
            Normal,
            Orthographic,
            Fake,
            Real,
            Lens
        }
        public enum PerspectiveCenterType
        {
            Camera,
            Custom
        }

        public PerspectiveType _perspectiveType { get; protected set; }
        public PerspectiveCenterType _perspectiveCenterType { get; protected set; }

        public float _FakePers_Start { get; protected set; }
        public float _FakePers_End { get; protected set; }
        public float _FakePers_StartFOV { get; protected set; }
        public float _FakePers_EndFOV { get; protected set; }
        public float _FakePers_CenterX { get; protected set; }
        public float _FakePers_CenterY { get; protected set; }
        public float _FakePers_CenterZ { get; protected set; }

        public float _RealPers_Far { get; protected set; }
        public float _RealPers_Range { get; protected set; }

        public float _LensPers_Range { get; protected set; }


        public override void CheckOldVersion(int version)
        {
            // Older saves lack these three values. They get the same far and lens values as the
            // constructor, but a real range of 50 instead of the constructor's 40. The
            // fake-perspective values are left as loaded.
            if (version < 3950) //基準点の設定、遠方の設定を追加
            {
                _RealPers_Far = 1000;
                _RealPers_Range = 50;
                _LensPers_Range = 80;
            }
        }

        public void CheckData()
        {
            // Keeps the lens range within 1 to 179: 200 becomes 179, and 0 or any negative value
            // becomes 1.
            _LensPers_Range = Math.Max(1, Math.Min(179, _LensPers_Range));
        }

        public CameraTagData()
            :base(PropertyWindowType.CAMERA)
        {
            _len = 135.70706f;
            _angleW = 30;
            _angleH = 10;
            _eye_x = 0;
            _eye_y = 41.196785f;
            _eye_z = 0;
            _fov = 28;
            _roll = 0;
            // A new camera starts in Real perspective with a Custom centre type; every other field
            // gets a fixed starting value.
            _perspectiveType = PerspectiveType.Real;
            _perspectiveCenterType = PerspectiveCenterType.Custom;
            _FakePers_Start = 0.48466808f;
            _FakePers_End = 29.080086f;
            _FakePers_StartFOV = 40;
            _FakePers_EndFOV = 80;
            _FakePers_CenterX = 0;
            _FakePers_CenterY = 67.85353f;
            _FakePers_CenterZ = 4.8466806f;
            _RealPers_Far = 1000;
            _RealPers_Range = 40;
            _LensPers_Range = 80;
        }

        /// <summary>
        /// Copies all twenty camera properties from setData, such as a snapshot made by
        /// CloneShallow. Nothing held by the base Data class is copied.
        /// </summary>
        public void ApplyUndo(CameraTagData setData)
        {

            _len = setData._len;
            _angleW = setData._angleW;
            _angleH = setData._angleH;
            _eye_x = setData._eye_x;
            _eye_y = setData._eye_y;
            _eye_z = setData._eye_z;
            _fov = setData._fov;
            _roll = setData._roll;
            _perspectiveType = setData._perspectiveType;
            _perspectiveCenterType = setData._perspectiveCenterType;
            _FakePers_Start = setData._FakePers_Start;
            _FakePers_End = setData._FakePers_End;
            _FakePers_StartFOV = setData._FakePers_StartFOV;
            _FakePers_EndFOV = setData._FakePers_EndFOV;
            _FakePers_CenterX = setData._FakePers_CenterX;
            _FakePers_CenterY = setData._FakePers_CenterY;
            _FakePers_CenterZ = setData._FakePers_CenterZ;
            _RealPers_Far = setData._RealPers_Far;
            _RealPers_Range = setData._RealPers_Range;
            _LensPers_Range = setData._LensPers_Range;
        }

        /// <summary>
        /// MemberwiseClone is enough for the camera values because every property here is a float
        /// or an enum, so the copy shares none of them with this object.
        /// </summary>
        public CameraTagData CloneShallow()
        {
            return (CameraTagData)this.MemberwiseClone();
        }


    }
}
