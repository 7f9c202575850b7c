/*
 * Provides the shape settings panel: it exposes the option lists its XAML binds to (line types,
 * line widths, fill on/off) and links its controls two-way to one ShapeEditView at a time.
 * Assigning TargetEditViewItem first clears every binding, then rebinds the shape kind, line, fill
 * and transparency controls to the new item, so edits in the panel flow straight into that item.
 * The tab strip is fed a fixed Edit/Shape list and starts on the first tab.
 * LineTypeItemTemplateSelector picks each line-type entry's drop-down template from its key.
 */
using EPPlus.Data;
using EPPlus.Views;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using PropertyMetadata = System.Windows.PropertyMetadata;


namespace EPPlus.UI
{
    public partial class ShapeSettingsControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Defaults to square until BindItem ties it two-way to the target's Kind; after UnbindItem
        /// it is no longer linked to any item.
        /// </summary>
        public static readonly DependencyProperty ShapeTypeProperty =
            DependencyProperty.Register(nameof(ShapeType), typeof(TemplateShape.Kind), typeof(ShapeSettingsControl),
                new FrameworkPropertyMetadata(TemplateShape.Kind.square));

        public TemplateShape.Kind ShapeType
        {
            get { return (TemplateShape.Kind)GetValue(ShapeTypeProperty); }
            set { SetValue(ShapeTypeProperty, value); }
        }

        /// <summary>
        /// Starts at Edit; the constructor then sets it to the first entry of the tab list.
        /// </summary>
        public static readonly DependencyProperty SelectedTabIdProperty =
            DependencyProperty.Register(nameof(SelectedTabId), typeof(SettingTabIds), typeof(ShapeSettingsControl),
                new FrameworkPropertyMetadata(SettingTabIds.Edit));

        private SettingTabIds SelectedTabId
        {
            get => (SettingTabIds)GetValue(SelectedTabIdProperty);
            set => SetValue(SelectedTabIdProperty, value);
        }

        /// <summary>
        /// Backing field, only written through SetTargetEditViewItem and UnsetTargetEditViewItem so
        /// that the field and the bindings stay in step.
        /// </summary>
        private ShapeEditView _targetEditViewItem;

        internal ShapeEditView TargetEditViewItem
        {
            get => this._targetEditViewItem;
            set => SetTargetEditViewItem(value);
        }

        /// <summary>
        /// Adds one entry per LineWidthValues element, keyed by the width and labelled with its
        /// ToString text, e.g. 0.25 gives "0.25" in the current culture's format. Dictionary.Add
        /// throws on a duplicate key, so calling this twice on the same dictionary fails; the
        /// constructor calls it once on the empty LineWidthItems.
        /// </summary>
        public Dictionary<double, string> InitializeLineWidthItems(Dictionary<double, string> items)
        {
            foreach (var item in LineWidthValues)
            {
                items.Add(item, item.ToString());
            }

            return items;
        }

        /// <summary>
        /// Only the keys carry meaning here; the values are null, and LineTypeItemTemplateSelector
        /// draws each entry from its key alone.
        /// </summary>
        public Dictionary<TemplateShape.LineType, object> LineTypeItems { get; set; } = new Dictionary<TemplateShape.LineType, object>{
            {TemplateShape.LineType.none, null},
            {TemplateShape.LineType.single, null},
            {TemplateShape.LineType.rectdot, null},
            {TemplateShape.LineType.rounddot, null},
        };

        /// <summary>
        /// Starts empty and is filled once by the constructor.
        /// </summary>
        public Dictionary<double, string> LineWidthItems { get; set; } = new Dictionary<double, string>();

        /// <summary>
        /// Maps each fill type to its resource label.
        /// </summary>
        public Dictionary<TemplateShape.FillType, string> IsFillItems { get; set; } = new Dictionary<TemplateShape.FillType, string>{
            { TemplateShape.FillType.color, Properties.Resources.IDS_ON2 },
            { TemplateShape.FillType.none, Properties.Resources.IDS_OFF2 },
        };

        /// <summary>
        /// Width choices in ascending order, each becoming a key of LineWidthItems; the array is
        /// static and writable, so any change to it affects instances built afterwards.
        /// </summary>
        public static double[] LineWidthValues = new [] {
            0.25, 0.5, 0.75, 1.0, 1.25, 1.5, 1.75, 2.0, 2.5,
             3.0,  3.5,  4.0,  4.5,  5.0,  6.0,  8.0,  10.0, 12.0,
            14.0, 16.0, 18.0, 20.0, 24.0, 28.0, 32.0, 36.0, 40.0, 50.0
        };


        /// <summary>
        /// Two tabs with Edit first, so the constructor's initial selection is Edit.
        /// </summary>
        private ObservableCollection<SettingTabInfo> _tabListCollection = new ObservableCollection<SettingTabInfo>
                {
                    SettingTabInfo.GetSettingTabInfo(SettingTabIds.Edit),
                    SettingTabInfo.GetSettingTabInfo(SettingTabIds.Shape),
                };

