// Stand-in for the sharpPDF library (pdfDocument, pdfPage): the document and its pages are made
// with the PDFsharp package, so createPDF writes a real PDF file. As in sharpPDF, sizes and
// positions are in points and Y counts from the bottom of the page.
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace sharpPDF
{
	public class pdfDocument
	{
		readonly PdfDocument document;
		readonly List<pdfPage> pages = new List<pdfPage>();

		/// <summary>
		/// lazyMode lets the real library write pages as they come; here they are kept until
		/// createPDF either way.
		/// </summary>
		public pdfDocument(string title, string author, bool lazyMode)
		{
			document = new PdfDocument();
			document.Info.Title = title ?? string.Empty;
			document.Info.Author = author ?? string.Empty;
		}

		public pdfPage addPage(int height, int width)
		{
			PdfPage page = document.AddPage();
			page.Width = XUnit.FromPoint(width);
			page.Height = XUnit.FromPoint(height);
			var result = new pdfPage(page, height, width);
			pages.Add(result);
			return result;
		}

		public void createPDF(string outputFile)
		{
			using (var stream = new FileStream(outputFile, FileMode.Create, FileAccess.Write))
				document.Save(stream, false);
		}
	}

	public class pdfPage
	{
		readonly PdfPage page;
		readonly int height;
		readonly int width;

		internal pdfPage(PdfPage page, int height, int width)
		{
			this.page = page;
			this.height = height;
			this.width = width;
		}

		/// <summary>
		/// Draws a JPEG (or PNG) image of height × width pixels at (X, Y), the image's lower left
		/// corner, scaled to newHeight × newWidth points.
		/// </summary>
		public void addImage(byte[] imageData, int X, int Y, int height, int width, int newHeight, int newWidth)
		{
			using (var gfx = XGraphics.FromPdfPage(page))
			using (var image = XImage.FromStream(new MemoryStream(imageData)))
			{
				// XGraphics counts Y from the top.
				gfx.DrawImage(image, X, this.height - Y - newHeight, newWidth, newHeight);
			}
		}
	}
}
