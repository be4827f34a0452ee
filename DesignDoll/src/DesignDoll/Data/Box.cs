/*
 * Holds up to 50 oriented boxes as parallel per-slot lists: centre, half-lengths, three axis
 * vectors, an in-use flag and a selection flag, all indexed by the same slot number. Each list
 * except the selection flags is exposed through a ReadOnlyCollection wrapper, so outside code
 * reads the live private lists but cannot change them. Selection changes are not written to
 * _SelectFlg directly; they go through AllData.SpeedSettingListReady and SpeedSettingList, which
 * name the field.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Collections.ObjectModel;

namespace DesignDoll
{
    [Serializable()]
    public class BoxTagData : Data
    {
        //ボックスの中心 長さX,Y,Z
        private List<Vector3> _basePositionData { get; set; } //読み込みの時にリストにデータが含まれていなかったので、privateにしてpublicに対応したリストを作成

        public ReadOnlyCollection<Vector3> basePositionData { get; protected set; }

        //ボックスの長さ X,Y,Z 基礎値は半分の値を基礎とする
        private List<Vector3> _lengthData { get; set; }

        public ReadOnlyCollection<Vector3> lengthData { get; protected set; }
        //ボックスの方向 方向ベクトル正規化されてないといけない
        private List<Vector3> _axisX { get; set; }

        public ReadOnlyCollection<Vector3> axisX { get; protected set; }

        private List<Vector3> _axisY { get; set; }

        public ReadOnlyCollection<Vector3> axisY { get; protected set; }

        private List<Vector3> _axisZ { get; set; }

        public ReadOnlyCollection<Vector3> axisZ { get; protected set; }

        //ボックスは存在するかどうか。存在していない場合は処理しない
        private List<bool> _useData { get; set; }

        public ReadOnlyCollection<bool> useData { get; protected set; }

        /// <summary>
        /// Per-slot selection state. It has no read-only view and is read only through
        /// GetSelectBoxFlg and GetSelectFlg_Undo.
        /// </summary>
        private List<bool> _SelectFlg { get; set; }

        public override void CheckOldVersion(int version)
        {
            //フラグがNULLの時は、数を合わせて作っておく
            if (_SelectFlg == null)
            {
                _SelectFlg = new List<bool>();
                // 50 matches the slot count the constructor builds for every other list; a shorter
                // list would make the index lookups below throw for higher slots.
                for (int i = 0; i < 50; i++)
                {
                    _SelectFlg.Add(false);
                }
            }
        }

        public BoxTagData()
            : base(PropertyWindowType.BOX) {

            _basePositionData = new List<Vector3>();
            _lengthData = new List<Vector3>();
            _axisX = new List<Vector3>();
            _axisY = new List<Vector3>();
            _axisZ = new List<Vector3>();
            _useData = new List<bool>();
            _SelectFlg = new List<bool>();

            //0で初期化しているとスケールの掛け算が狂うから、初期値を入れておく
            Vector3 size = new Vector3(1, 1, 1);
            // Every slot starts unused at the origin with length 1 on each axis and axes (1,0,0),
            // (0,1,0), (0,0,1), which is an unrotated box.
            for (int i = 0; i < 50; i++)
            {
                _basePositionData.Add(Vector3.Zero);
                _lengthData.Add(size);
                _axisX.Add(Vector3.Right);
                _axisY.Add(Vector3.Up);
                _axisZ.Add(Vector3.Backward);
                _useData.Add(false);
                _SelectFlg.Add(false);
            }

            // ReadOnlyCollection wraps rather than copies, so these views keep showing any later
            // change to the private lists.
            basePositionData = new ReadOnlyCollection<Vector3>(_basePositionData);
            lengthData = new ReadOnlyCollection<Vector3>(_lengthData);
            axisX = new ReadOnlyCollection<Vector3>(_axisX);
            axisY = new ReadOnlyCollection<Vector3>(_axisY);
            axisZ = new ReadOnlyCollection<Vector3>(_axisZ);
            useData = new ReadOnlyCollection<bool>(_useData);

        }

        /// <summary>
        /// True only when the slot is both selected and in use, so a selected but unused slot reads
        /// false. The index must be 0 to 49 or the list indexer throws.
        /// </summary>
        public bool GetSelectBoxFlg(int index)
        {
            return _SelectFlg[index] && _useData[index];
        }

        public bool GetSelectFlg_Undo(int index)
        {
            return _SelectFlg[index];
        }

        /// <summary>
        /// Returns true and issues the write only when the value would change. For example, setting
        /// true on a slot that is already true returns false and does nothing.
        /// </summary>
        public bool SetSelectFlg(int index, bool set)
        {
            if (_SelectFlg[index] != set)
            {
                AllData.SpeedSettingListReady(this, "_SelectFlg");
                AllData.SpeedSettingList<bool>(index, set);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Toggles unconditionally, using the current value to compute the new one.
        /// </summary>
        public void ChangeSelectFlg(int index)
        {
            AllData.SpeedSettingListReady(this, "_SelectFlg");
            AllData.SpeedSettingList<bool>(index, !_SelectFlg[index]);
        }

    }
}
