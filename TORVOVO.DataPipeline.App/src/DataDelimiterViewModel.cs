using Prism.Mvvm;

namespace TORVOVO.DataPipeline.App
{
    /// <summary>
    /// One delimiter choice offered in the UI. SetupScheme applies the choice to Step.Scheme, and
    /// MatchesDelimeter finds the option that fits an existing scheme's delimiter.
    /// </summary>
    public abstract class DataDelimiterViewModel : BindableBase
    {
        /// <summary>
        /// Return true is this scheme should prompt for delimiter
        /// </summary>
        /// <value>
        ///     <c>true</c> if [allows custom delimiter]; otherwise, <c>false</c>.
        /// </value>
        public abstract bool AllowsCustomDelimiter { get; }

        /// <summary>
        /// The edit step shared by all delimiter options; each option reads and writes the same
        /// Scheme.
        /// </summary>
        protected DataMapping.EditMappingsViewModel Step
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the human readable title
        /// </summary>
        /// <value>
        /// The caption.
        /// </value>
        public string Caption
        {
            get;
            private set;
        }

        protected DataDelimiterViewModel(
            DataMapping.EditMappingsViewModel step,
            string caption)
        {
            Step = step;
            Caption = caption;
        }

        public abstract void SetupScheme();
        public abstract bool IsValid();
        public abstract bool MatchesDelimeter(string delimeter);
    }

}
