/*
 * Exposes the selected camera's settings as string, int and bool properties for a property window.
 * Getters read fields of CustomCamera.SelectCameraData. Setters convert the input and pass it to
 * the inherited SetCameraProperty, along with a property name, the underlying field name and a
 * camera history category. The perspective-center and fake-perspective setters then also call
 * CustomCamera.ShaderChange. The static Reset writes a fixed set of values into the selected
 * camera data, then asks PropertyWindowAdmin to refresh every property window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DesignDoll
{
	/// <summary>
	/// Every property reads and writes whichever camera CustomCamera.SelectCameraData refers to at
	/// the time of the call, so switching the selection changes what these properties show.
	/// </summary>
	public class PropertyWindow_Camera : TagPropertyWindow
	{
		public string AngleH
		{
			// ToString and float.Parse both use the current culture, so a value read here parses
			// back unchanged, such as "10" to 10f.
			get { return CustomCamera.SelectCameraData._angleH.ToString(); }
			// float.Parse throws on empty or non-numeric text, and on null, before
			// SetCameraProperty runs, so the camera keeps its old value. The two string arguments
			// must be spelled as this property and the data field are named.
			set { this.SetCameraProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "AngleH", "_angleH", float.Parse(value), CameraHistoryTitle.CameraHistoryType.Rotation); }
		}

		public string AngleW
		{
			get { return CustomCamera.SelectCameraData._angleW.ToString(); }
			set { this.SetCameraProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "AngleW", "_angleW", float.Parse(value), CameraHistoryTitle.CameraHistoryType.Rotation); }
		}

		public string Len
		{
			get { return CustomCamera.SelectCameraData._len.ToString(); }
			// Distance is filed under the Zoom history category, while the two angles above use
			// Rotation and the eye position below uses Move.
			set { this.SetCameraProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Len", "_len", float.Parse(value), CameraHistoryTitle.CameraHistoryType.Zoom); }
		}

		public string Eye_x
		{
			get { return CustomCamera.SelectCameraData._eye_x.ToString(); }
			set { this.SetCameraProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Eye_x", "_eye_x", float.Parse(value), CameraHistoryTitle.CameraHistoryType.Move); }
		}

		public string Eye_y
		{
			get { return CustomCamera.SelectCameraData._eye_y.ToString(); }
			set { this.SetCameraProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Eye_y", "_eye_y", float.Parse(value), CameraHistoryTitle.CameraHistoryType.Move); }
		}

		public string Eye_z
		{
			get { return CustomCamera.SelectCameraData._eye_z.ToString(); }
			set { this.SetCameraProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Eye_z", "_eye_z", float.Parse(value), CameraHistoryTitle.CameraHistoryType.Move); }
		}

		public string FOV
		{
			get { return CustomCamera.SelectCameraData._fov.ToString(); }
			set { this.SetCameraProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "FOV", "_fov", float.Parse(value), CameraHistoryTitle.CameraHistoryType.Perspective); }
		}

		public string Roll
		{
			get { return CustomCamera.SelectCameraData._roll.ToString(); }
			set { this.SetCameraProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Roll", "_roll", float.Parse(value), CameraHistoryTitle.CameraHistoryType.Roll); }
		}

		public int SelectPerspectiveIndex
		{
			// Exposes the enum's numeric value as an index, so the order of the entries in a bound
			// list must follow the enum's declaration order.
			get { return (int)CustomCamera.SelectCameraData._perspectiveType; }
			// The int is cast to the enum without a range check, so an index outside the defined
			// values passes through as an undefined enum value.
			set { this.SetCameraProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "SelectPerspectiveIndex", "_perspectiveType", (CameraTagData.PerspectiveType)value, CameraHistoryTitle.CameraHistoryType.Perspective); }
		}

		public bool SelectPersCenterFlg
		{
			// True only for PerspectiveCenterType.Camera; Custom, or any other value, reads as
			// false.
			get { return (CustomCamera.SelectCameraData._perspectiveCenterType == CameraTagData.PerspectiveCenterType.Camera); }
			set
			{
				var type = value ? CameraTagData.PerspectiveCenterType.Camera : CameraTagData.PerspectiveCenterType.Custom;
				this.SetCameraProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "SelectPersCenterIndex", "_perspectiveCenterType", type, CameraHistoryTitle.CameraHistoryType.Perspective);
				// Runs after SetCameraProperty, so ShaderChange is called once the new center type
				// has been passed on.
				CustomCamera.ShaderChange();
			}
		}

		public string FakePers_Start
		{
			get { return CustomCamera.SelectCameraData._FakePers_Start.ToString(); }
			set
			{
				// Each fake-perspective setter follows the same order: store the parsed value,
				// then call ShaderChange.
				this.SetCameraProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "FakePers_Start", "_FakePers_Start", float.Parse(value), CameraHistoryTitle.CameraHistoryType.Perspective);
				CustomCamera.ShaderChange();
			}
		}

		public string FakePers_End
		{
			get { return CustomCamera.SelectCameraData._FakePers_End.ToString(); }
			set
			{
				this.SetCameraProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "FakePers_End", "_FakePers_End", float.Parse(value), CameraHistoryTitle.CameraHistoryType.Perspective);
				CustomCamera.ShaderChange();
			}
		}

		public string FakePers_StartFOV
		{
			get { return CustomCamera.SelectCameraData._FakePers_StartFOV.ToString(); }
			set
			{
				this.SetCameraProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "FakePers_StartFOV", "_FakePers_StartFOV", float.Parse(value), CameraHistoryTitle.CameraHistoryType.Perspective);
				CustomCamera.ShaderChange();
			}
		}

		public string FakePers_EndFOV
		{
			get { return CustomCamera.SelectCameraData._FakePers_EndFOV.ToString(); }
			set
			{
				this.SetCameraProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "FakePers_EndFOV", "_FakePers_EndFOV", float.Parse(value), CameraHistoryTitle.CameraHistoryType.Perspective);
				CustomCamera.ShaderChange();
			}
		}

		public string FakePers_CenterX
		{
			get { return CustomCamera.SelectCameraData._FakePers_CenterX.ToString(); }
			set
			{
				this.SetCameraProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "FakePers_CenterX", "_FakePers_CenterX", float.Parse(value), CameraHistoryTitle.CameraHistoryType.Perspective);
				CustomCamera.ShaderChange();
			}
		}
		
		public string FakePers_CenterY
		{
			get { return CustomCamera.SelectCameraData._FakePers_CenterY.ToString(); }
			set
			{
				this.SetCameraProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "FakePers_CenterY", "_FakePers_CenterY", float.Parse(value), CameraHistoryTitle.CameraHistoryType.Perspective);
				CustomCamera.ShaderChange();
			}
		}

		public string FakePers_CenterZ
		{
			get { return CustomCamera.SelectCameraData._FakePers_CenterZ.ToString(); }
			set
			{
				this.SetCameraProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "FakePers_CenterZ", "_FakePers_CenterZ", float.Parse(value), CameraHistoryTitle.CameraHistoryType.Perspective);
				CustomCamera.ShaderChange();
			}
		}

		public string RealPers_Range
		{
			get { return CustomCamera.SelectCameraData._RealPers_Range.ToString(); }
			// Unlike the fake-perspective setters, the real and lens perspective setters do not
			// call ShaderChange.
			set { this.SetCameraProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "RealPers_Range", "_RealPers_Range", float.Parse(value), CameraHistoryTitle.CameraHistoryType.Perspective); }
		}

		public string RealPers_Far
		{
			get { return CustomCamera.SelectCameraData._RealPers_Far.ToString(); }
			set { this.SetCameraProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "RealPers_Far", "_RealPers_Far", float.Parse(value), CameraHistoryTitle.CameraHistoryType.Perspective); }
		}

		public string LensPers_Range
		{
			get { return CustomCamera.SelectCameraData._LensPers_Range.ToString(); }
			set { this.SetCameraProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "LensPers_Range", "_LensPers_Range", float.Parse(value), CameraHistoryTitle.CameraHistoryType.Perspective); }
		}

		public static void Reset()
		{
			// Every reset goes through AllData.SetData_NoProtect by field name, recorded under the
			// Etc history category rather than the per-property categories the setters use.
			Action<string, object> func = (name, reset) =>
			{
				AllData.SetData_NoProtect(CustomCamera.SelectCameraData, name, reset, CameraHistoryTitle.CameraHistoryType.Etc);
			};
			// The literals carry the f suffix so each one boxes as a float, the same type the
			// setters parse and pass. A bare 0 would box as an int instead.
			func("_len", 135.70706f);
			func("_angleW", 30f);
			func("_angleH", 10f);
			func("_eye_x", 0f);
			func("_eye_y", 41.196785f);
			func("_eye_z", 0f);
			func("_fov", 28f);
			func("_roll", 0f);
			// Resets to Real perspective with a Custom center, so SelectPersCenterFlg reads false
			// afterwards.
			func("_perspectiveType", CameraTagData.PerspectiveType.Real);
			func("_perspectiveCenterType", CameraTagData.PerspectiveCenterType.Custom);
			func("_FakePers_Start", 0.48466808f);
			func("_FakePers_End", 29.080086f);
			func("_FakePers_StartFOV", 40f);
			func("_FakePers_EndFOV", 80f);
			func("_FakePers_CenterX", 0f);
			func("_FakePers_CenterY", 67.85353f);
			func("_FakePers_CenterZ", 4.8466806f);
			func("_RealPers_Far", 1000f);
			func("_RealPers_Range", 40f);
			func("_LensPers_Range", 80f);
			// Runs once, after all fields are written, so the windows refresh with the complete
			// set of reset values.
			PropertyWindowAdmin.SelectPropertyWindowAllChanged();
		}

		/// <summary>
		/// Passes PropertyWindowType.CAMERA to TagPropertyWindow. The constructor does nothing
		/// else.
		/// </summary>
		public PropertyWindow_Camera() : base(PropertyWindowType.CAMERA)
		{
		}
	}
}
