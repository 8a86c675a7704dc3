/*
 * Turns simple shapes, given either as numbers or as SVG-like XML elements in twips, into drawing
 * calls on a C1PdfDocument. Each shape class derives from VG, which holds the coordinates, line
 * width and a Page. Each ToPdf adds the Page offsets, converts to points with ToPoints, and draws.
 * Lines, rectangles and arcs honour Page.portrait by rotating onto a landscape page, while images,
 * ellipses and text use the portrait mapping. Shapes keep a reference to their Page, so changing
 * that Page moves every shape that shares it.
 */
using System;
using System.Drawing;
using System.Text;
using System.Xml;
using C1.C1Pdf;

namespace VG
{
    /// <summary>
    /// Placement applied to shapes: LeftMargin and VertOffset are in twips and are added before the
    /// conversion to points; portrait false switches lines, rectangles and arcs to the rotated
    /// mapping.
    /// </summary>
    public class Page
    {
        public bool portrait = true;
        public float LeftMargin = 0F;
        public float VertOffset = 0F;

        public Page(bool iport, float lm, float voff)
        {
            portrait = iport;
            LeftMargin = lm;
            VertOffset = voff;
        }
    }

    /// <summary>
    /// Base for all shapes; cx, cy are a start, corner or centre point and dx, dy an end point, a
    /// size or radii, depending on the subclass.
    /// </summary>
    public class VG
    {
        public int cx;
        public int cy;
        public int dx;
        public int dy;
        public float lnwid;
        public Page pg;
        public bool MoveAbsolute;

        /// <summary>
        /// Subclass constructors run this implicitly, so MoveAbsolute starts false and pg stays
        /// null until they set it.
        /// </summary>
        public VG()
        {
            cx = 0;
            cy = 0;
            dx = 0;
            dy = 0;
            MoveAbsolute = false;
            pg = null;
        }

        public VG(int sx, int sy, int ex, int ey, bool ima, Page ipg)
        {
            cx = sx;
            cy = sy;
            dx = ex;
            dy = ey;
            MoveAbsolute = ima;
            pg = ipg;
        }

        /// <summary>
        /// Equivalent to dividing by 20, e.g. 1440 twips become 72 points.
        /// </summary>
        public float ToPoints(float twip)
        {
            // Helper to convert from twips to printer's points
            return twip * 0.05F; // very simple conversion which works for simple LOGOs!
        }

        /// <summary>
        /// Copies values into the existing Page rather than replacing pg, so every shape built with
        /// the same Page picks up the change; pg must not be null, as it is after the parameterless
        /// constructor.
        /// </summary>
        public void UpdatePageInfo(Page pa)
        {
            pg.LeftMargin = pa.LeftMargin;
            pg.portrait = pa.portrait;
            pg.VertOffset = pa.VertOffset;
        }

        /// <summary>
        /// Each recognised effect opens an RTF group with its control word and closes it after the
        /// text, and the space ends the last control word so it does not run into the text; bold
        /// and italics on "Hi" give {\b{\i Hi}}. Values other than the exact words add only the
        /// leading space, while all three empty returns the text unchanged.
        /// </summary>
        public string AddRTFBUI(string origStr, string bold, string underline, string italics)
        {
            // Wrap the string as needed with RTF characters to specify given effects (BOLD, UNDerline, ITALIC) if necessary
            if (bold == "" && underline == "" && italics == "") return origStr;

            StringBuilder sb = new StringBuilder();
            if (bold == "bold")
                sb.Append("{\\b");
            if (underline == "underline")
                sb.Append("{\\ul");
            if (italics == "italics")
                sb.Append("{\\i");
            sb.Append(" ");
            sb.Append(origStr);
            if (bold == "bold")
                sb.Append("}");
            if (underline == "underline")
                sb.Append("}");
            if (italics == "italics")
                sb.Append("}");

            return sb.ToString();
        }
    }

