/*
 * Declares the operations on a stack of rich-text lines placed in one zone of a label. These cover
 * geometry in dots and inches, rotation and vertical alignment, and line numbering. They also
 * cover adding and removing text entities, and a wiremark mode that works through zone container
 * entities.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using PrintEngine.LabelEditor.CommandHistory;
namespace SolriVia
{
	public interface IRichTextStack
	{
		PrintEngine.UDF.Region Region { get; }
		int LabelNumber { get; }
		Guid ZoneId { get; }
		Rect RotatedBoundsInDots { get; }
		Rect BoundsInInches { get; }
		IEnumerable<PrintEngine.UDF.RichTextEntity> TextObjects { get; }
		double Rotation { get; }
		VerticalAlignment VerticalAlignment { get; }
		double DefaultLineHeight { get; }
		VerticalAlignment DefaultVerticalAlignment { get; set; }

		int LastUsedLineNumber { get; }
		int LastUsedLineNumberWithText { get; }
		int MaxLineNumber { get; }
		int LastWiremarkLineNumber { get; }
		bool IsWiremarkMode { get; }


		Rect GetBoundsForLine(int lineNumber);
		Rect GetBoundsForLine(int lineNumber, int totalLineCount);
		int GetLineNumberByLocation(Point location);
		bool DoesLineFitOnLabel(int lineNumber);
		void ArrangeTextObjects();
		void ArrangeTextObject(PrintEngine.UDF.RichTextEntity textObject);
		/// <summary>
		/// Takes a callback over EntityBase for applying properties, as StartWiremarkMode does, and
		/// returns a RichTextEntity.
		/// </summary>
		PrintEngine.UDF.RichTextEntity AddLineToStackedText(int lineNumber, string text, Action<PrintEngine.UDF.EntityBase> applyProperties);
		void AddLabelObjectToStackedText(int lineNumber, PrintEngine.UDF.RichTextEntity textEntity);
		PrintEngine.UDF.DeletedEntity RemoveObjectFromStackedText(PrintEngine.UDF.EntityBase labelObject);
		IEnumerable<PrintEngine.UDF.ZoneContainerEntity> GetWiremarkedZoneContainersFromLabelContent();
		PrintEngine.UDF.ZoneContainerEntity StartWiremarkMode(Action<PrintEngine.UDF.EntityBase> applyProperties);
		/// <summary>
		/// There are two ways to stop: this one returns nothing, while the overload below takes a
		/// label number and returns a bool.
		/// </summary>
		void StopWiremarkMode();
		void ApplyWiremarkInfo(bool isWiremarked, int lineNumberOfOriginalText);
		bool SetRotation(double rotation);
		bool SetVerticalAlignment(VerticalAlignment? alignment);
		bool SetDefaultLineHeight(double lineHeight);
		bool StopWiremarkMode(int labelNumber);

		bool IsBlank();

		/// <summary>
		/// Takes a caller-supplied list of IHistoryItem entries and a lower bound on the line
		/// number.
		/// </summary>
		void RemoveAllEmptyTextEntitiesAtEnd(IList<IHistoryItem> undoItems, int minLineNumber);
	}
}
