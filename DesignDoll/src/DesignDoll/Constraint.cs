/*
 * Limits bone rotations by reading the rotated Backward vector or yaw/pitch/roll angles out of a
 * quaternion, clamping them and building a new quaternion. NewConstraint hard-codes the limits for
 * fixed bone numbers in a static switch. Constraint keeps one ConstraintData per bone index,
 * filled through SetConstraint, and CheckQuaternion picks a limiting method by that data's type.
 * Bones never passed to SetConstraint come back unchanged. Most limiting paths return a rebuilt
 * rotation rather than a scaled copy of the input, so twist about the bone direction is lost
 * whenever a limit rebuilds it.
 */
using System;
using Microsoft.Xna.Framework;

namespace DesignDoll
{
	/// <summary>
	/// Quaternionの角度を制限するクラス。
	/// </summary>
	[Serializable]
	public class NewConstraint
	{
		/// <summary>
		/// Each case picks one of three limiters: a symmetric limit on all three angles, per-axis
		/// ranges, or a cone around a fixed direction; unlisted bone numbers return q untouched.
		/// </summary>
		public static Quaternion CheckQuaternion(Quaternion q, int boneNum)
		{
			switch(boneNum)
			{
			case 12://首
				return Check(q, MathHelper.ToRadians(100));
			case 17:
				return Check(q, MathHelper.ToRadians(100));

			case 21://右上腕
				// Per the argument order, pitch may go from -65° to 70°, yaw is forced to 0 and
				// roll may go from -25° to 55°; the left-side case below swaps the two roll
				// bounds.
				return Check(q, MathHelper.ToRadians(65), MathHelper.ToRadians(70), MathHelper.ToRadians(0), MathHelper.ToRadians(0), MathHelper.ToRadians(25), MathHelper.ToRadians(55));
			case 25://左上腕
				return Check(q, MathHelper.ToRadians(65), MathHelper.ToRadians(70), MathHelper.ToRadians(0), MathHelper.ToRadians(0), MathHelper.ToRadians(55), MathHelper.ToRadians(25));

			case 6://右太もも
				return Check(q, MathHelper.ToRadians(50));
			case 7://右脛
				return Check(q, MathHelper.ToRadians(60));
			case 2://おへそ
				return Check(q, MathHelper.ToRadians(75));
			case 3://上背中
				return Check(q, MathHelper.ToRadians(55));
			case 4://中背中
				return Check(q, MathHelper.ToRadians(40));
			case 5://下背中
				return Check(q, MathHelper.ToRadians(30));
			case 9://左肩
				// The cone axis is scaled to length 1.75, which CheckCircle turns into a
				// half-angle of acos(1.75 / 2), about 29°.
				return CheckCircle(q, Vector3.Normalize(new Vector3(-50, 0, 100)) * 1.75f);
			case 14://右肩
				return CheckCircle(q, Vector3.Normalize(new Vector3(50, 0, 100)) * 1.75f);

			default:
				return q;
			}
		}

		/// <summary>
		/// Extracts pitch from -M32 with Asin, then yaw and roll with Atan2, clamps each to ±angle
		/// and rebuilds the quaternion.
		/// </summary>
		static Quaternion Check(Quaternion q, float angle)
		{
			var m = Matrix.CreateFromQuaternion(q);
			var lt = MathHelper.ToRadians(80);
			var cy = -m.M32;
			var py = (float)Math.Asin(cy);
			var pz = (float)Math.Cos(py);
			// Keeping |pitch| at or below 80° keeps the cosine at or above about 0.17, so the
			// divisions below never divide by zero; it also caps the returned pitch at 80° even
			// when angle is larger.
			if (Math.Abs(py) > lt)
			{
				py = py < 0 ? -lt : lt;
				pz = (float)Math.Cos(py);
			}
			// pz is positive here, so dividing both Atan2 arguments by it leaves the yaw and roll
			// angles unchanged.
			var cx = m.M31 / pz;
			var cz = m.M33 / pz;
			var px = (float)Math.Atan2(cx, cz);
			var bz = m.M12 / pz;
			var bx = m.M22 / pz;
			var pzz = (float)Math.Atan2(bz, bx);

			py = Math.Min(Math.Max(py, -angle), angle);
			px = Math.Min(Math.Max(px, -angle), angle);
			pzz = Math.Min(Math.Max(pzz, -angle), angle);
			return Quaternion.CreateFromYawPitchRoll(px, py, pzz);
		}

