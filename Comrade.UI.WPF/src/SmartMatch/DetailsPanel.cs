/*
 * Panel that lays children out as rows of equal-width columns. Children are split into groups of
 * Count/2, with at least one child per group. Each group becomes a horizontal row whose columns
 * share the panel's actual width, and the rows stack downward. Measure reports the widest grouped
 * child and the summed heights plus padding. Arrange places each row at an offset built from the
 * running tallest height.
 */
namespace Comrade.UI.WPF.SmartMatch
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public class DetailsPanel : Panel
    {
        /// <summary>
        /// Children form groups of Count/2 (at least one). For example, 6 children make groups 0-2
        /// and 3-5. With an odd count the last child is measured but belongs to no group.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            int multiple = Math.Max(Children.Count / 2, 1);
            double lineHeight = 0, x = 0, y = 0;
            // Each child is measured at half the offered width with unlimited height.
            Size availableSize = new Size(constraint.Width / 2, double.PositiveInfinity);
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                UIElement uiElement = InternalChildren[i] as UIElement;
                if (uiElement != null)
                {
                    uiElement.Measure(availableSize);
                    Size uiElementDesiredSize = uiElement.DesiredSize;
                    if (uiElementDesiredSize.Height > lineHeight)
                        lineHeight = uiElementDesiredSize.Height;
                    // True at the last index of each group; for example, with 4 children and
                    // multiple 2, at i = 1 and i = 3.
                    if (i % multiple == multiple - 1)
                    {
                        int start = i - (multiple - 1);
                        int end = i;
                        // Heights are summed per child, adding 25 after each child and 10 after
                        // the group's last; for example, heights 20 and 30 in a group of two give
                        // 20+25+30+10 = 85.
                        for (int j = start; j <= end; j++)
                        {
                            uiElement = InternalChildren[j] as UIElement;
                            if (uiElement != null)
                            {
                                // x ends as the widest desired width among the grouped children,
                                // not as a row total.
                                if (x < uiElement.DesiredSize.Width)
                                    x = uiElement.DesiredSize.Width;
                                // <Begin Padding>
                                if (j < end)
                                    y += uiElement.DesiredSize.Height + 25;
                                else
                                    y += uiElement.DesiredSize.Height + 10;
                                // <End Padding>
                            }
                        }
                    }
                }
            }
            return new Size(x, y);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            int multiple = Math.Max(Children.Count / 2, 1);
            double lineHeight = 0, groupTop = 0, y = 0;
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                UIElement uiElement = InternalChildren[i] as UIElement;
                if (uiElement != null)
                {
                    Size uiElementDesiredSize = uiElement.DesiredSize;
                    // <Begin Padding>
                    double padding = 25;
                    if (i % multiple != multiple - 1)
                        padding = 10;
                    // <End Padding>
                    if (uiElementDesiredSize.Height > lineHeight)
                        lineHeight = uiElementDesiredSize.Height;
                    y += lineHeight + padding;
                    if (i % multiple == multiple - 1)
                    {
                        int start = i - (multiple - 1);
                        int end = i;
                        // Each group is arranged as one row starting at groupTop.
                        arrangeLine(groupTop, lineHeight, start, end);
                        // groupTop is the vertical offset of each group, which arrangeLine receives
                        // as y. It advances by lineHeight, the tallest child seen so far across
                        // all groups, which never resets.
                        groupTop += lineHeight;
                    }
                }
            }
            // Returns the full offered size, whatever the children need.
            return arrangeBounds;
        }

        private void arrangeLine(double y, double lineHeight, int start, int end)
        {
            double x = 0;
            for (int i = start; i <= end; i++)
            {
                UIElement uiElement = InternalChildren[i] as UIElement;
                if (uiElement != null)
                {
                    Size uiElementDesiredSize = uiElement.DesiredSize;
                    // Each child is given at least lineHeight in height, or its own desired height
                    // if that is larger.
                    double elemHeight = (lineHeight > uiElementDesiredSize.Height ? lineHeight : uiElementDesiredSize.Height);
                    // Column width comes from ActualWidth rather than the arrange size; for
                    // example, a width of 300 with 3 children gives 100 each, at x = 0, 100 and
                    // 200.
                    uiElement.Arrange(new Rect(x, y, (1.0 / (end - start + 1)) * this.ActualWidth, elemHeight));
                    x += (1.0 / (end - start + 1)) * this.ActualWidth;
                }
            }
        }
    }
}
