/*
 * Reads and writes one named property across every selected tag of a single kind in the object
 * list, so one property panel can edit many tags at once. The tag setter walks each UC_Tag under
 * each UC_ObjectListNode in TCObject.ObjListPanel and writes through AllData, optionally wrapping
 * the whole batch in one undo step, then raises a property-changed notification. The camera
 * setters write to a single camera data object instead of the selection. The getters read the
 * property by reflection from each matching tag's Data and return false when the values disagree,
 * and the GetHelper overloads turn that result into display text or a multi-selection flag on a
 * control.
 */
using System;

using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Reflection;

using System.Xml.Serialization;

using System.Windows.Controls;
using Interface;
using Interface.Properties;
using Microsoft.Xna.Framework.Graphics;

namespace DesignDoll
{
    public class TagPropertyWindow : BasePropertyWindow
    {
        /// <summary>
        /// Kind of tag this window edits; a tag is affected only when its kind equals this value
        /// and it is selected.
        /// </summary>
        public PropertyWindowType type;

        public TagPropertyWindow(PropertyWindowType type)
        {
            this.type = type;
        }

        /// <summary>
        /// Inside this method the parameter type is the undo mode, while this.type is the tag kind
        /// used for matching.
        /// </summary>
        public override void SetAllProperty<T>(MakeUndoType type, UndoNodeType undoType, string firePropertyChangedName, string propertyname, T value, int index1 = -1, int index2 = -1)
        {
            // An undo group is opened and closed here only for MakeUndoType.Once; for other modes
            // no group is started or ended by this method.
            if (type == MakeUndoType.Once)
            {
                UndoAdmin.StartUndo(undoType);
            }
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                foreach (UC_Tag tag in node.TagPanel.Children)
                {
                    if (this.type == tag.type && tag.IsSelected)
                    {
                        Data d = AllData.GetData(tag.DataKey);
                        // An index of -1 means unused. Both -1 writes the whole property and keeps
                        // the data's _protect value. Only index2 at -1 writes element [index1].
                        // Both indexes set writes element [index1][index2].
                        if (index1 == -1 && index2 == -1)
                        {
                            AllData.SetData(d, propertyname, value, d._protect);
                        }
                        else if (index2 == -1)
                        {
                            // SpeedSettingListReady is called for the current tag's data before
                            // each SpeedSettingList write.
                            AllData.SpeedSettingListReady(d, propertyname);
                            AllData.SpeedSettingList<T>(index1, value);
                        }
                        else
                        {
                            AllData.SpeedSettingListReady(d, propertyname);
                            AllData.SpeedSettingList<T>(index1, index2, value);
                        }
                    }
                }
            }
            // This must stay under the same condition as StartUndo above so the undo group is
            // closed exactly when it was opened.
            if (type == MakeUndoType.Once)
            {
                UndoAdmin.EndUndo();
            }
            // The notification fires once, after all tags are written, even when no tag matched.
            firePropertyChanged(firePropertyChangedName);
        }

        /// <summary>
        /// Writes to CustomCamera.SelectCameraData without looking at the tag selection, passing
        /// the history type on to AllData.
        /// </summary>
        public override void SetCameraProperty<T>(MakeUndoType type, UndoNodeType undoType, string firePropertyChangedName, string propertyname, T value, CameraHistoryTitle.CameraHistoryType cameraHistoryType)
        {
            if (type == MakeUndoType.Once)
            {
                UndoAdmin.StartUndo(undoType);
            }
            AllData.SetData_NoProtect(CustomCamera.SelectCameraData, propertyname, value,cameraHistoryType);
            if (type == MakeUndoType.Once)
            {
                UndoAdmin.EndUndo();
            }
            firePropertyChanged(firePropertyChangedName);
        }

        public override void SetWorkingTagCameraProperty<T>(MakeUndoType type, UndoNodeType undoType, string firePropertyChangedName, string propertyname, T value, CameraHistoryTitle.CameraHistoryType cameraHistoryType)
        {
            if (type == MakeUndoType.Once)
            {
                UndoAdmin.StartUndo(undoType);
            }
            // Same as SetCameraProperty, but the target is Camera.WorkingTagCamera.
            AllData.SetData_NoProtect(Camera.WorkingTagCamera, propertyname, value, cameraHistoryType);
            if (type == MakeUndoType.Once)
            {
                UndoAdmin.EndUndo();
            }
            firePropertyChanged(firePropertyChangedName);
        }