        public ShapeSettingsControl()
        {
            InitializeComponent();
            // A Dictionary raises no change notifications, so the widths are added before
            // DataContext is set and the bindings first read the list.
            InitializeLineWidthItems(LineWidthItems);
            // XAML bindings resolve against this control's own properties, such as LineTypeItems
            // and LineWidthItems.
            DataContext = this;

            ShapeTabView.ItemsSource = _tabListCollection;
            // The list is non-empty here, so FirstOrDefault returns the Edit entry rather than
            // null.
            SelectedTabId = _tabListCollection.FirstOrDefault().TabId;
        }

        /// <summary>
        /// Always unbinds the previous item first; a null item leaves the control with no target
        /// and no bindings.
        /// </summary>
        private void SetTargetEditViewItem(ShapeEditView item)
        {
            UnsetTargetEditViewItem();

            if (item == null)
            {
                return;
            }

            _targetEditViewItem = item;
            BindItem();
        }

        private void UnsetTargetEditViewItem()
        {
            _targetEditViewItem = null;
            UnbindItem();
        }

        /// <summary>
        /// Each binding is TwoWay with the target as Source, so control changes write back into the
        /// item and item changes refresh the controls.
        /// </summary>
        private void BindItem()
        {
            if (this._targetEditViewItem == null)
            {
                return;
            }

            var target = this._targetEditViewItem;
            SetBinding(ShapeTypeProperty, new Binding
            {
                Source = target,
                Mode = BindingMode.TwoWay,
                Path = new System.Windows.PropertyPath(nameof(ShapeEditView.Kind)),
            });
            LineTypeComboBox.SetBinding(Selector.SelectedValueProperty, new Binding
            {
                Source = target,
                Mode = BindingMode.TwoWay,
                Path = new System.Windows.PropertyPath(nameof(ShapeEditView.LineType)),
            });
            LineWidthComboBox.SetBinding(Selector.SelectedValueProperty, new Binding
            {
                Source = target,
                Mode = BindingMode.TwoWay,
                Path = new System.Windows.PropertyPath(nameof(ShapeEditView.LineWidth)),
            });
            LineWidthColorPalette.SetBinding(ColorPalette.SelectedColorProperty, new Binding
            {
                Source = target,
                Mode = BindingMode.TwoWay,
                Path = new System.Windows.PropertyPath(nameof(ShapeEditView.LineWidthSelectedColor)),
            });
            FillTypeComboBox.SetBinding(Selector.SelectedValueProperty, new Binding
            {
                Source = target,
                Mode = BindingMode.TwoWay,
                Path = new System.Windows.PropertyPath(nameof(ShapeEditView.FillType)),
            });
            FillColorPalette.SetBinding(ColorPalette.SelectedColorProperty, new Binding
            {
                Source = target,
                Mode = BindingMode.TwoWay,
                Path = new System.Windows.PropertyPath(nameof(ShapeEditView.FillSelectedColor)),
            });
            // The slider has two links: Value follows WorkFillTransparency and CompletedValue
            // follows FillTransparency, two distinct properties on the item.
            TransparencySlider.SetBinding(RangeBase.ValueProperty, new Binding
            {
                Source = target,
                Mode = BindingMode.TwoWay,
                Path = new System.Windows.PropertyPath(nameof(ShapeEditView.WorkFillTransparency)),
            });
            TransparencySlider.SetBinding(CustomSlider.CompletedValueProperty, new Binding
            {
                Source = target,
                Mode = BindingMode.TwoWay,
                Path = new PropertyPath(nameof(ShapeEditView.FillTransparency)),
            });
        }

        /// <summary>
        /// Must clear every binding BindItem makes; a binding added there but not cleared here
        /// would keep the old item linked after retargeting.
        /// </summary>
        private void UnbindItem()
        {
            BindingOperations.ClearBinding(this, ShapeTypeProperty);
            BindingOperations.ClearBinding(LineTypeComboBox, Selector.SelectedValueProperty);
            BindingOperations.ClearBinding(LineWidthComboBox, Selector.SelectedValueProperty);
            BindingOperations.ClearBinding(LineWidthColorPalette, ColorPalette.SelectedColorProperty);
            BindingOperations.ClearBinding(FillTypeComboBox, Selector.SelectedValueProperty);
            BindingOperations.ClearBinding(FillColorPalette, ColorPalette.SelectedColorProperty);

            TransparencySlider.ClearBinding(RangeBase.ValueProperty);
            TransparencySlider.ClearBinding(CustomSlider.CompletedValueProperty);
        }
    }

    internal class LineTypeItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate[] Templates { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The cast requires entries of LineTypeItems' pair type; any other item throws
            // InvalidCastException.
            var kv = (KeyValuePair<TemplateShape.LineType, object>)item;
            // Templates must hold at least four entries in the order none, single, rectdot,
            // rounddot; a key outside these four returns null.
            switch (kv.Key)
            {
                case TemplateShape.LineType.none: return Templates[0];
                case TemplateShape.LineType.single: return Templates[1];
                case TemplateShape.LineType.rectdot: return Templates[2];
                case TemplateShape.LineType.rounddot: return Templates[3];
            }
            return null;
        }
    }
}
