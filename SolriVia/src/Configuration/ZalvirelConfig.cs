/*
 * A list of channel configurations with two settings that apply to the whole list.
 */
using System.Collections.Generic;

namespace SolriVia.Configuration
{
  public class ZalvirelConfig : List<ChannelConfig>
  {
    public int MaxChannelCount { get; set; }

    public bool EnableTemplateOverrideByRow { get; set; }
  }
}
