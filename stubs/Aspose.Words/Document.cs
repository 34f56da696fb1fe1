// Stand-in for Aspose.Words, a paid library that can't be had here: the plainest reading and writing of RTF, HTML, text and PDF.
using Aspose.Words.Lists;
using Aspose.Words.Loading;
using Aspose.Words.Saving;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Aspose.Words
{
    public class Document : Node
    {
        public Document()
        {
            AppendChild(new Section()).AppendChild(new Body()).AppendChild(new Paragraph());
        }

        /// <summary>
        /// Without load options this stub always reads the stream as RTF, unlike Aspose.Words,
        /// which detects the format of the stream itself.
        /// </summary>
        public Document(Stream stream) : this(stream, new LoadOptions(LoadFormat.Rtf, null, null))
        {
        }

        public Document(Stream stream, LoadOptions loadOptions) : this()
        {
            var text = new StreamReader(stream).ReadToEnd();
            if (loadOptions.LoadFormat == LoadFormat.Rtf && !text.StartsWith(@"{\rtf"))
            {
                throw new UnsupportedFileFormatException();
            }

            // Only the plain text of the RTF or HTML becomes paragraphs and all formatting is
            // dropped, whereas Aspose.Words keeps fonts, lists and styles.
            new DocumentBuilder(this).Write(loadOptions.LoadFormat == LoadFormat.Html ? ReadHtml(text) : ReadRtf(text));
        }

        public Section FirstSection => ChildNodes.OfType<Section>().FirstOrDefault();

        public Section LastSection => ChildNodes.OfType<Section>().LastOrDefault();

        public List<List> Lists { get; } = new List<List>();

        public Dictionary<StyleIdentifier, Style> Styles { get; } =
            Enum.GetValues<StyleIdentifier>().ToDictionary(identifier => identifier, identifier => new Style());

        public void Save(Stream stream, SaveFormat saveFormat)
        {
            Save(stream, new SaveOptions(saveFormat));
        }

        public void Save(Stream stream, SaveOptions saveOptions)
        {
            var lines = GetChildNodes(NodeType.Paragraph, true).Cast<Paragraph>().Select(paragraph => paragraph.Text).ToList();
            var newLine = Environment.NewLine;
            var content = saveOptions.SaveFormat switch
            {
                SaveFormat.Rtf => @"{\rtf1\ansi" + newLine + String.Join(@"\par" + newLine, lines.Select(line => Regex.Replace(line, @"[\\{}]", @"\$0"))) + "}",
                SaveFormat.Html => String.Concat(lines.Select(line => $"<p>{WebUtility.HtmlEncode(line)}</p>{newLine}")),
                SaveFormat.Pdf => WritePdf(lines),
                _ => String.Concat(lines.Select(line => line + newLine))
            };
            var bytes = (saveOptions.SaveFormat == SaveFormat.Pdf ? Encoding.Latin1 : Encoding.UTF8).GetBytes(content);
            stream.Write(bytes, 0, bytes.Length);
        }

        internal static string ReadHtml(string html)
        {
            var text = Regex.Replace(html, @"\s+", " ");
            text = Regex.Replace(text, @"\s*(<br\s*/?>|</(p|div|li|h[1-6]|tr|table|ul|ol)>)\s*", "\n", RegexOptions.IgnoreCase);
            return WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", String.Empty));
        }

        private static string ReadRtf(string rtf)
        {
            var text = Regex.Replace(rtf, @"\{\\(\*|fonttbl|colortbl|stylesheet)(?>\\.|[^{}\\]|\{(?<d>)|\}(?<-d>))*(?(d)(?!))\}", String.Empty);
            return Regex.Replace(text, @"\\'([0-9a-fA-F]{2})|\\([a-z]+)-?\d* ?|\\([\\{}])|\\.|[{}\r\n]", token =>
                token.Groups[1].Success ? ((char)Convert.ToInt32(token.Groups[1].Value, 16)).ToString()
                : token.Groups[2].Value == "par" ? "\n"
                : token.Groups[3].Value);
        }

        /// <summary>
        /// PDF output is one Helvetica page of unwrapped plain lines with no pagination, unlike
        /// Aspose.Words, which lays out the whole formatted document.
        /// </summary>
        private static string WritePdf(IEnumerable<string> lines)
        {
            var shown = String.Concat(lines.Select(line => $"({Regex.Replace(line, @"[\\()]", @"\$0")}) Tj T* "));
            var page = $"BT /F1 10 Tf 12 TL 50 800 Td {shown}ET";
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                $"<< /Length {page.Length} >>\nstream\n{page}\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var xref = new StringBuilder("xref\n0 6\n0000000000 65535 f \n");
            for (var i = 0; i < objects.Length; i++)
            {
                xref.Append($"{pdf.Length:D10} 00000 n \n");
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }

            return $"{pdf}{xref}trailer\n<< /Size 6 /Root 1 0 R >>\nstartxref\n{pdf.Length}\n%%EOF\n";
        }
    }

    public class DocumentBuilder
    {
        private readonly Document document;

        public DocumentBuilder(Document document)
        {
            this.document = document;
        }

        public Font Font { get; } = new Font();

        public ParagraphFormat ParagraphFormat => document.LastSection.Body.LastParagraph.ParagraphFormat;

        public void Write(string text)
        {
            var body = document.LastSection.Body;
            var pieces = Regex.Split(text, "\r\n|\r|\n");
            for (var i = 0; i < pieces.Length; i++)
            {
                if (i > 0)
                {
                    body.AppendChild(new Paragraph());
                }

                if (pieces[i].Length > 0)
                {
                    body.LastParagraph.AppendChild(new Run(document) { Text = pieces[i] });
                }
            }
        }

        /// <summary>
        /// The useBuilderFormatting argument is ignored and all markup is stripped to text, unlike
        /// Aspose.Words, which inserts the formatted HTML.
        /// </summary>
        public void InsertHtml(string html, bool useBuilderFormatting)
        {
            Write(Document.ReadHtml(html));
        }
    }
}
