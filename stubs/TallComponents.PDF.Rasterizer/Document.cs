// Stand-in for TallComponents.PDF.Rasterizer (commercial, not served): a plain renderer that hands on to
// the PdfPig package. It reads the pages and their MediaBox from the PDF and draws each word of a page
// at its place, in points; no images, vector graphics or embedded fonts.
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace TallComponents.PDF.Rasterizer
{
	public class Document
	{
		private List<Page> pages = new List<Page>();

		public Document(Stream stream)
		{
			using (PdfDocument pdf = PdfDocument.Open(stream))
			{
				foreach (UglyToad.PdfPig.Content.Page page in pdf.GetPages())
				{
					pages.Add(new Page(page));
				}
			}
		}

		public IList<Page> Pages
		{
			get
			{
				return pages;
			}
		}
	}

	public class Page
	{
		private Rectangle mediaBox;
		private double height;
		private List<Word> words;

		internal Page(UglyToad.PdfPig.Content.Page page)
		{
			mediaBox = new Rectangle(page.MediaBox.Bounds.Width, page.MediaBox.Bounds.Height);
			height = page.Height;
			words = new List<Word>(page.GetWords());
		}

		public Rectangle MediaBox
		{
			get
			{
				return mediaBox;
			}
		}

		public void Draw(Graphics graphics)
		{
			foreach (Word word in words)
			{
				float size = (float)word.Letters[0].PointSize;
				using (Font font = new Font("Arial", size > 0f ? size : 10f, GraphicsUnit.World))
				{
					graphics.DrawString(word.Text, font, Brushes.Black, (float)word.BoundingBox.Left, (float)(height - word.BoundingBox.Top), StringFormat.GenericTypographic);
				}
			}
		}
	}

	public class Rectangle
	{
		private double width;
		private double height;

		public Rectangle(double width, double height)
		{
			this.width = width;
			this.height = height;
		}

		public double Width
		{
			get
			{
				return width;
			}
		}

		public double Height
		{
			get
			{
				return height;
			}
		}
	}
}
