/*
 * JSON model of category groups: a root with format and data version numbers holding a list of
 * groups, each with a key, per-language names, a country list, a priority and the category keys it
 * contains. MemberSerialization.OptIn means Json.NET reads and writes only the members marked with
 * JsonProperty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EPPlus.Data
{
	[JsonObject(MemberSerialization.OptIn)]
	public class CategoryGroupInfo
	{
		/// <summary>
		/// DefaultValueHandling.Ignore leaves out zero numbers and null strings or lists when
		/// serializing, so a version of 0 is not written to the output at all.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public int formatVersion { get; set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public int version { get; set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public List<CategoryGroup> categoryGroups { get; set; }
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class CategoryGroup
	{
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string key { get; set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public List<CategoryGroupName> names { get; set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public List<string> countries { get; set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public int priority { get; set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public List<string> categories { get; set; }
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class CategoryGroupName
	{
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string lang { get; set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string name { get; set; }
	}

}
