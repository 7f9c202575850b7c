/*
 * Shows the position, size and rotation of the single selected item in millimetres and degrees,
 * and applies values typed into the boxes back to that item. UpdateTargetItem reads the selection
 * from ItemSelectManager and keeps a target only when exactly one item is selected, it has a
 * parent, and it allows detail settings. It then subscribes to the item's move, resize, rotate and
 * setting events so the boxes follow changes made elsewhere. When the user presses Enter or leaves
 * a box, TextBoxEnter checks and clamps the text, skips unchanged values, converts millimetres to
 * pixels and calls the move, resize or rotate helper. Afterwards it reloads every box and saves
 * the shown values as defaults, and later invalid input falls back to those defaults.
 */
using EPPlus.Data;
using EPPlus.Util;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EPPlus.UI
{
    /// <summary>
    /// Interaction logic for EditDetileControl.xaml
    /// </summary>
    public partial class EditDetileControl : UserControl
    {
        /// <summary>
        /// Unit labels from the resources; InitDisplay wraps them in parentheses for the unit
        /// strings.
        /// </summary>
        private readonly string UNIT_MM = EPPlus.Properties.Resources.IDS_UNIT_MM;
        private readonly string UNIT_ANGLE = EPPlus.Properties.Resources.IDS_PAGE_INFORMATION_ROTATE_ANGLE_UNIT;

        private bool _textBoxUpdatingFlag = false;

        /// <summary>
        /// Label text such as " (unit)", built once in InitDisplay. It is a plain property, so a
        /// later change does not notify bindings.
        /// </summary>
        public string UnitMMString { get; set; }

        public string UnitRotateString { get; set; }

        /// <summary>
        /// Null whenever the selection is not exactly one editable item. Every update and edit path
        /// checks it first.
        /// </summary>
        public EditViewItemBase TargetItem { get; set; } = null;

        public EditDetileControl()
        {
            InitializeComponent();
            // The control is its own binding source, so XAML bindings to UnitMMString and
            // UnitRotateString resolve against these properties.
            this.DataContext = this;
            InitDisplay();
            // Turned off for all five boxes.
            WidthTextBox.SuppertKeyUpDown = false;
            HeightTextBox.SuppertKeyUpDown = false;
            XTextBox.SuppertKeyUpDown = false;
            YTextBox.SuppertKeyUpDown = false;
            RotateTextBox.SuppertKeyUpDown = false;
        }

        #region InitDisplay

        private void InitDisplay()
        {
            // Result is " (" + unit + ")", e.g. " (mm)" when the resource holds "mm".
            UnitMMString = " (" + UNIT_MM + ")";
            UnitRotateString = " (" + UNIT_ANGLE + ")";
        }
        #endregion


        #region Update Something

        /// <summary>
        /// Rebuilds the target from the current selection and refreshes the boxes. It also runs
        /// again whenever the target's settings change.
        /// </summary>
        public void UpdateTargetItem()
        {
            var itemList = ItemSelectManager.GetInstance().GetSelectedItems();
            // Zero or several selected items leave nothing to edit. Clearing the target makes
            // UpdateTextBox empty and disable every box.
            if (itemList == null
                || itemList.Count != 1)
            {
                if (TargetItem != null)
                {
                    TargetItem = null;
                }
                UpdateTextBox();
                return;
            }

            TargetItem = itemList[0];

            // プレビュー一覧でWordArtテンプレートが選択されると空の項目がTargetItemになる。
            if (TargetItem != null)
            {
                // An item with no parent is not treated as editable, so it is cleared like an
                // empty selection.
                if (TargetItem.Parent == null)
                {
                    TargetItem = null;
                    UpdateTextBox();
                    return;
                }
            }

            // Items that do not allow detail settings get the same empty, disabled panel.
            if (!itemList[0].CanDetileSetting)
            {
                TargetItem = null;
                UpdateTextBox();
                return;
            }

            // Each handler is added only if not already present, because this method runs on every
            // selection and setting change. Without the check the same item would collect
            // duplicate handlers and refresh the boxes several times per event.
            if (!EventUtil.IsEventHandlerAdded(TargetItem.DragMove, TargetItemAction))
            {
                TargetItem.DragMove += TargetItemAction;
            }

            if (!EventUtil.IsEventHandlerAdded(TargetItem.KeyMove, TargetItemAction))
            {
                TargetItem.KeyMove += TargetItemAction;
            }

            if (!EventUtil.IsEventHandlerAdded(TargetItem.DragResize, TargetItemAction))
            {
                TargetItem.DragResize += TargetItemAction;
            }

            if (!EventUtil.IsEventHandlerAdded(TargetItem.DragRotate, TargetItemAction))
            {
                TargetItem.DragRotate += TargetItemAction;
            }

            // A setting change reruns this whole method, not just a refresh, because the item may
            // no longer allow detail settings.
            if (!EventUtil.IsEventHandlerAdded(TargetItem.SettingPropertyChanged, TargetItem_TemplateItemUpdated))
            {
                TargetItem.SettingPropertyChanged += TargetItem_TemplateItemUpdated;
            }

            // Boxes are filled first so UpdateDefalutValue copies the new values, not the previous
            // item's.
            UpdateTextBox();
            UpdateDefalutValue();
        }

        /// <summary>
        /// Fills the boxes from the target, converting pixels to millimetres; rotation is cast to
        /// int, so 45.7° shows as 45. With no target it blanks the text and disables all five
        /// boxes.
        /// </summary>
        private void UpdateTextBox()
        {
            if (TargetItem == null)
            {
                WidthTextBox.Value = WidthTextBox.EmptyValue;
                HeightTextBox.Value = HeightTextBox.EmptyValue;
                XTextBox.Value = XTextBox.EmptyValue;
                YTextBox.Value = YTextBox.EmptyValue;
                HeightTextBox.Value = HeightTextBox.EmptyValue;
                WidthTextBox.Text = "";
                HeightTextBox.Text = "";
                XTextBox.Text = "";
                YTextBox.Text = "";
                RotateTextBox.Text = "";
                InitTextBoxEnableAll(false);
                return;
            }

            WidthTextBox.Value = ScreenUtil.PX2MM(TargetItem.Width);
            HeightTextBox.Value = ScreenUtil.PX2MM(TargetItem.Height);

            // X and Y come from the visual rectangle, not from the top-left point used by
            // SetPosition. ItemMoveForTextBox reverses this difference.
            var rect = TargetItem.GetVisualRect();

            XTextBox.Value = ScreenUtil.PX2MM(rect.X);
            YTextBox.Value = ScreenUtil.PX2MM(rect.Y);
            RotateTextBox.Value = (int)TargetItem.RotateAngle;

            UpdateTextBoxEnable();
        }

        /// <summary>
        /// The saved defaults are what CorrectPositionTextBox and CorrectSizeTextBox restore when
        /// the typed text is not a number.
        /// </summary>
        private void UpdateDefalutValue()
        {
            WidthTextBox.DefaultValue = WidthTextBox.Value;
            HeightTextBox.DefaultValue = HeightTextBox.Value;
            XTextBox.DefaultValue = XTextBox.Value;
            YTextBox.DefaultValue = YTextBox.Value;
            RotateTextBox.DefaultValue = RotateTextBox.Value;
        }

        private void InitTextBoxEnableAll(bool isEnable)
        {
            WidthTextBox.IsEnabled = isEnable;
            HeightTextBox.IsEnabled = isEnable;
            XTextBox.IsEnabled = isEnable;
            YTextBox.IsEnabled = isEnable;
            RotateTextBox.IsEnabled = isEnable;
        }

        /// <summary>
        /// Width is enabled whenever there is a target, height is disabled for line shapes,
        /// position follows CanMove and rotation follows CanRotate.
        /// </summary>
        private void UpdateTextBoxEnable()
        {
            WidthTextBox.IsEnabled = IsWidthEnableItem();
            HeightTextBox.IsEnabled = IsHeightEnableItem();
            XTextBox.IsEnabled = TargetItem.CanMove;
            YTextBox.IsEnabled = TargetItem.CanMove;
            RotateTextBox.IsEnabled = TargetItem.CanRotate;

            // Disabled boxes show blank text so no number appears for a value the user cannot
            // change, even though Value was set above.
            if (!WidthTextBox.IsEnabled)
            {
                WidthTextBox.Text = "";
            }

            if (!HeightTextBox.IsEnabled)
            {
                HeightTextBox.Text = "";
            }

            if (!XTextBox.IsEnabled)
            {
                XTextBox.Text = "";
            }

            if (!YTextBox.IsEnabled)
            {
                YTextBox.Text = "";
            }

            if (!RotateTextBox.IsEnabled)
            {
                RotateTextBox.Text = "";
            }
        }
        private bool IsHeightEnableItem()
        {
            bool result = true;
            if (TargetItem == null)
            {
                return false;
            }

            // A line is resized by width alone (see ItemResizeForTextBox), so its height box is
            // disabled.
            if (TargetItem is ShapeEditView
                && (TargetItem as ShapeEditView).IsLine)
            {
                result = false;
            }
            return result;
        }

        private bool IsWidthEnableItem()
        {
            bool result = true;
            if (TargetItem == null)
            {
                return false;
            }
            return result;
        }
        #endregion


        #region SomethingChangeAction
        /// <summary>
        /// Shared by drag move, key move, drag resize and drag rotate, so the boxes and their
        /// defaults follow edits made on the canvas.
        /// </summary>
        private void TargetItemAction(object obj, EventArgs e)
        {
            UpdateTextBox();
            UpdateDefalutValue();
        }

        /// <summary>
        /// Reruns the full selection check because a setting change can change whether the item may
        /// be edited at all.
        /// </summary>
        private void TargetItem_TemplateItemUpdated(object sender, EventArgs e)
        {
            UpdateTargetItem();
        }
        #endregion


        #region Item Action for TextBox
        /// <summary>
        /// 選択アイテムの移動 point は　mm値
        /// </summary>
        /// <param name="point"></param>
        /// <param name="isPositionX"></param>
        public void ItemMoveForTextBox(double point, bool isPositionX)
        {
            // The callers in this file pass a pixel value already converted with MM2PX.
            EditViewItemBase item = TargetItem;
            if (item == null)
            {
                return;
            }

            // The gap between the item's top-left point and its visual rectangle is added to the
            // typed coordinate, so the visual rectangle, not the top-left point, lands at the
            // entered value. Only the chosen axis changes; the other keeps its current top-left
            // coordinate.
            Point offSet = item.GetTopLeftPoint();                           // 全ての分の左上
            Rect sizeRect = item.GetVisualRect();                            // EditTemplate内でのx、y　取得
            if (isPositionX)
            {
                double offSetX = offSet.X - sizeRect.X;
                item.SetPosition(point + offSetX, offSet.Y, false, false);
            }
            else
            {
                double offSetY = offSet.Y - sizeRect.Y;
                item.SetPosition(offSet.X, point + offSetY, false, false);
            }
        }


        /// <summary>
        /// 選択アイテムの回転
        /// </summary>
        /// <param name="rotate"></param>
        public void ItemRotateForTextBox(int rotate)
        {
            // The angle arrives already reduced by CorrectRotateTextBox to the range -359 to 359.
            EditViewItemBase item = TargetItem;
            if (item == null)
            {
                return;
            }

            item.SetAngle(rotate);
        }


        /// <summary>
        /// 選択アイテムのResize
        /// </summary>
        /// <param name="length"></param>
        /// <param name="isWidth"></param>
        public void ItemResizeForTextBox(double length, bool isWidth)
        {
            EditViewItemBase item = TargetItem;
            if (item == null)
            {
                return;
            }

            // NaN fails both comparisons and infinities fall outside the double range, so neither
            // of them reaches the resize.
            if (!(length >= double.MinValue) || !(length <= double.MaxValue))
            {
                return;
            }

            // The resize is wrapped in OnActionStarted and OnActionFinished as one Resize action,
            // the same kind used by mouse resizing.
            item.OnActionStarted(EditViewItemBase.ActionEventArgs.ActionType.Resize);

            double newWidth = item.Width;
            double newHeight = item.Height;
            if (item.IsMaintainAspectRatio)
            {
                // With the ratio kept, the edited side drives the other. Example: 200×100 px gives
                // ratio 2, and typing width 300 gives height 300 / 2 = 150.
                double ratio = item.Width / item.Height;
                if (isWidth)
                {
                    newWidth = length;
                    newHeight = length / ratio;
                }
                else
                {
                    newWidth = length * ratio;
                    newHeight = length;
                }

                UpdateTextBox();
            }
            else
            {
                if (isWidth)
                {
                    newWidth = length;
                }
                else
                {
                    newHeight = length;
                }
            }

            if (item is ShapeEditView)
            {
                ShapeEditView shapeEditView = (ShapeEditView)item;
                // Line shapes are resized from the width alone, so the height result is not used
                // for them.
                if (shapeEditView.IsLine)
                {
                    shapeEditView.DetileResizeForLine(newWidth);
                }
                else
                {
                    shapeEditView.DetileResize(newWidth, newHeight);
                }
            }
            else
            {

                item.DetileResize(newWidth, newHeight);
            }
            item.OnActionFinished(EditViewItemBase.ActionEventArgs.ActionType.Resize);
        }
        #endregion


        #region TextBoxValueChange

        // DecimalTextBoxとNumericTextBoxのEnter処理統合
        private void TextBoxEnter(TextBox textBox)
        {

            if (textBox == null)
            {
                return;
            }

            if (TargetItem != null)
            {
                if (textBox is DecimalTextBox)
                {
                    DecimalTextBox decimalTextBox = textBox as DecimalTextBox;
                    DecimalTextBoxEnter(decimalTextBox);
                }
                else if (textBox is NumericTextBox)
                {
                    NumericTextBox numericTextBox = textBox as NumericTextBox;
                    NumericTextBoxEnter(numericTextBox);
                }
            }

            // The reload runs even without a target, which blanks the boxes. After an edit it
            // shows the values the item actually took, which may differ after clamping, and stores
            // them as the new defaults.
            UpdateTextBox();
            UpdateDefalutValue();
        }

        private void DecimalTextBoxEnter(DecimalTextBox textBox)
        {
            if (textBox == null)
            {
                return;
            }

            if (TargetItem == null)
            {
                return;
            }

            // Each case follows the same order: rewrite the text into range, stop if it matches
            // the item at 0.1 mm, then convert mm to px and apply. Returning early skips the item
            // action; TextBoxEnter still reloads the boxes.
            switch (textBox.Name)
            {
                case "WidthTextBox":
                    CorrectSizeTextBox(textBox);
                    if (IsSameValueDecimalTextBox(textBox.Name, textBox.Value))
                    {
                        return;
                    }
                    double newWidth = ScreenUtil.MM2PX(textBox.Value);
                    ItemResizeForTextBox(newWidth, true);
                    break;
                case "HeightTextBox":
                    CorrectSizeTextBox(textBox);
                    if (IsSameValueDecimalTextBox(textBox.Name, textBox.Value))
                    {
                        return;
                    }
                    double newHeight = ScreenUtil.MM2PX(textBox.Value);
                    ItemResizeForTextBox(newHeight, false);
                    break;
                case "XTextBox":
                    CorrectPositionTextBox(textBox);
                    if (IsSameValueDecimalTextBox(textBox.Name, textBox.Value))
                    {
                        return;
                    }
                    double newX = ScreenUtil.MM2PX(textBox.Value);
                    ItemMoveForTextBox(newX, true);
                    break;
                case "YTextBox":
                    CorrectPositionTextBox(textBox);
                    if (IsSameValueDecimalTextBox(textBox.Name, textBox.Value))
                    {
                        return;
                    }
                    double newY = ScreenUtil.MM2PX(textBox.Value);
                    ItemMoveForTextBox(newY, false);
                    break;
            }
        }

        /// <summary>
        /// Both sides are rounded to one decimal, matching the display precision. For example,
        /// 25.04 typed against an item at 24.98 mm gives 25.0 on both sides, so no move or resize
        /// is issued.
        /// </summary>
        private bool IsSameValueDecimalTextBox(string textBoxName, double textBoxValue)
        {
            if (textBoxName == null)
            {
                return false;
            }

            if (TargetItem == null)
            {
                return false;
            }

            // An unrecognised box name compares against 0.
            double baseValue = 0;
            switch (textBoxName)
            {
                case "WidthTextBox":
                    baseValue = ScreenUtil.PX2MM(TargetItem.Width);
                    break;
                case "HeightTextBox":
                    baseValue = ScreenUtil.PX2MM(TargetItem.Height);
                    break;
                case "XTextBox":
                    baseValue = ScreenUtil.PX2MM(TargetItem.GetVisualRect().X);
                    break;
                case "YTextBox":
                    baseValue = ScreenUtil.PX2MM(TargetItem.GetVisualRect().Y);
                    break;
            }

            var roundTextBoxValue = Math.Round(textBoxValue, 1);
            var roundBaseValue = Math.Round(baseValue, 1);
            if (roundTextBoxValue == roundBaseValue)
            {
                return true;
            }
            return false;
        }

        private void NumericTextBoxEnter(NumericTextBox textBox)
        {
            if (textBox == null)
            {
                return;
            }

            if (TargetItem == null)
            {
                return;
            }

            switch (textBox.Name)
            {
                case "RotateTextBox":
                    CorrectRotateTextBox(textBox);
                    if (IsSameValueNumericTextBox(textBox.Name, textBox.Value))
                    {
                        return;
                    }
                    int newAngle = textBox.Value;
                    ItemRotateForTextBox(newAngle);
                    break;
            }
        }

        /// <summary>
        /// The item angle is truncated to int before comparing, so 45 typed against 45.7° counts as
        /// unchanged.
        /// </summary>
        private bool IsSameValueNumericTextBox(string textBoxName, int textBoxValue)
        {
            if (textBoxName == null)
            {
                return false;
            }

            if (TargetItem == null)
            {
                return false;
            }

            int baseValue = 0;
            if(textBoxName == "RotateTextBox")
            {
                baseValue = (int)TargetItem.RotateAngle;
            }
            
            if (textBoxValue == baseValue)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// XYの位置補正処理
        /// </summary>
        /// <param name="targetTextBox"></param>
        private void CorrectPositionTextBox(DecimalTextBox targetTextBox)
        {
            string correctedTextBoxValue = "";
            string inputValue = targetTextBox.Text;

           // Non-numeric or empty text is replaced by the default saved at the last reload,
           // formatted with one decimal, and nothing further is clamped.
           if (!(ContainsInteger(inputValue)) || string.IsNullOrEmpty(inputValue))
            {
                correctedTextBoxValue = targetTextBox.DefaultValue.ToString("0.0", CultureInfo.InvariantCulture);
                targetTextBox.Text = correctedTextBoxValue;
                return;
            }

            var convertValue = inputValue;
            //最後の文字が"."の場合
            var decimalPointRegextDotLast = @"^-?\d+\.$";
            // Text such as "12." or "-3." becomes "12.0" or "-3.0".
            if (Regex.IsMatch(inputValue, decimalPointRegextDotLast))
            {
                convertValue = inputValue + "0";
            }

            double checkValue;
            try
            {
                checkValue = double.Parse(convertValue, CultureInfo.InvariantCulture);
            }
            catch
            {
                return;
            }

            EditViewItemBase item = TargetItem;
            if (item == null)
            {
                return;
            }
            // An empty edit-area size leaves no range to clamp against, so the box is blanked
            // instead.
            var itemEditAreaSize = ItemSelectManager.GetInstance().GetSelectedItemEditAreaSize(item);
            if (itemEditAreaSize.IsEmpty)
            {
                targetTextBox.Text = "";
                return;
            }

            var visualRect = item.GetVisualRect();
            // The lower bound lets the item leave the edit area until only ValidAreaInnerMargin of
            // it stays inside. Example: visual width 100 px and margin 10 px give -90 px before
            // conversion and rounding to 0.1 mm. The upper bound is the edit-area size minus the
            // margin.
            var minSizeMMWidth = Math.Round(ScreenUtil.PX2MM(visualRect.Width * -1 + item.ValidAreaInnerMargin), 1);
            var minSizeMMHeight = Math.Round(ScreenUtil.PX2MM(visualRect.Height * -1 + item.ValidAreaInnerMargin), 1);

            // Example: an edit area 500 px wide with a 10 px margin gives an upper bound of 490
            // px, then converted to mm and rounded.
            var maxSizeMMWidth = Math.Round(ScreenUtil.PX2MM(itemEditAreaSize.Width - item.ValidAreaInnerMargin), 1);
            var maxSizeMMHeight = Math.Round(ScreenUtil.PX2MM(itemEditAreaSize.Height - item.ValidAreaInnerMargin), 1);
            // Only out-of-range values are replaced, by the rounded bound in "0.0" form. Values
            // inside the range keep their typed digits, e.g. "12.345" stays unchanged.
            if (targetTextBox.Name.Equals("XTextBox"))
            {
                if (checkValue < minSizeMMWidth)
                {
                    convertValue = minSizeMMWidth.ToString("0.0", CultureInfo.InvariantCulture);
                }
                else if (checkValue > maxSizeMMWidth)
                {
                    convertValue = maxSizeMMWidth.ToString("0.0", CultureInfo.InvariantCulture);
                }
            }
            else
            {
                if (checkValue < minSizeMMHeight)
                {
                    convertValue = minSizeMMHeight.ToString("0.0", CultureInfo.InvariantCulture);
                }
                else if (checkValue > maxSizeMMHeight)
                {
                    convertValue = maxSizeMMHeight.ToString("0.0", CultureInfo.InvariantCulture);
                }
            }
            correctedTextBoxValue = convertValue;

            //整数の場合
            var decimalPointRegextDot2Last = @"^-?\d+$";
            // Whole numbers get ".0" appended, so "12" is shown as "12.0".
            if (Regex.IsMatch(correctedTextBoxValue, decimalPointRegextDot2Last))
            {
                correctedTextBoxValue += ".0";
            }
            targetTextBox.Text = correctedTextBoxValue;
        }

        /// <summary>
        /// Width,Heightの補正処理
        /// </summary>
        /// <param name="targetTextBox"></param>
        private void CorrectSizeTextBox(DecimalTextBox targetTextBox)
        {
            string correctedTextBoxValue = "";
            string inputValue = targetTextBox.Text;

            // Invalid or empty text falls back to the saved default with one decimal.
            if (!(ContainsInteger(inputValue)) || string.IsNullOrEmpty(inputValue))
            {
                correctedTextBoxValue = targetTextBox.DefaultValue.ToString("0.0", CultureInfo.InvariantCulture);
                targetTextBox.Text = correctedTextBoxValue;
                return;
            }

            var convertValue = inputValue;
            //最後の文字が"."の場合
            var decimalPointRegextDotLast = @"^\d+\.$";
            if (Regex.IsMatch(inputValue, decimalPointRegextDotLast))
            {
                convertValue = inputValue + "0";
            }

            double checkValue;
            try
            {
                checkValue = double.Parse(convertValue, CultureInfo.InvariantCulture);
            }
            catch
            {
                return;
            }

            EditViewItemBase item = TargetItem;
            if (item == null)
            {
                return;
            }
            // Size limits come from the item's MinItemSize and MaxItemSize, converted to mm and
            // rounded to 0.1. A negative entry falls below any non-negative minimum and is
            // replaced by that minimum.
            var minSizeMMWidth = Math.Round(ScreenUtil.PX2MM(item.MinItemSize.Width), 1);
            var minSizeMMHeight = Math.Round(ScreenUtil.PX2MM(item.MinItemSize.Height), 1);

            var maxSizeMMWidth = Math.Round(ScreenUtil.PX2MM(item.MaxItemSize.Width), 1);
            var maxSizeMMHeight = Math.Round(ScreenUtil.PX2MM(item.MaxItemSize.Height), 1);
            if (targetTextBox.Name.Equals("WidthTextBox"))
            {
                if (checkValue < minSizeMMWidth)
                {
                    convertValue = minSizeMMWidth.ToString("0.0", CultureInfo.InvariantCulture);
                }
                else if (checkValue > maxSizeMMWidth)
                {
                    convertValue = maxSizeMMWidth.ToString("0.0", CultureInfo.InvariantCulture);
                }
            }
            else
            {
                if (checkValue < minSizeMMHeight)
                {
                    convertValue = minSizeMMHeight.ToString("0.0", CultureInfo.InvariantCulture);
                }
                else if (checkValue > maxSizeMMHeight)
                {
                    convertValue = maxSizeMMHeight.ToString("0.0", CultureInfo.InvariantCulture);
                }
            }
            correctedTextBoxValue = convertValue;

            //整数の場合
            var decimalPointRegextDot2Last = @"^\d+$";
            if (Regex.IsMatch(correctedTextBoxValue, decimalPointRegextDot2Last))
            {
                correctedTextBoxValue += ".0";
            }
            targetTextBox.Text = correctedTextBoxValue;
        }
        /// <summary>
        /// 数値か判断する
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private bool ContainsInteger(string input)
        {
            // Accepts an optional minus, digits, and an optional dot with any number of digits:
            // "12", "-3", "12." and "1.25" match, while "", ".5", "+1" and "1e3" do not.
            var decimalPointRegex = @"^-?\d+(\.\d*)?$";
            var returnValue = false;

            try
            {
                // Regex.IsMatch throws on null input; the catch turns that into false, so null
                // text counts as not a number.
                returnValue = Regex.IsMatch(input, decimalPointRegex);
            }
            catch (Exception)
            {
            }
            return returnValue;
        }



        /// <summary>
        /// 角度の補正処理
        /// </summary>
        /// <param name="textBox"></param>
        private void CorrectRotateTextBox(NumericTextBox textBox)
        {
            string correctedTextBoxValue = "";
            string inputValue = textBox.Text;

            // Invalid or empty angle text becomes "0".
            if (!(ContainsInteger(inputValue)) || string.IsNullOrEmpty(inputValue))
            {
                correctedTextBoxValue = (0).ToString("0", CultureInfo.InvariantCulture);
            }
            else
            {
                correctedTextBoxValue = inputValue;
            }

            int checkValue;
            try
            {
                // A decimal such as "12.5" passes ContainsInteger but fails int.Parse, as does a
                // value beyond int range; in those cases the text is left unchanged.
                checkValue = int.Parse(correctedTextBoxValue, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return;
            }
            // The C# remainder keeps the sign: 370 becomes 10, -370 becomes -10, and 360 becomes
            // 0.
            textBox.Text = (checkValue % 360).ToString(CultureInfo.InvariantCulture);
        }

        #endregion

        private void DecimalTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            DecimalTextBox decimalTextBox = sender as DecimalTextBox;
            if (decimalTextBox == null)
            {
                return;
            }
            TextBoxEnter(decimalTextBox);
        }

        private void DecimalTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                DecimalTextBox decimalTextBox = sender as DecimalTextBox;
                if (decimalTextBox == null)
                {
                    return;
                }
                // The text is selected before committing so the user can type a new value right
                // away.
                decimalTextBox.SelectAll();
                TextBoxEnter(decimalTextBox);
            }
        }

        private void NumericTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox textBox = sender as NumericTextBox;
            if (textBox == null)
            {
                return;
            }
            TextBoxEnter(textBox);
        }

        /// <summary>
        /// Same as the decimal handler, but for the rotation box. TextBoxEnter sends it to
        /// NumericTextBoxEnter.
        /// </summary>
        private void NumericTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                NumericTextBox textBox = sender as NumericTextBox;
                if (textBox == null)
                {
                    return;
                }
                textBox.SelectAll();
                TextBoxEnter(textBox);
            }
        }
    }
}
