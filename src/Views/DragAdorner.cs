/*
 * Draws a child visual on the adorner layer above the adorned element and moves it through
 * SetPosition. The position is applied in GetDesiredTransform as a translation added after the
 * layer's own transform. SetPosition asks the parent AdornerLayer to update so the new offset
 * takes effect. Hit testing is off, so the adorner never intercepts input under the pointer.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Logiciel_Assistant_LOL.Views
{
    public class DragAdorner : Adorner
    {
        private const double HalfIcon = 26.0;
        private readonly UIElement _child;
        private double _left;
        private double _top;

        public DragAdorner(UIElement adornedElement, UIElement child) : base(adornedElement)
        {
            _child = child;
            IsHitTestVisible = false;
            AddVisualChild(_child);
        }

        public void SetPosition(double left, double top)
        {
            // Offsets by HalfIcon so the given point falls at the child's center: SetPosition(100,
            // 100) puts the top-left corner at (74, 74).
            _left = left - HalfIcon;
            _top = top - HalfIcon;
            (VisualTreeHelper.GetParent(this) as AdornerLayer)?.Update(AdornedElement);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _child.Measure(constraint);
            return _child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _child.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index) => _child;
        protected override int VisualChildrenCount => 1;

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var group = new GeneralTransformGroup();
            group.Children.Add(base.GetDesiredTransform(transform));
            group.Children.Add(new TranslateTransform(_left, _top));
            return group;
        }
    }
}
