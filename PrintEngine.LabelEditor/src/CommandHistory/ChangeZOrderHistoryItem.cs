namespace PrintEngine.LabelEditor.CommandHistory
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Linq;
    using PrintEngine.UDF;

    /// <summary>
    /// Represents a history action that is able to restore the z order of both regions and labels (not included in labels).
    /// </summary>
    [Serializable]
    public class ChangeZOrderHistoryItem : IHistoryItem, ISerializable
    {
        /// <summary>
        /// Saves the entity object and their zOrder. Used in Undo/Redo.
        /// </summary>
        private readonly Dictionary<Guid, double> oldZOrders;

        /// <summary>
        /// Saves the entity object and their zOrder. Used in Undo/Redo.
        /// </summary>
        private readonly Dictionary<Guid, double> newZOrders;

        /// <summary>
        /// Holds the current region
        /// </summary>
        private readonly Region region;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeZOrderHistoryItem"/> class.
        /// </summary>
        /// <param name="region">The current region used in all entities</param>
        /// <param name="oldZOrders">The old entities</param>
        /// <param name="newZOrders">The new entities</param>
        public ChangeZOrderHistoryItem(Region region, Dictionary<EntityBase, double> oldZOrders, Dictionary<EntityBase, double> newZOrders)
        {
            this.region = region;
            // Entities are stored by their IDs, not as references, so the step can be serialized
            // and matched to entities again by ID.
            this.oldZOrders = oldZOrders.ToDictionary(x => x.Key.ID, x => x.Value);
            this.newZOrders = newZOrders.ToDictionary(x => x.Key.ID, x => x.Value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeZOrderHistoryItem" /> class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The source and destination of a given serialized stream.</param>
        public ChangeZOrderHistoryItem(SerializationInfo info, StreamingContext context)
        {
            Guid regionId = (Guid)info.GetValue("Region.ID", typeof(Guid));
            // Deserialization needs the design at index 1 of the context array; Single throws if
            // the region ID does not match exactly one region.
            Design design = (Design)((object[])context.Context)[1];
            this.region = design.Regions.Single(x => x.ID == regionId);

            this.oldZOrders = ((Tuple<Guid, double>[])info.GetValue("oldZOrders", typeof(Tuple<Guid, double>[]))).ToDictionary(x => x.Item1, x => x.Item2);
            this.newZOrders = ((Tuple<Guid, double>[])info.GetValue("newZOrders", typeof(Tuple<Guid, double>[]))).ToDictionary(x => x.Item1, x => x.Item2);
        }

        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <param name="info">The info to populate with object data.</param>
        /// <param name="context">The context of the serialization (must be serialized to the same stream).</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Region.ID", this.region.ID);
            info.AddValue("oldZOrders", this.oldZOrders.Select(x => new Tuple<Guid, double>(x.Key, x.Value)).ToArray());
            info.AddValue("newZOrders", this.newZOrders.Select(x => new Tuple<Guid, double>(x.Key, x.Value)).ToArray());
        }

        /// <summary>
        /// Restores the first z order for the entity.
        /// </summary>
        public void Undo()
        {
            this.SetZOrders(this.oldZOrders);
        }

        /// <summary>
        /// Restores the last z order for the entity.
        /// </summary>
        public void Redo()
        {
            this.SetZOrders(this.newZOrders);
        }

        /// <summary>
        /// Sets the z orders.
        /// </summary>
        /// <param name="dictionary">The dictionary that contains the entity objects an their zOrder values.</param>
        private void SetZOrders(Dictionary<Guid, double> dictionary)
        {
            foreach (var pair in dictionary)
            {
                // The stored value chooses the direction: a higher target pulls the entity to
                // the front, anything else drops it to the back. The exact number is then assigned.
                EntityBase entity = this.region.LabelEntities.SingleOrDefault(x => x.ID == pair.Key);
                if (entity.ZOrder < pair.Value)
                {
                    this.region.LabelContents.PullToFront(entity);
                }
                else
                {
                    this.region.LabelContents.DropToBack(entity);
                }

                entity.ZOrder = pair.Value;
            }

            // The final sort puts the region's entities in order once all moves are done.
            this.region.SortByZOrder();
        }
    }
}
