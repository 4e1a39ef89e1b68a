/*
 * Supports find and replace over rich text entities in a design. A FindAndReplacePosition locates
 * the entity: GetRichText walks the design's regions to find it by label number and entity ID.
 * ReplaceTextAt rewrites that entity's runs in place, then rebuilds vertical text and updates
 * wiremark-linked entities. EndReached and LastDirection are static, so one value is shared by
 * every caller in the process.
 */
using PrintEngine.Common.Extensions;
using PrintEngine.Logging;
using PrintEngine.UDF.Enumerations;
using PrintEngine.UDF.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;

namespace PrintEngine.UDF {
  public static class FindAndReplaceTextSearch {
    public static bool EndReached { get; set; }

    public static SearchDirection LastDirection { get; set; }

    /// <summary>
    /// Puts a line break between every pair of characters, so "ab" becomes "a", a newline, then
    /// "b". Throws when value fails IsValid.
    /// </summary>
    public static string GetVerticalString(string value) {
      if (!value.IsValid()) {
        throw new ArgumentNullException("value");
      }

      return String.Join(Environment.NewLine, value.ToCharArray());
    }

    public static RichTextEntity GetRichText(FindAndReplacePosition position) {
      if (position == null) {
        throw new ArgumentNullException("position");
      }

      // Returns the first non-container entity with the position's ID in that label of any region,
      // cast to RichTextEntity. A match of another type gives null, as does no match at all.
      foreach (Region region in position.Design.Regions) {
        LabelContent content = region.LabelContents.Find(position.LabelNumber);

        if (content != null) {
          foreach (EntityBase entity in content.LabelEntities.GetNonContainerEntities()) {
            if (entity.ID == position.EntityId) {
              return entity as RichTextEntity;
            }
          }
        }
      }

      return null;
    }

    public static void ReplaceTextAt(string findString, string replaceString, FindAndReplacePosition position, bool matchCase) {
      if (!findString.IsValid()) {
        throw new ArgumentNullException("findString");
      }

      if (!replaceString.IsValid()) {
        throw new ArgumentNullException("replaceString");
      }

      if (position == null) {
        return;
      }

      bool replaced = false;
      int length = findString.Length;
      // Counts characters across the runs of all paragraphs in order, without counting paragraph
      // breaks, and is compared against position.StartIndex.
      int currentIndex = 0;
      //indexes of paragraph to be removed
      List<int> emptyParagraph = new List<int>();

      if (position.Entity is RichTextEntity) {
        RichTextEntity textEntity = GetRichText(position);
        if (textEntity != null) {
          foreach (RichTextParagraph paragraph in textEntity.Value.Paragraphs) {
            if (length == 0) {
              break;
            }

            // True when no run in the paragraph has text.
            bool hasBlankRunOnStart = !paragraph.Runs.Any(run => !string.IsNullOrEmpty(run.Text));
            foreach (RichTextRun run in paragraph.Runs) {
              if (length == 0) {
                break;
              }

              int runLength = run.Text.Length;
              // Example: runs "Hello" and "World", StartIndex 3, findString "loWo" (length 4),
              // replacement "X". In the first run the offset is 3; two characters are removed,
              // giving "Hel", then "X" is inserted, giving "HelX", with 2 characters left to
              // remove. In the second run the offset 3-5 clamps to 0 and two characters are
              // removed, giving "rld". Only the first run touched gets the replacement; later runs
              // only lose their part of the match.
              if ((currentIndex + runLength) > position.StartIndex) {
                int currentStartIndex = position.StartIndex - currentIndex;
                currentStartIndex = Math.Max(currentStartIndex, 0);
                int restOfMatchingString = runLength - currentStartIndex;
                int removeLength = restOfMatchingString >= length ? length : restOfMatchingString;
                run.Text = run.Text.Remove(currentStartIndex, removeLength);
                length -= removeLength;

                if (!replaced) {
                  replaced = true;
                  run.Text = run.Text.Insert(currentStartIndex, replaceString);
                }
              }

              currentIndex += runLength;
            }

            bool hasBlankRunOnEnd = !paragraph.Runs.Any(run => !string.IsNullOrEmpty(run.Text));
            //if paragraph had text at start but became empty after search replace mark for removal
            if (!hasBlankRunOnStart && hasBlankRunOnEnd) {
              emptyParagraph.Add(textEntity.Value.Paragraphs.IndexOf(paragraph));
            }
          }
        }

        // Strips every CRLF from the full text and puts one back after each character, trimming
        // the last one. For example, "ab\r\nc" becomes "a\r\nb\r\nc".
        if (textEntity != null && textEntity.IsVerticalInputEnabled) {
          var richTextString = textEntity.Value.Text.ToString();
          var verticalText = string.Empty;
          //removing extra line breaks
          var priorAdjustments = richTextString.Replace("\r\n", string.Empty);
          //splitting it to enter line breaks between character to maintine vertical view
          for (int i = 0; i < priorAdjustments.Length; i++) {
            var character = priorAdjustments[i];
            verticalText += $"{character.ToString()}{"\r\n"}";
          }
          //finally set it
          textEntity.Value.Text = verticalText.TrimEnd(new char[] { '\r', '\n' });
        }

        // The null-conditional gives a null container when there is no text entity, which skips
        // the wiremark update.
        ZoneContainerEntity zoneContainer = textEntity?.Parent as ZoneContainerEntity;
        if (zoneContainer != null && zoneContainer.IsWiremarked) {
          zoneContainer.UpdateWiremarkLinkedEntitiesText(textEntity);
        }
      }
    }
  }
}
