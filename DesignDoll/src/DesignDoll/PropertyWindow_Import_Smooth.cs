/*
 * Builds the flat and smoothed triangle data for an imported model. setVertexPositionNormalTexture
 * appends one triangle to parallel lists on the tag: three vertices and three source indices, one
 * face normal and one area. It also records in tempIndex2FaceTable which triangles use each source
 * position. SetSmooth then gives each vertex an area-weighted average of its own triangle's normal
 * and the normals of neighbouring triangles that share the position and lie within the Smooth
 * angle.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using PipelineLibrary;
using System.Windows.Controls;
using Microsoft.Xna.Framework.Graphics;

namespace DesignDoll
{
    partial class PropertyWindow_Import : TagPropertyWindow
    {
        /// <summary>
        /// When invertFlg is false, the second and third corners are stored swapped and the normal
        /// is cross(v01, v02); when true, the order is kept and the cross product is reversed. The
        /// area is half the cross-product length either way; legs (1,0,0) and (0,1,0) give 0.5.
        /// totalFaceCount serves as this triangle's number and must line up with its position in
        /// tempNormalList.
        /// </summary>
        public static void setVertexPositionNormalTexture(ImportTagData tagData, int index0, int index1, int index2, bool invertFlg, ref int totalFaceCount)
        {
            VertexPositionNormalTexture vertexPosition0 = VertexPositionColorZero;
            VertexPositionNormalTexture vertexPosition1 = VertexPositionColorZero;
            VertexPositionNormalTexture vertexPosition2 = VertexPositionColorZero;
            Vector3 normal = Vector3.Zero;
            Vector3 easeVector01 = tagData.positionList[index1] - tagData.positionList[index0];
            Vector3 easeVector02 = tagData.positionList[index2] - tagData.positionList[index0];
            if (invertFlg)
            {
                vertexPosition0.Position = tagData.positionList[index0];
                vertexPosition1.Position = tagData.positionList[index1];
                vertexPosition2.Position = tagData.positionList[index2];
                normal = Vector3.Normalize( Vector3.Cross(easeVector02, easeVector01));
            }
            else
            {
                vertexPosition0.Position = tagData.positionList[index0];
                vertexPosition1.Position = tagData.positionList[index2];
                vertexPosition2.Position = tagData.positionList[index1];
                normal = Vector3.Normalize(Vector3.Cross(easeVector01, easeVector02));
            }

            vertexPosition0.Normal = normal;
            vertexPosition1.Normal = normal;
            vertexPosition2.Normal = normal;

            tagData.tempTriangleAreaList.Add(Vector3.Cross(easeVector01, easeVector02).Length() * 0.5f);

            tagData.tempSmoothVertexList.Add(vertexPosition0);
            tagData.tempSmoothVertexList.Add(vertexPosition1);
            tagData.tempSmoothVertexList.Add(vertexPosition2);

            tagData.tempNormalList.Add(normal);

            // Source indices are stored in the same order as the vertices, so entry i names the
            // position used by tempSmoothVertexList[i].
            if (invertFlg)
            {
                tagData.tempVertex2IndexTable.Add(index0);
                tagData.tempVertex2IndexTable.Add(index1);
                tagData.tempVertex2IndexTable.Add(index2);
            }
            else
            {
                tagData.tempVertex2IndexTable.Add(index0);
                tagData.tempVertex2IndexTable.Add(index2);
                tagData.tempVertex2IndexTable.Add(index1);
            }

            if (invertFlg)
            {
                setIndex2faceTable(tagData.tempIndex2FaceTable, index0, totalFaceCount);
                setIndex2faceTable(tagData.tempIndex2FaceTable, index1, totalFaceCount);
                setIndex2faceTable(tagData.tempIndex2FaceTable, index2, totalFaceCount);
            }
            else
            {
                setIndex2faceTable(tagData.tempIndex2FaceTable, index0, totalFaceCount);
                setIndex2faceTable(tagData.tempIndex2FaceTable, index2, totalFaceCount);
                setIndex2faceTable(tagData.tempIndex2FaceTable, index1, totalFaceCount);
            }
            totalFaceCount++;
        }

        /// <summary>
        /// Adds faceNum to the index's face list without duplicates, creating the list on first
        /// use.
        /// </summary>
        private static void setIndex2faceTable(Dictionary<int, List<int>> index2faceTable, int index, int faceNum)
        {
            if (index2faceTable.ContainsKey(index))
            {
                if (index2faceTable[index].Contains(faceNum) == false)
                {
                    index2faceTable[index].Add(faceNum);
                }
            }
            else
            {
                index2faceTable[index] = new List<int>() { faceNum };
            }
        }

        /// <summary>
        /// Returns at once when any required list is missing. tempSmooth records which Smooth value
        /// the normals were built with. The threshold is a cosine: Smooth 35 gives about 0.819, so
        /// a neighbour counts when its normal's dot with this face's normal is at least that.
        /// Smooth 0 admits only parallel faces, and 180 admits all of them. Exceptions are
        /// swallowed, and UpdateStopFlg is still cleared.
        /// </summary>
        public static void SetSmooth(ImportTagData tagData)
        {
            if ((tagData == null) || (tagData.tempVertex2IndexTable == null) || (tagData.tempNormalList == null) || (tagData.tempSmoothVertexList == null)) return;
            Interface.MainWindow.UpdateStopFlg = true;
            try
            {
                tagData.tempSmooth = tagData.Smooth;
                double angle = Math.Cos(MathHelper.ToRadians(DeepCopy.floatParse(tagData.Smooth, 35f)));
                for (int i = 0; i < tagData.tempVertex2IndexTable.Count; i++)
                {
                    // Three vertices per triangle, so vertex i belongs to triangle i / 3.
                    int faceNum = i / 3;
                    int index = tagData.tempVertex2IndexTable[i];
                    // The vertex's own face normal is weighted by that face's area, so larger
                    // faces pull the averaged normal harder.
                    Vector3 normal = tagData.tempNormalList[faceNum] * tagData.tempTriangleAreaList[faceNum];

                    foreach (int checkFaceNum in tagData.tempIndex2FaceTable[index])
                    {
                        if (faceNum == checkFaceNum) continue;
                        Vector3 otherNormal = tagData.tempNormalList[checkFaceNum];
                        if (!(Vector3.Dot(otherNormal, tagData.tempNormalList[faceNum]) >= angle)) continue;
                        normal += otherNormal * tagData.tempTriangleAreaList[checkFaceNum];
                    }

                    {
                        VertexPositionNormalTexture target = tagData.tempSmoothVertexList[i];
                        target.Normal = Vector3.Normalize(normal);
                        tagData.tempSmoothVertexList[i] = target;
                    }
                }
                // Clears the GPU buffer so Draw uploads the new normals.
                tagData.tempSmoothVB = null;
            }
            catch
            {
            }
            Interface.MainWindow.UpdateStopFlg = false;
        }
    }
}
