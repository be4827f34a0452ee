using System;

namespace DesignDoll
{
    /// <summary>
    /// タグデータの基底 (AllDataに登録し、キーで参照する)
    /// </summary>
    [Serializable()]
    public abstract class Data
    {
        /// <summary>タグの種類</summary>
        public PropertyWindowType BaseDataType { get; private set; }
        /// <summary>有効</summary>
        public bool _enable { get; protected set; }
        /// <summary>ロック (AllData.SetDataで変更できない)</summary>
        public bool _protect { get; protected set; }
        /// <summary>表示名</summary>
        public string _tagName { get; protected set; }

        /// <summary>古いバージョンのファイルから読んだデータを補う</summary>
        public abstract void CheckOldVersion(int version);

        protected Data(PropertyWindowType type)
        {
            BaseDataType = type;
            _enable = true;
            _protect = false;
            _tagName = "";
        }
    }
}
