/*
 * A popup of four shape buttons. Each click handler raises ShapeTypeSelected with its own
 * ShapeType value. The control keeps no state, and a click with no subscriber does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EPPlus.UI
{
    /// <summary>
    /// 図形選択ポップアップ
    /// </summary>
    public partial class SelectShapesPopupControl : UserControl
    {
        public enum ShapeType
        {
            Square,
            RoundSquare,
            Circle,
            Line
        }

        /// <summary>
        /// Carries the chosen shape. It is read-only and set once in the constructor.
        /// </summary>
        public class ShapeTypeButtonsEventArgs : EventArgs
        {
            public ShapeType Type { get; }

            public ShapeTypeButtonsEventArgs(ShapeType type)
            {
                Type = type;
            }
        }

        /// <summary>
        /// 図形ボタンが押されたとき
        /// </summary>
        public event EventHandler<ShapeTypeButtonsEventArgs> ShapeTypeSelected;

        public SelectShapesPopupControl()
        {
            InitializeComponent();
        }

        private void SquareButton_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditional invoke skips the call when nobody has subscribed.
            ShapeTypeSelected?.Invoke(this, new ShapeTypeButtonsEventArgs(ShapeType.Square));
        }

        private void RoundSquareButton_Click(object sender, RoutedEventArgs e)
        {
            ShapeTypeSelected?.Invoke(this, new ShapeTypeButtonsEventArgs(ShapeType.RoundSquare));
        }

        private void CircleButton_Click(object sender, RoutedEventArgs e)
        {
            ShapeTypeSelected?.Invoke(this, new ShapeTypeButtonsEventArgs(ShapeType.Circle));
        }

        private void LineButton_Click(object sender, RoutedEventArgs e)
        {
            ShapeTypeSelected?.Invoke(this, new ShapeTypeButtonsEventArgs(ShapeType.Line));
        }
    }
}
