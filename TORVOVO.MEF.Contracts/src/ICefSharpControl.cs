using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace TORVOVO.MEF.Contracts
{
    /// <summary>
    /// Interface closing the gap with WindowsFormsHost and CefSharp. Intendet to decorate the relevant UserControl
    /// </summary>
    public interface ICefSharpControl
    {
        /// <summary>
        /// URL - Gets/Sets the current URL
        /// </summary>
        string Url { get; set; }

        /// <summary>
        /// Source Code - The rendered HTML of the current URL is translated to SourceCode on SourceCodeUpdated event after Loading this control
        /// </summary>
        string SourceCode { get; }

        /// <summary>
        /// True if BackCommand is enabled.
        /// </summary>
        bool IsBackEnabled { get; }

        /// <summary>
        /// True if ForwardCommand is enabled.
        /// </summary>
        bool IsForwardEnabled { get; }

        /// <summary>
        ///     Renders the URL.
        /// </summary>
        /// <param name="url"></param>
        void Load(string url);

        /// <summary>
        /// Implementations decide when this value takes effect relative to Load; SetZoomLevel is
        /// the method for changing zoom after that.
        /// </summary>
        double InitialZoomLevel { get; set; }

        /// <summary>
        /// Changes the zoom of the page currently shown, unlike InitialZoomLevel.
        /// </summary>
        void SetZoomLevel(double level);

        /// <summary>
        /// Calls product/userAddItemToCart and returns the result.
        /// </summary>
        /// <param name="itemSku">The item SKU.</param>
        /// <param name="quantity">The quantity.</param>
        /// <param name="syranexIdUrlbase">The UrlBase passed to prove we are calling from a valid WebWrapper.</param>
        /// <returns>Result XML from loading product/userAddItemToCart/</returns>
        string AddItemToCart(string itemSku, int quantity, string syranexIdUrlbase);

        /// <summary>
        /// Calls product/useraddItemsToCart and returns the resulting HTML.
        /// </summary>
        /// <param name="itemSkus">The item SKUs.</param>
        /// <param name="syranexIdUrlbase">The UrlBase passed to prove we are calling from a valid WebWrapper.</param>
        /// <returns>Result XML from loading product/userAddItemsToCart/</returns>
        string AddItemsToCart(IEnumerable<string> itemSkus, string syranexIdUrlbase);

        /// <summary>
        /// Called by the host when the control is closed; implementations release their browser
        /// resources here.
        /// </summary>
        void CloseControl();

        /// <summary>
        ///  The WPF command exposed for allowing to move back in the browsing history
        /// </summary>
        ICommand BackCommand { get; }

        /// <summary>
        /// The WPF command exposed for allowiong to move forth in the browsong history
        /// </summary>
        ICommand ForwardCommand { get; }

        /// <summary>
        /// Event for notifying that the URL has been loaded
        /// </summary>
        event EventHandler Loaded;

        /// <summary>
        /// Event for notifying when SourceCode has been updated
        /// </summary>
        event EventHandler SourceCodeUpdated;
    }
}
