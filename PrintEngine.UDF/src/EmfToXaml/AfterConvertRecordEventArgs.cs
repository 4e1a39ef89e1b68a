/*
 * Declares the void handler signature taking a sender and AfterConvertRecordEventArgs.
 */
using System;

namespace EmfToXaml
{
    public delegate void AfterConvertRecordEventHandler(Object sender, AfterConvertRecordEventArgs e);
}
