using EPPlus.Util;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace EPPlus.UI
{
    /// <summary>
    /// EditAlignControl.xaml の相互作用ロジック
    /// </summary>
    public partial class EditAlignControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Event to notify that the edit button has been pressed
        /// </summary>
        internal EventHandler<RoutedEventArgs> EditTypeSelected;
        
        public enum EditType
        {
            AlignTop,
            AlignBottom,
            AlignCenterVertically,
            AlignCenterHorizontally,
            AlignLeft,
            AlignRight
        }

        public List<EditViewItemBase> TargetItems
        {
            get
            {
                return _targetItems;
            }
            set
            {
                _targetItems = value;
            }
        }
        /// <summary>
        /// Show / hide the whole area
        /// </summary>
        public Visibility AlignVisibiliy
        {
            get;
            set;
        }
        /// <summary>
        /// These static commands are shared by every instance. Each instance's own CommandBindings
        /// route execution to its handlers.
        /// </summary>
        public static RoutedCommand AlignTopCommand = new RoutedCommand();
        public static RoutedCommand AlignBottomCommand = new RoutedCommand();
        public static RoutedCommand AlignCenterVerticallyCommand = new RoutedCommand();
        public static RoutedCommand AlignCenterHorizontallyCommand = new RoutedCommand();
        public static RoutedCommand AlignLeftCommand = new RoutedCommand();
        public static RoutedCommand AlignRightCommand = new RoutedCommand();

        /// <summary>
        /// Handler for align top button
        /// </summary>
        private void AlignTopButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            if (EditTypeSelected != null)
            {   // notify parent of handle processing
                // The sender argument carries the boxed EditType value, not this control, so
                // subscribers must cast sender to EditType to learn which alignment was chosen.
                EditTypeSelected(EditType.AlignTop, e);
            }
        }

        /// <summary>
        /// Handler for align bottom button
        /// </summary>
        private void AlignBottomButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            if (EditTypeSelected != null)
            {   // notify parent of handle processing
                EditTypeSelected(EditType.AlignBottom, e);
            }
        }

        /// <summary>
        /// Handler for align center vertically button
        /// </summary>
        private void AlignCenterVerticallyButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            if (EditTypeSelected != null)
            {   // notify parent of handle processing
                EditTypeSelected(EditType.AlignCenterVertically, e);
            }
        }

        /// <summary>
        /// Handler for align center horizontally button
        /// </summary>
        private void AlignCenterHorizontallyButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            if (EditTypeSelected != null)
            {   // notify parent of handle processing
                EditTypeSelected(EditType.AlignCenterHorizontally, e);
            }
        }

        /// <summary>
        /// Handler for align left button
        /// </summary>
        private void AlignLeftButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            if (EditTypeSelected != null)
            {   // notify parent of handle processing
                EditTypeSelected(EditType.AlignLeft, e);
            }
        }

        /// <summary>
        /// Handler for align right button
        /// </summary>
        private void AlignRightButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            if (EditTypeSelected != null)
            {   // notify parent of handle processing
                EditTypeSelected(EditType.AlignRight, e);
            }
        }

        public EditAlignControl()
        {
            InitializeComponent();
            // TargetItems is still null here, so the area always starts collapsed until
            // UpdateEditAlignControl is called.
            InitControl();
        }

        /// <summary>
        /// Initialize control.
        /// </summary>
        private void InitControl()
        {
            // Visibility setting
            UpdateVisibility();
        }

        /// <summary>
        /// Targeting of operation target item
        /// </summary>
        public void UpdateEditAlignControl()
        {
            UpdateTargetItem();

            // Visibility setting
            UpdateVisibility();
        }

        /// <summary>
        /// Targeting the target item for operation.
        /// </summary>
        private void UpdateTargetItem()
        {
            var selectedItems = ItemSelectManager.GetInstance().GetSelectedItems();
            // A null or empty selection hides the area. A single alignable item is enough to show
            // it.
            if (selectedItems == null || selectedItems.Count < 1)
            {
                TargetItems = null;
                return;
            }

            // TargetItems is set before the check and cleared as soon as one item has CanAlign
            // false. With three items where the second cannot align, the area is hidden, yet the
            // first item keeps the handler added on its pass.
            TargetItems = selectedItems;

            // Handler for change of the target object
            foreach(var targetItem in selectedItems)
            {
                if (targetItem.CanAlign == false)
                {
                    TargetItems = null;
                    return;
                }
                // This method runs again from the item's own change handler, so the check keeps
                // each item from being subscribed more than once.
                if(EventUtil.IsEventHandlerAdded(targetItem.SettingPropertyChanged, TargetItem_TemplateItemUpdated) == false)
                {
                    targetItem.SettingPropertyChanged += TargetItem_TemplateItemUpdated;
                }
            }
        }

        /// <summary>
        /// Update the Visibility of the operation area.
        /// </summary>
        public void UpdateVisibility()
        {
            // Visibility depends only on whether TargetItems is null. The contents of the list are
            // not checked here.
            if (TargetItems != null)
            {
                EditAlignArea.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                EditAlignArea.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Handler for enumerated target item updated
        /// </summary>
        private void TargetItem_TemplateItemUpdated(object sender, EventArgs e)
        {
            // Target item update
            UpdateEditAlignControl();
        }

        /// <summary>
        /// Temporarily store the operation target item
        /// </summary>
        private List<EditViewItemBase> _targetItems;
    }
}
