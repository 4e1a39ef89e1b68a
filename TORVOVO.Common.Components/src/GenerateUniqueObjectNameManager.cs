/*
 * Produces label-unique default names for text, barcode and graphic entities in a Design. Each
 * instance keeps one running counter per category (text, date-time text, barcode, graphic) and
 * passes it to the static GenerateName. GenerateName formats a resource pattern with rising
 * numbers until no non-container entity in any region of the design already has that name, then
 * returns the name and the number used. The returned number becomes the category's new counter, so
 * later searches resume there instead of starting again from 1.
 */
using TORVOVO.Common.Components.Properties;
using PrintEngine.UDF;
using System;

namespace TORVOVO.Common.Components
{
    public class GenerateUniqueObjectNameManager
    {
        private Design _design;
        /// <summary>
        /// Each counter is the first number tried on the next search for its category; it starts at
        /// 1 and is only ever replaced by the number GenerateName last returned.
        /// </summary>
        private int _createdTextTracker = 1;
        private int _createdDateTimeTracker = 1;
        private int _createdBarcodeTracker = 1;
        private int _createdGraphicTracker = 1;

        public GenerateUniqueObjectNameManager(Design design)
        {
            _design = design;
        }

        /// <summary>
        /// This method is similar to <seealso cref="GenerateAndSetObjectName"/> but does not set
        /// the name of the entity. It will return one instead.
        /// </summary>
        public string GenerateObjectName(EntityBase eb)
        {
            if (eb == null)
            {
                throw new ArgumentNullException(nameof(eb), "The passed in entity cannot be null");
            }

            // TypeId is compared in upper-case string form against fixed ids; an entity matching
            // none of them gets an empty name back.
            string entityType = eb.TypeId.ToString().ToUpper();
            string generatedName = string.Empty;

            if (entityType == "CFBE4EB0-037B-11DE-8C30-0800200C9A66".ToUpper()) //TextShape
            {
                (generatedName, _createdTextTracker) = GenerateUniqueObjectNameManager.GenerateName(_design, eb, false, _createdTextTracker);
            }
            else if (entityType == "9CA4BBBE-7CF5-441B-984D-BF378F122262".ToUpper()) //BarcodeShape
            {
                (generatedName, _createdBarcodeTracker) = GenerateUniqueObjectNameManager.GenerateName(_design, eb, false, _createdBarcodeTracker);
            }
            else if (entityType == "006A4243-C44E-47D3-86E4-690ADD99A87E".ToUpper() ||
                entityType == "EF59408D-0228-430D-80D1-301CE9B3AD45".ToUpper()) //ImageShape
            {
                (generatedName, _createdGraphicTracker) = GenerateUniqueObjectNameManager.GenerateName(_design, eb, false, _createdGraphicTracker);
            }

            // The name is not assigned to the entity, so the counter still points at a number no
            // entity holds yet, and a following call can return the same name again.
            return generatedName;
        }

        /// <summary>
        /// This method generates a unique name for the current label and assigns it
        /// to the pass in the micro label entity. Entities of other types are left unchanged.
        /// </summary>
        public void GenerateAndSetObjectName(EntityBase eb, bool isDateTimeObject)
        {
            if (eb == null)
            {
                throw new ArgumentNullException(nameof(eb), "The passed in entity cannot be null");
            }

            string entityType = eb.TypeId.ToString().ToUpper();
            if (entityType == "CFBE4EB0-037B-11DE-8C30-0800200C9A66".ToUpper())
            {
                // Date-time text and plain text share one type id but keep separate counters, so
                // each series numbers on its own; entities matching none of the ids keep their
                // current name.
                if (isDateTimeObject)
                {
                    (eb.Name, _createdDateTimeTracker) = GenerateUniqueObjectNameManager.GenerateName(_design, eb, isDateTimeObject, _createdDateTimeTracker);
                }
                else
                {
                    (eb.Name, _createdTextTracker) = GenerateUniqueObjectNameManager.GenerateName(_design, eb, isDateTimeObject, _createdTextTracker);
                }
            }
            else if (entityType == "9CA4BBBE-7CF5-441B-984D-BF378F122262".ToUpper())
            {
                (eb.Name, _createdBarcodeTracker) = GenerateUniqueObjectNameManager.GenerateName(_design, eb, false, _createdBarcodeTracker);
            }
            else if (entityType == "006A4243-C44E-47D3-86E4-690ADD99A87E".ToUpper() ||
                entityType == "EF59408D-0228-430D-80D1-301CE9B3AD45".ToUpper())
            {
                (eb.Name, _createdGraphicTracker) = GenerateUniqueObjectNameManager.GenerateName(_design, eb, false, _createdGraphicTracker);
            }
        }

        /// <summary>
        /// createIndex is the first number tried and defaults to 1. If the entity is already in the
        /// design under the candidate name, that also counts as a clash.
        /// </summary>
        public static Tuple<string, int> GenerateName(Design design, EntityBase entity, bool isDateTimeObject, int createIndex = 1)
        {
            string label = "{0}";
            // Starts one below createIndex because the loop increments before it builds the first
            // candidate.
            int labelNumber = createIndex - 1;

            // The pattern is chosen by the entity's runtime class; any other class keeps the plain
            // "{0}" pattern, so the name is just the number.
            switch (entity)
            {
                case RichTextEntity _:
                    if (isDateTimeObject)
                    {
                        label = Resources.GenerateName_DateTime;
                    }
                    else
                    {
                        label = Resources.GenerateName_Text;
                    }

                    break;
                case BarcodeEntity _:
                    label = Resources.GenerateName_Barcode;
                    break;
                case GroupEntity _:
                case ImageEntity _:
                    label = Resources.GenerateName_Graphic;
                    break;
            }


            // found stays true while the candidate has no clash. It is reset for each candidate
            // and cleared as soon as an equal name turns up, which also stops both scans early.
            bool found = true;
            string currentObjectName = string.Empty;
            do
            {
                found = true;
                labelNumber++;
                currentObjectName = string.Format(label, labelNumber);

                // Lets compare and try to find one if it exist.
                foreach (var region in design.Regions)
                {
                    if (!found)
                        break;

                    // Only non-container entities are checked, so a name held only by a container
                    // entity does not count as taken.
                    foreach (var microEntity in region.LabelEntities.GetNonContainerEntities())
                    {
                        if (!found)
                            break;

                        // Case-sensitive, culture-invariant comparison: names that differ only in
                        // letter case count as different.
                        if (string.Equals(currentObjectName, microEntity.Name, StringComparison.InvariantCulture))
                        {
                            found = false;
                            break;
                        }
                    }
                }

            } while (found == false);


            // Example with pattern "{0}" and createIndex 3 when an entity is already named "3":
            // candidate "3" is taken and "4" is free, so the result is ("4", 4).
            return new Tuple<string, int>(string.Format(currentObjectName, labelNumber), labelNumber);
        }
    }
}