    public class VG_Line : VG
    {
        public VG_Line(int sx, int sy, int ex, int ey, int w, Page ipg)
        {
            cx = sx;
            cy = sy;
            dx = ex;
            dy = ey;
            lnwid = w;
            pg = ipg;
        }
        /// <summary>
        /// A missing or fractional attribute value makes Convert.ToInt32 throw a FormatException;
        /// the same holds in the other XML constructors.
        /// </summary>
        public VG_Line(XmlElement svg, Page ipg)
        {
            cx = Convert.ToInt32(svg.GetAttribute("x1"));
            cy = Convert.ToInt32(svg.GetAttribute("y1"));
            dx = Convert.ToInt32(svg.GetAttribute("x2"));
            dy = Convert.ToInt32(svg.GetAttribute("y2"));
            lnwid = Convert.ToInt32(svg.GetAttribute("stroke-width"));
            pg = ipg;
        }
        public void ToPdf(C1PdfDocument pdf)
        {
            // In landscape the drawing is given a quarter turn: page x is VertOffset plus drawing
            // y, and page y is LeftMargin minus drawing x. With LeftMargin 10000 and VertOffset
            // 500, point (2000, 3000) lands at (3500, 8000) twips, drawn at (175, 400) points.
            var ax = pg.portrait ? cx + pg.LeftMargin : pg.VertOffset + cy;
            var ay = pg.portrait ? cy + pg.VertOffset : pg.LeftMargin - cx;
            var bx = pg.portrait ? dx + pg.LeftMargin : pg.VertOffset + dy;
            var by = pg.portrait ? dy + pg.VertOffset : pg.LeftMargin - dx;
            // The stroke width is in twips too and is converted like the coordinates.
            var p = new Pen(Brushes.Black, ToPoints(lnwid));
            pdf.DrawLine(p,
                            ToPoints(ax), ToPoints(ay), ToPoints(bx), ToPoints(by));
        }
    }

    public class VG_Rect : VG
    {
        public VG_Rect(int sx, int sy, int ex, int ey, int w, Page ipg)
        {
            cx = sx;
            cy = sy;
            dx = ex;
            dy = ey;
            lnwid = w;
            pg = ipg;
        }
        public VG_Rect(XmlElement svg, Page ipg)
        {
            cx = Convert.ToInt32(svg.GetAttribute("x"));
            cy = Convert.ToInt32(svg.GetAttribute("y"));
            // Here dx and dy hold the width and height, not a second corner.
            dx = Convert.ToInt32(svg.GetAttribute("width"));
            dy = Convert.ToInt32(svg.GetAttribute("height"));
            lnwid = Convert.ToInt32(svg.GetAttribute("stroke-width"));
            pg = ipg;
        }
        public void ToPdf(C1PdfDocument pdf)
        {
            var p = new Pen(Brushes.Black, ToPoints(lnwid));
            var ax = pg.portrait ? cx + pg.LeftMargin : pg.VertOffset + cy;
            // With LeftMargin 10000, x 2000 and width 1000, the top edge is 10000 - 2000 - 1000 =
            // 7000 twips, and the box reaches down to 8000, where x 2000 maps.
            var ay = pg.portrait ? cy + pg.VertOffset : pg.LeftMargin - cx - dx;
            // In landscape the width and height swap along with the axes, and the top edge is the
            // far end of the width, since larger x moves up the page.
            var width = pg.portrait ? dx : dy;
            var height = pg.portrait ? dy : dx;
            var r = new RectangleF(ToPoints(ax), ToPoints(ay), ToPoints(width), ToPoints(height));
            pdf.DrawRectangle(p, r);
        }
    }

    public class VG_Image : VG
    {
        private int Scale;
        private string FileName;
        public VG_Image(int sx, int sy, int iscale, string fname, Page ipg)
        {
            cx = sx;
            cy = sy;
            Scale = iscale;
            FileName = fname;
            pg = ipg;
        }
        public VG_Image(XmlElement svg, Page ipg)
        {
            cx = Convert.ToInt32(svg.GetAttribute("x"));
            cy = Convert.ToInt32(svg.GetAttribute("y"));
            Scale = 1;
            // scale is optional and defaults to 1; the file named by bname is only opened when
            // ToPdf runs.
            if (svg.HasAttribute("scale")) Scale = Convert.ToInt32(svg.GetAttribute("scale"));
            FileName = svg.GetAttribute("bname");
            pg = ipg;
        }
        public void ToPdf(C1PdfDocument pdf)
        {
            var bmp = new Bitmap(FileName);
            var r = new RectangleF();
            // Size follows the bitmap's pixel size: 100 pixels at scale 1 give 480 twips, 24
            // points. Position ignores portrait and adds the offsets directly.
            r.Height = ToPoints(bmp.Height * Scale * 4.8F);
            r.Width = ToPoints(bmp.Width * Scale * 4.8F);
            r.X = ToPoints(pg.LeftMargin + cx);
            r.Y = ToPoints(pg.VertOffset + cy);
            pdf.DrawImage(bmp, r, System.Drawing.ContentAlignment.MiddleCenter, ImageSizeModeEnum.Scale);
            // The bitmap is released once DrawImage has returned.
            bmp.Dispose();
        }
    }

