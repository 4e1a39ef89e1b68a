/*
 * Carries license state: channel limit, the template-override-by-row switch, licensee name and
 * organization, activation and expiry flags, demo days left and activation date. All members are
 * values or strings, so MemberwiseClone yields an independent copy.
 */
using System;

namespace SolriVia.Config
{
    public class LicenseInfoDto : ICloneable
    {
        public uint MaxChannelCount { get; set; }
        
        public Boolean EnableTemplateOverrideByRow { get; set; }
        
        public String Name { get; set; }
        
        public String Organization { get; set; }
        
        public Boolean IsActivated { get; set; }
        
        public Boolean IsExpired { get; set; }
        
        public uint DemoDaysRemaining { get; set; }
        
        public DateTime ActivatedDate { get; set; }

        public LicenseInfoDto Clone()
        {
            return (LicenseInfoDto)MemberwiseClone();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
