// Stand-in for the C1.C1Pdf library, which no package registry serves: only the members that
// VGConverter.cs and the example call, handing the drawing on to PDFsharp on one Letter page,
// in points from the page's top left.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace C1.C1Pdf
{
    public enum ImageSizeModeEnum { Scale }

    public class C1PdfDocument
    {
        private readonly PdfDocument doc = new PdfDocument();
        private readonly XGraphics gfx;

        public C1PdfDocument()
        {
            if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new FcFontResolver();
            var page = doc.AddPage();
            page.Size = PdfSharp.PageSize.Letter;
            gfx = XGraphics.FromPdfPage(page);
        }

        public void Save(string fileName)
        {
            gfx.Dispose();
            doc.Save(fileName);
        }

        private static XPen ToXPen(Pen p)
        {
            return new XPen(XColor.FromArgb(p.Color.ToArgb()), p.Width);
        }

        public void DrawLine(Pen p, float x1, float y1, float x2, float y2)
        {
            gfx.DrawLine(ToXPen(p), x1, y1, x2, y2);
        }

        public void DrawRectangle(Pen p, RectangleF r)
        {
            gfx.DrawRectangle(ToXPen(p), r.X, r.Y, r.Width, r.Height);
        }

        public void DrawEllipse(Pen p, float x, float y, float width, float height)
        {
            gfx.DrawEllipse(ToXPen(p), x, y, width, height);
        }

        public void DrawArc(Pen p, RectangleF r, float startAngle, float sweepAngle)
        {
            gfx.DrawArc(ToXPen(p), r.X, r.Y, r.Width, r.Height, startAngle, sweepAngle);
        }

        /// <summary>
        /// The mode argument is ignored and every image is scaled to fit, whereas C1Pdf uses it to
        /// choose among its size modes, such as Clip and Stretch.
        /// </summary>
        public void DrawImage(Image img, RectangleF r, ContentAlignment align, ImageSizeModeEnum mode)
        {
            // Scale: as large as fits in r with the image's own proportions, placed as align says.
            var s = Math.Min(r.Width / img.Width, r.Height / img.Height);
            float w = img.Width * s, h = img.Height * s;
            var a = (int)align;
            var fx = (a & 0x222) != 0 ? 0.5F : (a & 0x444) != 0 ? 1F : 0F;
            var fy = a >= 0x100 ? 1F : a >= 0x10 ? 0.5F : 0F;
            var ms = new MemoryStream();
            img.Save(ms, ImageFormat.Png);
            ms.Position = 0;
            gfx.DrawImage(XImage.FromStream(ms), r.X + (r.Width - w) * fx, r.Y + (r.Height - h) * fy, w, h);
        }

        public SizeF MeasureStringRtf(string rtf, Font font, float width)
        {
            var size = new SizeF();
            foreach (var piece in Layout(rtf, font, width))
            {
                size.Width = Math.Max(size.Width, piece.X + piece.Width);
                size.Height = Math.Max(size.Height, piece.Y + piece.Height);
            }
            return size;
        }

        public void DrawStringRtf(string rtf, Font font, Brush brush, RectangleF r)
        {
            var b = new XSolidBrush(XColor.FromArgb(((SolidBrush)brush).Color.ToArgb()));
            foreach (var piece in Layout(rtf, font, r.Width))
                gfx.DrawString(piece.Text, piece.Font, b, r.X + piece.X, r.Y + piece.Y, XStringFormats.TopLeft);
        }

        private class Piece
        {
            public string Text;
            public XFont Font;
            public float X, Y, Width, Height;
        }

        // Reads groups { } with \b, \i and \ul, skips other control words, and lays the words out
        // in lines that break at spaces, none wider than width (a single word may be).
        private List<Piece> Layout(string rtf, Font font, float width)
        {
            var pieces = new List<Piece>();
            var styles = new Stack<XFontStyleEx>();
            var style = XFontStyleEx.Regular;
            var word = "";
            float x = 0, y = 0, space = 0;
            var glued = false;
            var lineHeight = (float)new XFont(font.Name, font.SizeInPoints).GetHeight();
            for (var i = 0; i <= rtf.Length; i++)
            {
                var c = i < rtf.Length ? rtf[i] : ' ';
                if (c != ' ' && c != '{' && c != '}' && c != '\\')
                {
                    word += c;
                    continue;
                }
                if (word != "")
                {
                    var xf = new XFont(font.Name, font.SizeInPoints, style);
                    var w = (float)gfx.MeasureString(word, xf).Width;
                    if (!glued && x > 0)
                    {
                        if (x + space + w > width)
                        {
                            x = 0;
                            y += lineHeight;
                        }
                        else x += space;
                    }
                    pieces.Add(new Piece { Text = word, Font = xf, X = x, Y = y, Width = w, Height = lineHeight });
                    x += w;
                    word = "";
                    glued = true;
                    space = 0;
                }
                if (c == ' ')
                {
                    space += (float)gfx.MeasureString(" ", new XFont(font.Name, font.SizeInPoints, style)).Width;
                    glued = false;
                }
                else if (c == '{') styles.Push(style);
                else if (c == '}') style = styles.Pop();
                else if (c == '\\')
                {
                    var n = i + 1;
                    while (n < rtf.Length && char.IsLetter(rtf[n])) n++;
                    var name = rtf.Substring(i + 1, n - i - 1);
                    if (name == "") word += rtf[n++];
                    while (n < rtf.Length && (char.IsDigit(rtf[n]) || rtf[n] == '-')) n++;
                    if (n < rtf.Length && rtf[n] == ' ' && name != "") n++;
                    if (name == "b") style |= XFontStyleEx.Bold;
                    if (name == "i") style |= XFontStyleEx.Italic;
                    if (name == "ul") style |= XFontStyleEx.Underline;
                    i = n - 1;
                }
            }
            return pieces;
        }

        // PDFsharp finds no fonts by itself here: fontconfig's fc-match names the font file.
        private class FcFontResolver : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
            {
                var pattern = familyName + (bold ? ":bold" : "") + (italic ? ":italic" : "");
                var info = new ProcessStartInfo("fc-match", "-f %{file} \"" + pattern + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };
                using (var fc = Process.Start(info))
                    return new FontResolverInfo(fc.StandardOutput.ReadToEnd());
            }

            public byte[] GetFont(string faceName)
            {
                return File.ReadAllBytes(faceName);
            }
        }
    }
}
