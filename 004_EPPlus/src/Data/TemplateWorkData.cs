/*
 * Serializes with Json.NET's opt-in mode, so only the two JsonProperty fields are read and
 * written. CopyTo gives the target its own list copy.
 */
using EPPlus.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace EPPlus.Data
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TemplateWorkData : TemplateItemInterface
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<int> enableWorkSpaces;
        /// <summary>
        /// Ignore compares against int's default of 0. A count of 0 is omitted, and reading it back
        /// keeps the initializer's 1.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int maxWorkSpaceCount = 1;

        public TemplateWorkData()
        {
        }

        public TemplateWorkData(TemplateWorkData c)
        {
            if (c == null) return;
            c.CopyTo(this);
        }

        public void CopyTo(TemplateWorkData dst)
        {
            if (dst == null) return;
            var src = this;

            // A null source list leaves the target's list untouched. Otherwise a new list keeps
            // the two objects from sharing one.
            if (src.enableWorkSpaces != null)
                dst.enableWorkSpaces = new List<int>(src.enableWorkSpaces);

            dst.maxWorkSpaceCount = src.maxWorkSpaceCount;
        }
    }
}