		static Quaternion Check(Quaternion q, float minX, float maxX, float minY, float maxY, float minZ, float maxZ)
		{
			var m = Matrix.CreateFromQuaternion(q);
			var lt = MathHelper.ToRadians(80);
			var cy = -m.M32;
			var py = (float)Math.Asin(cy);
			var pz = (float)Math.Cos(py);
			if (Math.Abs(py) > lt)
			{
				py = py < 0 ? -lt : lt;
				pz = (float)Math.Cos(py);
			}
			var cx = m.M31 / pz;
			var cz = m.M33 / pz;
			var px = (float)Math.Atan2(cx, cz);
			var bz = m.M12 / pz;
			var bx = m.M22 / pz;
			var pzz = (float)Math.Atan2(bz, bx);

			// Lower bounds are negated, so each min argument is a magnitude: with minX 65° and
			// maxX 70°, a pitch of -80° becomes -65°.
			py = Math.Min(Math.Max(py, -minX), maxX);
			px = Math.Min(Math.Max(px, -minY), maxY);
			pzz = Math.Min(Math.Max(pzz, -minZ), maxZ);
			return Quaternion.CreateFromYawPitchRoll(px, py, pzz);
		}

		/// <summary>
		/// A unit vector m satisfies |m - c| ≤ 1 exactly when m·c ≥ |c|²/2, which is a cone of
		/// half-angle acos(|c|/2) around c.
		/// </summary>
		static Quaternion CheckCircle(Quaternion q, Vector3 circleCenter)
		{
			var m = Vector3.Transform(Vector3.Backward, q);
			if ((m - circleCenter).Length() > 1)
			{
				var circleCenterN = Vector3.Normalize(circleCenter);
				// Rotates the cone axis toward m by the half-angle, which gives the point on the
				// cone edge nearest m.
				var mm = Vector3.Transform(circleCenterN, Quaternion.CreateFromAxisAngle(Vector3.Normalize(Vector3.Cross(circleCenterN, m)), (float)Math.Acos(circleCenter.Length() * 0.5f)));
				var pitch = (float)Math.Acos(Vector3.Dot(Vector3.Backward, mm));
				var axis = Vector3.Normalize(Vector3.Cross(Vector3.Backward, mm));
				// Shortest-arc rotation from Backward to that edge point; any twist in q is
				// discarded.
				q = Quaternion.CreateFromAxisAngle(axis, pitch);
				return q;
			}
			else
			{
				return q;
			}
		}
	}

	/// <summary>
	/// Quaternionの角度を制限するクラス。
	/// </summary>
	[Serializable]
	public class Constraint
	{


		/// <summary>
		/// Indexed by bone number and sized by the constructor; setFlg marks which entries came
		/// from SetConstraint.
		/// </summary>
		ConstraintData[] List;
		bool[] setFlg;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="BoneCount">ボーンの数</param>
		public Constraint(int BoneCount)
		{
			List = new ConstraintData[BoneCount];
			setFlg = new bool[BoneCount];

			for (int i = 0; i < List.Length; i++)
			{
				List[i] = new ConstraintData();
				setFlg[i] = false;
			}
		}

		/// <summary>
		/// ボーンに制限を付けます。
		/// </summary>
		/// <param name="boneNum">ボーンはの番号</param>
		/// <param name="data">ボーンに付けるデータ</param>
		public void SetConstraint(int boneNum, ConstraintData data)
		{
			// boneNum must be below the BoneCount given to the constructor, or the array access
			// throws.
			setFlg[boneNum] = true;
			List[boneNum] = data;
		}