    public class VG_Ellipse : VG
    {
        public VG_Ellipse(int sx, int sy, int ex, int ey, int w, Page ipg)
        {
            cx = sx;
            cy = sy;
            dx = ex;
            dy = ey;
            lnwid = w;
            pg = ipg;
        }
        public VG_Ellipse(XmlElement svg, Page ipg)
        {
            cx = Convert.ToInt32(svg.GetAttribute("cx"));
            cy = Convert.ToInt32(svg.GetAttribute("cy"));
            dx = Convert.ToInt32(svg.GetAttribute("rx"));
            dy = Convert.ToInt32(svg.GetAttribute("ry"));
            lnwid = Convert.ToInt32(svg.GetAttribute("stroke-width"));
            pg = ipg;
        }
        public void ToPdf(C1PdfDocument pdf)
        {
            // Ellipses ignore portrait and always use the portrait offsets.
            var p = new Pen(Brushes.Black, ToPoints(lnwid));
            // cx, cy are the centre and dx, dy the radii; DrawEllipse takes the bounding box.
            pdf.DrawEllipse(p, ToPoints(pg.LeftMargin + cx - dx), ToPoints(pg.VertOffset + cy - dy), ToPoints(2 * dx), ToPoints(2 * dy));
        }
    }

    public class VG_Text : VG
    {
        private string FontName;
        private int FontSize;
        private string Bold;
        private string Underline;
        private string Italics;
        private string Text;

        public VG_Text(int sx, int sy, int fs, string txt, string fn, string ibold, string iunder, string iitalics, Page ipg)
        {
            cx = sx;
            cy = sy;
            FontSize = fs;
            FontName = fn;
            Text = txt;
            Bold = ibold;
            Underline = iunder;
            Italics = iitalics;
            pg = ipg;
        }
        public VG_Text(XmlElement svg, Page ipg)
        {
            cx = Convert.ToInt32(svg.GetAttribute("x"));
            cy = Convert.ToInt32(svg.GetAttribute("y"));
            FontSize = Convert.ToInt32(svg.GetAttribute("font-size"));
            // The three style strings are kept as read and handed to AddRTFBUI, which acts only on
            // the exact values bold, underline and italics.
            Bold = svg.GetAttribute("font-weight");
            Underline = svg.GetAttribute("text-decoration");
            Italics = svg.GetAttribute("font-style");
            FontName = svg.GetAttribute("font-family");

            // InnerText joins the text of all child nodes, so nested markup is flattened into
            // plain text.
            Text = svg.InnerText;
            pg = ipg;
        }
        public void ToPdf(C1PdfDocument pdf)
        {
            // FontSize serves both as the font size and, below, as a point offset for the
            // baseline.
            var fnt = new Font(FontName, FontSize);
            var rctTxt = new RectangleF();
            var txt = AddRTFBUI(Text, Bold, Underline, Italics);
            //Measure the actual size of the text
            rctTxt.Size = pdf.MeasureStringRtf(txt, fnt, 500);

            // Text ignores portrait. With VertOffset 500, y 3000 and size 12, the box top is 175 -
            // 12 = 163 points.
            rctTxt.X = ToPoints(pg.LeftMargin + cx);
            rctTxt.Y = ToPoints(pg.VertOffset + cy) - FontSize; // subtract, as starting point is bottom left of letters.

            pdf.DrawStringRtf(txt, fnt, System.Drawing.Brushes.Black, rctTxt);

        }
    }
    /// <summary>
    /// Uses its own float bounding box, stX and stY as the top-left corner with rWid and rHgt as
    /// the size, instead of cx to dy, and is only built from numbers.
    /// </summary>
    public class VG_Arc : VG
    {
        public float sweepAngle;
        public float startAngle;
        public float stX;
        public float stY;
        public float rWid;
        public float rHgt;

        public VG_Arc(float sx, float sy, float width, float hight, float stAngle, float swpAngle, int w, Page ipg)
        {
            stX = sx;
            stY = sy;
            rWid = width;
            rHgt = hight;
            startAngle = stAngle;
            sweepAngle = swpAngle;
            lnwid = w;
            pg = ipg;
        }
        public void ToPdf(C1PdfDocument pdf)
        {

            var p = new Pen(Color.Black, ToPoints(lnwid));
            // Same landscape mapping of the bounding box as VG_Rect; the angles turn with the axes,
            // so the drawing's 0 degrees (larger x) points up the page, at -90 degrees.
            var xpos1 = pg.portrait ? stX + pg.LeftMargin : pg.VertOffset + stY;
            var ypos1 = pg.portrait ? stY + pg.VertOffset : pg.LeftMargin - stX - rWid;
            var r = new RectangleF(ToPoints(xpos1), ToPoints(ypos1), ToPoints(pg.portrait ? rWid : rHgt), ToPoints(pg.portrait ? rHgt : rWid));

            // Angles are in degrees; only the start angle is shifted for landscape, the sweep is
            // kept as given.
            pdf.DrawArc(p, r, pg.portrait ? startAngle : startAngle - 90, sweepAngle);
        }
    }
}
