/*
 * Builds per-vertex tables for the base model at startup. Init calls Load, which either reads a
 * cached ModelPartsData file or, when the file is missing, has Save compute the tables by matching
 * vertex positions and write them. Init then uses ChangeVertexNumber to make a morphed copy of the
 * base vertices, with recomputed normals, for each morph key. It also classifies every base vertex
 * into MorphParts, ClickParts and DrawParts, plus hand and foot flags, from the VertexColors
 * entry. All state is static, so Init must run before other members are used.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.Runtime.Serialization;

using VertexC4D_baseModel = DesignDoll.VertexC4D_baseModel;
using VertexC4D_uvModel =DesignDoll.VertexC4D_uvModel;

namespace DesignDoll
{
	[Serializable]
	public class ModelParts
	{
		/// <summary>
		/// Base model vertices from the first mesh part; Load or Save fills this, and
		/// ChangeVertexNumber copies it once per morph key.
		/// </summary>
		static VertexC4D_baseModel[] VertexData_base;
		/// <summary>
		/// Maps "base" and each morph key to a full vertex array indexed like the base model's
		/// vertex buffer.
		/// </summary>
		public static Dictionary<string, VertexC4D_baseModel[]> vertexList;

		/// <summary>
		/// Five rows of morph key names, each starting with "base", filled in Init.
		/// </summary>
		public static string[][] targetModel;

		const int floatSize = 4;

		/// <summary>
		/// These five arrays are sized to the base mesh part's vertex count and are filled together
		/// in Init's loop, one entry per base vertex index.
		/// </summary>
		public static MorphParts[] MorphPartsList;
		public static ClickParts[] ClickPartsList;
		public static DrawParts[] DrawPartsList;
		public static bool[] HandFlgList;
		public static bool[] FootFlgList;

		/// <summary>
		/// Under the MeshVertices and VertexColors keys, entry 0 is an array over all morph
		/// vertices. For every other key, the int is a MeshVertices index, and element 0 of its
		/// array is that vertex's offset, so vertices missing from the map do not move.
		/// </summary>
		static Dictionary<string, Dictionary<int, Vector3[]>> morphList;



		/// <summary>
		/// None only marks an unassigned slot; Init throws if any vertex keeps it.
		/// </summary>
		public enum ClickParts
		{
			Face,
			Neck,
			Chest,
			L_Shoulder,
			R_Shoulder,
			Top_Stomach,
			Under_Stomach,
			Waist,
			L_UpperArm,
			R_UpperArm,
			L_Elbow,
			R_Elbow,
			L_LowerArm,
			R_LowerArm,
			L_Hand,
			R_Hand,
			L_UpperLeg,
			R_UpperLeg,
			L_Knee,
			R_Knee,
			L_LowerLeg,
			R_LowerLeg,
			L_Foot,
			R_Foot,
			None
		}

		/// <summary>
		/// Elbow, knee and shoulder click parts fold into a neighbouring draw part.
		/// </summary>
		public enum DrawParts
		{
			Face,
			Neck,
			Body,
			L_UpperArm,
			R_UpperArm,
			L_LowerArm,
			R_LowerArm,
			L_Hand,
			R_Hand,
			L_UpperLeg,
			R_UpperLeg,
			L_LowerLeg,
			R_LowerLeg,
			L_Foot,
			R_Foot,
			None
		}

		/// <summary>
		/// Chosen from a vertex color's X channel in steps of 0.25.
		/// </summary>
		public enum MorphParts
		{
			FACE,
			CHEST,
			STOMACH,
			ARM,
			LEG,
			NONE
		}

		/// <summary>
		/// Order matters here. data must exist before Load, because Save writes VertexTable into
		/// it. VertexTable must then be filled before ChangeVertexNumber and the color lookup read
		/// it.
		/// </summary>
		public static void Init(Interface.SplashScreen splash)
		{

			splash.ProgressMsg = "VertexTable";
			data = new ModelPartsData();


			var path = Interface.MainWindow.GetAppDataFilePath(Interface.MainWindow.GetAppDataFilePathType.start);

			// Deleting this cache file makes the next start rebuild it through Save.
			Load(path + @"\data3950_2.mpd");

			targetModel = new string[][]{new string[]{"base","F_realmale1","F_realmale2","F_anime1","F_anime2","F_anime3","F_anime4","F_anime5","F_anime6","F_anime7","F_maru","F_female1","F_majo","F_sankaku","F_era","F_ikemen","F_debu","F_realchild","F_gaikotu","F_kyuu","F_kirei","F_yokonaga","F_tubure","F_nendo","F_hosonaga","F_realfemale1"},
				new string[]{"base","bou","zundo","male","female","hosomacho","anime_male1","macho","machofemale","orc","garigari","rozin","goremu","anime_male2","figure1","himan","figure2","yojo","nendo","bust1","bust2","sumo","bust3","bust4"},
				new string[]{"base","bou","zundo","male","female","hosomacho","anime_male1","macho","machofemale","orc","garigari","rozin","goremu","anime_male2","figure1","himan","figure2","yojo","nendo","bust1","bust2","sumo"},
				new string[]{"base","bou","zundo","male","female","hosomacho","anime_male1","macho","machofemale","orc","garigari","rozin","goremu","anime_male2","figure1","himan"},
				new string[]{"base","bou","zundo","male","female","hosomacho","anime_male1","macho","machofemale","orc","garigari","rozin","goremu","anime_male2","figure1","himan","figure2"}
			};

			splash.ProgressMsg = "ChangeVertexNumber";
			// Dictionary.Add throws on a repeated key, so no morph key may also be named "base".
			vertexList.Add("base", VertexData_base);
			foreach (var item in morphList)
			{
				if (item.Key != "MeshVertices" && item.Key != "VertexColors")
				{
					vertexList.Add(item.Key, ChangeVertexNumber(item.Key));
				}
			}

			splash.ProgressMsg = "MorphPartsList";

			var meshParts = Contents.baseModel.Meshes[0].MeshParts[0];
			MorphPartsList = new MorphParts[Contents.baseModel.Meshes[0].MeshParts[0].NumVertices];
			ClickPartsList = new ClickParts[Contents.baseModel.Meshes[0].MeshParts[0].NumVertices];
			DrawPartsList = new DrawParts[Contents.baseModel.Meshes[0].MeshParts[0].NumVertices];
			HandFlgList = new bool[Contents.baseModel.Meshes[0].MeshParts[0].NumVertices];
			FootFlgList = new bool[Contents.baseModel.Meshes[0].MeshParts[0].NumVertices];

			// Colors of all morph vertices; each base vertex reaches its color through
			// VertexTable.
			var v = morphList["VertexColors"][0];

			// Ends as the byte offset of the last BlendIndices element in the declaration, or 0 if
			// there is none.
			var element = 0;
			foreach(var item in Contents.baseModel.Meshes[0].MeshParts[0].VertexBuffer.VertexDeclaration.GetVertexElements()) {
				if (item.VertexElementUsage == VertexElementUsage.BlendIndices) {
					element = item.Offset;
				}
			}
			// This local holds the vertex stride in bytes and hides the class constant, so element
			// + i * floatSize is the first blend index byte of vertex i; with stride 64 and offset
			// 48, vertex 3 reads byte 240.
			var floatSize = Contents.baseModel.Meshes[0].MeshParts[0].VertexBuffer.VertexDeclaration.VertexStride;
			var byteColors = new byte[meshParts.VertexBuffer.VertexDeclaration.VertexStride * Contents.baseModel.Meshes[0].MeshParts[0].NumVertices];
			meshParts.VertexBuffer.GetData<byte>(byteColors);
			for (int i = 0; i < MorphPartsList.Length; i++)
			{
				// Base vertex i is classified by the color of its matched morph vertex.
				var target = v[data.VertexTable[i]];
				// Only exact X values of 0, 0.25, 0.5, 0.75 and 1 are accepted; any other value
				// throws.
				if (target.X == 0) { MorphPartsList[i] = MorphParts.FACE; }
				else if (target.X == 0.25f) { MorphPartsList[i] = MorphParts.CHEST; }
				else if (target.X == 0.5f) { MorphPartsList[i] = MorphParts.STOMACH; }
				else if (target.X == 0.75f) { MorphPartsList[i] = MorphParts.ARM; }
				else if (target.X == 1.0f) { MorphPartsList[i] = MorphParts.LEG; }
				else { throw new ApplicationException("parts color error"); }

				ClickPartsList[i] = ClickParts.None;
				switch (MorphPartsList[i])
				{
					case MorphParts.FACE:
						ClickPartsList[i] = ClickParts.Face;
						break;
					case MorphParts.CHEST:
						// For CHEST, a Z of 0 gives neck, 1 gives chest and 0.5 gives a shoulder;
						// any other Z leaves None, which throws below.
						if (target.Z == 0.0f) { ClickPartsList[i] = ClickParts.Neck; }
						else if (target.Z == 1.0f) { ClickPartsList[i] = ClickParts.Chest; }
						else if (target.Z == 0.5f)
						{
							// A Y of 0 means the left side and any other Y the right side; every
							// branch below uses the same rule.
							if (target.Y == 0) { ClickPartsList[i] = ClickParts.L_Shoulder; }
							else { ClickPartsList[i] = ClickParts.R_Shoulder; }
						}
						break;
					case MorphParts.STOMACH:
						if (target.Z == 0.0f) { ClickPartsList[i] = ClickParts.Top_Stomach; }
						else if (target.Z == 0.5f) { ClickPartsList[i] = ClickParts.Under_Stomach; }
						else if (target.Z == 1.0f) { ClickPartsList[i] = ClickParts.Waist; }
						break;
					case MorphParts.ARM:
						// Arm vertices step along Z in quarters from shoulder (0) to hand (1);
						// e.g. Z 0.75 with Y 0.5 gives R_LowerArm.
						if (target.Z == 0.0f)
						{
							if (target.Y == 0) { ClickPartsList[i] = ClickParts.L_Shoulder; }
							else { ClickPartsList[i] = ClickParts.R_Shoulder; }
						}
						else if (target.Z == 0.25f)
						{
							if (target.Y == 0) { ClickPartsList[i] = ClickParts.L_UpperArm; }
							else { ClickPartsList[i] = ClickParts.R_UpperArm; }
						}
						else if (target.Z == 0.5f)
						{
							if (target.Y == 0) { ClickPartsList[i] = ClickParts.L_Elbow; }
							else { ClickPartsList[i] = ClickParts.R_Elbow; }
						}
						else if (target.Z == 0.75f)
						{
							if (target.Y == 0) { ClickPartsList[i] = ClickParts.L_LowerArm; }
							else { ClickPartsList[i] = ClickParts.R_LowerArm; }
						}
						else if (target.Z == 1.0f)
						{
							if (target.Y == 0) { ClickPartsList[i] = ClickParts.L_Hand; }
							else { ClickPartsList[i] = ClickParts.R_Hand; }
						}
						break;
					case MorphParts.LEG:
						// Legs have no Z 0 case, so a leg vertex with Z 0 stays None and throws.
						if (target.Z == 0.25f)
						{
							if (target.Y == 0) { ClickPartsList[i] = ClickParts.L_UpperLeg; }
							else { ClickPartsList[i] = ClickParts.R_UpperLeg; }
						}
						else if (target.Z == 0.5f)
						{
							if (target.Y == 0) { ClickPartsList[i] = ClickParts.L_Knee; }
							else { ClickPartsList[i] = ClickParts.R_Knee; }
						}
						else if (target.Z == 0.75f)
						{
							if (target.Y == 0) { ClickPartsList[i] = ClickParts.L_LowerLeg; }
							else { ClickPartsList[i] = ClickParts.R_LowerLeg; }
						}
						else if (target.Z == 1.0f)
						{
							if (target.Y == 0) { ClickPartsList[i] = ClickParts.L_Foot; }
							else { ClickPartsList[i] = ClickParts.R_Foot; }
						}
						break;
				}

				// Every vertex must get a click part; any unmatched color combination stops
				// startup here.
				if (ClickPartsList[i] == ClickParts.None) { throw new System.ApplicationException("parts color error"); }

				DrawPartsList[i] = DrawParts.None;
				switch(ClickPartsList[i]) {
					case ClickParts.Face:
						DrawPartsList[i] = DrawParts.Face;
						break;
					case ClickParts.Neck:
						DrawPartsList[i] = DrawParts.Neck;
						break;
					case ClickParts.Chest:
					case ClickParts.Top_Stomach:
					case ClickParts.Under_Stomach:
					case ClickParts.Waist:
						DrawPartsList[i] = DrawParts.Body;
						break;
					case ClickParts.L_UpperArm:
						DrawPartsList[i] = DrawParts.L_UpperArm;
						break;
					case ClickParts.R_UpperArm:
						DrawPartsList[i] = DrawParts.R_UpperArm;
						break;
					case ClickParts.L_LowerArm:
						DrawPartsList[i] = DrawParts.L_LowerArm;
						break;
					case ClickParts.R_LowerArm:
						DrawPartsList[i] = DrawParts.R_LowerArm;
						break;
					case ClickParts.L_Hand:
						DrawPartsList[i] = DrawParts.L_Hand;
						break;
					case ClickParts.R_Hand:
						DrawPartsList[i] = DrawParts.R_Hand;
						break;
					case ClickParts.L_UpperLeg:
						DrawPartsList[i] = DrawParts.L_UpperLeg;
						break;
					case ClickParts.R_UpperLeg:
						DrawPartsList[i] = DrawParts.R_UpperLeg;
						break;
					case ClickParts.L_LowerLeg:
						DrawPartsList[i] = DrawParts.L_LowerLeg;
						break;
					case ClickParts.R_LowerLeg:
						DrawPartsList[i] = DrawParts.R_LowerLeg;
						break;
					case ClickParts.L_Foot:
						DrawPartsList[i] = DrawParts.L_Foot;
						break;
					case ClickParts.R_Foot:
						DrawPartsList[i] = DrawParts.R_Foot;
						break;

					// Elbow and knee vertices go to the lower segment only when their first blend
					// index byte equals that joint's fixed number; any other value puts them in
					// the upper segment.
					case ClickParts.L_Elbow:
						if(byteColors[element + i * floatSize] == 11) {
							DrawPartsList[i] = DrawParts.L_LowerArm;
						} else {
							DrawPartsList[i] = DrawParts.L_UpperArm;
						}
						break;
					case ClickParts.R_Elbow:
						if (byteColors[element + i * floatSize] == 16) {
							DrawPartsList[i] = DrawParts.R_LowerArm;
						} else {
							DrawPartsList[i] = DrawParts.R_UpperArm;
						}
						break;
					case ClickParts.L_Knee:
						if(byteColors[element + i * floatSize] == 20) {
							DrawPartsList[i] = DrawParts.L_LowerLeg;
						} else {
							DrawPartsList[i] = DrawParts.L_UpperLeg;
						}
						break;
					case ClickParts.R_Knee:
						if(byteColors[element + i * floatSize] == 24) {
							DrawPartsList[i] = DrawParts.R_LowerLeg;
						} else {
							DrawPartsList[i] = DrawParts.R_UpperLeg;
						}
						break;

					// A shoulder vertex colored ARM draws with the upper arm; one colored CHEST
					// draws with the body.
					case ClickParts.L_Shoulder:
						if(MorphPartsList[i] == MorphParts.ARM) {
							DrawPartsList[i] = DrawParts.L_UpperArm;
						} else {
							DrawPartsList[i] = DrawParts.Body;
						}
						break;

					case ClickParts.R_Shoulder:
						if (MorphPartsList[i] == MorphParts.ARM) {
							DrawPartsList[i] = DrawParts.R_UpperArm;
						} else {
							DrawPartsList[i] = DrawParts.Body;
						}
						break;
				}
				if (DrawPartsList[i] == DrawParts.None) { throw new System.ApplicationException("parts color error"); }

				// True for a hand on either side; the foot flag below follows the same rule.
				HandFlgList[i] = ClickPartsList[i] == ClickParts.L_Hand || ClickPartsList[i] == ClickParts.R_Hand;
				FootFlgList[i] = ClickPartsList[i] == ClickParts.L_Foot || ClickPartsList[i] == ClickParts.R_Foot;
			}
		}




		/// <summary>
		/// Three 16-bit indexes, the same width as the index buffer read in ChangeVertexNumber.
		/// </summary>
		public struct UVHitTestIndex
		{
			public ushort index0;
			public ushort index1;
			public ushort index2;

			public UVHitTestIndex(ushort index0, ushort index1, ushort index2)
			{
				this.index0 = index0;
				this.index1 = index1;
				this.index2 = index2;
			}
		}

		/// <summary>
		/// When the file is missing, Save fills the same static fields and writes the file, so
		/// returning right after it leaves the same state as a read. Otherwise the vertex data
		/// comes from the models and only the tables come from disk, replacing data with the
		/// deserialized object.
		/// </summary>
		public static void Load(string path)
		{

			if (!File.Exists(path))
			{
				Save(path);
				return;
			}


			morphList = (Dictionary<string, Dictionary<int, Vector3[]>>)Contents.morphingModel.Tag;
			vertexList = new Dictionary<string, VertexC4D_baseModel[]>();

			VertexData_base = new VertexC4D_baseModel[Contents.baseModel.Meshes[0].MeshParts[0].NumVertices];
			Contents.baseModel.Meshes[0].MeshParts[0].VertexBuffer.GetData<VertexC4D_baseModel>(VertexData_base);


			var serializer = new DataContractSerializer(typeof(ModelPartsData));
			var fs = new FileStream(path, FileMode.Open);
			data = (ModelPartsData)serializer.ReadObject(fs);

			fs.Close();
		}

		/// <summary>
		/// Recomputes both tables from vertex positions and overwrites the file at path.
		/// ModelParts.data must already exist, because its arrays are replaced in place.
		/// </summary>
		public static void Save(string path)
		{
			morphList = (Dictionary<string, Dictionary<int, Vector3[]>>)Contents.morphingModel.Tag;
			vertexList = new Dictionary<string, VertexC4D_baseModel[]>();

			VertexData_base = new VertexC4D_baseModel[Contents.baseModel.Meshes[0].MeshParts[0].NumVertices];
			Contents.baseModel.Meshes[0].MeshParts[0].VertexBuffer.GetData<VertexC4D_baseModel>(VertexData_base);

			ModelParts.data.VertexTable = new int[Contents.baseModel.Meshes[0].MeshParts[0].NumVertices];

			var morphVertices = morphList["MeshVertices"][0];
			// vertexStatus lets each morph vertex be matched only once. Base vertices that share a
			// position therefore map, in buffer order, to distinct morph vertices, and the lookup
			// throws if the morph mesh has fewer copies of that position.
			var vertexStatus = new bool[morphVertices.Length];
			for (int i = 0; i < Contents.baseModel.Meshes[0].MeshParts[0].NumVertices; i++) {
				ModelParts.data.VertexTable[i] = GetEqualPositionVertex(morphVertices, vertexStatus, VertexData_base[i].Position);
			}

			//UVTABLE
			//uvModelの各頂点から見て、baseModelの番号を記録する！
			var targetVertexData = new VertexC4D_baseModel[Contents.baseModel.Meshes[0].MeshParts[0].NumVertices];
			var uvVertexData = new VertexC4D_uvModel[Contents.uvModel.Meshes[0].MeshParts[0].NumVertices];
			Contents.baseModel.Meshes[0].MeshParts[0].VertexBuffer.GetData<VertexC4D_baseModel>(targetVertexData);
			Contents.uvModel.Meshes[0].MeshParts[0].VertexBuffer.GetData<VertexC4D_uvModel>(uvVertexData);

			// Each uv-model vertex gets the index of the first base vertex at its position; with
			// no once-flag here, repeated positions all map to that same base vertex.
			ModelParts.data.ChangeUVTable = new int[uvVertexData.Length];
			{
				for(int i = 0; i < uvVertexData.Length; i++)
				{
					ModelParts.data.ChangeUVTable[i] = GetEqualPositionVertex(targetVertexData, uvVertexData[i].Position);
				}
			}


			var serializer = new DataContractSerializer(typeof(ModelPartsData));
			var fs = new FileStream(path, FileMode.Create);
			serializer.WriteObject(fs, ModelParts.data);
			fs.Close();
		}

		/// <summary>
		/// Returns a copy of the base vertices with positions taken from MeshVertices through
		/// VertexTable, plus the key's offset where one exists; e.g. (1, 2, 0) with offset (0, 0.5,
		/// 0) becomes (1, 2.5, 0). Other vertex fields stay as in the base, and normals are rebuilt
		/// from the triangles.
		/// </summary>
		public static VertexC4D_baseModel[] ChangeVertexNumber(string key)
		{
			VertexC4D_baseModel[] data_base = new VertexC4D_baseModel[VertexData_base.Length];
			VertexData_base.CopyTo(data_base, 0);
			for (int i = 0; i < Contents.baseModel.Meshes[0].MeshParts[0].NumVertices; i++)
			{
				int vertexNo = ModelParts.data.VertexTable[i];

				var meshVertex = morphList["MeshVertices"][0][vertexNo];
				if (morphList[key].ContainsKey(vertexNo))
				{
					meshVertex.X += morphList[key][vertexNo][0].X;
					meshVertex.Y += morphList[key][vertexNo][0].Y;
					meshVertex.Z += morphList[key][vertexNo][0].Z;
				}
				data_base[i].Position = meshVertex;
				// Zeroed so that the triangle loop can add into it.
				data_base[i].Normal = Vector3.Zero;
			}

			var meshPart = Contents.baseModel.Meshes[0].MeshParts[0];

			// ゲームに渡すデータを作るのがここまで

			// 法線の計算を行います。
			var indexBuffer = meshPart.IndexBuffer;
			var indexes = new UInt16[indexBuffer.IndexCount];
			indexBuffer.GetData<UInt16>(indexes);
			// Reads the part as a triangle list of consecutive index triples from the start of the
			// buffer, so 100 primitives use indexes 0 to 299.
			var primitiveCount = meshPart.PrimitiveCount * 3;
			for (var i = 0; i < primitiveCount; i += 3)
			{
				var j = indexes[i + 0];
				var k = indexes[i + 1];
				var l = indexes[i + 2];

				// The face normal comes from the two edges leaving k and is normalized before
				// being added, so each adjacent triangle counts equally whatever its area.
				var normal = Vector3.Normalize(Vector3.Cross(data_base[j].Position - data_base[k].Position, data_base[l].Position - data_base[k].Position));
				data_base[j].Normal += normal;
				data_base[k].Normal += normal;
				data_base[l].Normal += normal;
			}
			for (int i = 0; i < meshPart.NumVertices; i++)
			{
				// Normalizing the sum gives each vertex the average direction of its adjacent
				// faces.
				data_base[i].Normal = Vector3.Normalize(data_base[i].Normal);
			}

			return data_base;
		}

		/// <summary>
		/// VertexTable maps a base vertex index to a MeshVertices index; ChangeUVTable maps a
		/// uv-model vertex index to a base vertex index.
		/// </summary>
		public static ModelPartsData data;

		/// <summary>
		/// Linear search for the first unused vertex within 1e-5 on every axis; it marks that
		/// vertex used and returns its index, or throws when none is left.
		/// </summary>
		static int GetEqualPositionVertex(Vector3[] vList, bool[] vListOnceFlg, Vector3 v)
		{
			for (int i = 0; i < vList.Length; i++)
			{
				if (vListOnceFlg[i]) continue;
				if (Math.Abs(vList[i].X - v.X) < 1e-05f
					&& Math.Abs(vList[i].Y - v.Y) < 1e-05f
					&& Math.Abs(vList[i].Z - v.Z) < 1e-05f) {

					vListOnceFlg[i] = true;
					return i;
				}
			}
			throw new ApplicationException("not found vertex");
		}
		/// <summary>
		/// Returns the first vertex whose Euclidean distance from v is under 1e-5, and throws if
		/// there is none.
		/// </summary>
		static int GetEqualPositionVertex(VertexC4D_baseModel[] vList, Vector3 v)
		{
			for (int i = 0; i < vList.Length; i++)
			{
				if ((vList[i].Position - v).Length() < 1e-05f)
				{
					return i;
				}
			}
			throw new ApplicationException("not found vertex");
		}
	}

	/// <summary>
	/// Read and written with DataContractSerializer, which under the Serializable attribute stores
	/// the class's fields.
	/// </summary>
	[Serializable]
	public class ModelPartsData
	{
		public int[] VertexTable;
		public int[] ChangeUVTable;
	}
}
