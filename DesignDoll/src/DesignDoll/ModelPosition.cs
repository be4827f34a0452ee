/*
 * Keeps a bounding sphere per model, built from the world positions of its transforms, and fits an
 * orthographic camera around a set of such spheres. Update must run first, because
 * GetOrthographicProjection skips a sphere whose Radius is still float.MinValue. The projection
 * method measures each sphere in a view space that looks along viewVector toward the origin and
 * takes the enclosing box. It then places the camera behind the box's center so the box's depth
 * fits between the near and far planes.
 */
using Microsoft.Xna.Framework;
using PipelineLibrary;
using System;
using System.Linq;

namespace DesignDoll
{
	public class ModelPosition
	{
		public Vector3 Center = Vector3.Zero;
		/// <summary>
		/// float.MinValue means no sphere yet; Update returns without changes for non-model nodes
		/// or nodes with no transforms.
		/// </summary>
		public float Radius = float.MinValue;

		public void Update(UC_ObjectListNode o)
		{
			if (o.type != PropertyWindowType.MODEL || o.AfterScaleOffsetReverseTransform == null) { return; }

			// The first transform's world position is the center, and the radius is the farthest
			// transform position from it, so the sphere bounds transform positions only, not
			// vertices.
			this.Center = Vector3.Transform(o.AfterScaleOffsetReverseTransform[0].Translation, o.worldMatrix);
			this.Radius = float.MinValue;
			float length;

			foreach (QuatTransform transform in o.AfterScaleOffsetReverseTransform)
			{
				length = (Vector3.Transform(transform.Translation, o.worldMatrix) - this.Center).Length();
				if (length > this.Radius) { this.Radius = length; }
			}
		}

		/// <summary>
		/// Passing null scans the panel's drawn models, while a call with no extra arguments gets
		/// an empty array, not null, and measures nothing.
		/// </summary>
		public static void GetOrthographicProjection(out Matrix setView, out Matrix setProjection, out Vector3 eyePos, out Vector3 cameraPos, out float maxFar, Vector3 viewVector, params ModelPosition[] ModelPositionList)
		{
			float x_min = float.MaxValue;
			float y_min = float.MaxValue;
			float z_min = float.MaxValue;
			float x_max = float.MinValue;
			float y_max = float.MinValue;
			float z_max = float.MinValue;
			Vector3 up = Math.Abs(Vector3.Normalize(viewVector).Y) > 0.99f ? Vector3.Forward : Vector3.Up;//真上・真下から見るときはUpを上方向にできない
			// Only this view's rotation matters, because the eye sits at unit distance from the
			// origin and the bounds are measured in this frame.
			var view = Matrix.CreateLookAt(Vector3.Normalize(viewVector), Vector3.Zero, up);

			if (ModelPositionList == null)
			{
				foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
				{
					if (o.type != PropertyWindowType.MODEL || o.ObjectDrawFlg == false) { continue; }

					var m_pos = o.modelPosition;
					if (m_pos.Radius == float.MinValue) { continue; }

					Vector3 v = Vector3.Transform(m_pos.Center, view);

					if (x_min > v.X - m_pos.Radius) { x_min = v.X - m_pos.Radius; }
					if (y_min > v.Y - m_pos.Radius) { y_min = v.Y - m_pos.Radius; }
					if (z_min > v.Z - m_pos.Radius) { z_min = v.Z - m_pos.Radius; }
					if (x_max < v.X + m_pos.Radius) { x_max = v.X + m_pos.Radius; }
					if (y_max < v.Y + m_pos.Radius) { y_max = v.Y + m_pos.Radius; }
					if (z_max < v.Z + m_pos.Radius) { z_max = v.Z + m_pos.Radius; }
				}
			}
			else
			{
				foreach (ModelPosition m_pos in ModelPositionList)
				{
					if (m_pos.Radius == float.MinValue) { continue; }

					Vector3 v = Vector3.Transform(m_pos.Center, view);

					if (x_min > v.X - m_pos.Radius) { x_min = v.X - m_pos.Radius; }
					if (y_min > v.Y - m_pos.Radius) { y_min = v.Y - m_pos.Radius; }
					if (z_min > v.Z - m_pos.Radius) { z_min = v.Z - m_pos.Radius; }
					if (x_max < v.X + m_pos.Radius) { x_max = v.X + m_pos.Radius; }
					if (y_max < v.Y + m_pos.Radius) { y_max = v.Y + m_pos.Radius; }
					if (z_max < v.Z + m_pos.Radius) { z_max = v.Z + m_pos.Radius; }
				}
			}

			{
				// A 10% margin is added and the box is made square from its larger side; e.g. x
				// from -2 to 2 and y from -1 to 3 give 4 by 4, so viewRange is 4.4.
				float viewRange = Math.Max(x_max - x_min, y_max - y_min) * 1.1f;
				maxFar = (z_max - z_min) * 1.1f;

				// The box center is mapped back to world space with the inverse view.
				eyePos = Vector3.Transform(new Vector3((x_max + x_min) / 2, (y_max + y_min) / 2, (z_max + z_min) / 2), Matrix.Invert(view));
				// The camera backs off along viewVector by half of maxFar times that vector's
				// length; with a unit vector the box center lies midway between the camera and the
				// far plane.
				cameraPos = eyePos + viewVector * (maxFar * 0.5f);
				setView = Matrix.CreateLookAt(cameraPos, eyePos, up);
				// The near plane is fixed at 1, so anything closer than one unit to the camera is
				// clipped.
				setProjection = Matrix.CreateOrthographic(viewRange, viewRange, 1.0f, maxFar);
			}
		}
	}
}
