/*
 * Calls three helpers of the licensing library directly, with no host: writing frozen themes to
 * XML, numbering template instances per request context, and localizing an object's properties.
 */
using System.Drawing;
using System.IO;
using System.Xml;
using DeployLX.Licensing.v3;
using Xunit;

namespace DortaLix.Tests
{
    /// <summary>The licensing library's own helpers: themes, template ids and object localization.</summary>
    public class LicensingLibraryTests
    {
        private static string Write(SuperFormTheme theme)
        {
            // The writer is disposed before the text is read so its output is flushed. With the
            // XML declaration omitted, the output starts at the first element.
            var xml = new StringWriter();
            using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
                Assert.True(theme.WriteXml(writer, SerializationOptions.Write));
            return xml.ToString();
        }

        [Fact]
        public void AFrozenThemeCanBeQueriedAndWritten()
        {
            var plain = new SuperFormTheme();
            plain.Freeze();
            var red = new SuperFormTheme(Color.Red);
            red.Freeze();

            Assert.False(plain.HasNonDefaultValues());
            // A default theme is expected to write nothing at all, while a colored one writes a
            // Theme element.
            Assert.Equal("", Write(plain));
            Assert.StartsWith("<Theme><Colors base=\"", Write(red));
        }

        [Fact]
        public void TemplateInstanceIdsOfOneRequestAreUnique()
        {
            var context = new RequestContext();

            // Ids are expected to count up from "1" within one context, so three calls give "1",
            // "2", "3".
            Assert.Equal(new[] { "1", "2", "3" }, new[] { TemplateFormatter.NextTemplateInstanceId(context), TemplateFormatter.NextTemplateInstanceId(context), TemplateFormatter.NextTemplateInstanceId(context) });
        }

        public class Labels
        {
            /// <summary>
            /// An indexer returning its key would break reflection-based localization if it were
            /// read like a property; the test expects it to be skipped.
            /// </summary>
            public string this[string key] { get { return key; } set { } }
            public string Caption { get; set; } = "#NoSuchKey";
        }

        [Fact]
        public void LocalizingAnObjectSkipsItsIndexer()
        {
            var labels = new Labels();
            new StringLocalizer("Messages").LocalizeObject(labels, false, false);

            // A key that no resource matches is expected to leave Caption unchanged.
            Assert.Equal("#NoSuchKey", labels.Caption);
        }
    }
}
