using TELRALOR.Common.Extensions;
using TELRALOR.Common.Interfaces.Data;
using TELRALOR.Common.Interfaces.Services;
using TELRALOR.Common.Objects.Calculator;
using TELRALOR.Common.Objects.Enums;
using TELRALOR.Common.Objects.Events;
using TELRALOR.Common.Objects.Events.Args;
using Prism.Events;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace TELRALOR.Common.Services;

/// <summary>
/// Service to perform the cost calculations based on data parsed from a print job. Publishes the <see cref="PrintCalculationCompleteEvent"/> once finished.
/// </summary>
public class PrintCalculatorService : IPrintCalculatorService
{
    /// <summary>
    /// The approximate amount of ink a K cartridge contains. Is in milliliters (converted to picoliters for the internal calculations).
    /// </summary>
    /// <remarks>
    /// While technically correct, 31.5 is chosen as a bit of a fudge number to be conservative and also to help to compensate for
    /// there always being some setup printing (which isn't counted) done in the console.
    /// </remarks>
    private const double K_VOLUME_IN_ML = 31.5;

    /// <summary>
    /// The approximate amount of ink a CMY cartridge contains. Is in milliliters (converted to picoliters for the internal calculations).
    /// </summary>
    /// <remarks>
    /// While technically correct, 31.5 is chosen as a bit of a fudge number to be conservative and also to help to compensate for
    /// there always being some setup printing (which isn't counted) done in the console.
    /// </remarks>
    private const double CMY_VOLUME_IN_ML = 31.5;

    /// <summary>
    /// Object used to communicate with the monitoring engine.
    /// </summary>
    private IPrintEngineService EngineService
    {
        get;
        set;
    }

    /// <summary>
    /// Object used to persist entries to the database.
    /// </summary>
    private IPrintAuditRepo PrintAuditRepo
    {
        get;
        set;
    }

    /// <summary>
    /// Object used to retrieve costs from the database.
    /// </summary>
    private ISettingsRepo SettingsRepo
    {
        get;
        set;
    }

    /// <summary>
    /// The application event bus.
    /// </summary>
    private IEventAggregator EventAggregator
    {
        get;
        set;
    }

    /// <summary>
    /// Initializes an instance of <see cref="PrintCalculatorService"/>.
    /// </summary>
    /// <param name="printEngineService">The print engine service to use.</param>
    /// <param name="auditRepo">The audit repo to use.</param>
    /// <param name="settingsRepo">The settings repo to use.</param>
    /// <param name="eventAggregator">The event aggregator to use.</param>
    public PrintCalculatorService(IPrintEngineService printEngineService, IPrintAuditRepo auditRepo, ISettingsRepo settingsRepo, IEventAggregator eventAggregator)
    {
        EngineService = printEngineService;
        PrintAuditRepo = auditRepo;
        SettingsRepo = settingsRepo;
        EventAggregator = eventAggregator;

        // Completed jobs are calculated on a background thread with no caller awaiting. The
        // returned Calculation is therefore discarded, and failures surface only in the log from
        // CalculateAsync.
        EventAggregator?.GetEvent<PrintJobCompleteEvent>()?.Subscribe(async payload => await CalculateAsync(payload).ConfigureAwait(false),
                                                                      ThreadOption.BackgroundThread);
    }