		/// <summary>
		/// Quaternionの角度を制限します。
		/// </summary>
		/// <param name="q">制限したいQuaternion</param>
		/// <param name="boneNum">ボーンの番号</param>
		/// <returns>制限されたQuaternion</returns>
		public Quaternion CheckQuaternion(Quaternion q, int boneNum)
		{
			// Bones without SetConstraint skip all limiting, so the placeholder ConstraintData
			// from the constructor is never read.
			if (!setFlg[boneNum]) return q;
			switch (List[boneNum].type)
			{
				case ConstraintData.ConstType.AxisAngle:
					return CheckQuaternionAxisAngle(q, List[boneNum]);
				case ConstraintData.ConstType.YawPithRoll:
					return CheckQuaternionYawPitchRoll(q, List[boneNum].angle);
				case ConstraintData.ConstType.Dot:
					return CheckQuaternionDot(q, List[boneNum].vector, List[boneNum].mask);
				case ConstraintData.ConstType.AxisXY:
					return CheckQuaternionAxisXY(q, List[boneNum]);
				default:
					// Reached when a set constraint has type non, so data made with the
					// parameterless constructor must not be passed to SetConstraint.
					throw new Exception("CheckQuaternion error");
			}
		}
		/// <summary>
		/// Treats each target as a plane normal and, one plane at a time, pulls the bone direction
		/// back onto any plane it has crossed.
		/// </summary>
		Quaternion CheckQuaternionDot(Quaternion q, Vector3[] targetArray, Vector3 mask)
		{
			Vector3 newVec = Vector3.Zero;
			Vector3 V = Vector3.Zero;
			float angle = 0;

			Quaternion qRes = q;

			foreach (Vector3 target in targetArray)
			{
				// Recomputed from qRes on each pass, so later planes test the direction already
				// corrected by earlier ones.
				V = Vector3.Transform(Vector3.Backward, qRes);
				float d = Vector3.Dot(target, V);

				if (d >= 0) continue;

				// A nonzero mask limits correction to directions on its positive side.
				if (mask != Vector3.Zero && Vector3.Dot(mask, V) < 0) continue;
				// Removes the component along the normal: with target (0,1,0) and V (0,-0.6,0.8),
				// d is -0.6 and newVec becomes (0,0,0.8), then (0,0,1).
				newVec = V - target * d;
				newVec = Vector3.Normalize(newVec);
				angle = (float)Math.Acos(Vector3.Dot(Vector3.Backward, newVec));
				// Skips near-zero angles, where the cross product below would be close to zero and
				// could not be normalized.
				if (angle <= 0.0005f) continue;
				var axis = -Vector3.Normalize(Vector3.Cross(newVec, Vector3.Backward));
				qRes = Quaternion.CreateFromAxisAngle(axis, angle);
			}
			return qRes;
		}

