/*
 * Turns chart axis tick labels into time spans: each label built by the base provider is read as a
 * millisecond count and rewritten as a time.
 */
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Common;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Scorpion.Controls
{
    public  class TimeLabelProvider : ToStringLabelProvider
    {
        public override UIElement[] CreateLabels(ITicksInfo<double> ticksInfo)
        {
            UIElement[] result = base.CreateLabels(ticksInfo);
            foreach(TextBlock elem in result.Cast<TextBlock>())
            {
                // For example, the text "1500" becomes "0:00:01.5" in the general short format,
                // and the tooltip shows the same text.
                elem.Text = TimeSpan.FromMilliseconds(double.Parse(elem.Text)).ToString("g");
                elem.ToolTip = elem.Text;
            }
            return result;
        }
    }
}
