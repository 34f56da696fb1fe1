// Stand-in for Aspose.Words, a paid library that can't be had here: its licence always refuses; behind it, a plain document model and the options its callers set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aspose.Words
{
    public class License
    {
        /// <summary>
        /// This stub always throws, whatever name is given, whereas Aspose.Words applies a valid
        /// licence and throws only when it cannot.
        /// </summary>
        public void SetLicense(string licenseName)
        {
            throw new InvalidOperationException($"The licence {licenseName} is refused: Aspose.Words is a stand-in here.");
        }
    }

    public class UnsupportedFileFormatException : Exception
    {
    }

    public enum NodeType
    {
        Paragraph,
        Run
    }

    public enum SaveFormat
    {
        Rtf,
        Html,
        Text,
        Pdf
    }

    public enum LoadFormat
    {
        Rtf,
        Html
    }

    public enum StyleIdentifier
    {
        Normal,
        DefaultParagraphFont
    }

    public abstract class Node
    {
        private Node parentNode;

        public List<Node> ChildNodes { get; } = new List<Node>();

        public Node AppendChild(Node node)
        {
            node.parentNode = this;
            ChildNodes.Add(node);
            return node;
        }

        public void Remove()
        {
            parentNode?.ChildNodes.Remove(this);
            parentNode = null;
        }

        public List<Node> GetChildNodes(NodeType nodeType, bool isDeep)
        {
            var nodes = new List<Node>();
            foreach (var child in ChildNodes)
            {
                if (child.GetType().Name == nodeType.ToString())
                {
                    nodes.Add(child);
                }

                if (isDeep)
                {
                    nodes.AddRange(child.GetChildNodes(nodeType, true));
                }
            }

            return nodes;
        }
    }

    public class Section : Node
    {
        public Body Body => ChildNodes.OfType<Body>().FirstOrDefault();
    }

    public class Body : Node
    {
        public Paragraph FirstParagraph => ChildNodes.OfType<Paragraph>().FirstOrDefault();

        public Paragraph LastParagraph => ChildNodes.OfType<Paragraph>().LastOrDefault();
    }

    public class Paragraph : Node
    {
        public ParagraphFormat ParagraphFormat { get; } = new ParagraphFormat();

        internal string Text => String.Concat(GetChildNodes(NodeType.Run, true).Cast<Run>().Select(run => run.Text));

        /// <summary>
        /// The save format is ignored and only the plain text plus a newline is returned, unlike
        /// Aspose.Words, which renders the node in that format.
        /// </summary>
        public string ToString(SaveFormat saveFormat)
        {
            return Text + Environment.NewLine;
        }
    }

    public class Run : Node
    {
        public Run(Document document)
        {
        }

        public string Text { get; set; } = String.Empty;

        /// <summary>
        /// This stub ignores the argument and copies only the text, leaving out the run formatting
        /// that Aspose.Words would copy.
        /// </summary>
        public Node Clone(bool isCloneChildren)
        {
            return new Run(null) { Text = Text };
        }
    }

    public class ParagraphFormat
    {
        public double LineSpacing { get; set; }

        public double SpaceBefore { get; set; }

        public double SpaceAfter { get; set; }
    }

    public class Font
    {
        public string Name { get; set; }

        public double Size { get; set; }
    }

    public class Style
    {
        public Font Font { get; } = new Font();
    }
}

namespace Aspose.Words.Lists
{
    public class List
    {
        public List<ListLevel> ListLevels { get; } = new List<ListLevel>();
    }

    public class ListLevel
    {
        public int StartAt { get; set; }
    }
}

namespace Aspose.Words.Loading
{
    public class LoadOptions
    {
        public LoadOptions(LoadFormat loadFormat, string password, string baseUri)
        {
            LoadFormat = loadFormat;
        }

        internal LoadFormat LoadFormat { get; }
    }

    public class HtmlLoadOptions : LoadOptions
    {
        public HtmlLoadOptions() : base(LoadFormat.Html, null, null)
        {
        }
    }
}

namespace Aspose.Words.Saving
{
    public enum ExportListLabels
    {
        ByHtmlTags
    }

    public class SaveOptions
    {
        internal SaveOptions(SaveFormat saveFormat)
        {
            SaveFormat = saveFormat;
        }

        internal SaveFormat SaveFormat { get; }
    }

    public class RtfSaveOptions : SaveOptions
    {
        public RtfSaveOptions() : base(SaveFormat.Rtf)
        {
        }
    }

    public class HtmlSaveOptions : SaveOptions
    {
        public HtmlSaveOptions() : this(SaveFormat.Html)
        {
        }

        public HtmlSaveOptions(SaveFormat saveFormat) : base(saveFormat)
        {
        }

        public bool ExportImagesAsBase64 { get; set; }

        public bool PrettyFormat { get; set; }

        public ExportListLabels ExportListLabels { get; set; }
    }
}
