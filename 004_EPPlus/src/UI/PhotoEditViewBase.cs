/*
 * Base for edit items that show a photo. It holds a pair of working effect values,
 * WorkTransparency and WorkBlur, whose changes call ApplyEffect so that the display follows
 * slider-style adjustments. SetTransparency and SetBlur commit a value to Transparency or Blur,
 * align the working value with it, and then call an overridable hook that writes it into template
 * data. Trimming, replacing and the Apf setters are empty or false-returning hooks for subclasses.
 */
using System.Windows;
using System.Windows.Controls;
using EPPlus.Data;

namespace EPPlus.UI
{
    /// <summary>
    /// 写真を表示する編集アイテムの基底(写真、画像枠の写真)
    /// </summary>
    public abstract class PhotoEditViewBase : EditViewItemBase
    {
        /// <summary>
        /// 調整中の透過率・ぼかし(テンプレートには書かず表示だけ変える)
        /// </summary>
        public static readonly DependencyProperty WorkTransparencyProperty = DependencyProperty.Register("WorkTransparency", typeof(int), typeof(PhotoEditViewBase),
            new FrameworkPropertyMetadata(0, OnWorkEffectChanged));
        /// <summary>
        /// Shares the same change callback as WorkTransparency.
        /// </summary>
        public static readonly DependencyProperty WorkBlurProperty = DependencyProperty.Register("WorkBlur", typeof(int), typeof(PhotoEditViewBase),
            new FrameworkPropertyMetadata(0, OnWorkEffectChanged));

        public int WorkTransparency
        {
            get { return (int)GetValue(WorkTransparencyProperty); }
            set { SetValue(WorkTransparencyProperty, value); }
        }

        public int WorkBlur
        {
            get { return (int)GetValue(WorkBlurProperty); }
            set { SetValue(WorkBlurProperty, value); }
        }

        /// <summary>
        /// Runs on each change of either value and passes both current values, so the preview
        /// always combines transparency and blur. The cast cannot fail because only this class
        /// registers these properties.
        /// </summary>
        private static void OnWorkEffectChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var view = obj as PhotoEditViewBase;
            view.ApplyEffect(view.WorkTransparency, view.WorkBlur);
        }

        /// <summary>
        /// 編集中の写真(保存済みのものはTemplateItem)
        /// </summary>
        public TemplatePhoto TemplatePhoto { get; set; }

        protected PhotoEditViewBase(TemplateDataManager templateDataManager, Canvas parentCanvas)
            : base(templateDataManager, parentCanvas)
        {
        }

        protected PhotoEditViewBase(TemplateDataManager templateDataManager, TemplateItemBase templateItem, Canvas parentCanvas)
            : base(templateDataManager, templateItem, parentCanvas)
        {
        }

        /// <summary>
        /// 透過率を確定してテンプレートに反映する
        /// </summary>
        public void SetTransparency(int transparency)
        {
            // The committed value is set first. Setting the working value then redraws, which the
            // callback does only when the value actually differs. Last, the subclass hook stores
            // the value.
            Transparency = transparency;
            WorkTransparency = transparency;
            UpdateTemplateDataTransparency();
        }

        /// <summary>
        /// ぼかしを確定してテンプレートに反映する
        /// </summary>
        public void SetBlur(int blur)
        {
            Blur = blur;
            WorkBlur = blur;
            UpdateTemplateDataBlur();
        }

        /// <summary>
        /// Empty here. Subclasses that keep these values in template data override it.
        /// </summary>
        protected virtual void UpdateTemplateDataTransparency()
        {
        }

        protected virtual void UpdateTemplateDataBlur()
        {
        }

        /// <summary>
        /// The base returns false, so callers get false from any subclass that does not override
        /// it.
        /// </summary>
        public virtual bool TrimPhoto()
        {
            return false;
        }

        public virtual bool ReplacePhoto()
        {
            return false;
        }

        public virtual void SetApf(TemplateApfInfo apfInfo)
        {
        }

        public virtual void SetApfWithoutUndo(TemplatePhoto templateItem)
        {
        }
    }
}
