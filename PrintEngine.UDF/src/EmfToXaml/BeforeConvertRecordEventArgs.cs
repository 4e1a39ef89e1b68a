/*
 * Declares the void handler signature taking a sender and BeforeConvertRecordEventArgs.
 */
using System;

namespace EmfToXaml
{
    public delegate void BeforeConvertRecordEventHandler(Object sender, BeforeConvertRecordEventArgs e);
}
