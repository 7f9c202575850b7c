/*
 * Picks the item template for background-pattern list entries. SolidColorBackgroundPattern items
 * get the first SolidColorTemplates entry; other items get the Templates entry at the owning
 * ListBox's scale index. With no ListBox ancestor it returns null.
 */
using EPPlus.Data;
using EPPlus.Util;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EPPlus.UI
{
    /*
     * 背景パターン用のTemplateSelectorクラス
     */
    class BgPatternItemTemplateSelector : ScaledItemTemplateSelector
    {
        public DataTemplate[] SolidColorTemplates { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var listBox = VisualUtil.FindVisualParent<ListBox>(container);
            if (listBox != null)
            {
                var scaleIdx = ScaledListBoxBehavior.GetScaleIndex(listBox);
                // Clamps into Templates' bounds: with three templates, 5 becomes 2 and -1 becomes
                // 0.
                scaleIdx = (scaleIdx < 0) ? 0 : (scaleIdx >= Templates.Length) ? Templates.Length - 1 : scaleIdx;

                if (item.GetType() == typeof(SolidColorBackgroundPattern))
                {
                    return SolidColorTemplates.First();
                }
                else
                {
                    return Templates[scaleIdx];
                }
            }
            else
            {
                return null;
            }
        }
    }
}