    /// <summary>
    /// Calculates the cost of the args provided and persists the results in the database.
    /// </summary>
    /// <param name="args">The information of the finished print job to calculate on.</param>
    public async Task<Calculation> CalculateAsync(PrintJobCompleteEventArgs args)
    {
        try
        {
            this.GetLogger().Info($"Beginning calculations for {args.Printer.PrinterName}...");

            // The units are read once for the whole job, so the Quantity text, the supply cost and
            // the suffix all use the same units.
            var selectedUnits = SettingsRepo.SavedSettings.SelectedUnits.ToUnits();   //get the current selected units from the db
            var inputs = await EngineService.RetrieveCalculatorInputsAsync(args).ConfigureAwait(false);

            //bad inputs provided (or internal error), just return
            if (inputs == null)
            {
                // A null here means nothing is saved and no completion event is published.
                return null;
            }

            // The prices are keyed by printer and label supply. The method name suggests a missing
            // pair gets an entry rather than null.
            var prices = await SettingsRepo.GetOrAddPricesAsync(args.Printer.PrinterID, inputs.LabelSupplyId).ConfigureAwait(false);

            //calculate the cost per each part
            var isContinuous = inputs.IsLabelSupplyContinuous;
            // The K ink uses only its own remaining percentage and price. The CMY ink is handled
            // separately below.
            var (kCost, kTotalLabels, kRemainingLabels) = CalculateInk(inputs.KDrops, inputs.KRemainingInPercent, prices.KCartridgePrice, inputs.TotalLabels);
            var (cmyCost, cmyTotalLabels, cmyRemainingLabels) = CalculateCmy(inputs, prices);
            // The result depends on matching units: continuous used and totalSize must be in the
            // units from selectedUnits.
            var labelSupplyCostPerPrint = CalculateLabelSupply(prices.LabelSupplyPrice, inputs.LabelSupplyTotalSize, inputs.LabelSupplyUsed, isContinuous, selectedUnits);
            var labelSuffix = DetermineLabelSuffix(isContinuous, selectedUnits);

            //sum all the costs
            double totalCost = labelSupplyCostPerPrint + kCost + cmyCost;

            //create an instance to persist in the database
            var calc = new Calculation
                       {
                           PrinterId = args.Printer.PrinterID,
                           PrintJob = inputs.JobName,
                           PrintDate = inputs.PrintTime,
                           StartDate = args.Printer.PreviousJobStartTime,
                           Quantity = isContinuous
                                          ? selectedUnits switch
                                            {
                                                Units.Metric => $"{inputs.LabelSupplyUsed:0.##} {TranslationService.Instance["PrintCalculatorTabMilliMetersUpper"]}",
                                                Units.Imperial => $"{inputs.LabelSupplyUsed:0.###} {TranslationService.Instance["PrintCalculatorTabInches"]}",
                                                _ => throw new NotSupportedException(),
                                            }
                                          : $"{inputs.TotalLabels:N0}",
                           Mode = inputs.Mode,
                           TotalCost = $"{totalCost:N2}",
                           LabelSupplyId = inputs.LabelSupplyId,
                           LabelSupplyPrice = $"{prices.LabelSupplyPrice:N2}",
                           LabelCostPerPrint = $"{labelSupplyCostPerPrint:N4}",
                           LabelTimePerPrint = $"{inputs.TimeToPrint:0.##} {TranslationService.Instance["ExportReportTableSeconds"]}",
                           LabelLengthOrCount = $"{inputs.LabelSupplyTotalSize} {labelSuffix}",
                           LabelRemaining = $"{inputs.LabelSupplyRemaining:0.###} {labelSuffix}",
                           Dimensions = inputs.LabelDimensions,
                           IsContinuous = isContinuous,
                           KPrice = $"{prices.KCartridgePrice:N2}",
                           KCostPerPrint = $"{kCost:N4}",
                           KTimePerPrint = $"{inputs.TimeToPrint:0.##} {TranslationService.Instance["ExportReportTableSeconds"]}",
                           KFullCount = kTotalLabels == int.MaxValue ? "-" : $"{kTotalLabels:N0} {TranslationService.Instance["ExportReportTableLabels"]}",
                           KRemaining = kRemainingLabels == int.MaxValue ? "-" : $"{kRemainingLabels:N0} {TranslationService.Instance["ExportReportTableLabels"]}",
                           CmyPrice = $"{prices.CmyCartridgePrice:N2}",
                           CmyCostPerPrint = $"{cmyCost:N4}",
                           CmyTimePerPrint = $"{inputs.TimeToPrint:0.##} {TranslationService.Instance["ExportReportTableSeconds"]}",
                           CmyFullCount = cmyTotalLabels == int.MaxValue ? "-" : $"{cmyTotalLabels:N0} {TranslationService.Instance["ExportReportTableLabels"]}",
                           CmyRemaining = cmyRemainingLabels == int.MaxValue ? "-" : $"{cmyRemainingLabels:N0} {TranslationService.Instance["ExportReportTableLabels"]}"
                       };

            this.GetLogger().Info($"Finished Calculations for {args.Printer.PrinterName}.");

            // This row is only written once every formatted field above has been built without
            // throwing.
            await PrintAuditRepo.AddPrintAuditAsync(calc).ConfigureAwait(false);

            // This is published only after the audit row has been awaited. Listeners that reread
            // the database therefore see the new entry.
            EventAggregator?.GetEvent<PrintCalculationCompleteEvent>()?.Publish();

            return calc;
        }
        catch (Exception e)
        {
            // Every exception is swallowed here and the method returns null. In that case no audit
            // row is saved and no completion event is published. A null args would throw again
            // inside this handler, because it reads args.Printer.
            this.GetLogger().Error($"Error calculating for {args.Printer.PrinterName}", e);
        }

        return null;
    }

