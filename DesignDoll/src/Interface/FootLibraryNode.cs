using System;
using DesignDoll;

namespace Interface
{
    [Serializable]
    class FootLibraryNode
    {
        public float[] BendRangeList;
        public string fileName;
        public byte[] thumbnail;



        public FootLibraryNode(string fileName)
        {
            this.fileName = fileName;
            BendRangeList = new float[FootTagData.FOOT_BEND_COUNT / 2];
        }
    }
}
