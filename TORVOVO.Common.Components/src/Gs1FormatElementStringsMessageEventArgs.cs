/*
 * Carries the chosen Gs1HriFormat from the format dialog to its listeners.
 */
using Syranex.GS1.Models;
using System;

namespace TORVOVO.Common.Components
{
    public class GS1FormatElementStringsMessageEventArgs : EventArgs
    {
        public Gs1HriFormat Options { get; set; }
    }
}
