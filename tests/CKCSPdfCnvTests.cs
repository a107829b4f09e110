/*
 * Builds a two-page A4 PDF with Helvetica text on both pages and a 6x4 PNG on page two. Each test
 * then converts one page with MixCS_PDf2SVG and checks the SVG it wrote.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using MDCSPdfCnv;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace Tests
{
    public class CKCSPdfCnvTests
    {
        /// <summary>
        /// A new GUID folder for each test-class instance keeps the tests' input and output files
        /// apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string pdf;

        public CKCSPdfCnvTests()
        {
            Directory.CreateDirectory(folder);
            pdf = Path.Combine(folder, "in.pdf");
            PdfDocumentBuilder builder = new PdfDocumentBuilder();
            PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
            builder.AddPage(PageSize.A4).AddText("ABC", 12, new PdfPoint(50, 700), font);
            PdfPageBuilder page2 = builder.AddPage(PageSize.A4);
            page2.AddText("XYZ", 12, new PdfPoint(50, 700), font);
            using (Bitmap png = new Bitmap(6, 4))
            using (MemoryStream bytes = new MemoryStream())
            {
                png.Save(bytes, ImageFormat.Png);
                // The image is placed in a 60x40-point rectangle, a different size from its 6x4
                // pixels, so the size check below shows that the saved file keeps the bitmap's own
                // pixels.
                page2.AddPng(bytes.ToArray(), new PdfRectangle(50, 50, 110, 90));
            }
            File.WriteAllBytes(pdf, builder.Build());
        }

        [Fact]
        public void PageTwoGivesItsTextAndSavesItsImage()
        {
            string svgPath = Path.Combine(folder, "out.svg");
            // Page 2 with vect 0 should return 1 and keep the letters as text elements.
            Assert.Equal(1, CKCSPdfCnv.MixCS_PDf2SVG(pdf, svgPath, "", 2, 0));
            string svg = File.ReadAllText(svgPath);
            // Each letter is its own text element, so finding X and not finding A shows that only
            // page two was rendered.
            Assert.Contains(">X</text>", svg);
            Assert.DoesNotContain(">A</text>", svg);
            // The href is resolved against the test folder, so the image file is expected next to
            // the SVG.
            MatchCollection links = Regex.Matches(svg, "xlink:href=\"([^\"]*)\"");
            Assert.Single(links);
            using (Bitmap image = new Bitmap(Path.Combine(folder, links[0].Groups[1].Value)))
                Assert.Equal(new Size(6, 4), image.Size);
        }

        [Fact]
        public void VectorizedTextComesOutAsPaths()
        {
            string svgPath = Path.Combine(folder, "out.svg");
            // vect 1 asks for vectorized text; the return value is not checked here.
            CKCSPdfCnv.MixCS_PDf2SVG(pdf, svgPath, "", 1, 1);
            string svg = File.ReadAllText(svgPath);
            Assert.Contains("<path ", svg);
            Assert.DoesNotContain("<text", svg);
        }
    }
}
