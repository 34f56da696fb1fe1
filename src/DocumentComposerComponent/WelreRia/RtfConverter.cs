/*
 * Converts content between plain text, HTML, RTF and PDF with Aspose.Words. Each conversion builds
 * or loads a Document, and some then normalize it through RebuildRTFAfterHtmlConversion. That step
 * drops trailing empty paragraphs, puts a space in each remaining empty one and zeroes paragraph
 * spacing. The document is then saved to a MemoryStream, which is rewound and either read back as
 * a string or returned. RebuildRtf round-trips RTF through HTML and back and restarts list
 * numbering, and both ConvertTo and ConvertToPdf pass their input through it first. Default fonts
 * are applied only when a non-blank family and a size of at least 1 are given.
 */
using Aspose.Words;
using Aspose.Words.Lists;
using Aspose.Words.Loading;
using Aspose.Words.Saving;
using System;
using System.IO;
using System.Linq;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.WelreRia
{
    public static class RtfConverter
    {
        /// <summary>
        /// Runs once, before the first member of the class is used, so the license is applied
        /// before any Document is created here.
        /// </summary>
        static RtfConverter()
        {
            LicenseLoader.EnsureLicenseIsLoaded();
        }

        /// <summary>
        /// Writes the text into a new document with the default fonts, normalizes it, and returns
        /// the whole document saved as an RTF string.
        /// </summary>
        public static string ConvertFromPlainText(string plainText, string defaultFontFamily, double defaultFontSize)
        {
            string content;

            using (Stream output = CreateStreamFromString(String.Empty))
            {
                var document = new Document();
                var builder = new DocumentBuilder(document);

                if (builder.ParagraphFormat != null)
                {
                    builder.ParagraphFormat.LineSpacing = 0d;
                }

                InitDefaultFonts(document, defaultFontFamily, defaultFontSize);

                builder.Write(plainText);

                RebuildRTFAfterHtmlConversion(document);

                document.Save(output, SaveFormat.Rtf);

                output.Flush();
                // Saving leaves the position at the end, so the stream is rewound for StreamReader
                // to read the RTF from the start.
                output.Position = 0;

                content = new StreamReader(output).ReadToEnd();
            }

            return content;
        }

        public static string ConvertFromHtml(string html, string defaultFontFamily, double defaultFontSize)
        {
            string content;

            using (Stream output = CreateStreamFromString(String.Empty))
            {
                var document = new Document();
                var builder = new DocumentBuilder(document);

                if (builder.ParagraphFormat != null)
                {
                    builder.ParagraphFormat.LineSpacing = 0d;
                }

                InitDefaultFonts(document, defaultFontFamily, defaultFontSize);
                // The wrapper carries the default font in CSS with the size truncated to an
                // integer, so 10.5 becomes 10pt, and Helvetica and sans-serif act as fallbacks.
                builder.InsertHtml(
                    $"<font style='font: normal {(int)defaultFontSize}pt {defaultFontFamily}, Helvetica, sans-serif;'>{html}</font>", false);

                RebuildRTFAfterHtmlConversion(document);

                document.Save(output, SaveFormat.Rtf);

                output.Flush();
                output.Position = 0;

                content = new StreamReader(output).ReadToEnd();
            }

            return content;
        }

        /// <summary>
        /// Trailing empty paragraphs are removed before empty paragraphs are filled, otherwise they
        /// would gain a space and survive; spacing is reset last so it also covers the paragraphs
        /// that were just filled.
        /// </summary>
        private static void RebuildRTFAfterHtmlConversion(Document document)
        {
            RemoveEmptyParagraphsAtEnd(document);
            EnsureWhiteSpaceInEmptyParagraphs(document);
            ResetParagraphLineSpacing(document);
        }

        /// <summary>
        /// Walks every paragraph in document order. A paragraph with no child nodes whose text form
        /// is just a line break gets a one-space run, cloned from the last run of the closest
        /// preceding non-empty paragraph so it keeps that formatting. If there is no such run yet,
        /// a plain Run is used.
        /// </summary>
        private static void EnsureWhiteSpaceInEmptyParagraphs(Document document)
        {
            Run lastUsedRun = null;
            foreach (Paragraph testParagraph in document.GetChildNodes(NodeType.Paragraph, true))
            {
                if (testParagraph.ChildNodes.Count == 0 && testParagraph.ToString(SaveFormat.Text) == Environment.NewLine)
                {
                    Run run;
                    if (lastUsedRun != null)
                    {
                        run = (Run)testParagraph.AppendChild(lastUsedRun.Clone(false));
                    }
                    else
                    {
                        run = new Run(document);
                        testParagraph.AppendChild(run);
                    }

                    run.Text = " "; // aspose.words requires his nodes to have content
                }
                else
                {
                    // The search is deep, so runs nested inside the paragraph count. The result is
                    // null when the paragraph has no runs, and the next empty paragraph then gets
                    // an unformatted run.
                    lastUsedRun = testParagraph.GetChildNodes(NodeType.Run, true).ToArray().LastOrDefault() as Run;
                }
            }
        }

        /// <summary>
        /// Searches the whole document, so paragraphs in every section, including headers and
        /// footers, get zero spacing before, after and between lines.
        /// </summary>
        private static void ResetParagraphLineSpacing(Document document)
        {
            foreach (Paragraph paragraph in document.GetChildNodes(NodeType.Paragraph, true))
            {
                paragraph.ParagraphFormat.SpaceAfter = 0;
                paragraph.ParagraphFormat.SpaceBefore = 0;
                paragraph.ParagraphFormat.LineSpacing = 0;
            }
        }

        /// <summary>
        /// Removes paragraphs from the end of the last section's body while they have no child
        /// nodes and only whitespace text. It stops at the document's first paragraph, so at least
        /// one paragraph is kept. For example, "A", "", "" becomes "A".
        /// </summary>
        private static void RemoveEmptyParagraphsAtEnd(Document document)
        {
            var firstParagraph = document.FirstSection?.Body?.FirstParagraph;
            var lastParagraph = document.LastSection?.Body?.LastParagraph;

            while (lastParagraph != null && firstParagraph != lastParagraph)
            {
                if (lastParagraph.ChildNodes.Count != 0 ||
                    !String.IsNullOrWhiteSpace(lastParagraph.ToString(SaveFormat.Text).Trim()))
                {
                    break;
                }

                lastParagraph.Remove();
                lastParagraph = document.LastSection?.Body?.LastParagraph;
            }
        }

        /// <summary>
        /// Loads the stream as RTF and returns the same stream, rewound, if the format is
        /// unsupported or if onlyIfContainsListsToRepair is set and there are no lists. Otherwise
        /// it exports to HTML with inline base64 images and HTML list tags, then reloads that HTML.
        /// It restarts every list level at 1, normalizes the document, and returns a new
        /// MemoryStream holding the RTF at position 0. Other load errors propagate.
        /// </summary>
        public static Stream RebuildRtf(Stream rtfStream, string defaultFontFamily, double defaultFontSize,
            bool onlyIfContainsListsToRepair = false)
        {
            //check if we could repair at all
            Document document = null;

            if (rtfStream.CanSeek)
            {
                rtfStream.Seek(0, SeekOrigin.Begin);
            }

            try
            {
                // Forcing LoadFormat.Rtf makes input that is not RTF surface as
                // UnsupportedFileFormatException, which the catch below turns into a pass-through.
                var options = new LoadOptions(LoadFormat.Rtf, null, null);
                document = new Document(rtfStream, options);

                if (onlyIfContainsListsToRepair && document.Lists.Count == 0)
                {
                    if (rtfStream.CanSeek)
                    {
                        rtfStream.Seek(0, SeekOrigin.Begin);
                    }

                    return rtfStream;
                }

                InitDefaultFonts(document, defaultFontFamily, defaultFontSize);
            }
            catch (UnsupportedFileFormatException)
            {
                if (rtfStream.CanSeek)
                {
                    rtfStream.Seek(0, SeekOrigin.Begin);
                }

                return rtfStream;
            }

            using (var html = new MemoryStream())
            {
                document.Save(html, new HtmlSaveOptions
                {
                    ExportImagesAsBase64 = true,
                    PrettyFormat = true,
                    ExportListLabels = ExportListLabels.ByHtmlTags
                });

                if (html.CanSeek)
                {
                    html.Seek(0, SeekOrigin.Begin);
                }

                // From here on the document is the copy reloaded from HTML, so the default fonts
                // are applied again to its own styles.
                document = new Document(html, new HtmlLoadOptions());
                InitDefaultFonts(document, defaultFontFamily, defaultFontSize);

                foreach (List list in document.Lists)
                {
                    foreach (ListLevel level in list.ListLevels)
                    {
                        // Every level restarts at 1, so a source list numbered from 5 comes out
                        // numbered from 1.
                        level.StartAt = 1;
                    }
                }

                RebuildRTFAfterHtmlConversion(document);

                var resultStream = new MemoryStream();
                document.Save(resultStream, new RtfSaveOptions());

                if (resultStream.CanSeek)
                {
                    resultStream.Seek(0, SeekOrigin.Begin);
                }

                return resultStream;
            }
        }

        /// <summary>
        /// Callers pass null and 0 to skip this method. When it does run, it sets the name and size
        /// on both the Normal and the DefaultParagraphFont styles.
        /// </summary>
        public static void InitDefaultFonts(Document document, string defaultFontFamily, double defaultFontSize)
        {
            if (String.IsNullOrWhiteSpace(defaultFontFamily) || defaultFontSize < 1)
            {
                return;
            }

            Style defaultStyle = document.Styles[StyleIdentifier.Normal];
            defaultStyle.Font.Name = defaultFontFamily;
            defaultStyle.Font.Size = defaultFontSize;

            Style paragraphFontStyle = document.Styles[StyleIdentifier.DefaultParagraphFont];
            paragraphFontStyle.Font.Name = defaultFontFamily;
            paragraphFontStyle.Font.Size = defaultFontSize;
        }

        public static bool IsRTF(string text)
        {
            // The check is case-sensitive and allows nothing before the prefix, so " {\rtf1"
            // yields false.
            return !String.IsNullOrEmpty(text) && text.StartsWith(@"{\rtf1");
        }

        public static string ConvertToHtml(string rtf)
        {
            // A null family and size 0 make InitDefaultFonts return at once, so the document's own
            // fonts are kept.
            return ConvertTo(rtf, SaveFormat.Html, null, 0d);
        }

        public static string ConvertToHtml(string rtf, string defaultFontFamily, double defaultFontSize)
        {
            return ConvertTo(rtf, SaveFormat.Html, defaultFontFamily, defaultFontSize);
        }

        public static string ConvertToText(string rtf)
        {
            return ConvertTo(rtf, SaveFormat.Text, null, 0d);
        }

        /// <summary>
        /// Input that starts with "{\rtf1" is loaded from the rebuilt RTF stream. Other non-empty
        /// input is written as literal text in Arial 9pt. Empty input yields an empty stream. The
        /// returned stream is rewound and not disposed here, so the caller owns it.
        /// </summary>
        public static Stream ConvertToPdf(string rtf)
        {
            using (Stream input = CreateStreamFromString(rtf))
            {
                using (Stream rebuiltRtf = RebuildRtf(input, null, 0d))
                {
                    var output = CreateStreamFromString(String.Empty);
                    if (!string.IsNullOrEmpty(rtf))
                    {
                        Document doc;
                        if (rtf.StartsWith(@"{\rtf1"))
                        {
                            doc = new Document(rebuiltRtf);
                        }
                        else
                        {
                            doc = new Document();
                            var builder = new DocumentBuilder(doc);
                            builder.Font.Name = "Arial";
                            builder.Font.Size = 9;
                            builder.Write(rtf);
                        }

                        doc.Save(output, SaveFormat.Pdf);
                    }

                    output.Flush();
                    output.Position = 0;
                    return output;
                }
            }
        }

        /// <summary>
        /// Returns an empty string for null or empty input. Otherwise it picks the document the
        /// same way ConvertToPdf does. HTML output uses the same inline-image and list-tag options
        /// as RebuildRtf, and any other format is saved with default options.
        /// </summary>
        private static string ConvertTo(string rtf, SaveFormat format, string defaultFontFamily, double defaultFontSize)
        {
            if (String.IsNullOrEmpty(rtf))
            {
                return String.Empty;
            }

            string result;
            using (Stream input = CreateStreamFromString(rtf))
            {
                using (Stream rebuiltRtf = RebuildRtf(input, defaultFontFamily, defaultFontSize))
                {
                    using (Stream output = CreateStreamFromString(String.Empty))
                    {
                        Document doc;
                        if (rtf.StartsWith(@"{\rtf1"))
                        {
                            doc = new Document(rebuiltRtf);
                        }
                        else
                        {
                            doc = new Document();
                            var builder = new DocumentBuilder(doc);
                            builder.Font.Name = "Arial";
                            builder.Font.Size = 9;
                            builder.Write(rtf);
                        }

                        if (format == SaveFormat.Html)
                        {
                            var htmlSaveOptions = new HtmlSaveOptions(format)
                            {
                                ExportImagesAsBase64 = true,
                                PrettyFormat = true,
                                ExportListLabels = ExportListLabels.ByHtmlTags
                            };
                            doc.Save(output, htmlSaveOptions);
                        }
                        else
                        {
                            doc.Save(output, format);
                        }

                        output.Flush();
                        output.Position = 0;

                        result = new StreamReader(output).ReadToEnd();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the string with StreamWriter's default UTF-8 encoding and rewinds the stream. The
        /// writer is left undisposed so the stream stays open for the caller.
        /// </summary>
        private static Stream CreateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }
    }
}
