/*
 * Checks, without starting WPF, the key configuration, the design and preview XAML, and the kana
 * helpers that FlickTouch ships and uses, reading the files copied beside the tests. The key
 * configuration is deserialized into Config through UtilXml and checked group by group. The
 * settings lists come from UtilConfDir, and the XAML files are parsed with LINQ to XML and
 * searched for the names and resource keys they must define. Each test only reads files, so the
 * tests do not depend on each other.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CstmFrickBrd.Model;
using CstmFrickBrd.Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules of FlickTouch that run without WPF, on the files it ships (copied beside the tests).
    /// </summary>
    public class FlickTouchTests
    {
        [Fact]
        public void ShippedKeyConfigLoadsIntoMatchingGroups()
        {
            // The Config is built from DefaultTenKey.xml in UtilConfDir.XmlDir; a missing or
            // malformed file fails here, before any assertion runs.
            var conf = UtilXml.Deserialize<Config>(Path.Combine(UtilConfDir.XmlDir, "DefaultTenKey.xml"));

            Assert.True(conf.Groups.Length >= 2);
            // Exactly one group may have Init set; zero or two fail.
            Assert.Single(conf.Groups, g => g.Init);
            // Each group becomes its list of (X, Y) key cells, in key order, so the groups'
            // layouts can be compared.
            var cells = conf.Groups.Select(g => g.Keys.Select(k => (k.Position.X, k.Position.Y)).ToList()).ToList();
            foreach (var group in conf.Groups.Zip(cells, (g, c) => (g, c)))
            {
                // Element names L_{group}_{x}_{y} need a plain name; MakePointsTable refuses a cell twice.
                Assert.Matches(@"^\w+$", group.g.Name);
                Assert.Equal(group.c.Count, group.c.Distinct().Count());
                // Both sides are sorted, so every group must cover the same cells as the first
                // group whatever order its keys are listed in.
                Assert.Equal(cells[0].OrderBy(c => c), group.c.OrderBy(c => c));
            }
            var modes = conf.Groups.Select(g => UtilImeMode.StrToImeMode(g.ImeMode)).ToList();
            Assert.Contains(ImeMode.Japanese, modes);
            Assert.Contains(ImeMode.English, modes);
            var values = conf.Groups.SelectMany(g => g.Keys)
                .SelectMany(k => new[] { k.Center, k.Up, k.Down, k.Left, k.Right }).ToList();
            // Each of these five codes must appear on at least one direction of at least one key
            // in some group.
            Assert.All(new[] { 1024, 1026, 1027, 1028, 1029 }, code => Assert.Contains(values, v => v.Code == code));
            Assert.Contains(values, v => v.Code == 16 && v.Press);
            // Besides that, some value must have code 16 with Press set, and some key must have
            // LongPress.
            Assert.Contains(conf.Groups.SelectMany(g => g.Keys), k => k.LongPress);
        }

        [Fact]
        public void SmallKanaDakutenAndHandakutenMaps()
        {
            // The small-form map works in both directions: "tu" gives "ltu" and "ltu" gives back
            // "tu".
            Assert.Equal("ltu", UtilKeys.GetChangeSmallJChar("tu"));
            Assert.Equal("tu", UtilKeys.GetChangeSmallJChar("ltu"));
            Assert.Equal("ゃ", UtilKeys.GetChangeSmallJChar("や"));
            // A small katakana gives its full-size form.
            Assert.Equal("ヤ", UtilKeys.GetChangeSmallJChar("ャ"));
            // A syllable with no small form comes back unchanged.
            Assert.Equal("ka", UtilKeys.GetChangeSmallJChar("ka"));

            Assert.Equal("ga", UtilKeys.GetDakutenChar("ka"));
            Assert.Equal("vu", UtilKeys.GetDakutenChar("u"));
            // An already voiced syllable stays as it is, and a syllable with no handakuten form,
            // such as "ka", also stays unchanged.
            Assert.Equal("ga", UtilKeys.GetDakutenChar("ga"));

            Assert.Equal("pa", UtilKeys.GetHanDakutenChar("ha"));
            Assert.Equal("ka", UtilKeys.GetHanDakutenChar("ka"));
        }

        [Fact]
        public void SettingsListsHoldOnlyTheirKind()
        {
            var pictures = UtilConfDir.GetPictureList();
            // The picture list starts with an empty entry, and every later entry is a .png name.
            Assert.Equal("", pictures[0]);
            Assert.All(pictures.Skip(1), p => Assert.EndsWith(".png", p));
            Assert.Contains("Blank.png", pictures);

            var designs = UtilConfDir.GetDesignXamlList();
            Assert.Contains("BlackT1.xaml", designs);
            Assert.Contains(designs, d => d.Contains("Picture"));
            // DefaultKD.xaml sits in DesignDir (it is loaded from there below) but must be listed
            // only as the key design, never as a window design.
            Assert.DoesNotContain("DefaultKD.xaml", designs);
            Assert.Equal(new[] { "DefaultKD.xaml" }, UtilConfDir.GetKeyXamlList());
            Assert.Equal(new[] { "DefaultTenKey.xml" }, UtilConfDir.GetXmlList());
            Assert.Equal(new[] { "DefaultPV.xaml" }, UtilConfDir.GetPreviewXamlList());
        }

        /// <summary>
        /// The XAML language namespace, needed to read x:Name, x:Key and x:Class attributes.
        /// </summary>
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>
        /// Gives null when no element has the x:Name, and throws when two elements share it.
        /// </summary>
        private static XElement Named(XDocument doc, string name) =>
            doc.Descendants().SingleOrDefault(e => (string)e.Attribute(X + "Name") == name);

        /// <summary>
        /// Collects every x:Key in the document, in document order, skipping elements that have
        /// none.
        /// </summary>
        private static string[] Keys(XDocument doc) =>
            doc.Descendants().Select(e => (string)e.Attribute(X + "Key")).Where(k => k != null).ToArray();

        [Fact]
        public void ShippedDesignsNameWhatTheCodeLooksUp()
        {
            var builders = new[] { "AutoCrossDesign", "AutoNormalDesign", "AutoCenterOnlyDesign", "AutoMix1", "AutoMix2" };
            foreach (var file in UtilConfDir.GetDesignXamlList())
            {
                var doc = XDocument.Load(Path.Combine(UtilConfDir.DesignDir, file));
                // No design may declare an x:Class on its root.
                Assert.Null(doc.Root.Attribute(X + "Class"));
                Assert.All(new[] { "FirstGrid", "TitleTextPanel", "SwitchLangButton", "MinButton", "CloseButton",
                    "SettingButton", "MouseButton", "ShiftFlag", "CtrlFlag", "AltFlag", "WinFlag", "OtherFlag" },
                    name => Assert.NotNull(Named(doc, name)));
                // The Tag on MainGrid must name one of the five layout builders.
                Assert.Contains((string)Named(doc, "MainGrid").Attribute("Tag"), builders);
                // A BgImage element must be present exactly when the file name contains "Picture".
                Assert.Equal(file.Contains("Picture"), Named(doc, "BgImage") != null);
                // The resource keys are the superset here: each design must define at least these
                // three keys, and it may define others.
                Assert.Subset(Keys(doc).ToHashSet(), new[] { "GridLine", "TitleFlagOnBush", "TitleFlagOffBush" }.ToHashSet());
            }

            var keyDesign = XDocument.Load(Path.Combine(UtilConfDir.DesignDir, "DefaultKD.xaml"));
            Assert.Subset(Keys(keyDesign).ToHashSet(), new[] { "KeyCenterLabel", "KeyFlickLabel" }.ToHashSet());

            var preview = XDocument.Load(Path.Combine(UtilConfDir.PreviewDesignXamlDir, "DefaultPV.xaml"));
            Assert.Contains("RelativeFromFinger", Keys(preview));
            Assert.All(new[] { "labelUp", "labelLeft", "labelCenter", "labelRight", "labelDown" },
                name => Assert.NotNull(Named(preview, name)));
            // The attribute text is compared as written, so it must be exactly "False".
            Assert.Equal("False", (string)preview.Root.Attribute("ShowActivated"));
        }
    }
}
