/*
 * Makes one-page test PDFs with PdfPig for the queue and reads printed ones back as text. NewSince
 * compares the Printed folder with a listing taken earlier, which Printed supplies.
 */
using System.Collections.Generic;
using System.IO;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace AutoPrint.Tests
{
	// Test documents, and the text of what the printer wrote.
	public static class Pdf
	{
		public static byte[] WithText(string text)
		{
			PdfDocumentBuilder builder = new PdfDocumentBuilder();
			PdfPageBuilder page = builder.AddPage(PageSize.A4);
			// 14-point Helvetica, a standard font that needs no embedding, placed 72,720 points
			// from the bottom-left corner, near the top of the page.
			page.AddText("Result " + text, 14, new PdfPoint(72, 720), builder.AddStandard14Font(Standard14Font.Helvetica));
			return builder.Build();
		}

		public static string Text(string file)
		{
			List<string> words = new List<string>();
			using (PdfDocument document = PdfDocument.Open(file))
			{
				foreach (Page page in document.GetPages())
				{
					foreach (Word word in page.GetWords())
					{
						words.Add(word.Text);
					}
				}
			}
			// Words are joined with single spaces across all pages, so a file made by
			// WithText("zeta") reads as Result zeta.
			return string.Join(" ", words);
		}

		// The PDFs the printer wrote since the given list of files.
		public static string[] NewSince(ICollection<string> before)
		{
			List<string> added = new List<string>();
			if (Directory.Exists(Installation.Printed))
			{
				foreach (string file in Directory.GetFiles(Installation.Printed, "*.pdf"))
				{
					if (!before.Contains(file))
					{
						added.Add(file);
					}
				}
			}
			return added.ToArray();
		}

		public static List<string> Printed()
		{
			return new List<string>(NewSince(new string[0]));
		}
	}
}
