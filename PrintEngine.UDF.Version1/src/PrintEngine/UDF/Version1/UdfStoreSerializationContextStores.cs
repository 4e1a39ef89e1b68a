using System.Runtime.CompilerServices;

namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// The version-1 stores of a store-layout write, one set per context: each store writes itself into its
    /// StoreStream (WriteToStream), and FileIndex then places them one after the other in that order.
    /// </summary>
    internal static class UdfStoreSerializationContextStores
    {
        /// <summary>
        /// Needs a parameterless constructor, since GetOrCreateValue creates it.
        /// </summary>
        private sealed class Stores
        {
            internal readonly DesignStore DesignStore = new DesignStore();
            internal readonly RegionStore RegionStore = new RegionStore();
            internal readonly LabelStore LabelStore = new LabelStore();
            internal readonly GroupStore GroupStore = new GroupStore();
            internal readonly WiremarkStore WiremarkStore = new WiremarkStore();
            internal readonly PagePropertiesStore PagePropertiesStore = new PagePropertiesStore();
            internal readonly LabelInfoFor110BlockStore LabelInfoFor110BlockStore = new LabelInfoFor110BlockStore();
            internal readonly ObjectStore ObjectStore = new ObjectStore();
        }

        /// <summary>
        /// The weak table ties one set of stores to each context and lets it be collected with the
        /// context, so nothing has to clear it.
        /// </summary>
        private static readonly ConditionalWeakTable<UdfStoreSerializationContext, Stores> Table =
            new ConditionalWeakTable<UdfStoreSerializationContext, Stores>();

        extension(UdfStoreSerializationContext context)
        {
            // GetOrCreateValue builds the whole set on the first access for a context; every later
            // access returns the same store instances.
            internal DesignStore DesignStore => Table.GetOrCreateValue(context).DesignStore;
            internal RegionStore RegionStore => Table.GetOrCreateValue(context).RegionStore;
            internal LabelStore LabelStore => Table.GetOrCreateValue(context).LabelStore;
            internal GroupStore GroupStore => Table.GetOrCreateValue(context).GroupStore;
            internal WiremarkStore WiremarkStore => Table.GetOrCreateValue(context).WiremarkStore;
            internal PagePropertiesStore PagePropertiesStore => Table.GetOrCreateValue(context).PagePropertiesStore;
            internal LabelInfoFor110BlockStore LabelInfoFor110BlockStore => Table.GetOrCreateValue(context).LabelInfoFor110BlockStore;
            internal ObjectStore ObjectStore => Table.GetOrCreateValue(context).ObjectStore;
        }
    }
}
