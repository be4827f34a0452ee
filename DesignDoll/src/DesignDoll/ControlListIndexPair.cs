namespace DesignDoll
{
    /// <summary>
    /// オブジェクトのポーズタグのコントローラー番号
    /// </summary>
    public class ControlListIndexPair
    {
        public UC_ObjectListNode ObjectNode { get; private set; }
        public PoseTagData poseTagData { get; private set; }
        public int ControlIndex { get; private set; }

        public ControlListIndexPair(UC_ObjectListNode objectNode, PoseTagData poseTagData, int controlIndex)
        {
            ObjectNode = objectNode;
            this.poseTagData = poseTagData;
            ControlIndex = controlIndex;
        }
    }
}
