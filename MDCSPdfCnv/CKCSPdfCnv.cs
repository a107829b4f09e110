/*
 * Renders one page of a PDF to SVG with ABCpdf, then writes out image files the SVG references but
 * that are not yet on disk. The document is opened with the password and the page selected, with
 * text optionally turned into outlines, before saving. The saved SVG is then read back, each image
 * reference is turned into an object index, and that object is exported as a bitmap.
 */
using System.Collections.Generic;

using System.Drawing;
using System.IO;

using System.Text.RegularExpressions;

using WebSupergoo.ABCpdf11.Objects;

namespace MDCSPdfCnv
{
    public class CKCSPdfCnv
    {
        /// <summary>
        /// PDF->SVG using ABCpdf library -- modified from https://www.websupergoo.com/helpabcpdf/svg_7.htm
        /// </summary>
        public static int MixCS_PDf2SVG(string strInputPath, string strOutputPath, string strPassword, int nPage, int nVect)
        {
            WebSupergoo.ABCpdf11.Doc doc = new WebSupergoo.ABCpdf11.Doc();
            doc.Clear();
            doc.Read(strInputPath, strPassword);
            doc.PageNumber = nPage;

            // Any nonzero nVect converts the current page's text into vector outlines before
            // rendering.
            if (nVect != 0)
                ((Page)doc.ObjectSoup[doc.Page]).VectorizeText();

            {
                //	do the conversion!
                doc.Rendering.Save(strOutputPath);

                string svgContent = File.ReadAllText(strOutputPath);
                // A set makes an image referenced several times be exported only once.
                HashSet<string> img_ids = new HashSet<string>();
                string regPattern = "<image xlink:href\\s*=\\s*(?:[\"'](?<1>[^\"']*)[\"']|(?<1>\\S+))";
                foreach (Match m in Regex.Matches(svgContent, regPattern))
                    img_ids.Add(m.Groups[1].Value);

                //save images using index extracted from the image file name
                string outputFolder = Path.GetDirectoryName(strOutputPath);
                foreach (var id in img_ids)
                {
                    string imgFullPath = Path.Combine(outputFolder, id);
                    // Images already present beside the SVG are left untouched.
                    if (File.Exists(imgFullPath) == false)
                    {
                        // Drops the first five and last four characters, so an id like
                        // "abcde12.png" gives object index 12.
                        int objIndex = int.Parse(id.Substring(5, id.Length - 9));
                        using (Bitmap image = (doc.ObjectSoup[objIndex] as PixMap).GetBitmap())
                        {
                            image.Save(imgFullPath);
                        }
                    }
                }
            }

            doc.Clear();

            // Every path that reaches the end returns 1.
            return 1;
        }// MixCS_PDf2SVG
    }// class CKCSPdfCnv
}// namespace MDCSPdfCnv
