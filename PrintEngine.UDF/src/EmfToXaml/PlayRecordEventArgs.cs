/*
 * Declares a handler that receives a record index and returns a bool.
 */
using System;

namespace EmfToXaml
{
    public delegate bool PlayRecordEventHandler(Int32 metaRecordIndex);
}
