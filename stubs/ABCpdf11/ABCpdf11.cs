// Stand-in for WebSupergoo ABCpdf 11, which no registry here serves: only the members that CKCSPdfCnv calls.
// Reading the PDF, its pages and their images is handed on to PdfPig; XRendering.Save is a plain SVG renderer.
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using WebSupergoo.ABCpdf11.Objects;
using static System.FormattableString;

namespace WebSupergoo.ABCpdf11
{
    public class Doc
    {
        private PdfDocument pdf;
        private readonly List<int> pages = new List<int>();

        public Doc() { Rendering = new XRendering(this); }

        public ObjectSoup ObjectSoup { get; } = new ObjectSoup();
        public XRendering Rendering { get; }
        public int PageNumber { get; set; } = 1;
        public int Page { get { return pages[PageNumber - 1]; } }

        public void Clear()
        {
            pdf?.Dispose();
            pdf = null;
            pages.Clear();
            ObjectSoup.Clear();
        }

        public void Read(string path, string password)
        {
            pdf = PdfDocument.Open(path, new ParsingOptions { Password = password });
            foreach (UglyToad.PdfPig.Content.Page content in pdf.GetPages())
            {
                List<PixMap> images = content.GetImages().Select(image => ObjectSoup.Add(new PixMap { Image = image })).ToList();
                pages.Add(ObjectSoup.Add(new Objects.Page { Content = content, Images = images }).ID);
            }
        }
    }

    public class XRendering
    {
        private readonly Doc doc;

        internal XRendering(Doc doc) { this.doc = doc; }

        /// <summary>
        /// Always writes SVG whatever the extension of path, unlike ABCpdf, which picks the output
        /// format from it; this stub draws only letters and image placements, and it draws
        /// vectorized text as each letter's bounding box rather than its glyph outline.
        /// </summary>
        public void Save(string path)
        {
            Objects.Page page = (Objects.Page)doc.ObjectSoup[doc.Page];
            double height = page.Content.Height;
            StringBuilder svg = new StringBuilder(Invariant($"<svg xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\" width=\"{page.Content.Width}\" height=\"{height}\">\n"));
            foreach (Letter letter in page.Content.Letters)
            {
                var box = letter.BoundingBox;
                if (page.TextVectorized)
                    svg.Append(Invariant($"<path d=\"M{box.Left} {height - box.Top}h{box.Width}v{box.Height}h{-box.Width}z\"/>\n"));
                else
                    svg.Append(Invariant($"<text x=\"{letter.StartBaseLine.X}\" y=\"{height - letter.StartBaseLine.Y}\" font-size=\"{letter.PointSize}\">{SecurityElement.Escape(letter.Value)}</text>\n"));
            }
            foreach (PixMap image in page.Images)
            {
                var box = image.Image.BoundingBox;
                svg.Append(Invariant($"<image xlink:href=\"image{image.ID}.png\" x=\"{box.Left}\" y=\"{height - box.Top}\" width=\"{box.Width}\" height=\"{box.Height}\"/>\n"));
            }
            File.WriteAllText(path, svg.Append("</svg>\n").ToString());
        }
    }
}

namespace WebSupergoo.ABCpdf11.Objects
{
    public class ObjectSoup
    {
        private readonly List<IndirectObject> objects = new List<IndirectObject> { null };

        public IndirectObject this[int id] { get { return objects[id]; } }

        internal T Add<T>(T obj) where T : IndirectObject
        {
            objects.Add(obj);
            obj.ID = objects.Count - 1;
            return obj;
        }

        internal void Clear() { objects.RemoveRange(1, objects.Count - 1); }
    }

    public abstract class IndirectObject
    {
        internal int ID;
    }

    public class Page : IndirectObject
    {
        internal UglyToad.PdfPig.Content.Page Content;
        internal List<PixMap> Images;
        internal bool TextVectorized;

        public void VectorizeText() { TextVectorized = true; }
    }

    public class PixMap : IndirectObject
    {
        internal IPdfImage Image;

        public Bitmap GetBitmap()
        {
            byte[] png;
            using (Bitmap decoded = new Bitmap(new MemoryStream(Image.TryGetPng(out png) ? png : Image.RawMemory.ToArray())))
                return new Bitmap(decoded);
        }
    }
}
