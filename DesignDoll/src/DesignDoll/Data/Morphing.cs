using System;
using System.Collections.Generic;

namespace DesignDoll
{
    [Serializable()]
    public class MorphingTagData : Data
    {
        //部位(ModelParts.MorphParts)毎、モーフターゲット毎の重み
        private List<List<float>> _morphingData { get; set; }

        public override void CheckOldVersion(int version)
        {
            //ターゲットが増えていたら0で補う
            for (int i = 0; i < ModelParts.targetModel.Length; i++)
            {
                if (_morphingData.Count <= i)
                {
                    _morphingData.Add(new List<float>());
                }
                while (_morphingData[i].Count < ModelParts.targetModel[i].Length)
                {
                    _morphingData[i].Add(0);
                }
            }
        }

        public MorphingTagData()
            : base(PropertyWindowType.MORPHING)
        {
            _morphingData = new List<List<float>>();
            CheckOldVersion(0);
        }

        public float GetMorphingData(int part, int target)
        {
            return _morphingData[part][target];
        }
    }
}