        /// <summary>
        /// Returns true when all matching tags hold equal values, and also when none match, in
        /// which case obj keeps the caller's value. For tag values 1, 1, 2, obj becomes 1, the
        /// second tag agrees, and the third makes the method return false with obj still 1.
        /// </summary>
        public override bool GetAllProperty<T>(ref T obj, string propertyname)
        {
            bool isFirst = true;
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                foreach (UC_Tag tag in node.TagPanel.Children)
                {
                    // Unlike the other methods, a tag matches here by the BaseDataType of its
                    // data, not by tag.type.
                    if (type == AllData.GetData(tag.DataKey).BaseDataType && tag.IsSelected)
                    {
                        Data d = AllData.GetData(tag.DataKey);
                        // The lookup includes non-public and static properties, so any property
                        // declared on the data's runtime type can be read.
                        System.Reflection.PropertyInfo info = d.GetType().GetProperty(propertyname, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                        T o = (T)info.GetValue(d, null);
                        if (isFirst)
                        {
                            obj = o;
                            isFirst = false;
                        }
                        else
                        {
                            if (o.Equals(obj) == false)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reads one element of an indexable property through dynamic indexing: data[index1] when
        /// index2 is -1, otherwise data[index1][index2]. Returns false for an empty object list or
        /// on the first mismatch.
        /// </summary>
        public override bool GetAllProperty<T>(ref T obj, string propertyname, int index1, int index2 = -1)
        {
            bool isFirst = true;
            T o;
            if (TCObject.ObjListPanel.Children.Count == 0)
            {
                return false;
            }
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                foreach (UC_Tag tag in node.TagPanel.Children)
                {
                    if (type == tag.type && tag.IsSelected)
                    {
                        Data d = AllData.GetData(tag.DataKey);
                        System.Reflection.PropertyInfo info = d.GetType().GetProperty(propertyname, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                        dynamic data = info.GetValue(d, null);
                        if (index2 == -1)
                        {
                            o = data[index1];
                        }
                        else
                        {
                            o = data[index1][index2];
                        }
                        if (isFirst)
                        {
                            obj = o;
                            isFirst = false;
                        }
                        else
                        {
                            if (o.Equals(obj) == false)
                            {
                                return false;
                            }
                        }                        
                    }
                }
            }
            // For a value type such as float, obj is never null. So when no tag matches, the
            // method returns true with the caller's initial value.
            if (obj == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the shared value and clears the checkbox's multi-selection flag. If the tags
        /// disagree, it sets the flag and returns false.
        /// </summary>
        protected bool GetHelper(string PropertyName, UC_CheckBox c)
        {
            bool b = false;
            if (GetAllProperty<bool>(ref b, PropertyName))
            {
                c.IsMultiSelected = false;
                return b;
            }
            c.IsMultiSelected = true;
            return false;
        }

        /// <summary>
        /// Only the text changes when values differ; this overload does not touch the text box.
        /// </summary>
        protected string GetHelper(string PropertyName, UC_TextBox t)
        {
            string s = "";
            if (GetAllProperty<string>(ref s, PropertyName))
            {
                return s;
            }
            return Resources.string_multiple;
        }

        /// <summary>
        /// Formats the shared float element with ToString. If the values differ, it flags the
        /// slider and returns the multiple-values text.
        /// </summary>
        protected string GetHelper(string PropertyName, int index1, int index2, UC_Slider s)
        {
            float f = 0;
            if (GetAllProperty<float>(ref f, PropertyName, index1, index2))
            {
                s.IsMultiSelected = false;
                return f.ToString();
            }
            s.IsMultiSelected = true;
            return Resources.string_multiple;
        }

        protected string GetHelper(string PropertyName, int index1, int index2, UC_MorphIcon m)
        {
            float f = 0;
            if (GetAllProperty<float>(ref f, PropertyName, index1, index2))
            {
                m.IsMultiSelected = false;
                return f.ToString();
            }
            m.IsMultiSelected = true;
            return Resources.string_multiple;
        }

        /// <summary>
        /// Variant with no control: it returns the shared non-indexed float as text, or the
        /// multiple-values text.
        /// </summary>
        protected string GetHelper(string PropertyName)
        {
            float f = 0;
            if (GetAllProperty<float>(ref f, PropertyName))
            {
                return f.ToString();
            }
            return Resources.string_multiple;
        }
    }
}
