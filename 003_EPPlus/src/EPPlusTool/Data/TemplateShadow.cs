/*
 * Describes a text shadow as two int arrays, a colour and an x/y offset, stored in JSON. CopyTo
 * gives the target fresh copies of both arrays. The copy constructor uses CopyTo, which lets
 * TemplateMessage clone a shadow without sharing arrays.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace EPPlusTool.Data
{
    /// <summary>
    /// 文字の影定義
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateShadow : TemplateItemInterface
    {
        /// <summary>
        /// 影の色
        /// 標準値　edit
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public int[] color { get; set; }

        /// <summary>
        /// 影のオフセット
        /// [0]:x軸方向のオフセット
        /// [1]:y軸方向のオフセット
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public int[] offset { get; set; }

        public TemplateShadow()
        {
        }

        /// <summary>
        /// A null source leaves both arrays null.
        /// </summary>
        public TemplateShadow(TemplateShadow c)
            : this()
        {
            if (c == null)
            {
                return;
            }

            c.CopyTo(this);
        }

        public void CopyTo(TemplateShadow dst)
        {
            if (dst == null)
            {
                return;
            }

            TemplateShadow s = this;

            // Cleared first so a null source colour also clears dst's. Otherwise a new array is
            // built at the source's length, and lengths are taken as they are for both colour and
            // offset.
            dst.color = null;
            if (s.color != null)
            {
                dst.color = new int[s.color.Length];
                for (int i = 0; i < s.color.Length; i++)
                {
                    dst.color[i] = s.color[i];
                }
            }

            dst.offset = null;
            if (s.offset != null)
            {
                dst.offset = new int[s.offset.Length];
                for (int i = 0; i < s.offset.Length; i++)
                {
                    dst.offset[i] = s.offset[i];
                }
            }
        }
    }
}
