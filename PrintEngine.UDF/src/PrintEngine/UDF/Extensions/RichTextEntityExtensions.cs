using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.Common.Extensions;
using PrintEngine.Common.Framework.Extensions;
using MColor = System.Windows.Media.Color;

namespace PrintEngine.UDF.Extensions
{
	/// <summary>
	/// Provides extensions to the <see cref="RichTextEntity"/>.
	/// </summary>
	public static class RichTextEntityExtensions
	{
		/// <summary>
		/// Returns a collection of colors from a <see cref="RichTextEntity"/>.
		/// </summary>
		/// <param name="source">Text entity to extract the color from.</param>
		public static IEnumerable<MColor> GetColors(this RichTextEntity source)
		{
			if (source == null) return new MColor[] { };

			var list = new List<MColor>();

			// One colour is collected for each run, across all paragraphs.
			foreach (var paragraph in source.Value.Paragraphs)
			{
				foreach (var run in paragraph.Runs)
					list.Add(run.Font.Color);
			}

			// Repeated colours are removed so each colour comes back once.
			return list.Distinct();
		}

		/// <summary>
		/// Returns a collection of colors from a collection of <see cref="RichTextEntity"/>. 
		/// </summary>
		/// <param name="source">Text entities to extract the colors from.</param>
		public static IEnumerable<MColor> GetColors(this IEnumerable<RichTextEntity> source)
		{
			if (source == null) return new MColor[] { };

			var list = new List<MColor>();

			foreach (var entity in source)
				list.AddRange(entity.GetColors());

			// Distinct runs again because different entities can share colours.
			return list.Distinct();
		}
		/// <summary>
		/// Returns indices of all occurrences of the specified value within source text entity.
		/// </summary>
		/// <param name="source">Text entity to search.</param>
		/// <param name="value">The value to search for.</param>
		/// <exception cref="System.ArgumentNullException">source</exception>
		public static IEnumerable<int> IndicesOf(this RichTextEntity source, string value)
		{
			// Validate...
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			if (!value.IsValid())
			{
				throw new ArgumentNullException("value");
			}
			return source.IndicesOf(value, true);
		}

		/// <summary>
		/// Returns indices of all occurrences of the specified value within source text entity.
		/// </summary>
		/// <param name="source">Text entity to search.</param>
		/// <param name="value">The value to search for.</param>
		/// <param name="matchCase">if set to <c>true</c> search is case-sensitive, otherwise case-insensitive.</param>
		public static IEnumerable<int> IndicesOf(this RichTextEntity source, string value, bool matchCase)
		{
			// Validate...
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			if (!value.IsValid())
			{
				throw new ArgumentNullException("value");
			}
			// Line breaks are stripped before searching, so indices count characters of the text
			// without the newlines, and a match can span two lines.
			var text = source.Value.Text.Replace(Environment.NewLine, string.Empty);

			return text.IndicesOf(value, matchCase);
		}

		/// <summary>
		/// Copies the width and rendered width.
		/// </summary>
		/// <param name="richTextEntity">The rich text entity.</param>
		/// <param name="copyToEntity">The entity to specify the width and renderedwidth to.</param>
		public static void CopyWidthAndRenderedWidthInformation(this RichTextEntity richTextEntity, RichTextEntity copyToEntity)
		{
			if (richTextEntity == null || copyToEntity == null)
				return;

			copyToEntity.Width = richTextEntity.Width;
			copyToEntity.RenderedWidthInLinemode = richTextEntity.RenderedWidthInLinemode;
		}

		/// <summary>
		/// Determines whether rich [text entity is used in line mode].
		/// </summary>
		/// <param name="richTextEntity">The rich text entity.</param>
		public static bool RichTextEntityIsUsedInLineMode(this RichTextEntity richTextEntity)
		{
			// Non-empty text counts only if it is not wiremark generated; placeholders and pick
			// lists count even when empty.
			if ((richTextEntity.Value.Text != string.Empty
				&& !richTextEntity.IsWiremarkGenerated())
				|| richTextEntity.IsPlaceholderOrHasPickList())
			{
				return true;
			}
			return false;
		}
	}
}
