/*
 * Measures a model's height in head units by skinning the base mesh with the node's scale settings
 * and reading the Y extents of face and left-foot vertices. The scaled bind pose gets its scale
 * offsets applied before the skin matrices are built. Each call that passes the model check
 * overwrites all three public fields together.
 */
using Microsoft.Xna.Framework;
using PipelineLibrary;

namespace DesignDoll
{
	public class ModelSize
	{
		public float allHeight = 0;
		public float faceHeight = 0;
		public float headsHigh = 0;

		public void Recalculation(UC_ObjectListNode o)
		{
			if (o == null || o.type != PropertyWindowType.MODEL) { return; }

			float bodyTop = float.MaxValue;
			float faceTop = float.MinValue;
			float bodyBottom = float.MaxValue;

			var p = Contents.baseModel.Meshes[0].MeshParts[0];

			QuatTransform[] transform = ObjectListNodeMath.ScaledBindPose(Contents.baseBoneData, o.scaleData, o.scaleStartOffsetData, o.scaleEndOffsetData);
			Matrix[] matrix = new Matrix[Contents.baseBoneData.BoneCount];

			// ScaleOffsetを計算する
			PropertyWindowAdmin.SetScaleOffset(o, transform, transform);

			ObjectListNodeMath.SkinMatrices(Contents.InverseBindPoseMatrix, o.scaleData, transform, matrix);

			var vertexData = o.GetVertexData_read();

			// ClickPartsList is indexed by vertex, in step with the mesh part's vertex order.
			for (int i = 0; i < p.NumVertices; i++)
			{
				if (ModelParts.ClickPartsList[i] != ModelParts.ClickParts.Face && ModelParts.ClickPartsList[i] != ModelParts.ClickParts.L_Foot) { continue; }

				var v = vertexData[i].Position;
				// new Matrix() is all zeros, so m becomes only the weighted sum of up to four bone
				// matrices.
				var m = new Matrix();

				m = m + matrix[vertexData[i].BlendIndices_0] * vertexData[i].BlendWeight.X;
				m = m + matrix[vertexData[i].BlendIndices_1] * vertexData[i].BlendWeight.Y;
				m = m + matrix[vertexData[i].BlendIndices_2] * vertexData[i].BlendWeight.Z;
				m = m + matrix[vertexData[i].BlendIndices_3] * vertexData[i].BlendWeight.W;

				v = Vector3.Transform(v, m);

				// Face vertices give the face's lowest and highest Y, and left-foot vertices give
				// the overall bottom.
				if (ModelParts.ClickPartsList[i] == ModelParts.ClickParts.Face)
				{
					if (v.Y < bodyTop) { bodyTop = v.Y; }
					if (v.Y > faceTop) { faceTop = v.Y; }
				}
				else
				{
					if (v.Y < bodyBottom) { bodyBottom = v.Y; }
				}
			}

			allHeight = faceTop - bodyBottom;
			faceHeight = faceTop - bodyTop;
			// E.g. a face from 140 to 160 and a foot bottom at 0 give allHeight 160, faceHeight 20
			// and headsHigh 8.
			headsHigh = allHeight / faceHeight;
		}
	}
}