		/// <summary>
		/// Same extraction and symmetric clamp as NewConstraint.Check.
		/// </summary>
		Quaternion CheckQuaternionYawPitchRoll(Quaternion q, float angle)
		{
			Matrix Mat = Matrix.CreateFromQuaternion(q);

			float limit = MathHelper.ToRadians(80);
			float calcY = -Mat.M32;
			float pitch = (float)Math.Asin(calcY);
			float calcZ = (float)Math.Cos(pitch);

			if (Math.Abs(pitch) > limit)
			{
				pitch = (pitch < 0) ? -limit : limit;
				calcZ = (float)Math.Cos(pitch);
			}
			float calcX = Mat.M31 / calcZ;
			float calcZt = Mat.M33 / calcZ;

			float yaw = (float)Math.Atan2(calcX, calcZt);


			float calcZx = Mat.M12 / calcZ;
			float calcXx = Mat.M22 / calcZ;
			float roll = (float)Math.Atan2(calcZx, calcXx);

			pitch = Math.Min(Math.Max(pitch, -angle), angle);
			yaw = Math.Min(Math.Max(yaw, -angle), angle);
			roll = Math.Min(Math.Max(roll, -angle), angle);

			return Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll);
		}
		/// <summary>
		/// Clamps pitch to the X components, yaw to Y and roll to Z of pMin and pMax, taken as
		/// signed radians.
		/// </summary>
		Quaternion OldCheckQuaternionYawPitchRoll(Quaternion q, Vector3 pMin, Vector3 pMax)
		{
			Matrix Mat = Matrix.CreateFromQuaternion(q);

			float limit = MathHelper.ToRadians(80);
			float calcY = -Mat.M32;
			float pitch = (float)Math.Asin(calcY);
			float calcZ = (float)Math.Cos(pitch);

			if (Math.Abs(pitch) > limit)
			{
				pitch = (pitch < 0) ? -limit : limit;
				calcZ = (float)Math.Cos(pitch);
			}
			float calcX = Mat.M31 / calcZ;
			float calcZt = Mat.M33 / calcZ;

			float yaw = (float)Math.Atan2(calcX, calcZt);


			float calcZx = Mat.M12 / calcZ;
			float calcXx = Mat.M22 / calcZ;
			float roll = (float)Math.Atan2(calcZx, calcXx);

			if (pitch < pMin.X) pitch = pMin.X;
			if (pitch > pMax.X) pitch = pMax.X;
			if (yaw < pMin.Y) yaw = pMin.Y;
			if (yaw > pMax.Y) yaw = pMax.Y;
			if (roll < pMin.Z) roll = pMin.Z;
			if (roll > pMax.Z) roll = pMax.Z;

			return Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll);


		}

		/// <summary>
		/// Expresses the bone direction in the 2D frame given by axisX and axisY and limits how far
		/// it tips from Backward, using different limits on either side of that frame's X axis.
		/// </summary>
		Quaternion CheckQuaternionAxisAngle(Quaternion q, ConstraintData data)
		{
			var v = Vector3.Transform(Vector3.Backward, q);
			var m = Vector3.Zero;
			m.X = Vector2.Dot(new Vector2(v.X, v.Y), data.axisX);
			m.Y = Vector2.Dot(new Vector2(v.X, v.Y), data.axisY);
			var s = Math.Sign(v.Z);
			// Zero Z counts as positive, so the rebuilt Z is never forced to 0 by Math.Sign.
			if (s == 0) s = 1;
			// Rebuilds Z so m stays unit length while keeping the hemisphere of the original
			// direction.
			m.Z = s * (float)Math.Sqrt(1 - m.Length() * m.Length());
			m = Vector3.Normalize(m);

			var pitch = (float)Math.Acos(Vector3.Dot(Vector3.Backward, m));
			// Negative Y uses PositiveAngle and positive Y uses NegativeAngle; when Y is exactly 0
			// the angle is not clamped.
			if (m.Y < 0) pitch = Math.Min(data.PositiveAngle, pitch);
			if (m.Y > 0) pitch = Math.Min(data.NegativeAngle, pitch);
			if (pitch > 0.0005f)
			{
				Vector3 axis;
				// Near ±Z the cross product with Backward almost vanishes, so a fixed Right axis
				// is used instead.
				if (m.Z > 0.99f || m.Z < -0.99f)
				{
					axis = Vector3.Right;
				}
				else
				{
					axis = Vector3.Normalize(Vector3.Cross(Vector3.Backward, m));
				}
				var offset = Quaternion.CreateFromAxisAngle(axis, pitch);
				return offset;
			}
			// Small angles return Identity rather than q, so a tiny input rotation is dropped
			// entirely.
			return Quaternion.Identity;
		}

		/// <summary>
		/// Splits the bone direction into its YZ and XZ projections and limits the tilt in each
		/// plane separately, then rebuilds with zero roll.
		/// </summary>
		Quaternion CheckQuaternionAxisXY(Quaternion q, ConstraintData data)
		{
			Vector3 v1 = Vector3.Transform(Vector3.Backward, q);
			Vector3 v2 = v1;

			v1.X = 0;
			v2.Y = 0;

			//切り取った箇所がベクトルゼロになることがあるので置き換える
			if (v1 == Vector3.Zero)
			{
				v1 = Vector3.Backward;
			}
			if (v2 == Vector3.Zero)
			{
				v2 = Vector3.Backward;
			}
			//切り取ったあとはそのままだと正規化状態じゃない
			v1 = Vector3.Normalize(v1);
			v2 = Vector3.Normalize(v2);


			float x = (float)Math.Acos(Vector3.Dot(Vector3.Backward, v1));
			float y = (float)Math.Acos(Vector3.Dot(Vector3.Backward, v2));

			// Tilt toward -Y gives positive pitch, limited by axisXPositiveAngle; toward +Y it
			// gives negative pitch, limited by axisXNegativeAngle; exactly 0 leaves x unclamped.
			if (v1.Y < 0)
			{
				x = Math.Min(data.axisXPositiveAngle, x);
			}
			else if (v1.Y > 0)
			{
				x = -Math.Min(data.axisXNegativeAngle, x);
			}

			// Here the signs are reversed: -X gives negative yaw limited by axisYPositiveAngle and
			// +X positive yaw limited by axisYNegativeAngle.
			if (v2.X < 0)
			{
				y = -Math.Min(data.axisYPositiveAngle, y);
			}
			else if (v2.X > 0)
			{
				y = Math.Min(data.axisYNegativeAngle, y);
			}

			return Quaternion.CreateFromYawPitchRoll(y, x, 0);

		}

		/// <summary>
		/// 感覚的な制限
		/// </summary>
		public Quaternion CheckQuaternionCircle(Quaternion q, Vector3 circleCenter)
		{
			var m = Vector3.Transform(Vector3.Backward, q);


			if ((m - circleCenter).Length() > 1)
			{
				var circleCenterN = Vector3.Normalize(circleCenter);
				var mm = Vector3.Transform(circleCenterN, Quaternion.CreateFromAxisAngle(Vector3.Normalize(Vector3.Cross(circleCenterN, m)), (float)Math.Acos(circleCenter.Length() * 0.5f)));
				var pitch = (float)Math.Acos(Vector3.Dot(Vector3.Backward, mm));
				var axis = Vector3.Normalize(Vector3.Cross(Vector3.Backward, mm));
				q = Quaternion.CreateFromAxisAngle(axis, pitch);
				return q;
			}
			else
			{
				return q;
			}


		}

		/// <summary>
		/// Cone around Backward itself with half-angle acos(len / 2): len 1.75 allows about 29°,
		/// and len near 0 allows about 90°.
		/// </summary>
		public Quaternion CheckQuaternionCircle(Quaternion q, float len)
		{
			var m = Vector3.Transform(Vector3.Backward, q);

			var circleCenter = Vector3.Backward * len;

			if ((m - circleCenter).Length() > 1)
			{
				var pitch = (float)Math.Acos(len * 0.5f);
				// A direction outside the cone is moved onto its edge in the plane of Backward and
				// m, with twist discarded.
				var axis = Vector3.Normalize(Vector3.Cross(Vector3.Backward, m));
				q = Quaternion.CreateFromAxisAngle(axis, pitch);
				return q;
			}
			else
			{
				return q;
			}


		}
	}

	/// <summary>
	/// Quaternionを制限するデータ
	/// </summary>
	[Serializable]
	public class ConstraintData
	{
		/// <summary>
		/// Which fields are read depends on type: AxisAngle uses axisX, axisY and the two angles,
		/// YawPithRoll uses angle, Dot uses vector and mask, and AxisXY uses the four axis angles.
		/// </summary>
		public Vector2 axisX, axisY;
		public float PositiveAngle, NegativeAngle;
		public float axisXPositiveAngle, axisXNegativeAngle, axisYPositiveAngle, axisYNegativeAngle;
		public float angle;
		public Vector3[] vector;
		public Vector3 mask;

		/// <summary>
		/// non is the default type; CheckQuaternion throws if a bone set with it is checked.
		/// </summary>
		public enum ConstType
		{
			non,
			AxisAngle,
			YawPithRoll,
			Dot,
			AxisXY
		}

		public ConstType type;

		/// <summary>
		/// Quaternion制限クラスのインスタンスを作成します。
		/// </summary>
		/// <param name="AxisX">制限を計算するのの平面のX軸</param>
		/// <param name="positiveAngle">AxisXの負方向に回せる最大の量</param>
		/// <param name="negativeAngle">AxisXの正方向に回せる最大の量</param>
		public ConstraintData(ConstType type, Vector2 AxisX, float positiveAngle, float negativeAngle)
		{
			axisX = AxisX;
			// axisX rotated 90° counter-clockwise: AxisX (1,0) gives (0,1), so the two axes form a
			// right-handed 2D frame when AxisX is unit length.
			axisY = new Vector2(-AxisX.Y, AxisX.X);
			PositiveAngle = positiveAngle;
			NegativeAngle = negativeAngle;
			this.type = type;
		}
		/// <summary>
		/// Quaternion制限クラスのインスタンスを作成します。
		/// </summary>
		/// <param name="Angle">回る量の制限角度</param>
		public ConstraintData(ConstType type, float Angle)
		{
			angle = Angle;
			this.type = type;
		}
		public ConstraintData(ConstType type, float axisXPositiveAngle, float axisXNegativeAngle, float axisYPositiveAngle, float axisYNegativeAngle)
		{
			this.axisXPositiveAngle = axisXPositiveAngle;
			this.axisXNegativeAngle = axisXNegativeAngle;
			this.axisYPositiveAngle = axisYPositiveAngle;
			this.axisYNegativeAngle = axisYNegativeAngle;

			this.type = type;
		}
		public ConstraintData(ConstType type, Vector3[] vec, Vector3 mask)
		{
			vector = new Vector3[vec.Length];
			//正規化
			for (int i = 0; i < vec.Length; i++)
			{
				// Plane normals are normalized here, so the dot products in CheckQuaternionDot
				// give true signed distances.
				vector[i] = Vector3.Normalize(vec[i]);
			}
			this.mask = Vector3.Normalize(mask);
			this.type = type;
		}
		/// <summary>
		/// 初期化用
		/// </summary>
		public ConstraintData()
		{
			// Identity frame with 180° limits and type non; this only fills empty slots in
			// Constraint.
			axisX = new Vector2(1, 0);
			axisY = new Vector2(0, 1);
			PositiveAngle = MathHelper.ToRadians(180);
			NegativeAngle = MathHelper.ToRadians(180);
			angle = MathHelper.ToRadians(180);
			vector = null;
			type = ConstType.non;
		}
	}
}
