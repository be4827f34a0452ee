using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Collections.ObjectModel;

namespace DesignDoll
{
    [Serializable()]
    public class ScaleTagData : Data
    {
        //ボーン毎の太さX,Y 長さZ
        private List<Vector3> _scaleData { get; set; }

        public ReadOnlyCollection<Vector3> scaleData { get; protected set; }

        //ボーン毎の開始位置のオフセット(X,Yは横、Zは骨の方向)
        private List<Vector3> _startOffsetData { get; set; }

        public ReadOnlyCollection<Vector3> startOffsetData { get; protected set; }

        //ボーン毎の終了位置のオフセット(Zのみ)
        private List<Vector3> _endOffsetData { get; set; }

        public ReadOnlyCollection<Vector3> endOffsetData { get; protected set; }

        public override void CheckOldVersion(int version)
        {
        }

        public ScaleTagData()
            : base(PropertyWindowType.SCALE)
        {
            _scaleData = new List<Vector3>();
            _startOffsetData = new List<Vector3>();
            _endOffsetData = new List<Vector3>();

            //0で初期化しているとスケールの掛け算が狂うから、初期値を入れておく
            for (int i = 0; i < Contents.baseBoneData.BoneCount; i++)
            {
                _scaleData.Add(Vector3.One);
                _startOffsetData.Add(Vector3.Zero);
                _endOffsetData.Add(Vector3.Zero);
            }

            scaleData = new ReadOnlyCollection<Vector3>(_scaleData);
            startOffsetData = new ReadOnlyCollection<Vector3>(_startOffsetData);
            endOffsetData = new ReadOnlyCollection<Vector3>(_endOffsetData);
        }
    }
}
