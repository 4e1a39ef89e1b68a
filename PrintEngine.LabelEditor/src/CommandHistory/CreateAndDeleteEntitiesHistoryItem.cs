/*
 * Swaps one set of entities for another as a single undoable step. Each entry, created or deleted
 * alike, is a DeletedEntity record that can put itself into or take itself out of its region. Redo
 * takes out the deleted entries and adds the created ones. Undo takes out the created ones and
 * restores the deleted ones, so removals always come before additions. After an entity tied to a
 * zone is added back, that zone is laid out again.
 */
using System.Collections.Generic;
using System.Linq;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.LabelEditor.CommandHistory
{
    public class CreateAndDeleteEntitiesHistoryItem : IHistoryItem
    {
        #region Private members

        /// <summary>
        /// Both lists are kept by reference, so changes the caller makes to them afterwards show up
        /// in later undo and redo calls.
        /// </summary>
        private List<DeletedEntity> DeletedEntities;
        private List<DeletedEntity> CreatedEntities;
        private bool IsWiremarked;
        #endregion

        /// <p>Initializes a new instance of a CreateAndDeleteEntitiesHistoryItem class.</p>
        /// <param name="deletedEntities">Gets and sets the deleted entities list.</param>
        /// <param name="createdEntities">Gets and sets the created entities list.</param>
        public CreateAndDeleteEntitiesHistoryItem(List<DeletedEntity> deletedEntities, List<DeletedEntity> createdEntities, bool isWiremarked)
        {
            DeletedEntities = deletedEntities;
            CreatedEntities = createdEntities;
            IsWiremarked = isWiremarked;
        }

        #region IHistoryItem

        public void Redo()
        {
            //first delete entities
            foreach (DeletedEntity deletedEnt in DeletedEntities)
            {
                deletedEnt.RemoveEntityFromRegion();
            }
            foreach (DeletedEntity createdEnt in CreatedEntities)
            {
                createdEnt.AddEntityToRegion(); 
                if (createdEnt.ZoneId != null)
                {
                    // The first label content with the entity's label number is used. When there
                    // is none, or it has no zone with that id, the added entity gets no layout
                    // pass.
                    LabelContent lc = createdEnt.Region.LabelContents.Where(x => x.LabelNumber == createdEnt.LabelNumber).FirstOrDefault();
                    if (lc != null)
                    {
                        ZoneContainerEntity zone = lc.LabelEntities.OfType<ZoneContainerEntity>().Where(x => x.ZoneId == createdEnt.ZoneId).FirstOrDefault();
                        if (zone != null)
                        {
                            // For a wiremarked zone, the last-original-line marker is set to the
                            // last used line before wiremarking restarts, and only then are text
                            // items arranged.
                            if (zone.IsWiremarked)
                            {
                                zone.LineNumberOfLastOriginalText = zone.GetLastUsedLineNumber();
                                zone.StartWireMark();
                            }
                            zone.ArrangeTextItems();
                        }
                    }
                }
            }
        }

        public void Undo()
        {
            // first delete entities for created entities
            foreach (var createdEnt in CreatedEntities)
            {
                createdEnt.RemoveEntityFromRegion();
            }

            //add all previously deleted entities
            foreach (DeletedEntity deletedEnt in DeletedEntities)
            {                                          
                // Same zone refresh as in Redo, applied to each restored entity.
                deletedEnt.AddEntityToRegion();              
                if (deletedEnt.ZoneId != null)
                {
                    LabelContent lc = deletedEnt.Region.LabelContents.Where(x => x.LabelNumber == deletedEnt.LabelNumber).FirstOrDefault();
                    if (lc != null)
                    {
                        ZoneContainerEntity zone = lc.LabelEntities.OfType<ZoneContainerEntity>().Where(x => x.ZoneId == deletedEnt.ZoneId).FirstOrDefault();
                        if (zone != null)
                        {
                            if (zone.IsWiremarked)
                            {
                                zone.LineNumberOfLastOriginalText = zone.GetLastUsedLineNumber();
                                zone.StartWireMark();
                            }
                            zone.ArrangeTextItems();
                        }
                    }
                }
            }
        }
        #endregion
    }
}
