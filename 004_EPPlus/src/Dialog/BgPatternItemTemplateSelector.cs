/*
 * Picks the DataTemplate for a list item from the zoom scale index of its containing ListBox,
 * using SolidColorTemplates for solid colour patterns and Templates for all others.
 */
using EPPlus.Data;
using EPPlus.Util;
using System.Windows;
using System.Windows.Controls;

namespace EPPlus.Dialog
{
    class BgPatternItemTemplateSelector : ScaledItemTemplateSelector
    {
        public DataTemplate[] SolidColorTemplates { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var lb = VisualUtil.FindVisualParent<ListBox>(container);
            if (lb is null) return null;

            int Index = ScaledListBoxBehavior.GetScaleIndex(lb);

            // The index is clamped to the range of Templates; for example, 5 with three templates
            // becomes 2.
            Index = Index < 0 ? 0 : Index >= Templates.Length ? Templates.Length - 1 : Index;

            if (item.GetType() == typeof(SolidColorBackgroundPattern))
            {
                return SolidColorTemplates[Index];
            }
            else
            {
                return Templates[Index];
            }
        }
    }
}
