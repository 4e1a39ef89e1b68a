/*
 * Holds one separator choice: its shown description, the separator text itself and a flag that,
 * when false, makes the reader localize the description.
 */
namespace TORVOVO.Common.Components.Controls.ChicletsControls
{
    public class CombineSeparator
    {
        public string Description { get; set; }

        public string Character { get; set; }

        public bool IsCustom { get; set; }

        public CombineSeparator(string description, string character, bool isCustom)
        {
            Description = description;
            Character = character;
            IsCustom = isCustom;
        }
    }
}
