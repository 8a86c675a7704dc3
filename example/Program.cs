using System;
using System.IO;
using System.Xml;
using C1.C1Pdf;
using VG;

// Example.exe drawing.xml out.pdf [landscape]: draws each element of the drawing on one page.
// Image file names in the drawing are taken relative to the drawing's folder.
class Program
{
    static void Main(string[] args)
    {
        var doc = new XmlDocument();
        doc.Load(args[0]);
        var outFile = Path.GetFullPath(args[1]);
        Directory.SetCurrentDirectory(Path.GetDirectoryName(Path.GetFullPath(args[0])));
        // Half-inch margins; in landscape the drawing's x runs up from the foot of the Letter page.
        var pg = args.Length > 2 && args[2] == "landscape" ? new Page(false, 15120, 720) : new Page(true, 720, 720);
        var pdf = new C1PdfDocument();
        foreach (XmlNode node in doc.DocumentElement.ChildNodes)
        {
            var e = node as XmlElement;
            if (e == null) continue;
            switch (e.Name)
            {
                case "line": new VG_Line(e, pg).ToPdf(pdf); break;
                case "rect": new VG_Rect(e, pg).ToPdf(pdf); break;
                case "ellipse": new VG_Ellipse(e, pg).ToPdf(pdf); break;
                case "text": new VG_Text(e, pg).ToPdf(pdf); break;
                case "image": new VG_Image(e, pg).ToPdf(pdf); break;
            }
        }
        pdf.Save(outFile);
    }
}
