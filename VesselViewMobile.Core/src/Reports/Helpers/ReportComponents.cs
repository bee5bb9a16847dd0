/*
 * MigraDoc report layout helpers. Extension methods on `Section` compute the area inside the page
 * margins from the page format's size. Paragraph subclasses give title and subtitle styles. A
 * table subclass fills a grid from a string array with a bold header row and shaded alternate
 * rows. `TitleBlock` uses the right-edge helper to align optional text with the right margin.
 */
using System;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;

namespace VesselViewMobile.Core.Reports.Helpers
{
	public static class ReportComponents
	{
		public static Unit GetRightEdgeTabStop(this Section section)
		{
			// The usable width is the last position before the right margin, so a right-aligned
			// tab here ends text at that margin.
			return UsablePageWidth(section);

		}
		public static Unit GetCenterTabStop(this Section section)
		{
			// Half of the usable width. For example, a usable width of 468 points puts the tab at
			// 234 points.
			return new Unit((float)UsablePageWidth(section) / 2);
		}

		public static Unit UsablePageWidth(this Section section)
		{
			Unit width, height;
			PageSetup.GetPageSize(section.PageSetup.PageFormat, out width, out height);
			// Page width minus left and right margins. For example, a 612-point page with 72-point
			// margins on each side leaves 468 points.
			return new Unit(width.Point - section.PageSetup.LeftMargin.Point - section.PageSetup.RightMargin.Point);
		}

		public static Unit UsablePageHeight(this Section section)
		{
			Unit width, height;
			PageSetup.GetPageSize(section.PageSetup.PageFormat, out width, out height);
			// Page height minus top and bottom margins, computed the same way as the width.
			return new Unit(height.Point - section.PageSetup.TopMargin.Point - section.PageSetup.BottomMargin.Point);
		}

		public class TitleBlock : Paragraph
		{
			public TitleBlock(string text)
			{
				AddText(text);
				Format.Font.Size = 20;
				Format.Font.Bold = true;
				Border border = Format.Borders.Bottom;
				border.Color = Colors.Black;
				border.Width = 5;
				Format.Borders.DistanceFromBottom = 2;
				Format.Borders.DistanceFromTop = 5;
			}

			/// <summary>
			/// The right-aligned text is added only when both the text and a section are given;
			/// otherwise this is just the bold 20-point title with its bottom border.
			/// </summary>
			public TitleBlock(string mainTitleText, string rightAlignedText = null, Section section = null)
			{
				AddText(mainTitleText);
				Format.Font.Size = 20;
				Format.Font.Bold = true;
				if (!string.IsNullOrEmpty(rightAlignedText) && section != null)
				{
					// Inherited tab stops are cleared so the single tab jumps straight to the
					// right-edge stop.
					Format.TabStops.ClearAll();
					Unit width, height;
					PageSetup.GetPageSize(section.PageSetup.PageFormat, out width, out height);

					var tabPosition = GetRightEdgeTabStop(section);
					Format.AddTabStop(tabPosition, TabAlignment.Right);
					AddTab();
					AddText(rightAlignedText);
				}
				Border border = Format.Borders.Bottom;
				border.Color = Colors.Black;
				border.Width = 5;
				Format.Borders.DistanceFromBottom = 2;
			}
		}

		public class SubtitleBlock : Paragraph
		{
			public SubtitleBlock(string text)
			{
				AddText(text);
				Format.Font.Size = 14;
				Border border = Format.Borders.Bottom;
				border.Color = Colors.Gray;
				border.Width = 3;
				Format.Borders.DistanceFromBottom = 2;
			}

			public SubtitleBlock(string text, uint fontSize, bool isBold = false)
			{
				AddText(text);
				Format.Font.Size = fontSize;
				Border border = Format.Borders.Bottom;
				border.Color = Colors.Gray;
				border.Width = 3;
				Format.Font.Bold = isBold;
				Format.Borders.DistanceFromBottom = 2;
			}
		}

		public class AlternatingRowTable : Table
		{
			public AlternatingRowTable(int rows, int columns, Unit pageWidth, string[][] data, double[] columnWidthsPercent, bool addHeaderRow = true)
			{
				for (int i = 0; i < columns; i++)
				{
					// Each width is a fraction of `pageWidth`. For example, 0.25 of 468 points
					// gives a 117-point column, so the fractions should sum to 1 to fill the
					// width.
					Columns.AddColumn().Width = pageWidth * (columnWidthsPercent[i]);
				}

				if (addHeaderRow)
				{
					// With a header row, `data[0]` holds the header texts and body rows start at
					// `data[1]`.
					Row headerRow = AddRow();
					headerRow.Height = Unit.FromPoint(20);
					headerRow.Format.Font.Size = 14;
					headerRow.Format.Font.Bold = true;
					headerRow.Shading.Color = Colors.Gainsboro;

					for (int i = 0; i < columns; i++)
					{
						headerRow.Cells[i].AddParagraph(data[0][i]);
					}
				}

				for (int i = addHeaderRow ? 1 : 0; i < rows; i++)
				{
					Row row = AddRow();
					row.Height = Unit.FromPoint(18);
					row.Format.Font.Size = 12;
					row.Format.Font.Bold = false;

					for (int j = 0; j < columns; j++)
					{
						row.Cells[j].AddParagraph(data[i][j]);
					}

					// Shading follows the data index, so with a header row the first body row
					// (index 1) is plain and the next (index 2) is shaded.
					if (i % 2 == 0)
					{
						row.Shading.Color = Colors.WhiteSmoke;
					}
				}

				// The header row gets white vertical borders, and the following `rows - 1` rows
				// get gainsboro ones.
				SetEdge(0, 0, columns, 1, Edge.Vertical, BorderStyle.Single, 1, Colors.White);
				SetEdge(0, 1, columns, rows - 1, Edge.Vertical, BorderStyle.Single, 1, Colors.Gainsboro);
			}
		}
	}
}
