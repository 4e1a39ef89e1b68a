using System;
using System.Collections.Generic;
using System.Linq;

namespace SolriVia
{
	/// <summary>
	/// The templates of an input, keyed by template name without regard to case. MasterList holds the
	/// template name of each input row in order, and gives the order of the output labels.
	/// </summary>
	public class DefaultTemplateOverride : Dictionary<string, TemplateOverrideItem>
	{
		public DefaultTemplateOverride(List<string> masterList)
			: base(StringComparer.CurrentCultureIgnoreCase)
		{
			MasterList = masterList;
		}

		public List<string> MasterList { get; private set; }

		public TemplateOverrideItem GetFirstOrDefault()
		{
			return Values.FirstOrDefault();
		}
	}
}
