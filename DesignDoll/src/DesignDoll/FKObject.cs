using Microsoft.Xna.Framework;
using System;

namespace DesignDoll
{
    /// <summary>
    /// 1本のボーンのユーザー回転を操作するコントローラー
    /// </summary>
    [Serializable]
    public class FKObject : ControlObject
    {
        public FKObject(int bone)
            : base(ControlType.FK, Vector3.One, bone, Quaternion.Identity)
        {
            RootBone = bone;
        }
    }
}