    /// <summary>
    /// Calculate the CMY cartridge costs of a print.
    /// </summary>
    /// <param name="inputs">The inputs from the print job.</param>
    /// <param name="prices">The prices from the database.</param>
    /// <returns>A tuple containing the costs as well as the counts for remaining and full cartridges.</returns>
    private static (double cost, int totalLabels, int remainingLabels) CalculateCmy(PrintCalculatorInputs inputs, IPartsPrices prices)
    {
        var cCostInPicoliters = new double[3];
        var cFullCountInPicoliters = new int[3];
        var cRemainingCountInPicoliters = new int[3];

        (cCostInPicoliters[0], cFullCountInPicoliters[0], cRemainingCountInPicoliters[0]) = CalculateInk(inputs.CDrops, inputs.CmyRemainingInPercent, prices.CmyCartridgePrice, inputs.TotalLabels, true);
        (cCostInPicoliters[1], cFullCountInPicoliters[1], cRemainingCountInPicoliters[1]) = CalculateInk(inputs.MDrops, inputs.CmyRemainingInPercent, prices.CmyCartridgePrice, inputs.TotalLabels, true);
        (cCostInPicoliters[2], cFullCountInPicoliters[2], cRemainingCountInPicoliters[2]) = CalculateInk(inputs.YDrops, inputs.CmyRemainingInPercent, prices.CmyCartridgePrice, inputs.TotalLabels, true);

        //our calc gives the raw cost, but the engine takes the max, so do the same here to ensure match
        return (cCostInPicoliters.Max(), cFullCountInPicoliters.Min(), cRemainingCountInPicoliters.Min());
    }

    /// <summary>
    /// Calculate the ink cost of a given amount of ink printed (in drops).
    /// </summary>
    /// <param name="drops">The amount of drops printed.</param>
    /// <param name="remainingPercentage">The amount of ink remaining at the start of the print job.</param>
    /// <param name="price">The retail price of the cartridge.</param>
    /// <param name="numberOfLabels">The number of labels printed.</param>
    /// <param name="isCmy">Indicates if these calculations are for CMY (or false if K).</param>
    /// <returns>Returns a tuple containing the calculated cost of the ink alongside the count of remaining and full cartridges.</returns>
    private static (double cost, int totalLabels, int remainingLabels) CalculateInk(double drops, double remainingPercentage, double price, int numberOfLabels, bool isCmy = false)
    {
        //convert the constants to picoliters
        var volume = (isCmy ? CMY_VOLUME_IN_ML : K_VOLUME_IN_ML).MilliliterToPicoliter();

        //calculate the amount remaining
        var remainingInk = volume * remainingPercentage;

        //calculate the cost per picoliter
        double cost = price / volume;

        //convert the drops printed to picoliters
        var totalDropsToPicoliters = drops.DropsToPicoliters(isCmy);

        //divide to get the cost per label
        double costPerLabel = totalDropsToPicoliters / numberOfLabels;

        // This guard catches zero drops, and it must run before the divisions below. Without it
        // they would yield Infinity or NaN, which does not cast cleanly to int. int.MaxValue is
        // the marker that CalculateAsync turns into "-" in the report.
        if (costPerLabel <= 0)
        {
            return (0, int.MaxValue, int.MaxValue);
        }

        //multiply the y axis to calculate the ink consumed for the number of labels
        double totalCost = cost * totalDropsToPicoliters;

        // Each count is how many labels the ink would cover, in spite of the "Cartridges" names.
        // For example, a 31.5 mL cartridge is 31,500,000,000 pL. If a label takes 1,000,000 pL,
        // that gives Math.Floor(31,500) = 31,500 labels from a full cartridge.
        var numberOfCartridges = (int)Math.Floor(volume / costPerLabel);
        var numberOfCartridgesLeft = (int)Math.Floor(remainingInk / costPerLabel);

        return (totalCost, numberOfCartridges, numberOfCartridgesLeft);
    }

