/*
 * Defines the JSON model of a print template with Newtonsoft.Json. A root object holds one layout
 * per paper size, and each layout is made of a background, photo frames, photos, photo captions,
 * cliparts, shapes, messages and address blocks. Every class uses opt-in serialization, so only
 * members marked JsonProperty reach the JSON, and most skip default values: a zero, false or null
 * is omitted on write and comes back as the default on read. Each class has a copy constructor
 * that delegates to CopyTo, and most CopyTo methods rebuild nested objects and arrays, so a clone
 * can be edited apart from its source. Items deriving from TemplateItemBase copy their own fields
 * first and then let the base copy zindex and itemId.
 */
namespace EPPlus.Data
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Base for placeable items. The class is opt-in and itemId has no JsonProperty, so itemId is
    /// not written to JSON, and a deserialized item keeps the fresh GUID its constructor assigned.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateItemBase
    {
        /// <summary>
        /// Stacking order. Subclasses that override this with JsonIgnore keep it out of their JSON.
        /// Where it is serialized, a value of 0 is omitted on write.
        /// </summary>
        [JsonProperty(DefaultValueHandling= DefaultValueHandling.Ignore)]
        public virtual int zindex { get;set; }
        public string itemId { get; set; }

        /// <summary>
        /// Each new instance starts with a fresh GUID string. Copy constructors then overwrite it
        /// through CopyTo.
        /// </summary>
        public TemplateItemBase()
        {
            itemId = string.IsNullOrEmpty(itemId) ? Guid.NewGuid().ToString() : itemId;
        }

        /// <summary>
        /// Gives this item a new identity, for example after CopyTo has duplicated the source's
        /// itemId into a copy that must be told apart from it.
        /// </summary>
        public void SetNewItemId()
        {
            itemId = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Derived classes copy their own fields and then call this for zindex and itemId.
        /// </summary>
        public virtual void CopyTo(TemplateItemBase item)
        {
            // A null target is ignored.
            if (item == null) return;

            item.zindex = this.zindex;
            // Copying itemId means the copy and its source carry the same identifier until
            // SetNewItemId is called on one of them.
            item.itemId = this.itemId;
        }
    }

    /// <summary>
    /// テンプレート
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateDataRoot
    {
        /// <summary>
        /// Written into version by AdjustSaveData just before saving.
        /// </summary>
        public static readonly int CurrentVersion = 3; 

        /// <summary>
        /// テンプレートレイアウトの種類
        /// </summary>
        public enum Layouts
        {
            None = 0,
            Border = 1,
            Borderless = 2,
        }

        /// <summary>
        /// Format version of the file. It reads back as 0 when absent, because default values are
        /// not written.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int version { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string id { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string thumbnail { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool update { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string updateDatetime { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string function { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int borderType { get; set; }

        /// <summary>
        /// Held apart from paperSizeList. CopyTo clones it on its own, so in the copy it is never
        /// the same object as an element of the list.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateData editedPaperSize { get; set; }

        [JsonProperty(DefaultValueHandling= DefaultValueHandling.Ignore)]
        public List<TemplateData> paperSizeList { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public RestrictionInfo restrictionInfo { get; set; }

        /// <summary>
        /// 用紙種類の指定
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string[] mediaTypeIdList { get; set; }

        public TemplateDataRoot() { }
        /// <summary>
        /// Copy constructor. A null source leaves every member at its default.
        /// </summary>
        public TemplateDataRoot(TemplateDataRoot c) : this()
        {
            if (c == null) return;

            c.CopyTo(this);
        }

        /// <summary>
        /// Deep copy. The nested TemplateData objects and RestrictionInfo are rebuilt and the
        /// media-type array is cloned, so later changes to dst's nested data do not reach this
        /// object. A null dst is ignored.
        /// </summary>
        public void CopyTo(TemplateDataRoot dst)
        {
            if (dst == null) return;
            TemplateDataRoot src = this;

            dst.version = src.version;
            dst.id = src.id;
            dst.thumbnail = src.thumbnail;
            dst.update = src.update;
            dst.updateDatetime = src.updateDatetime;
            dst.function = src.function;
            dst.borderType = src.borderType;
            dst.editedPaperSize = (src.editedPaperSize != null) ? new TemplateData(src.editedPaperSize) : null;

            // Reset first, so that a null source list leaves dst with null rather than with its
            // old list.
            dst.paperSizeList = null;
            if (src.paperSizeList != null)
            {
                dst.paperSizeList = new List<TemplateData>();
                foreach (var item in src.paperSizeList)
                {
                    dst.paperSizeList.Add(new TemplateData(item));
                }
            }
            dst.restrictionInfo = (src.restrictionInfo != null) ? new RestrictionInfo(src.restrictionInfo) : null;
            // Array.Clone gives a new array holding the same string references. A null list stays
            // null through the null-conditional operator.
            dst.mediaTypeIdList = (string[])src.mediaTypeIdList?.Clone();
        }

        /// <summary>
        /// 保存前にデータを整える。保存データは現在の形式で書かれるので、版を現在の版にする
        /// (版が違うファイルは旧形式として読まれる)。
        /// </summary>
        public void AdjustSaveData()
        {
            version = CurrentVersion;
        }
    }

    /// <summary>
    /// テンプレート(面付け)データ
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateData
    {
        /// <summary>
        /// Read-only alias of paperSizeId. It is not serialized.
        /// </summary>
        public string PaperSizeID => this.paperSizeId;

        //---

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string paperSizeId { get; set; }
        /// <summary>
        /// Width and height are kept in the first two entries and read through Width and Height.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int[] size { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int orientation { get; set; }
        /// <summary>
        /// Left and top offsets are kept in the first two entries and read through Left and Top.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int[] topleft { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float defaultAddTextFontSize { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateBackgndData backgroundData { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<TemplateImageFrame> imageFrames { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<TemplatePhoto> photos { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<TemplatePhotoDetails> photoDetails { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<TemplateClipart> cliparts { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<TemplateShape> shapes { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<TemplateMessage> messages { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateSender sender { get; set; }

        /// <summary>
        /// 宛名
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateSendee address { get; set; }

        /// <summary>
        /// 宛名の自動レイアウトで作ったメッセージ。messagesと比べて、ユーザーが変えたかを見る
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<TemplateMessage> sendeeAutoLayoutMessages { get; set; }

        //---
        public static Color DEFAULT_BACKGROUND_COLOR => Colors.White;

        /// <summary>
        /// Only orientation 1 is horizontal. A value of 0, which is what an omitted JSON field
        /// reads back as, counts as vertical.
        /// </summary>
        public bool IsVerticalLayout => orientation != 1;
        public bool IsDiskLabel => paperSizeId == PrintManager.MEDIAID_DISKLABEL;
        public bool IsDiskJacket => paperSizeId == PrintManager.MEDIAID_JACKET;
        /// <summary>
        /// The one-panel jacket is square; the two-panel one is twice as wide as high.
        /// </summary>
        public bool IsDiskJacket1P => IsDiskJacket && Width <= Height;
        public bool IsDiskJacket2P => IsDiskJacket && Width > Height;
        /// <summary>
        /// Index templates show the date in their photo details, so only templates without them
        /// put a date on the photos.
        /// </summary>
        public bool IsImageDateTimeSupported => photoDetails == null;
        /// <summary>
        /// Always true for this class.
        /// </summary>
        public bool CanSpecifyBackgroundColor => true;

        /// <summary>
        /// A missing array yields 0. Top and Height also fall back to 0 when the array has fewer
        /// than two entries; for example, size [1000] gives Width 1000 and Height 0.
        /// </summary>
        public int Left { get => (topleft == null) ? 0 : topleft[0];
        }
        public int Top { get => (topleft == null || topleft.Length<2) ? 0 : topleft[1]; }
        public int Width { get => (size == null) ? 0 : size[0]; }
        public int Height { get => (size == null || size.Length<2) ? 0 : size[1]; }

        /// <summary>
        /// 背景色
        /// </summary>
        public Color BackgroundColor
        {
            get {
                // Reads the color from the background pattern, whose array is stored in R, G, B, A
                // order. For example, [255, 0, 0, 128] becomes A=128, R=255, G=0, B=0. A missing
                // background or pattern, or an array of any length other than four, gives the
                // white default.
                int[] c = this.backgroundData?.backgroundPattern?.patternColor;
                if (c != null && c.Length == 4)
                {
                    // The byte casts keep the low 8 bits, so entries outside 0 to 255 wrap instead
                    // of throwing.
                    return Color.FromArgb((byte)c[3], (byte)c[0], (byte)c[1], (byte)c[2]);
                }
                else
                {
                    return DEFAULT_BACKGROUND_COLOR;
                }
            }
            set {
                // With no background data or no pattern, the assignment is dropped; nothing is
                // created to hold the color.
                TemplateBackgndPattern pattern = this.backgroundData?.backgroundPattern;
                if (pattern != null)
                {
                    // A missing or short array is replaced by four entries before R, G, B and A
                    // are written in that order, matching the getter.
                    if (pattern.patternColor == null || pattern.patternColor.Length < 4)
                    {
                        pattern.patternColor = new int[4];
                    }
                    pattern.patternColor[0] = value.R;
                    pattern.patternColor[1] = value.G;
                    pattern.patternColor[2] = value.B;
                    pattern.patternColor[3] = value.A;
                }
            }
        }

        /// <summary>
        /// フレーム画像
        /// </summary>
        public List<TemplatePhoto> FramePhotos { get {
                // Frame photos are those with frameIndex above 0, and AdditionalPhotos takes the
                // rest, so the two lists split photos between them. Each call builds a new list,
                // and a null photos list gives null.
                if (this.photos == null) return null;

                return this.photos.Where(o => o.frameIndex > 0).ToList();
        } }

        /// <summary>
        /// 追加画像
        /// </summary>
        public List<TemplatePhoto> AdditionalPhotos { get {
                if (this.photos == null) return null;

                return this.photos.Where(o => o.frameIndex <= 0).ToList();
        } }

        /// <summary>
        /// image_index is matched against frameIndex, so it starts at 1. An index of 0 or less, a
        /// null list or no match returns null. If several photos share the same index, the first in
        /// list order wins.
        /// </summary>
        public TemplatePhoto GetFramePhoto(int image_index)
        {
            TemplatePhoto photo = null;

            if (image_index > 0 && this.photos != null)
            {
                photo = this.photos.FirstOrDefault(o => o.frameIndex == image_index);
            }

            return photo;
        }

        /// <summary>
        /// The same lookup against the frames' index field. It returns null for indexes below 1,
        /// when there is no frame list, or when nothing matches.
        /// </summary>
        public TemplateImageFrame GetPhotoFrame(int image_index)
        {
            TemplateImageFrame photo = null;

            if (image_index > 0 && this.imageFrames != null)
            {
                photo = this.imageFrames.FirstOrDefault(o => o.index == image_index);
            }

            return photo;
        }

        //---

        public TemplateData() { }
        /// <summary>
        /// Copy constructor through CopyTo. A null source leaves an empty layout.
        /// </summary>
        public TemplateData(TemplateData c) : this() {
            if(c == null) return;

            c.CopyTo(this);
        }

        /// <summary>
        /// Deep copy of every serialized member. Arrays are copied element by element and every
        /// list item is rebuilt with its own copy constructor. A null member in the source becomes
        /// null in dst, and an empty list gives a new empty list.
        /// </summary>
        public void CopyTo(TemplateData dst)
        {
            if (dst == null) return;
            TemplateData src = this;

            dst.paperSizeId = src.paperSizeId;
            // Cleared first, so a null source array does not leave dst's previous array in place.
            dst.size = null;
            if (src.size != null)
            {
                dst.size = new int[src.size.Length];
                for (int i=0; i<src.size.Length; ++i) {
                    dst.size[i] = src.size[i];
                }
            }
            dst.orientation = src.orientation;
            dst.topleft = null;
            if (src.topleft != null)
            {
                dst.topleft = new int[src.topleft.Length];
                for (int i = 0; i < src.topleft.Length; ++i)
                {
                    dst.topleft[i] = src.topleft[i];
                }
            }
            dst.defaultAddTextFontSize = src.defaultAddTextFontSize;
            // Nested items are cloned together with their itemId, so the copy's items share
            // identifiers with the source's until SetNewItemId is called on them.
            dst.backgroundData = (src.backgroundData != null) ? new TemplateBackgndData(src.backgroundData) : null;
            dst.imageFrames = null;
            if (src.imageFrames != null)
            {
                dst.imageFrames = new List<TemplateImageFrame>();
                foreach (var item in src.imageFrames)
                {
                    dst.imageFrames.Add(new TemplateImageFrame(item));
                }
            }
            dst.photos = null;
            if (src.photos != null)
            {
                dst.photos = new List<TemplatePhoto>();
                foreach (var item in src.photos)
                {
                    dst.photos.Add(new TemplatePhoto(item));
                }
            }
            dst.photoDetails = null;
            if (src.photoDetails != null)
            {
                dst.photoDetails = new List<TemplatePhotoDetails>();
                foreach (var item in src.photoDetails)
                {
                    dst.photoDetails.Add(new TemplatePhotoDetails(item));
                }
            }
            dst.cliparts = null;
            if (src.cliparts != null)
            {
                dst.cliparts = new List<TemplateClipart>();
                foreach (var item in src.cliparts)
                {
                    dst.cliparts.Add(new TemplateClipart(item));
                }
            }
            dst.shapes = null;
            if (src.shapes != null)
            {
                dst.shapes = new List<TemplateShape>();
                foreach (var item in src.shapes)
                {
                    dst.shapes.Add(new TemplateShape(item));
                }
            }
            dst.messages = null;
            if (src.messages != null)
            {
                dst.messages = new List<TemplateMessage>();
                foreach (var item in src.messages)
                {
                    dst.messages.Add(new TemplateMessage(item));
                }
            }

            dst.sender = (src.sender != null) ? new TemplateSender(src.sender) : null;
            dst.address = (src.address != null) ? new TemplateSendee(src.address) : null;
            // The auto-layout messages are cloned apart from messages, so a comparison between the
            // two lists in the copy still sees the source's state.
            dst.sendeeAutoLayoutMessages = null;
            if (src.sendeeAutoLayoutMessages != null)
            {
                dst.sendeeAutoLayoutMessages = new List<TemplateMessage>();
                foreach (var item in src.sendeeAutoLayoutMessages)
                {
                    dst.sendeeAutoLayoutMessages.Add(new TemplateMessage(item));
                }
            }
        }
    }

    /// <summary>
    /// テンプレート-背景
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateBackgndData : TemplateItemBase, TemplateItemInterface
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string backgroundImage { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateBackgndPattern backgroundPattern { get; set; }

        /// <summary>
        /// The background's zindex is kept out of JSON. It is still copied in memory through the
        /// base CopyTo.
        /// </summary>
        [JsonIgnore]
        public override int zindex { get; set; }

        public TemplateBackgndData() { }

        public TemplateBackgndData(TemplateBackgndData c) : this()
        {
            if (c == null) return;

            c.CopyTo(this);
        }

        /// <summary>
        /// item must be a TemplateBackgndData. For another type the as-cast yields null, and the
        /// first assignment throws NullReferenceException.
        /// </summary>
        public override void CopyTo(TemplateItemBase item)
        {
            if (item == null) return;
            TemplateBackgndData src = this;
            TemplateBackgndData dst = (item as TemplateBackgndData);

            dst.backgroundImage = src.backgroundImage;
            dst.backgroundPattern = null;
            if (src.backgroundPattern != null)
            {
                dst.backgroundPattern = new TemplateBackgndPattern(src.backgroundPattern);
            }
            // The base copy runs last, so zindex and itemId are taken from this object.
            base.CopyTo(dst);
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateBackgndPattern : TemplateItemInterface
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string type { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string size { get; set; }

        /// <summary>
        /// The color as four ints in R, G, B, A order, read and written by
        /// TemplateData.BackgroundColor.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int[] patternColor { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string patternName { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string layout { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float angle { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float scale { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int density { get; set; }

        /// <summary>
        /// On copy this is cloned as a TemplatePhoto, itemId included.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplatePhoto customImage { get; set; }

        /// <summary>
        /// Full path of the pattern or original image. It is not saved: the JSON keeps only the
        /// file name (patternName or customImage.imageName).
        /// </summary>
        public string originalImagePath { get; set; }

        public TemplateBackgndPattern() { }

        public TemplateBackgndPattern(TemplateBackgndPattern c) : this()
        {
            if (c == null) return;

            c.CopyTo(this);
        }

        /// <summary>
        /// Copies every member, including the unserialized originalImagePath. patternColor and
        /// customImage are rebuilt so that dst owns them.
        /// </summary>
        public void CopyTo(TemplateBackgndPattern dst)
        {
            if (dst == null) return;
            TemplateBackgndPattern src = this;

            dst.type = src.type;
            dst.size = src.size;

            dst.patternColor = null;
            if (src.patternColor != null)
            {
                dst.patternColor = new int[src.patternColor.Length];
                for (int i=0; i<src.patternColor.Length; ++i)
                {
                    dst.patternColor[i] = src.patternColor[i];
                }
            }
            dst.patternName = src.patternName;
            dst.layout = src.layout;
            dst.angle = src.angle;
            dst.scale = src.scale;
            dst.density = src.density;

            dst.customImage = (src.customImage != null) ? new TemplatePhoto(src.customImage) : null;
            dst.originalImagePath = src.originalImagePath;
        }
    }

    /// <summary>
    /// テンプレート-画像フレーム
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateImageFrame : TemplateItemBase, TemplateItemInterface
    {
        /// <summary>
        /// フレーム画像のあてはめ指定
        /// </summary>
        public enum Fitting
        {
            fit = 0,
            fill = 1,
        };

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float[] topleft { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int[] size { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float angle { get; set; }

        /// <summary>
        /// StringEnumConverter stores the enum by name, as "fit" or "fill". fit, being 0, is
        /// omitted.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Fitting fitting { get; set; }

        /// <summary>
        /// Looked up by TemplateData.GetPhotoFrame, which only searches for indexes of 1 or more,
        /// so a frame with index 0 or less is never returned by that lookup.
        /// </summary>
        [JsonProperty(DefaultValueHandling= DefaultValueHandling.Ignore)]
        public int index { get; set; }

        /// <summary>
        /// The initializer sets 1. When the key is absent from JSON, the property keeps that 1.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int workSpaceNumber { get; set; } = 1;

        [JsonIgnore]
        public override int zindex { get; set; }

        //---
        public double Left => topleft[0];
        /// <summary>
        /// These accessors, like Left, index topleft and size without null or length checks, so
        /// both arrays need at least two entries before they are read.
        /// </summary>
        public double Top => topleft[1];
        public int Width => size[0];
        public int Height => size[1];

        /// <summary>
        /// Not serialized, but carried over by CopyTo.
        /// </summary>
        public TemplateImageDateTime DateInfo { get; set; }

        public TemplateImageFrame() { }

        public TemplateImageFrame(TemplateImageFrame c) : this()
        {
            if (c == null) return;
            c.CopyTo(this);
        }

        /// <summary>
        /// item must be a TemplateImageFrame. topleft and size are copied element by element and
        /// DateInfo is rebuilt, then the base copies zindex and itemId.
        /// </summary>
        public override void CopyTo(TemplateItemBase item)
        {
            if (item == null) return;
            TemplateImageFrame src = this;
            TemplateImageFrame dst = (item as TemplateImageFrame);

            dst.topleft = null;
            if (src.topleft != null) {
                dst.topleft = new float[src.topleft.Length];
                for (int i=0; i<src.topleft.Length; ++i)
                {
                    dst.topleft[i] = src.topleft[i];
                }
            }
            dst.size = null;
            if (src.size != null) {
                dst.size = new int[src.size.Length];
                for (int i = 0; i < src.size.Length; ++i)
                {
                    dst.size[i] = src.size[i];
                }
            }
            dst.angle = src.angle;
            dst.fitting = src.fitting;
            dst.DateInfo = null;
            if (src.DateInfo != null)
            {
                dst.DateInfo = new TemplateImageDateTime(src.DateInfo);
            }
            dst.index = src.index;
            dst.workSpaceNumber = src.workSpaceNumber;
            base.CopyTo(dst);
        }
    }

    /// <summary>
    /// テンプレート-写真データ
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplatePhoto : TemplateItemBase, TemplateItemInterface
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string imageName { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string imagepath { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int[] originalsize { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float[] center { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float angle { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float scale { get; set; }

        [JsonProperty(DefaultValueHandling= DefaultValueHandling.Ignore)]
        public TemplatePhotoCrop crop { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateApfInfo apfInfo { get; set; }

        /// <summary>
        /// A value of 0 or less marks an additional photo; above 0 it is the frame index the photo
        /// fills, as used by FramePhotos and GetFramePhoto.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int frameIndex { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateEffectInfo effectInfo { get; set; }

        /// <summary>
        /// Defaults to 1 as in TemplateImageFrame, and keeps 1 when absent from JSON.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int workSpaceNumber { get; set; } = 1;

        //---
        public float CenterX {
            // The getter yields 0 unless center has at least two entries. The setter replaces a
            // missing or short array with a new two-entry one, discarding any earlier entry; for
            // example, center [5] followed by CenterX = 7 gives [7, 0].
            get => (center != null && center.Length >= 2) ? center[0] : 0;
            set {
                if (center == null) center = new float[2];
                if (center.Length < 2) center = new float[2];
                center[0] = value;
            }
        }
        public float CenterY
        {
            get => (center != null && center.Length >= 2) ? center[1] : 0;
            set {
                if (center == null) center = new float[2];
                // Unlike CenterX, a short array keeps its first entry here: center [5] followed by
                // CenterY = 9 gives [5, 9].
                if (center.Length < 2) center = new float[2] {center.Length > 0 ? center[0] : 0, 0};
                center[1] = value;
            }
        }

        /// <summary>
        /// Runtime-only value. Neither this nor CachePath has a JsonProperty, so neither is
        /// serialized.
        /// </summary>
        public double DecodeScale { get; set; }

        public string CachePath { get; set; }

        public int OriginalWidth
        {
            get => (originalsize != null && originalsize.Length >= 2) ? originalsize[0] : 0;
            // A missing or short array becomes two zeros before the write, so setting the width on
            // [640] gives [value, 0].
            set {
                if (originalsize == null) originalsize = new int[2];
                if (originalsize.Length < 2) originalsize = new int[2];
                originalsize[0] = value;
            }
        }

        public int OriginalHeight
        {
            get => (originalsize != null && originalsize.Length >= 2) ? originalsize[1] : 0;
            set {
                if(originalsize == null) originalsize = new int[2];
                // Unlike CenterY, a short array is replaced without keeping its first entry, so
                // setting the height on [640] gives [0, value].
                if (originalsize.Length < 2) originalsize = new int[2];
                originalsize[1] = value;
            }
        }

        public TemplatePhoto() { }

        public TemplatePhoto(TemplatePhoto c) : this()
        {
            if (c == null) return;

            c.CopyTo(this);
        }

        /// <summary>
        /// item must be a TemplatePhoto. Arrays are copied element by element, and crop, apfInfo
        /// and effectInfo are rebuilt through their copy constructors. The base then copies zindex
        /// and itemId; this class, not overriding zindex, does serialize it.
        /// </summary>
        public override void CopyTo(TemplateItemBase item)
        {
            if (item == null) return;
            TemplatePhoto src = this;
            TemplatePhoto dst = (item as TemplatePhoto);

            dst.imageName = src.imageName;
            dst.imagepath = src.imagepath;
            dst.CachePath = src.CachePath;

            dst.center = null;
            if (src.center != null) {
                dst.center = new float[src.center.Length];
                for(int i=0; i<src.center.Length; ++i) {
                    dst.center[i] = src.center[i];
                }
            }
            dst.angle = src.angle;
            dst.scale = src.scale;
            dst.frameIndex = src.frameIndex;

            dst.crop = (src.crop != null) ? new TemplatePhotoCrop(src.crop) : null;

            dst.originalsize = null;
            if (src.originalsize != null) {
                dst.originalsize = new int[src.originalsize.Length];
                for (int i=0; i<src.originalsize.Length; ++i) {
                    dst.originalsize[i] = src.originalsize[i];
                }
            }
            dst.apfInfo = (src.apfInfo != null) ? new TemplateApfInfo(src.apfInfo) : null;
            dst.effectInfo = (src.effectInfo != null) ? new TemplateEffectInfo(src.effectInfo) : null;
            dst.workSpaceNumber = src.workSpaceNumber;

            base.CopyTo(dst);
        }
    }

    /// <summary>
    /// テンプレート-写真データ(のトリミング指定)
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplatePhotoCrop : TemplateItemInterface
    {
        /// <summary>
        /// トリミング形状のタイプ
        /// </summary>
        public enum CropTypes
        {
            None = 0,
            Rectable = 1,
        }

        //---
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int type { get; set; }
        /// <summary>
        /// Holds X, Y, width and height in that order, as used by Rect.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int[] rect { get; set; }

        //---
        public bool IsValid => (type > 0 && rect != null && rect.Length >= 4 && rect[2] > 0 && rect[3] > 0);

        /// <summary>
        /// Returns Int32Rect.Empty unless IsValid holds, which needs type above 0 and a rect of
        /// four or more entries with positive width and height. For example, type 1 with [10, 20,
        /// 0, 50] reads as Empty because its width is 0.
        /// </summary>
        public Int32Rect Rect
        {
            get {
                if (!IsValid) return Int32Rect.Empty;

                return new Int32Rect(rect[0], rect[1], rect[2], rect[3]);
            }
            set {
                // Assigning Empty drops the array. Any other value is written into a four-entry
                // array, reusing the existing one when it is long enough. type is left unchanged,
                // so a crop whose type is 0 still reads back as Empty.
                if(value == Int32Rect.Empty)
                {
                    this.rect = null;
                    return;
                }

                if(rect == null || rect.Length<4) rect = new int[4];

                this.rect[0] = value.X;
                this.rect[1] = value.Y;
                this.rect[2] = value.Width;
                this.rect[3] = value.Height;
            }
        }

        public Geometry GetCropTypePathData()
        {
            return GetCropTypePathData(this.type);
        }

        public static Geometry GetCropTypePathData(int type)
        {
            // Index 0 maps to no shape, and types 1 to 10 name application resources; for example,
            // type 3 looks up CropTypePath_03.
            string[] keys = new string[] {
                null,
                "CropTypePath_01",
                "CropTypePath_02",
                "CropTypePath_03",
                "CropTypePath_04",
                "CropTypePath_05",
                "CropTypePath_06",
                "CropTypePath_07",
                "CropTypePath_08",
                "CropTypePath_09",
                "CropTypePath_10",
            };

            // Negative or too-large types fall back to 0 and so return null.
            if(type<0 || type>=keys.Length)
            {
                type = 0;
            }

            // The lookup goes through Application.Current.Resources, so it needs a running WPF
            // Application.
            return keys[type] == null ? null : (Geometry)Application.Current.Resources[keys[type]];
        }

        public TemplatePhotoCrop() { }
        public TemplatePhotoCrop(TemplatePhotoCrop c): this()
        {
            if (c == null) return;
            c.CopyTo(this);
        }
        /// <summary>
        /// Deep copy: rect is copied element by element and type by value. A null dst is ignored.
        /// </summary>
        public void CopyTo(TemplatePhotoCrop dst)
        {
            if (dst == null) return;
            TemplatePhotoCrop src = this;

            dst.rect = null;
            if (src.rect != null) {
                dst.rect = new int[src.rect.Length];
                for (int i=0; i<src.rect.Length; ++i) {
                    dst.rect[i] = src.rect[i];
                }
            }
            dst.type = src.type;
        }
    }

    /// <summary>
    /// テンプレート-写真添え書き
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplatePhotoDetails : TemplateItemBase, TemplateItemInterface
    {
        /// <summary>
        /// Kept out of JSON, like the background's zindex.
        /// </summary>
        [JsonIgnore]
        public override int zindex { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float[] topleft { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int[] size { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public float angle { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateFontInfo fontInfo { get; set; }


        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TemplateDetails details { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int frameIndex { get; set; }

        public TemplatePhotoDetails() { }
        public TemplatePhotoDetails(TemplatePhotoDetails c) : this()
        {
            if (c == null) return;
            c.CopyTo(this);
        }

        public override void CopyTo(TemplateItemBase item)
        {
            if (item == null) return;
            TemplatePhotoDetails src = this;
            // item must be a TemplatePhotoDetails. topleft and size are assigned by reference, so
            // dst and this object share those two arrays, while fontInfo and details are rebuilt.
            TemplatePhotoDetails dst = (item as TemplatePhotoDetails);

            dst.topleft = src.topleft;
            dst.size = src.size;
            dst.angle = src.angle;
            dst.fontInfo = (src.fontInfo != null) ? new TemplateFontInfo(src.fontInfo) : null;
            dst.details = (src.details != null) ? new TemplateDetails(src.details) : null;
            dst.frameIndex = src.frameIndex;
            base.CopyTo(dst);
        }
    }
    
    /// <summary>
    /// 写真添え書き情報
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateDetails : TemplateItemInterface
    {
        /// <summary>
        /// 撮影年月日の有効
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool date { get; set; }
        /// <summary>
        /// 撮影者名の有効
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool name { get; set; }

        public TemplateDetails() { }
        public TemplateDetails(TemplateDetails c) : this() {
            if (c == null) return;
            c.CopyTo(this);
        }
        /// <summary>
        /// Copies both flags. A null dst is ignored.
        /// </summary>
        public void CopyTo(TemplateDetails dst)
        {
            if (dst == null) return;
            TemplateDetails src = this;

            dst.date = src.date;
            dst.name = src.name;
        }
    }
}
