using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Research.DynamicDataDisplay;

namespace Scorpion.D3Charts
{
    /// <summary>
    /// A handle on one point of a curve: it moves up and down only, and a move sets the curve's
    /// value there. A right click asks for its removal.
    /// </summary>
    public class YDraggablePoint : DraggablePoint
    {
        private readonly CurveData _data;
        private bool _following;

        public YDraggablePoint(int bindIndex, CurveData data)
        {
            BindIndex = bindIndex;
            _data = data;
            followCurve();
            _data.DataChanged += (sender, args) => followCurve();
        }

        /// <summary>
        /// The index of the curve's point that the handle moves.
        /// </summary>
        public int BindIndex { get; private set; }

        public event EventHandler PointMoved;
        public event EventHandler PointRemoved;

        private void followCurve()
        {
            _following = true;
            Position = new Point(BindIndex, _data.Curve[BindIndex]);
            _following = false;
        }

        protected override void OnPositionChanged(Point oldPosition, Point newPosition)
        {
            if (_following)
                return;

            _data.SetCurveValue(BindIndex, (float)newPosition.Y);
            PointMoved?.Invoke(this, EventArgs.Empty);
            // The handle stays on its index and at the value the curve took.
            followCurve();
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            PointRemoved?.Invoke(this, EventArgs.Empty);
            e.Handled = true;
        }
    }
}
