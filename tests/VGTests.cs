/*
 * Checks the VG shapes by drawing them through the C1PdfDocument stub, saving a real PDF and
 * reading the page's content stream back with PDFsharp. Draw runs the drawing and returns the
 * page's operators. Args, Points, Lines and Bounds turn path operands into page points counted
 * from the top, and Pt rounds them so each test compares plain strings. Twips map to points at 20
 * to 1, so the 720 twip margins become 36 points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using C1.C1Pdf;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using VG;
using Xunit;

public class VGTests
{
    // Draws on one page, saves it and reads back the page's content operators.
    static List<COperator> Draw(Action<C1PdfDocument> draw)
    {
        var pdf = new C1PdfDocument();
        draw(pdf);
        var file = Path.GetTempFileName();
        pdf.Save(file);
        // The saved temp file is opened only for reading, and page 0 is the one page the stub
        // creates.
        return ContentReader.ReadContent(PdfReader.Open(file, PdfDocumentOpenMode.Import).Pages[0]).OfType<COperator>().ToList();
    }

    static double[] Args(COperator op)
    {
        // Any operand that is neither real nor integer, such as a name or string, becomes NaN, so
        // indexes still match the operator's operand positions.
        return op.Operands.Select(o => o is CReal ? ((CReal)o).Value : o is CInteger ? ((CInteger)o).Value : double.NaN).ToArray();
    }

    // Numbers rounded to hundredths and joined by spaces.
    static string Pt(params double[] v)
    {
        // Invariant culture keeps the decimal point a dot whatever the machine's culture, and
        // rounding hides small float errors, so 35.9999 gives 36.
        return string.Join(" ", v.Select(n => Math.Round(n, 2).ToString(CultureInfo.InvariantCulture)));
    }

    // The points of the drawn paths (x, y) with y counted down from the top of the 792 point page,
    // as the shapes place it.
    static List<double[]> Points(List<COperator> ops)
    {
        var points = new List<double[]>();
        // m and l carry one x y pair and c carries three (two control points and the end), so each
        // pair in order becomes one point. PDF counts y up from the bottom, hence 792 minus y.
        foreach (var a in ops.Where(o => o.Name == "m" || o.Name == "l" || o.Name == "c").Select(Args))
            for (var i = 0; i < a.Length; i += 2)
                points.Add(new[] { a[i], 792 - a[i + 1] });
        return points;
    }

    static string[] Lines(List<COperator> ops)
    {
        // One string per point, not per segment, so a line gives its two ends as two entries.
        return Points(ops).Select(p => Pt(p)).ToArray();
    }

    static string Bounds(List<COperator> ops)
    {
        var p = Points(ops);
        // Gives min x, min y, max x and max y. With no path points, Min throws.
        return Pt(p.Min(q => q[0]), p.Min(q => q[1]), p.Max(q => q[0]), p.Max(q => q[1]));
    }

    static XmlElement El(string xml)
    {
        var doc = new XmlDocument();
        doc.LoadXml(xml);
        return doc.DocumentElement;
    }

    [Fact]
    public void LineMapsTwipsToPointsInPortraitAndLandscape()
    {
        var portrait = new VG_Line(El("<line x1='0' y1='0' x2='1440' y2='720' stroke-width='20'/>"), new Page(true, 720, 720));
        var landscape = new VG_Line(0, 0, 1440, 720, 20, new Page(false, 15120, 720));
        var ops = Draw(pdf => { portrait.ToPdf(pdf); landscape.ToPdf(pdf); });
        // Portrait: (0,0) and (1440,720) twips become (36,36) and (108,72) points. Landscape: x 0
        // gives 792-36 = 756 and x 1440 gives 684, while y 720 gives 72 across. The 20 twip stroke
        // gives a pen width of 1 point.
        Assert.Equal(new[] { "36 36", "108 72", "36 756", "72 684" }, Lines(ops));
        Assert.Equal("1", Pt(Args(ops.First(o => o.Name == "w"))));
    }

    [Fact]
    public void ImageIsFourPointEightTwipsAPixelTimesScale()
    {
        var bmp = Path.GetTempFileName();
        new Bitmap(100, 50).Save(bmp);
        var page = new Page(true, 720, 720);
        var scaled = new VG_Image(El("<image x='1440' y='720' scale='2' bname='" + bmp + "'/>"), page);
        var plain = new VG_Image(El("<image x='0' y='0' bname='" + bmp + "'/>"), page);
        var placed = new VG_Image(2880, 0, 1, bmp, page);
        var ops = Draw(pdf => { scaled.ToPdf(pdf); plain.ToPdf(pdf); placed.ToPdf(pdf); });
        // Each image is placed by "width 0 0 height x bottom cm".
        var boxes = ops.Where(o => o.Name == "cm").Select(o => Args(o)).Select(a => Pt(a[4], 792 - a[5] - a[3], a[0], a[3]));
        // 100 by 50 pixels at 4.8 twips each is 480 by 240 twips, or 24 by 12 points. Scale 2
        // doubles that to 48 by 24, and x 1440 plus the margin puts the image at 108.
        Assert.Equal(new[] { "108 72 48 24", "36 36 24 12", "180 36 24 12" }, boxes);
    }

    [Fact]
    public void UpdatePageInfoMovesEveryShapeOnThatPage()
    {
        var page = new Page(true, 0, 0);
        var first = new VG_Line(0, 0, 1440, 0, 20, page);
        var second = new VG_Line(0, 1440, 1440, 1440, 20, page);
        first.UpdatePageInfo(new Page(false, 15120, 720));
        var ops = Draw(pdf => { first.ToPdf(pdf); second.ToPdf(pdf); });
        // Only first is given the landscape page, yet second, built on the same Page object, lands
        // in landscape too: y 1440 twips plus the 720 twip margin gives 108 points across.
        Assert.Equal(new[] { "36 756", "36 684", "108 756", "108 684" }, Lines(ops));
    }

    [Fact]
    public void MissingAttributeFailsWithFormatException()
    {
        // y2 is left out, and the constructor is expected to raise FormatException rather than use
        // a default.
        Assert.Throws<FormatException>(() => new VG_Line(El("<line x1='0' y1='0' x2='1440' stroke-width='20'/>"), new Page(true, 720, 720)));
    }

    [Fact]
    public void RectCoversItsEdgesInPortraitAndLandscape()
    {
        var portrait = new VG_Rect(El("<rect x='0' y='0' width='2880' height='1440' stroke-width='20'/>"), new Page(true, 720, 720));
        var landscape = new VG_Rect(0, 0, 2880, 1440, 20, new Page(false, 15120, 720));
        var ops = Draw(pdf => { portrait.ToPdf(pdf); landscape.ToPdf(pdf); });
        // "x bottom width height re", as x, top, width, height.
        var boxes = ops.Where(o => o.Name == "re").Select(o => Args(o)).Select(a => Pt(a[0], 792 - a[1] - a[3], a[2], a[3]));
        // Landscape swaps the sides: width 2880 twips becomes 144 points upward and height 1440
        // becomes 72 across, so the top is 792 - 36 - 144 = 612.
        Assert.Equal(new[] { "36 36 144 72", "36 612 72 144" }, boxes);
    }

    [Fact]
    public void EllipseTakesCentreAndRadii()
    {
        var ellipse = new VG_Ellipse(El("<ellipse cx='1440' cy='720' rx='1440' ry='720' stroke-width='20'/>"), new Page(true, 720, 720));
        // Centre 1440,720 with radii 1440,720 spans 0 to 2880 by 0 to 1440 twips, which is 36 to
        // 180 by 36 to 108 points. The Bézier control points of the drawn ellipse lie on that box,
        // so Bounds finds it.
        Assert.Equal("36 36 180 108", Bounds(Draw(ellipse.ToPdf)));
    }

    [Fact]
    public void ArcBoxAndAnglesTurnInLandscape()
    {
        // The quarter from 0 to 90 degrees, larger x to larger y, in the box (36, 612) to
        // (108, 756) runs from the top of the page box to its right: centre (72, 684).
        var arc = new VG_Arc(0, 0, 2880, 1440, 0, 90, 20, new Page(false, 15120, 720));
        // The bounds hold only that quadrant: x from the centre 72 to the right edge 108, and y
        // from the top edge 612 down to the centre 684.
        Assert.Equal("72 612 108 684", Bounds(Draw(arc.ToPdf)));
    }

    [Fact]
    public void TextStaysOnOneLineWithItsStyles()
    {
        var page = new Page(true, 720, 720);
        var styled = new VG_Text(El("<text x='0' y='1440' font-size='12' font-family='DejaVu Sans' font-weight='bold' text-decoration='underline'>Bold and underlined</text>"), page);
        var plain = new VG_Text(El("<text x='0' y='2880' font-size='12' font-family='DejaVu Sans'>Plain text</text>"), page);
        var ops = Draw(pdf => { styled.ToPdf(pdf); plain.ToPdf(pdf); });
        // Each word as drawn, grouped by its baseline; each underline is a filled rectangle.
        var words = new List<KeyValuePair<double, string>>();
        double baseline = 0;
        foreach (var o in ops)
        {
            // Td offsets add up within one text object, so resetting at BT gives each word's
            // baseline. The y offset alone tells the lines apart.
            if (o.Name == "BT") baseline = 0;
            if (o.Name == "Td") baseline += Args(o)[1];
            if (o.Name == "Tj") words.Add(new KeyValuePair<double, string>(baseline, ((CString)o.Operands[0]).Value));
        }
        var lines = words.GroupBy(w => w.Key, w => w.Value).Select(g => string.Join(" ", g));
        Assert.Equal(new[] { "Bold and underlined", "Plain text" }, lines);
        // Three rectangles, one under each of Bold, and, underlined, because the words are drawn
        // one at a time. The plain line adds none.
        Assert.Equal(3, ops.Count(o => o.Name == "re"));
    }
}
