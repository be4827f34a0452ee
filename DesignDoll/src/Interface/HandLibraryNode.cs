/*
 * Serializable record of one hand library entry: file name, thumbnail bytes, and bend values for
 * one hand, half of HAND_BEND_COUNT.
 */
using System;
using DesignDoll;

namespace Interface
{
    [Serializable]
    class HandLibraryNode
    {
        public float[] BendRangeList;
        public string fileName;
        public byte[] thumbnail;



        public HandLibraryNode(string fileName)
        {
            this.fileName = fileName;
            BendRangeList = new float[HandTagData.HAND_BEND_COUNT / 2];
        }
    }
}
