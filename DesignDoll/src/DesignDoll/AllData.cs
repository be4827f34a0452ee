/*
 * Keeps a process-wide registry of Data objects under integer keys, and routes property writes
 * through reflection so each change is recorded with UndoAdmin before it is applied. Init must run
 * before Add, RemoveAt, GetData, DataCount or AllClear, because it creates the dictionary they all
 * share. SetData_NoProtect also raises camera-history flags when the target is the working tag
 * camera or the selected custom camera. SpeedSettingListReady caches an indexable property value
 * and its owner, so later SpeedSettingList calls can write single elements, each with its own undo
 * record.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
//--------------------
using System.Xaml;

namespace DesignDoll
{
    public class AllData
    {
        // スケッチのペイントテクスチャの大きさ（SketchTagData と同じ 1024×1024）
        public const int Texture_Width = 1024;
        public const int Texture_Height = 1024;

        /// <summary>
        /// Null until Init runs; keys are assigned by Add as the lowest unused non-negative
        /// integer.
        /// </summary>
        private static Dictionary<int,Data> AllDataList;

        public static int DataCount
        {
            get {
                return AllDataList.Count;
            }
        }


        //■Init■★
        public static void Init()
        {
            AllDataList = new Dictionary<int,Data>();
            //--------------------
            dynamic mainFunc = typeof(Interface.MainWindow).GetField("MainFunc").GetValue(null);
            // Installs a check into slot 18 of MainWindow's MainFunc table, and ResourceData is
            // read each time the check is invoked rather than now. It returns true unless element
            // 1 is above 2015, or element 1 equals 2015 and element 2 is above 9. For example,
            // 2015 and 10 returns false unless element 10 is 1231.
            mainFunc[18] = new Func<bool>(() =>
            {
                dynamic resourceData = typeof(XNAObject).GetField("ResourceData").GetValue(null);
                bool overLimit = resourceData[1] > 2015 || (resourceData[1] == 2015 && resourceData[2] > 9);
                return !overLimit || resourceData[10] == 1231;
            });
        }
        //--------------------------------------------------
        public static int Add(Data data)
        {
            // Scans upward from 0 to the first free key, so removed keys are reused: with keys 0,
            // 1 and 3 present, the next Add returns 2.
            int index = 0;
            while(AllDataList.ContainsKey(index)){
                index++;
            }
            AllDataList.Add(index, data);
            return index;
        }
        //--------------------------------------------------
        public static void RemoveAt(int key)
        {
            // Unknown keys are ignored instead of throwing.
            if (AllDataList.ContainsKey(key))
            {
                AllDataList.Remove(key);
            }
        }
        //--------------------------------------------------
        //■AllClear■★
        public static void AllClear()
        {
            //すべてのデータをクリアする
            AllDataList.Clear();
            // Forces a full collection, waits for finalizers, then collects again so that objects
            // released during finalization are reclaimed too.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            GC.WaitForPendingFinalizers();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }

        //■プロパティ（PropertyName）に値（value）を設定■★
        public static void SetData_NoProtect(Data obj, string propertyName, object value, CameraHistoryTitle.CameraHistoryType cameraHistoryType = CameraHistoryTitle.CameraHistoryType.Etc)
        {
            //Dataのプロパティに値を保存する
            Type datType = obj.GetType();

            // Static and non-public properties match as well. If no property has this name,
            // nothing is written and no exception is thrown, but the camera flags below can still
            // be set.
            PropertyInfo datPI = datType.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (datPI != null)
            {
                if (datPI.CanWrite)
                {
                    // The current value is read before SetValue so the undo record holds both the
                    // before and the after value.
                    UndoAdmin.SetBeforeAfterData(obj, propertyName, datPI.GetValue(obj, null), value);
                    datPI.SetValue(obj, value, null);
                }
                else
                {
                    throw new Exception("SetData error");
                }
            }
            //任意の設定に合わせて3DViewとの連動設定を行う
            if(obj == Camera.WorkingTagCamera) {
                // A change to _tagName alone does not count as a camera change.
                if (propertyName != "_tagName")
                {
                    CameraHistory.ChangeCameraPropertyFlg = true;
                    CameraHistory.title_3DView.ApplyType(cameraHistoryType);
                }
            }
            else if(obj == CustomCamera.SelectCameraData)
            {
                if (propertyName != "_tagName")
                {
                    CameraHistory.ChangeCustomCameraPropertyFlg = true;
                    // Custom camera edits also request an eye-level rebuild before the camera view
                    // history is updated.
                    EyeLevel.OnRemakeFlg();
                    CameraHistory.title_CameraView.ApplyType(cameraHistoryType);
                }
            }
        }
        //■プロパティ（PropertyName）に値（value）を設定■★
        public static void SetData(object obj, string propertyName, object value, bool protect)
        {
            // A protected call returns before any lookup, so neither the value nor an undo record
            // is written.
            if (protect)
            {
                //値の設定時にDatの同じEtc設定したい場合にfalseにする
                return;
            }
            //Dataのプロパティに値を保存する
            Type datType = obj.GetType();

            PropertyInfo datPI = datType.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (datPI != null)
            {
                if (datPI.CanWrite)
                {
                    UndoAdmin.SetBeforeAfterData(obj, propertyName, datPI.GetValue(obj, null), value);
                    datPI.SetValue(obj, value, null);
                }
                else
                {
                    throw new Exception("SetData error");
                }
            }
        }
        //--------------------------------------------------
        //■SpeedSettingListReady■★
        static dynamic SpeedTemp;
        /// <summary>
        /// The owner and property name are kept so undo records for element writes can name what
        /// they belong to.
        /// </summary>
        static object SpeedTempObj;
        static string SpeedTempPropertyName;



        public static void SpeedSettingListReady(Data obj, string propertyName)
        {
            if (obj._protect)
            {
                SpeedTemp = null;
                return;
            }
            //アンドゥ用セット
            Type datType = obj.GetType();
            PropertyInfo datPI = datType.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            // If no property matches the name, datPI is null and this line throws. Only the
            // current value is cached, and later writes go through its indexer, not the property
            // setter.
            SpeedTemp = datPI.GetValue(obj, null);

            SpeedTempObj = obj;
            SpeedTempPropertyName = propertyName;
        }
        public static void SpeedSettingListReady(object obj, string propertyName,bool protect)
        {
            if (protect)
            {
                SpeedTemp = null;
                return;
            }
            //アンドゥ用セット
            Type datType = obj.GetType();
            PropertyInfo datPI = datType.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            SpeedTemp = datPI.GetValue(obj, null);

            SpeedTempObj = obj;
            SpeedTempPropertyName = propertyName;
        }
        //■SpeedSettingList■★
        public static void SpeedSettingList<T>(int index, T value)
        {
            // SpeedTemp is null after a protected ready call or before any ready call, which makes
            // the element write a no-op.
            if (SpeedTemp == null)
            {
                return;
            }
            // The index is passed along so that undo can restore just this element.
            UndoAdmin.SetBeforeAfterData(SpeedTempObj, SpeedTempPropertyName, SpeedTemp[index], value, index);

            SpeedTemp[index] = value;
        }
        public static void SpeedSettingList<T>(int index1, int index2, T value)
        {
            if (SpeedTemp == null)
            {
                return;
            }
            // Both indices are recorded for two-level indexed values, so undo can restore the
            // single inner element.
            UndoAdmin.SetBeforeAfterData(SpeedTempObj, SpeedTempPropertyName, SpeedTemp[index1][index2], value, index1, index2);

            SpeedTemp[index1][index2] = value;
        }




        //■キー値（Key）からDataを取得■★
        public static Data GetData(int key)
        {
            //Dataリストからインスタンスを取得する(存在しない場合は例外を出す)
            return AllDataList[key];
        }

    }
}
