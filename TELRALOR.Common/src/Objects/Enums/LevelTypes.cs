/*
 * Consumables that have levels: label supply, K cartridge and CMY cartridge.
 */
namespace TELRALOR.Common.Objects.Enums
{
   public enum LevelTypes
   {
      Label,
      K,
      CMY
   }
}
