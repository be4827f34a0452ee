using Interface;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace DesignDoll
{
    [Serializable]
    public class ControlObject
    {
        /// <summary>
        /// 描画する際の色
        /// </summary>
        protected Vector3 diffuse;

        /// <summary>
        /// 操作対象か
        /// </summary>
        public bool IsSelected { get; protected set; }

        /// <summary>
        /// ルートボーンの指定
        /// </summary>
        public int RootBone { get; protected set; }

        /// <summary>
        /// 制御用のオブジェクトのタイプ
        /// </summary>
        public ControlType controlType { get; protected set; }

        /// <summary>
        /// 位置
        /// </summary>
        public Vector3 position { get; protected set; }

        /// <summary>
        /// 描画位置計算用の変数群
        /// </summary>
        public Vector2 TempScreenPos;
        public Vector2 TempMiniViewScreenPos;
        public Vector3 TempOldPos, TempWorldPosition;
        public float TempDrawScale;
        public static float TempMiniViewScreenPos_MostLeft;
        public static float TempMiniViewScreenPos_MostRight;

        public float ControlDrawScale { get; protected set; }

        public Vector3 TwistPlaneNormal { get; protected set; }

        public int DrawTargetBone { get; protected set; }
        public Quaternion DrawTargetStartQT { get; protected set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="type"></param>
        /// <param name="diffuseColor"></param>
        /// <param name="DrawTargetBone"></param>
        /// <param name="DrawTargetStartQT"></param>
        public ControlObject(ControlType type, Vector3 diffuseColor, int DrawTargetBone, Quaternion DrawTargetStartQT)
        {
            controlType = type;
            diffuse = diffuseColor;
            position = Vector3.Zero;

            IsSelected = false;
            // A scale of 1 gives a 10 px hit radius until a draw pass sets another value.
            TempDrawScale = 1f;
            this.DrawTargetBone = DrawTargetBone;
            this.DrawTargetStartQT = DrawTargetStartQT;
        }

        public static void Init()
        {
            // The field values are read each time the predicate runs, not when Init runs.
            dynamic mainFunc = typeof(MainWindow).GetField("MainFunc").GetValue(null);
            mainFunc[14] = new Func<bool>(() =>
            {
                dynamic resourceData = typeof(XNAObject).GetField("ResourceData").GetValue(null);
                return (resourceData[1] > 2017 || resourceData[6] <= 11000) &&
                       (resourceData[1] > 2018 || resourceData[6] <= 23000);
            });
        }

        /// <summary>
        /// 座標2次元ベクトルから当たっているかを判定。
        /// </summary>
        /// <param name="v"></param>
        /// <returns>当たっていればカメラからの距離、外れていればnull</returns>
        public virtual float? HitTest(Vector2 v)
        {
            // Only the IK types can be hit here. PARTICLE and FK return null unless an override
            // handles them.
            if ((controlType == ControlType.IK_FIRST) || (controlType == ControlType.IK_SECOND) || controlType == ControlType.ANGLE_IK)
            {
                // The hit radius scales with draw size. A TempDrawScale of 1.5 gives 15 px.
                if ((TempScreenPos - v).Length() < 10 * TempDrawScale)
                {
                    return ((TempWorldPosition - Camera.cameraPos)).Length();
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        public virtual float? MiniViewHitTest(Vector2 v)
        {
            if ((controlType == ControlType.IK_FIRST) || (controlType == ControlType.IK_SECOND) || controlType == ControlType.ANGLE_IK)
            {
                if ((TempMiniViewScreenPos - v).Length() < 10 * Interface.Properties.Settings.Default.PoseControllerRange)
                {
                    // A hit always returns 0 instead of a camera distance, so mini view hits all
                    // tie on depth.
                    return 0f;
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// サブコントローラーとの当たり判定
        /// </summary>
        /// <param name="v"></param>
        /// <param name="spineFlg"></param>
        /// <returns></returns>
        public virtual float? SubControllerHitTest(Vector2 v, bool spineFlg)
        {
            if ((controlType == ControlType.IK_FIRST) || (controlType == ControlType.IK_SECOND) || controlType == ControlType.ANGLE_IK)
            {

                // The sub controller is the ring between 10 and 20 scaled pixels. With a scale of
                // 1, a point 15 px away hits here but misses HitTest, which needs less than 10. A
                // point exactly 10 px away misses both, because both bounds are strict.
                float size = 10f * TempDrawScale;
                float size_s = 20f * TempDrawScale;
                if (spineFlg)
                {
                    // In spine mode the target is two bands above and below the centre instead of
                    // a ring. They are under 10 px wide and lie between 10 and 20 px vertically.
                    if ((Math.Abs(TempScreenPos.X - v.X) < size) && (size < Math.Abs(TempScreenPos.Y - v.Y)) && (Math.Abs(TempScreenPos.Y - v.Y) < size_s))
                    {
                        return (TempWorldPosition - Camera.cameraPos).Length();
                    }
                    return null;
                }
                else
                {
                    float length = (TempScreenPos - v).Length();
                    if ((size < length) && (length < size_s))
                    {
                        return (TempWorldPosition - Camera.cameraPos).Length();
                    }
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        public virtual void Update(UC_ObjectListNode o, PoseTagData tagData)
        {
            if ((controlType == ControlType.IK_FIRST) || (controlType == ControlType.IK_SECOND) || controlType == ControlType.ANGLE_IK)
            {
                // The world position is refreshed for IK types under every tool. The screen
                // positions below are refreshed only under PoseEdit, so outside it the hit tests
                // compare against stale screen coordinates.
                TempWorldPosition = Vector3.Transform(position, o.worldMatrix);
                if (PropertyWindowAdmin.SelectedToolType == ToolType.PoseEdit)
                {
                    var re = RenderTargetAdmin.GetRenderTargetNode(RenderTargetAdmin.RenderTargetType.Main);

                    // The local position is projected with the node's world matrix as the world
                    // transform, so it lands in the same place as TempWorldPosition.
                    var view = re.viewport.Project(position, Camera.projection, Camera.view, o.worldMatrix);
                    TempScreenPos.X = view.X;
                    TempScreenPos.Y = view.Y;

                    if (o.IsSelected)
                    {
                        var mini_view = Manipulator.miniViewport.Project(position, Manipulator.MiniProjection, Manipulator.MiniView, o.worldMatrix);
                        // The mini view is offset by the texture offsets, so its coordinates share
                        // a space with the mouse coordinates passed to MiniViewHitTest.
                        TempMiniViewScreenPos = new Vector2(Manipulator.TextureRightOffset + mini_view.X, Manipulator.TextureUnderOffset + mini_view.Y);

                        // MostLeft and MostRight are static and shared by every instance. They
                        // only widen here and nothing in this class resets them, so they hold the
                        // extremes of every selected IK control projected since they were last set
                        // elsewhere.
                        if (ControlObject.TempMiniViewScreenPos_MostLeft > TempMiniViewScreenPos.X)
                        {
                            ControlObject.TempMiniViewScreenPos_MostLeft = TempMiniViewScreenPos.X;
                        }

                        if (ControlObject.TempMiniViewScreenPos_MostRight < TempMiniViewScreenPos.X)
                        {
                            ControlObject.TempMiniViewScreenPos_MostRight = TempMiniViewScreenPos.X;
                        }
                    }
                }
            }
        }


        public virtual void TwstControlHelperDraw(UC_ObjectListNode o, ref int PlygonCount)
        {
        }

        public virtual void ChangeScaleAction(UC_ObjectListNode o)
        {
        }

        public enum ControlType
        {
            IK_FIRST = 0,
            IK_SECOND = 1,
            PARTICLE = 2,
            FK = 3,
            ANGLE_IK = 4,
        }

        public enum ModelType
        {
            Sphere = 0,
            RightFoot = 1,
            LeftFoot = 2,
            RightHand = 3,
            LeftHand = 4,
            Neck = 5,
            Bottom = 6,
            Spine = 7,
            Arrow = 8,
        }
    }
}
