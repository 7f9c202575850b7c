/*
 * Holds a template's restriction flags (whether it can be saved, whether it is editable, and which
 * functions may be edited) as JSON objects for Newtonsoft.Json. Opt-in serialization writes only
 * the [JsonProperty] members, and DefaultValueHandling.Ignore leaves out false and null values.
 * Copy constructors and CopyTo methods make deep copies, so a copy never shares its nested
 * EditabilityByFunction with the source.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace EPPlus.Data
{
    /// <summary>
    /// Restriction Info
    /// テンプレートの各種制約情報
    /// 制約情報
    /// </summary>
    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public class RestrictionInfo
    {
        /// <summary>
        /// キャンバスの保存可能制約
        /// </summary>
        [JsonProperty (DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool canSave { get; set; }
        /// <summary>
        /// テンプレートの編集可能制約
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool editable { get; set; }
        /// <summary>
        /// テンプレートの編集機能制約
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public EditabilityByFunction editabilityByFunction { get; set; }

        public RestrictionInfo()
        {
        }

        /// <summary>
        /// A null source leaves the defaults: both flags false and editabilityByFunction null,
        /// since CopyTo never runs.
        /// </summary>
        public RestrictionInfo(RestrictionInfo c) : this()
        {
            if (c == null)
            {
                return;
            }
            c.CopyTo(this);
        }

        /// <summary>
        /// A null destination is ignored without an error.
        /// </summary>
        public void CopyTo(RestrictionInfo dst)
        {
            if (dst == null)
            {
                return;
            }
            RestrictionInfo src = this;
            dst.canSave = src.canSave;
            dst.editable = src.editable;
            // The destination always gets a new instance. When the source has null here, the copy
            // gets an all-false object instead of null.
            dst.editabilityByFunction = src.editabilityByFunction == null ? new EditabilityByFunction() : new EditabilityByFunction(src.editabilityByFunction);
        }
    }
    /// <summary>
    /// 機能ごとの編集可能制約
    /// </summary>
    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public class EditabilityByFunction
    {
        /// <summary>
        /// 画像の編集制約
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool additionalPhoto { get; set; }
        /// <summary>
        /// ステッカーの編集制約
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool cliparts { get; set; }
        /// <summary>
        /// テキストの編集制約
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool messages { get; set; }
        /// <summary>
        /// 図形の編集制約
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool shapes { get; set; }
        /// <summary>
        /// 背景色の編集制約
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool background { get; set; }

        public EditabilityByFunction()
        {
        }

        /// <summary>
        /// A null source gives all five flags false.
        /// </summary>
        public EditabilityByFunction(EditabilityByFunction c) : this()
        {
            if (c == null)
            {
                return;
            }
            c.CopyTo(this);
        }

        /// <summary>
        /// Copies the five flags one by one. A flag added to the class must be added here too, or
        /// copies will leave it false.
        /// </summary>
        public void CopyTo(EditabilityByFunction dst)
        {
            if (dst == null)
            {
                return;
            }
            EditabilityByFunction src = this;
            dst.additionalPhoto = src.additionalPhoto;
            dst.cliparts = src.cliparts;
            dst.messages = src.messages;
            dst.shapes = src.shapes;
            dst.background = src.background;
        }
    }
}
