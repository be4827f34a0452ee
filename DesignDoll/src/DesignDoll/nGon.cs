using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DesignDoll
{
    /// <summary>
    /// 5角形以上のポリゴンを三角形に分割するクラス(凹んだポリゴンにも対応する耳切り法)
    /// </summary>
    public static class nGon
    {
        /// <summary>
        /// key角形が並んだリストを三角形に分割してインポートモデルの頂点に登録する
        /// </summary>
        public static void SetTriangleList(ImportTagData tagData, List<int> polygon, int key, ref int totalFaceCount)
        {
            for (int i = 0; i + key <= polygon.Count; i += key)
            {
                List<int> triangles = Triangulate(tagData.positionList, polygon.GetRange(i, key));
                for (int t = 0; t < triangles.Count; t += 3)
                {
                    PropertyWindow_Import.setVertexPositionNormalTexture(tagData, triangles[t], triangles[t + 1], triangles[t + 2], false, ref totalFaceCount);
                }
            }
        }

        /// <summary>
        /// 外周の頂点番号loopを三角形に分割し、頂点番号を3つずつ並べて返す(向きはloopと同じ)
        /// </summary>
        private static List<int> Triangulate(IList<Vector3> positions, IList<int> loop)
        {
            List<int> rest = new List<int>(loop);
            List<int> result = new List<int>();

            //ポリゴンの法線(Newell法)
            Vector3 normal = Vector3.Zero;
            for (int i = 0; i < rest.Count; i++)
            {
                normal += Vector3.Cross(positions[rest[i]], positions[rest[(i + 1) % rest.Count]]);
            }

            while (rest.Count > 3)
            {
                //耳が見つからない(潰れたポリゴン)ときは先頭を切る
                int ear = 0;
                for (int i = 0; i < rest.Count; i++)
                {
                    if (IsEar(positions, rest, i, normal))
                    {
                        ear = i;
                        break;
                    }
                }
                result.Add(rest[(ear + rest.Count - 1) % rest.Count]);
                result.Add(rest[ear]);
                result.Add(rest[(ear + 1) % rest.Count]);
                rest.RemoveAt(ear);
            }
            result.AddRange(rest);
            return result;
        }

        private static bool IsEar(IList<Vector3> positions, List<int> rest, int i, Vector3 normal)
        {
            int n = rest.Count;
            Vector3 a = positions[rest[(i + n - 1) % n]];
            Vector3 b = positions[rest[i]];
            Vector3 c = positions[rest[(i + 1) % n]];

            //凸でない頂点は耳にならない
            if (Vector3.Dot(Vector3.Cross(b - a, c - b), normal) <= 0)
            {
                return false;
            }

            //三角形の中に他の頂点が入っていたら耳ではない
            for (int j = 0; j < n; j++)
            {
                if (j == i || j == (i + n - 1) % n || j == (i + 1) % n)
                {
                    continue;
                }
                Vector3 p = positions[rest[j]];
                if (Vector3.Dot(Vector3.Cross(b - a, p - a), normal) >= 0
                    && Vector3.Dot(Vector3.Cross(c - b, p - b), normal) >= 0
                    && Vector3.Dot(Vector3.Cross(a - c, p - c), normal) >= 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
