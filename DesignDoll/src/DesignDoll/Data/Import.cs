using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PipelineLibrary;

namespace DesignDoll
{
    [Serializable()]
    public class ImportTagData : Data
    {
        //objの頂点
        public List<Vector3> positionList;
        //面 (キー=頂点数、値=面毎に並べた頂点番号)
        public Dictionary<int, List<int>> polyList;

        //XNBフォーマット変更前のデータ (読み込み時にpositionList/polyListへ変換される)
        public VertexPositionNormalTexture[] vList;
        public int[] iList;

        public Vector3 MinLen { get; protected set; }
        public Vector3 MaxLen { get; protected set; }

        //追従ボーン(貼り付け時はワールド)からの位置と回転
        public QuatTransform localOffset { get; protected set; }
        public string Scale { get; protected set; }
        public string Smooth { get; protected set; }
        public bool CollisionFlg { get; protected set; }
        //貼り付け
        public bool FreezeFlg { get; protected set; }
        public int FollowBone { get; protected set; }

        [NonSerialized]
        public Matrix DrawMat, ManipulatorDrawMat;
        [NonSerialized]
        public QuatTransform oldLocalOffset;
        [NonSerialized]
        public bool? tempFreezeFlg;
        [NonSerialized]
        public string tempSmooth;
        [NonSerialized]
        public List<VertexPositionNormalTexture> tempSmoothVertexList;
        [NonSerialized]
        public VertexBuffer tempSmoothVB;
        [NonSerialized]
        public List<Vector3> tempNormalList;
        [NonSerialized]
        public List<float> tempTriangleAreaList;
        [NonSerialized]
        public List<int> tempVertex2IndexTable;
        [NonSerialized]
        public Dictionary<int, List<int>> tempIndex2FaceTable;

        public override void CheckOldVersion(int version)
        {
        }

        public ImportTagData()
            : base(PropertyWindowType.IMPORT)
        {
            localOffset = new QuatTransform(Quaternion.Identity, Vector3.Zero);
            Scale = "1";
            Smooth = "35";
            CollisionFlg = true;
            FollowBone = 1;
        }
    }
}
