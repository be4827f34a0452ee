/*
 * Morph icon button whose MorphValue text, 0 to 100, is changed by dragging on it. Pressing
 * records the press point, its direction from the button centre and the starting value. It also
 * stores undo before-data for every selected morphing tag of every model node, then pauses undo
 * recording. Moving with the left button held turns the drag into a value change according to
 * SliderMouseMoveAxis and clamps the result. Hovering shows Hide1 and Hide2 and centres the value
 * text, and leaving hides them and moves the text to the bottom right.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DesignDoll;

namespace Interface
{
    /// <summary>
    /// MorphIcon.xaml の相互作用ロジック
    /// </summary>
    public partial class UC_MorphIcon : UC_IsMultiSelected
    {
        public static readonly DependencyProperty MorphValueProperty =
            DependencyProperty.Register("MorphValue", typeof(string), typeof(UC_MorphIcon), new FrameworkPropertyMetadata(DEFAULT));

        /// <summary>
        /// Hides the base class's bool DEFAULT; MorphValue starts as an empty string.
        /// </summary>
        private const string DEFAULT = "";

        /// <summary>
        /// Press point in button coordinates; the straight-line axis modes measure from it for the
        /// whole drag.
        /// </summary>
        private Point _tempMouse;
        /// <summary>
        /// Unit vector from the button centre to the press point, or in rotation mode to the last
        /// point that changed the value.
        /// </summary>
        private Microsoft.Xna.Framework.Vector2 _tempVec;
        /// <summary>
        /// Value the drag is added to; a MorphValue that is not an integer counts as 0.
        /// </summary>
        private int _dragStartValue;

        public UC_MorphIcon()
        {
            InitializeComponent();

            Hide1.Visibility = System.Windows.Visibility.Hidden;
            Hide2.Visibility = System.Windows.Visibility.Hidden;

            System.Windows.Controls.ToolTip tooltip = new System.Windows.Controls.ToolTip();
            // Tooltip entry 128 from ToolTipAdmin, which is null if that entry has no text in the
            // current language.
            tooltip.Content = ToolTipAdmin.GetToolTip(128);

            this.ToolTip = tooltip;
        }

        public string MorphValue
        {
            get { return (string)GetValue(MorphValueProperty); }
            set { SetValue(MorphValueProperty, value); }
        }



        //背景設定
        public System.Windows.Media.ImageSource IconImageSource
        {
            get
            {
                return BackImage.Source;
            }
            set
            {
                BackImage.Source = (System.Windows.Media.ImageSource)value;

                // Frozen images are read-only and can be shared across threads; an already frozen
                // source is left as it is.
                if (BackImage.Source.IsFrozen == false)
                {
                    BackImage.Source.Freeze();
                }
            }
        }

        private void userControl_MouseEnter(object sender, MouseEventArgs e)
        {
            Hide1.Visibility = System.Windows.Visibility.Visible;
            Hide2.Visibility = System.Windows.Visibility.Visible;
            ValueText.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            ValueText.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        }

        private void userControl_MouseLeave(object sender, MouseEventArgs e)
        {
            Hide1.Visibility = System.Windows.Visibility.Hidden;
            Hide2.Visibility = System.Windows.Visibility.Hidden;
            ValueText.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            ValueText.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
        }

        private void MorphButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button button = sender as Button;
            if(button!=null)
            {
                this._tempMouse = e.GetPosition(button);
                Point tpos = new Point(button.ActualWidth * 0.5, button.ActualHeight * 0.5);
                this._tempVec = Microsoft.Xna.Framework.Vector2.Normalize(new Microsoft.Xna.Framework.Vector2((float)(this._tempMouse.X - tpos.X), (float)(this._tempMouse.Y - tpos.Y)));
                if(int.TryParse(this.MorphValue,out this._dragStartValue)==false)this._dragStartValue=0;
             }
           
            // Undo recording is open only long enough to capture the current morph values, one
            // entry per (b, w) pair of ModelParts.targetModel for each selected morphing tag, and
            // is paused before any value changes.
            UndoAdmin.StartUndo(UndoNodeType.MorphingTool);//アンドゥ記録開始
            foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
            {
                if (o.type == PropertyWindowType.MODEL)
                {
                    //現在属性一覧に表示されている
                    foreach (UC_Tag t in o.TagPanel.Children)
                    {
                        if (t.type == PropertyWindowType.MORPHING && t.IsSelected)
                        {
                            MorphingTagData data = (MorphingTagData)AllData.GetData(t.DataKey);
                            for (int b = 0; b < ModelParts.targetModel.Length; b++)
                            {
                                for (int w = 0; w < ModelParts.targetModel[b].Length; w++)
                                {
                                    UndoAdmin.SetBeforeData(data, "_morphingData", data.GetMorphingData(b, w), b, w);
                                }
                            }
                        }
                    }
                }
            }
            UndoAdmin.PauseUndo();//アンドゥ記録停止
        }

        /// <summary>
        /// Does nothing unless the sender is a Button and the left button is held.
        /// </summary>
        private void MorphButton_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Button button = sender as Button;
            if (button == null) return;
            if (e.LeftButton == MouseButtonState.Pressed && button!=null)
            {
                Point local = e.GetPosition(button);
                Point tpos = new Point(button.ActualWidth * 0.5, button.ActualHeight * 0.5);

                Microsoft.Xna.Framework.Vector2 vec1 = this._tempVec;
                Microsoft.Xna.Framework.Vector2 vec2 = Microsoft.Xna.Framework.Vector2.Normalize(new Microsoft.Xna.Framework.Vector2(
                       (float)(local.X - tpos.X)
                        , (float)(local.Y - tpos.Y)));

                int dragValue=0;

                switch (Properties.Settings.Default.SliderMouseMoveAxis)
                {
                    case 0:
                        // Signed angle in degrees from the stored direction to the current one,
                        // from Atan2 of their cross and dot products; with screen y pointing down,
                        // clockwise motion is positive. Scaled by 0.42, a 90° turn gives (int)37.8
                        // = 37, and turns under about 2.4° give 0.
                        float freeLockRot = Microsoft.Xna.Framework.MathHelper.ToDegrees((float)Math.Atan2((vec1.X * vec2.Y) - (vec1.Y * vec2.X), Microsoft.Xna.Framework.Vector2.Dot(vec1, vec2)));
                        dragValue= (int)(freeLockRot * 0.42f);
                        break;
                    case 1:
                        // Screen y grows downwards, so dragging up 20 pixels gives +10.
                        dragValue = -(int)((local.Y - _tempMouse.Y)/2);
                        break;
                    case 2:
                        dragValue = (int)((local.X - _tempMouse.X)/2);
                        break;
                    case 3:
                        // Right and up both raise the value: 10 pixels right and 10 up give (10 −
                        // (−10)) / 2 = 10.
                        dragValue = (int)((local.X - _tempMouse.X - (local.Y - _tempMouse.Y))/2);
                        break;
                }

                // Moves that round to zero leave the value unchanged and, in rotation mode, also
                // the stored direction, so tiny turns build up until they reach a whole step.
                if (dragValue != 0)
                {
                    MouseInfo.ToolActionFlg = true;

                    // Example: a start of 95 with a drag of +10 gives 100, and a start of 3 with
                    // −10 gives 0.
                    int trancedragValue=Math.Min(100,Math.Max(0,this._dragStartValue + dragValue));

                    // Rotation mode re-anchors after each step, so the next angle is measured from
                    // here and added to the new value; the other modes keep measuring from the
                    // press point and the starting value.
                    if (Properties.Settings.Default.SliderMouseMoveAxis == 0)
                    {
                        this._tempVec = vec2;
                        this._dragStartValue = trancedragValue;
                    }

                    this.MorphValue = trancedragValue.ToString();
                }
            }
        }
    }
}
