/*
 * Unit conversions for ink volume and length. Millilitres convert to picolitres by a factor of
 * 10^9. Drops convert to picolitres at 4 per CMY drop or 10 per K drop.
 */
namespace TELRALOR.Common.Extensions
{
    public static class MeasurementExtensions
    {
        const int NUMBER_OF_PL_IN_ML = 1_000_000_000;
        const double CMY_NUMBER_OF_PL_PER_DROP = 4;
        const double K_NUMBER_OF_PL_PER_DROP = 10;
        const double NUMBER_OF_FT_IN_M = 3.28084;
        const double NUMBER_OF_MM_IN_INCHES = 25.4;

        public static double MilliliterToPicoliter(this double mL) => NUMBER_OF_PL_IN_ML * mL;
        public static double PicoliterToMilliliter(this double pL) => pL / NUMBER_OF_PL_IN_ML;
        /// <summary>
        /// For example, 1000 CMY drops give 4000 pL, which is 0.000004 mL.
        /// </summary>
        public static double DropsToPicoliters(this double drops, bool isCmy) =>
            isCmy ? drops * CMY_NUMBER_OF_PL_PER_DROP : drops * K_NUMBER_OF_PL_PER_DROP;
        /// <summary>
        /// Rounded to two decimals; 100 feet gives 30.48 m.
        /// </summary>
        public static double FeetToMetersRounded(this double feet) => System.Math.Round((feet / NUMBER_OF_FT_IN_M), 2);
        public static double InchesToMillimetersRounded(this double inches) => System.Math.Round((inches * NUMBER_OF_MM_IN_INCHES), 2);
    }
}
