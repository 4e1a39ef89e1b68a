/*
 * Application model that adds a version, release date, subtype and license id, and builds a
 * localized display line from them. Info joins the version text and a month-and-year release text,
 * putting " - " between them only when both are present. LicenseId does not give back the stored
 * id: it returns one of two resource strings, depending on whether a non-zero id was set. Clone
 * makes a new instance from the current values.
 */
using TORVOVO.Core.Constants;
using System.Globalization;

namespace TORVOVO.Common.Components
{
    public class AppModelExtended : TORVOVO.Presentation.AppModel, System.ICloneable
    {
        private string _licenseId;

        public string Info
        {
            get
            {
                // Each part starts empty, so a missing version or release date drops out of the
                // result without leaving extra spaces.
                string version = string.Empty;
                string releaseDate = string.Empty;
                if (!string.IsNullOrEmpty(this.Version))
                {
                    version = string.Format("{0} {1}", global::TORVOVO.Presentation.Properties.Resources.Version, this.Version);
                }

                if (this.ReleaseDate.HasValue)
                {
                    // The month name comes from the current UI culture. For example, version "2.1"
                    // and a March release in an English UI give "<Version> 2.1 - <ReleaseDate>:
                    // March <year>".
                    releaseDate = string.Format(
                        "{0}: {1} {2}",
                        global::TORVOVO.Presentation.Properties.Resources.ReleaseDate,
                        CultureInfo.CurrentUICulture.DateTimeFormat.GetMonthName(this.ReleaseDate.Value.Month), this.ReleaseDate.Value.Year);

                    // This compares the current culture's name with exactly "ja", while the month
                    // name above uses the UI culture. When it matches, the year with "年" is placed
                    // before the month name.
                    if(CultureInfo.CurrentCulture.ToString() == "ja")
                    {
                        releaseDate = string.Format(
                        "{0}: {1} {2}",
                        global::TORVOVO.Presentation.Properties.Resources.ReleaseDate,
                        this.ReleaseDate.Value.Year.ToString() + "年", CultureInfo.CurrentUICulture.DateTimeFormat.GetMonthName(this.ReleaseDate.Value.Month));
                    }
                }

                // The separator is added only when both parts are non-empty: version only gives
                // just the version text, and with neither part the result is an empty string.
                return version + (!string.IsNullOrEmpty(version) && !string.IsNullOrEmpty(releaseDate) ? " - " : string.Empty) + releaseDate;
            }
        }
        public AppSubTypeConstants? Subtype { get; set; }

        public System.DateTime? ReleaseDate { get; set; }

        public string Version { get; set; }

        public string LicenseId
        {
            get
            {
                // A null, empty or "0" id maps to the LicenseId resource, and any other stored
                // value maps to LicenseIdPaid, so callers never see the raw id.
                if (string.IsNullOrEmpty(this._licenseId) || this._licenseId == "0")
                {
                    return TORVOVO.Presentation.Properties.Resources.LicenseId;
                }

                return TORVOVO.Presentation.Properties.Resources.LicenseIdPaid;
            }

            set
            {
                this._licenseId = value;
            }
        }

        /// <summary>
        /// The new instance gets the base properties plus Version and ReleaseDate. LicenseId is
        /// copied through its getter, so the clone stores the resource text rather than the
        /// original id.
        /// </summary>
        public object Clone() =>
            new AppModelExtended()
            {
                Id = Id,
                Name = Name,
                Icon = Icon,
                Tooltip = Tooltip,
                Description = Description,
                IsActive = IsActive,
                Installed = Installed,
                Version = this.Version,
                ReleaseDate = this.ReleaseDate,
                LicenseId = this.LicenseId
            };
    }
}
