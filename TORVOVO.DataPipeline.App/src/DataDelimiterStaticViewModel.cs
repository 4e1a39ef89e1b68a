/*
 * Delimiter option with a fixed value given at construction; choosing it copies that value into
 * the mapping step's scheme, and it never prompts the user.
 */
namespace TORVOVO.DataPipeline.App
{
    public class DataDelimiterStaticViewModel : DataDelimiterViewModel
    {
        public readonly string Delimiter;

        public DataDelimiterStaticViewModel(
            DataMapping.EditMappingsViewModel step,
            string caption,
            string delimiter)
            : base(step, caption)
        {
            Delimiter = delimiter;
        }

        public override void SetupScheme()
        {
            // Overwrites any delimiter the scheme held before, including a custom one typed
            // earlier.
            Step.Scheme.Delimiter = Delimiter;
        }

        public override bool IsValid()
        {
            // The value is fixed, so there is nothing for the user to get wrong.
            return true;
        }

        public override bool MatchesDelimeter(string delimeter)
        {
            return Delimiter == delimeter;
        }

        public override bool AllowsCustomDelimiter
        {
            get
            {
                return false;
            }
        }
    }
}
