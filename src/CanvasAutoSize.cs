using System;
using System.Windows;
using System.Windows.Controls;

namespace ECMCommander.UI.Workflow
{
    /// <summary>
    /// A Canvas whose measured size is the extent of its children, so that it grows with the
    /// diagram and scrolls inside a ScrollViewer. An unset Canvas.Left or Canvas.Top counts as 0.
    /// </summary>
    public class CanvasAutoSize : Canvas
    {
        protected override Size MeasureOverride(Size constraint)
        {
            base.MeasureOverride(constraint);
            double width = 0;
            double height = 0;
            foreach (UIElement child in InternalChildren)
            {
                double left = GetLeft(child);
                double top = GetTop(child);
                width = Math.Max(width, (double.IsNaN(left) ? 0 : left) + child.DesiredSize.Width);
                height = Math.Max(height, (double.IsNaN(top) ? 0 : top) + child.DesiredSize.Height);
            }
            return new Size(width, height);
        }
    }
}