    /// <summary>
    /// Calculate the label supply cost of using a Continuous media over a printing the given labels.
    /// </summary>
    /// <param name="price">The retail price of the label supply.</param>
    /// <param name="totalSize">
    /// The total size of a full label supply. (A meter or feet for continuous, or a quantity of labels for discrete).
    /// </param>
    /// <param name="used">
    /// The amount of labels printed or distance consumed.
    /// </param>
    /// <param name="isContinuous">Indicates if the supply is continuous or not.</param>
    /// <param name="units">The unit of measurement to use for continuous label supplies in calculations.</param>
    /// <returns>
    /// The calculated cost of a <see cref="int"/> of labels for discrete or per-millimeter/inch for continuous
    /// in <paramref name="units"/>.</returns>
    /// <exception cref="NotSupportedException">Thrown if the given <paramref name="units"/> is unknown.</exception>
    private static double CalculateLabelSupply(double price, double totalSize, double used, bool isContinuous, Units units)
    {
        if (!isContinuous)
        {
            // Discrete stock is priced by share of the roll. For example, 100 labels used from a
            // 1,000-label supply at 50.00 costs 5.00. A totalSize of 0 gives Infinity or NaN, not
            // an exception.
            return price * used / totalSize;
        }

        // The factors show the size unit and the usage unit. Continuous totalSize is in meters or
        // feet, while used is in millimeters or inches. For example, 500 mm used from a 50 m roll
        // at 40.00 gives 40 × 500 / 50,000 = 0.40.
        return units switch
               {
                   Units.Metric => price * used / (totalSize * 1000d),
                   Units.Imperial => price * used / (totalSize * 12d),
                   _ => throw new NotSupportedException(),
               };
    }

    /// <summary>
    /// Gets the suffix to append to label supply length count (i.e. '1m' or '3ft'). If the supply isn't continuous then this defaults to
    /// the translated value for 'Labels'.
    /// </summary>
    /// <param name="isContinuous">Indicates if the supply is continuous or not.</param>
    /// <param name="units">The unit of measurement to use if the supply is <paramref name="isContinuous"/>.</param>
    /// <returns>The suffix to use on labels counts.</returns>
    /// <exception cref="NotSupportedException">Thrown if the provided <paramref name="units"/> is invalid.</exception>
    private static string DetermineLabelSuffix(bool isContinuous, Units units)
    {
        if (!isContinuous)
        {
            // A missing translation falls back to an empty suffix. The continuous branches below
            // pass through whatever the translation service returns.
            return TranslationService.Instance["ExportReportTableLabels"] ?? "";
        }

        return units switch
               {
                   Units.Metric => TranslationService.Instance["PrintCalculatorTabMetersLower"],
                   Units.Imperial => TranslationService.Instance["PrintCalculatorTabFeetLower"],
                   _ => throw new NotSupportedException(),
               };
    }
}
