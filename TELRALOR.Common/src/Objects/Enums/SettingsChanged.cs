/*
 * Kinds of settings change: hiding history, changing units or changing language.
 */
namespace TELRALOR.Common.Objects.Enums;

public enum SettingsChanged
{
   HideHistory,
   ChangeUnits,
   ChangeLanguage
}
