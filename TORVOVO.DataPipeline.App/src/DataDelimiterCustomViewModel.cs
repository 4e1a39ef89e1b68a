/*
 * Delimiter option that lets the user type the delimiter, reading and writing it straight through
 * the mapping step's scheme rather than keeping its own copy.
 */
namespace TORVOVO.DataPipeline.App
{
    public class DataDelimiterCustomViewModel : DataDelimiterViewModel
    {
        public DataDelimiterCustomViewModel(
            DataMapping.EditMappingsViewModel step,
            string caption)
            : base(step, caption)
        {
        }

        public string Delimiter
        {
            get
            {
                return Step.Scheme.Delimiter;
            }

            set
            {
                // Returning early on an equal value avoids a redundant change notification.
                if (Step.Scheme.Delimiter == value)
                {
                    return;
                }

                // The finally block raises the notification even if the scheme rejects the value,
                // so the binding re-reads whatever the scheme actually holds.
                try
                {
                    Step.Scheme.Delimiter = value;
                }
                finally
                {
                    RaisePropertyChanged(nameof(Delimiter));
                }
            }
        }

        public override bool AllowsCustomDelimiter
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Clears the scheme's delimiter, so IsValid stays false until the user enters one.
        /// </summary>
        public override void SetupScheme()
        {
            Delimiter = string.Empty;
        }

        public override bool MatchesDelimeter(string delimeter)
        {
            return Delimiter == delimeter;
        }

        public override bool IsValid()
        {
            // Both null and "" count as invalid.
            return !string.IsNullOrEmpty(Delimiter);
        }
    }
}
