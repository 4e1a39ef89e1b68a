/*
 * Runs newly discovered printers through a TPL Dataflow chain. Each item claims its name, looks up
 * the printer and computes its list id, folds duplicates by that id into aliases, builds its
 * button and clients, passes to the caller's addNewPrinter callback, then releases the name.
 * PrintersInPipeline holds names in flight and is only touched under its own lock, because lookup
 * and setup run in parallel. UniquePrintersInPipeline maps list ids to printers already accepted.
 * The find, deduplicate and setup stages catch their own errors, undo what they claimed and return
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TELRALOR.Common.Extensions;
using TELRALOR.Common.Interfaces.PrinterCommunications;
using TELRALOR.Common.Objects.Printer;
using Prism.Events;

namespace TELRALOR.Common.Objects.ServiceHelpers;
public class AddNewPrinterPipeline
{
    /// <summary>
    /// Entry point for callers to post a DiscoveredPrinter; it is the first block,
    /// addToPipelineBlock.
    /// </summary>
    public System.Threading.Tasks.Dataflow.ITargetBlock<DiscoveredPrinter> AddNewPrinterBlock { get; private set; }
    private HashSet<string> PrintersInPipeline { get; set; } = new HashSet<string>();
    /// <summary>
    /// Accepted printers stay in this map after success, so later discoveries with the same
    /// PrinterListID become aliases of the first.
    /// </summary>
    public Dictionary<string, PrinterInfo> UniquePrintersInPipeline { get; set; } = new Dictionary<string, PrinterInfo>();
    private IPrinterServicesWrapper PrinterServicesWrapper { get; set; }
    private IEventAggregator EventAggregator { get; set; }
    public AddNewPrinterPipeline(Func<PrinterInfo, string> addNewPrinter, IPrinterServicesWrapper printerServicesWrapper, IEventAggregator eventAggregator)
    {
        PrinterServicesWrapper = printerServicesWrapper;
        EventAggregator = eventAggregator;

        // Unbounded parallelism with unordered output for the lookup and setup stages; blocks
        // built without these options handle one item at a time.
        var executionDataflowBlockOptions = new System.Threading.Tasks.Dataflow.ExecutionDataflowBlockOptions() { MaxDegreeOfParallelism = -1, EnsureOrdered = false };

        var addToPipelineBlock = new System.Threading.Tasks.Dataflow.TransformBlock<DiscoveredPrinter, DiscoveredPrinter>(AddToPipeline);
        var findPrinterBlock = new System.Threading.Tasks.Dataflow.TransformBlock<DiscoveredPrinter, DiscoveredPrinter>(FindPrinterAsync, executionDataflowBlockOptions);
        // Built with default options, so DeduplicatePrinters handles one item at a time and never
        // runs against itself.
        var deduplicatePrintersBlock = new System.Threading.Tasks.Dataflow.TransformBlock<DiscoveredPrinter, DiscoveredPrinter>(DeduplicatePrinters);
        var setupPrinterBlock = new System.Threading.Tasks.Dataflow.TransformBlock<DiscoveredPrinter, PrinterInfo>(SetupPrinter, executionDataflowBlockOptions);
        // The string the callback returns is what RemoveFromPipeline drops from
        // PrintersInPipeline, so it has to be the printer name for the slot to be freed.
        var addNewPrinterBlock = new System.Threading.Tasks.Dataflow.TransformBlock<PrinterInfo, string>(addNewPrinter);
        var removeFromPipelineBlock = new System.Threading.Tasks.Dataflow.ActionBlock<string>(RemoveFromPipeline);

        addToPipelineBlock.DisposeNullOutput();
        addToPipelineBlock.LinkTo(findPrinterBlock);
        findPrinterBlock.DisposeNullOutput();
        findPrinterBlock.LinkTo(deduplicatePrintersBlock);
        deduplicatePrintersBlock.DisposeNullOutput();
        deduplicatePrintersBlock.LinkTo(setupPrinterBlock);
        setupPrinterBlock.DisposeNullOutput();
        setupPrinterBlock.LinkTo(addNewPrinterBlock);
        addNewPrinterBlock.LinkTo(removeFromPipelineBlock);
        AddNewPrinterBlock = addToPipelineBlock;
    }

    /// <summary>
    /// HashSet.Add returns false for a name already in flight: a second "Office" posted before the
    /// first finishes yields null.
    /// </summary>
    private DiscoveredPrinter AddToPipeline(DiscoveredPrinter found) { lock (PrintersInPipeline) return PrintersInPipeline.Add(found.Info.PrinterName) ? found : null; }

    private async Task<DiscoveredPrinter> FindPrinterAsync(DiscoveredPrinter found)
    {
        try
        {
            this.GetLogger().Info($"Looking for {found.Info.PrinterName}...");
            // A missing printer throws into the catch below, which logs the error and frees the
            // name.
            found.Info.Printer = PrinterServicesWrapper.GetPrinterByName(found.Info.PrinterName)
                ?? throw new Exception($"Cannot find printer named {found.Info.PrinterName}");
            await found.Info.CalculatePrinterListID().ConfigureAwait(false);
            this.GetLogger().Info($"Found {found.Info.PrinterName}.");
            return found;
        }
        catch (Exception ex)
        {
            this.GetLogger().Error($"Error finding {found.Info.PrinterName}", ex);
            // Freeing the name lets a later discovery of the same printer try again.
            lock (PrintersInPipeline) PrintersInPipeline.Remove(found.Info.PrinterName);
            return null;
        }
    }

    private DiscoveredPrinter DeduplicatePrinters(DiscoveredPrinter found)
    {
        try
        {
            // PrinterListID was set by CalculatePrinterListID in the lookup stage, so two
            // different names that resolve to the same id meet here.
            if (UniquePrintersInPipeline.TryGetValue(found.Info.PrinterListID, out var existingPrinter))
            {
                if (found.Info.ShouldTrackAnalytics)
                    existingPrinter.ShouldTrackAnalytics = true;
                existingPrinter.PrinterAliases.Add(found.Info.PrinterName);
                // ModelButton is still null if the first printer has not reached SetupPrinter yet,
                // and then only the alias is recorded. Otherwise, if the button shows one of the
                // aliases, it takes the newcomer's user-defined name, provided that name differs
                // from the newcomer's own printer name.
                if (existingPrinter.ModelButton is { } existing && existingPrinter.PrinterAliases.Contains(existing.UserFriendlyPrinterName) && found.Info.PrinterName != found.Model.UserDefinedPrinterName)
                    existing.UserFriendlyPrinterName = found.Model.UserDefinedPrinterName;
                this.GetLogger().Info($"Deduplicated {found.Info.PrinterName}");
                return null;
            }
            UniquePrintersInPipeline.Add(found.Info.PrinterListID, found.Info);
            return found;
        }
        catch (Exception ex)
        {
            this.GetLogger().Error($"Error depulicating {found.Info.PrinterName}", ex);
            lock (PrintersInPipeline) PrintersInPipeline.Remove(found.Info.PrinterName);
            return null;
        }
    }

    private PrinterInfo SetupPrinter(DiscoveredPrinter found)
    {
        try
        {
            this.GetLogger().Info($"Setting up {found.Info.PrinterName}...");
            var infoModel = new PrinterInfoModel { PrinterName = found.Model.PrinterName };
            // An empty or whitespace user-defined name falls back to the model's PrinterName, and
            // a null result becomes an empty string on the next line.
            var friendlyName = string.IsNullOrWhiteSpace(found.Model.UserDefinedPrinterName) ? found.Model.PrinterName : found.Model.UserDefinedPrinterName;
            found.Info.ModelButton = new PrinterInfoModelButton(infoModel, friendlyName ?? string.Empty);
            found.Info.SetupPiclClients(EventAggregator);
            this.GetLogger().Info($"Set up {found.Info.PrinterName}.");
            return found.Info;
        }
        catch (Exception ex)
        {
            this.GetLogger().Error($"Error setting up {found.Info.PrinterName}", ex);
            // Removing the id too keeps a later discovery from being folded into a printer whose
            // setup failed.
            UniquePrintersInPipeline.Remove(found.Info.PrinterListID);
            lock (PrintersInPipeline) PrintersInPipeline.Remove(found.Info.PrinterName);
            return null;
        }
    }

    /// <summary>
    /// Final block: frees the name after the callback has run, so the printer can be discovered
    /// again.
    /// </summary>
    private void RemoveFromPipeline(string printerName) { lock (PrintersInPipeline) PrintersInPipeline.Remove(printerName); }
}
