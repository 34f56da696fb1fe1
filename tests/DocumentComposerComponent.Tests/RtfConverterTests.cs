/*
 * Runs each listed RtfConverter call and expects every one to fail while the converter's type is
 * being initialized, with the licence refusal as the inner cause.
 */
using Aspose.Words;
using Ixtevo.Objectif.Components.DocumentComposerComponent.WelreRia;
using System;
using System.IO;
using System.Text;
using Xunit;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.Tests
{
    public class RtfConverterTests
    {
        [Fact]
        public void EveryJobEndsAtTheLicenceRefusal()
        {
            const string rtf = @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}Hello\par World}";
            var jobs = new Action[]
            {
                () => RtfConverter.ConvertFromPlainText("Hello" + Environment.NewLine + "World", "Arial", 10),
                () => RtfConverter.ConvertFromHtml("<p>Hello <b>World</b></p>", "Arial", 10),
                () => RtfConverter.RebuildRtf(new MemoryStream(Encoding.UTF8.GetBytes(rtf)), "Arial", 10),
                () => RtfConverter.RebuildRtf(new MemoryStream(Encoding.UTF8.GetBytes(rtf)), "Arial", 10, true),
                () => RtfConverter.ConvertToHtml(rtf),
                () => RtfConverter.ConvertToHtml(rtf, "Arial", 10),
                () => RtfConverter.ConvertToText(rtf),
                () => RtfConverter.ConvertToPdf(rtf),
                () => RtfConverter.InitDefaultFonts(new Document(), "Arial", 10),
                () => RtfConverter.IsRTF(rtf)
            };

            // A type initializer that has thrown keeps throwing TypeInitializationException on
            // every later use, so every job fails the same way, not only the first.
            foreach (var job in jobs)
            {
                var exception = Assert.Throws<TypeInitializationException>(job);
                var refusal = Assert.IsType<InvalidOperationException>(exception.InnerException);
                // The stub's refusal message contains the licence name it was given, so this
                // checks which licence file the converter asked for.
                Assert.Contains("Aspose.Total.lic", refusal.Message);
            }
        }
    }
}
