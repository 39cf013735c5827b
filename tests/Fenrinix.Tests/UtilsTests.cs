/*
 * Tests the Core helpers: rectangle mapping, fitting, cropping and hit testing, angle and size
 * rounding, calendar date patterns and their XML round trip, lengths, checksums, and features that
 * write into the user's data folder (trash, preferences, log export). Tests touching that folder
 * run through WithNewDataFolder, which points XDG_DATA_HOME at a fresh temporary folder for the
 * whole job and puts the old value back afterwards. LogExport runs the preferences dialog's export
 * handler and answers the modal save dialog it opens from an Application.Idle hook. The geometry
 * asserts compare exact floats, so each expected value is traced from its inputs below.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Fenrinix.Core;
using Fenrinix.Core.Evaluators;
using Fenrinix.Core.Utils;
using Fenrinix.Gui.Dialogs;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Fenrinix.Tests
{
    public class UtilsTests
    {
        /// <summary>
        /// Runs a job with the data folder of a new user, so the user's own settings and logs stay
        /// as they are.
        /// </summary>
        private static void WithNewDataFolder(Action<string> job)
        {
            // A random name under the temp path gives each run its own folder, so runs never see
            // each other's files.
            string data = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(data);
            // The old value may be null; SetEnvironmentVariable with null removes the variable, so
            // the finally block restores either case.
            string saved = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            try
            {
                // Checks that Preferences.Folder follows XDG_DATA_HOME, so the test fails here
                // before the job can write into the real user folder.
                Assert.StartsWith(data, Preferences.Folder);
                job(data);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", saved);
                // Recursive delete also removes whatever the job created, such as the Trash
                // folders.
                Directory.Delete(data, true);
            }
        }

        /// <summary>Presses the export button; the save dialog it opens is answered with the file.</summary>
        private class LogExport : PreferencesDialog
        {
            /// <summary>
            /// The export handler blocks in the save dialog's modal loop, so the dialog can only be
            /// answered from this thread by an Application.Idle handler, which runs while that loop
            /// waits.
            /// </summary>
            public void Export(string file)
            {
                // Assigned null first so the anonymous method can refer to itself and unhook.
                EventHandler answer = null;
                answer = delegate
                {
                    // The last modal form is taken as the save dialog; while none is open yet, the
                    // handler stays hooked and tries again on the next idle.
                    Form save = Application.OpenForms.Cast<Form>().LastOrDefault(form => form.Modal);
                    if (save != null)
                    {
                        Application.Idle -= answer;
                        // First throws if no combo box shows "Log", which makes a changed dialog
                        // fail loudly instead of hanging.
                        save.Controls.OfType<ComboBox>().First(box => box.Text == "Log").Text = file;
                        save.AcceptButton.PerformClick();
                    }
                };
                Application.Idle += answer;
                try
                {
                    OnExportLogsButtonClicked(this, EventArgs.Empty);
                }
                finally
                {
                    // Unhooks again in case the handler returned without a modal form ever
                    // appearing, so the hook cannot fire in later tests.
                    Application.Idle -= answer;
                }
            }
        }

        [Fact]
        public void ConvertRectAndPointMapBetweenRectanglesAndBack()
        {
            // Page 400 by 300 maps onto screen 200 by 150 at (50, 20), a factor of 0.5 on both
            // axes: x 50 + 100 * 0.5 = 100, y 20 + 60 * 0.5 = 50, size 20 by 15.
            RectangleF page = new RectangleF(0, 0, 400, 300), screen = new RectangleF(50, 20, 200, 150);
            RectangleF r = new RectangleF(100, 60, 40, 30);

            RectangleF onScreen = r.ConvertRect(page, screen);
            Assert.Equal(new RectangleF(100, 50, 20, 15), onScreen);
            Assert.Equal(onScreen.Location, r.Location.ConvertPoint(page, screen));
            // Swapping the rectangles maps back; factors 0.5 and 2 are exact in float, so equality
            // is exact.
            Assert.Equal(r, onScreen.ConvertRect(screen, page));
        }

        [Theory]
        [InlineData(ContentAlignment.TopLeft, 10, 20)]
        [InlineData(ContentAlignment.MiddleCenter, 50, 50)]
        [InlineData(ContentAlignment.BottomRight, 90, 80)]
        [InlineData(ContentAlignment.BottomLeft, 10, 80)]
        public void AlignRectanglePlacesSizeUnscaled(ContentAlignment alignment, float x, float y)
        {
            // In (10, 20, 100, 80): MiddleCenter gives x 10 + (100 - 20) / 2 = 50 and y 20 + (80 -
            // 20) / 2 = 50; BottomRight gives x 10 + 100 - 20 = 90 and y 20 + 80 - 20 = 80.
            Assert.Equal(new RectangleF(x, y, 20, 20), Geometry.AlignRectangle(new RectangleF(10, 20, 100, 80), alignment, new SizeF(20, 20)));
        }

        [Fact]
        public void FitKeepsAspectInsideBoundsAndCentres()
        {
            // An 80 by 100 cell holds an 80 by 80 square, centred (BackgroundDataView.GetCellRect).
            Assert.Equal(new RectangleF(0, 10, 80, 80), Geometry.AlignAndFitRectangle(new RectangleF(0, 0, 80, 100), ContentAlignment.MiddleCenter, new SizeF(80, 80)));
            // 400 by 200 scales by 0.25 to 100 by 50 and is centred: y = (100 - 50) / 2 = 25.
            Assert.Equal(new RectangleF(0, 25, 100, 50), Geometry.FitRectangle(new RectangleF(0, 0, 100, 100), new SizeF(400, 200)));
            // Small sizes are enlarged; min grows the result, keeping the aspect.
            Assert.Equal(new SizeF(160, 120), Geometry.Fit(new SizeF(160, 160), SizeF.Empty, new SizeF(4, 3)));
            // 10 by 20 fitted into 10 by 10 is 5 by 10; the 32 by 32 minimum lifts the short side
            // to 32, and the 1:2 aspect gives 32 by 64.
            Assert.Equal(new SizeF(32, 64), Geometry.Fit(new SizeF(10, 10), new SizeF(32, 32), new SizeF(10, 20)));
        }

        [Fact]
        public void PhotoCropFollowsFocusZoomAndMinSize()
        {
            Size image = new Size(1000, 800);

            // Zoom 1 spans the image's full height exactly, centred unless focus moves it.
            Assert.Equal(new RectangleF(100, 0, 800, 800), Geometry.AlignRectangle(new SizeF(100, 100), image));
            // Focus -1 pushes the crop to the left edge and 1 to the right, x = 1000 - 800 = 200;
            // with no vertical slack y stays 0 either way.
            Assert.Equal(new Rectangle(0, 0, 800, 800), new PhotoBox(new Size(100, 100), new PointF(-1, 0), 1).GetImageRect(image));
            Assert.Equal(new Rectangle(200, 0, 800, 800), new PhotoBox(new Size(100, 100), new PointF(1, 1), 1).GetImageRect(image));
            // Zoom scales the crop around the focus; it never shrinks below Photo.MinSize.
            Assert.Equal(new Rectangle(300, 200, 400, 400), new PhotoBox(new Size(100, 100), PointF.Empty, 0.5f).GetImageRect(image));
            // Zoom 0 is held at 32 pixels, centred: 500 - 16 = 484 and 400 - 16 = 384.
            Assert.Equal(new Rectangle(484, 384, 32, 32), new PhotoBox(new Size(100, 100), PointF.Empty, 0).GetImageRect(image));
        }

        [Fact]
        public void HitTestsPolygonsRectanglesAndFrames()
        {
            PointF[] diamond = { new PointF(50, 0), new PointF(100, 50), new PointF(50, 100), new PointF(0, 50) };
            Assert.True(Geometry.HitTest(diamond, new PointF(50, 50)));
            // (10, 10) lies outside the diamond: its distance sum from the centre, 40 + 40 = 80,
            // exceeds the 50 half-diagonal.
            Assert.False(Geometry.HitTest(diamond, new PointF(10, 10)));
            Assert.True(Geometry.HitTest(new RectangleF(0, 0, 10, 10).ToPoints(), new PointF(9, 1)));

            Assert.False(new Rectangle(0, 0, 10, 10).HitTest(new Rectangle(20, 0, 10, 10)));
            // A dirty rect inside the border's inner edge does not reach the border.
            Assert.False(Geometry.HitTest(new Rectangle(5, 5, 10, 10), new Rectangle(0, 0, 50, 50), -2));
            // At x = 1 the rect comes within the 2 units at the frame's left edge and hits; at (5,
            // 5) it stays inside.
            Assert.True(Geometry.HitTest(new Rectangle(1, 5, 10, 10), new Rectangle(0, 0, 50, 50), -2));
        }

        [Fact]
        public void ClampsAnglesAndRoundsToPowersOfTwo()
        {
            // Angles wrap into 0 up to 360: -90 + 360 = 270, 360 becomes 0, 725 - 720 = 5.
            Assert.Equal(270f, Geometry.Clamp(-90f));
            Assert.Equal(0f, Geometry.Clamp(360f));
            Assert.Equal(5f, Geometry.Clamp(725f));
            // Each side goes up to the next power of two: 100 to 128, and 300 past 256 to 512.
            Assert.Equal(new Size(128, 512), new SizeF(100, 300).ToNearestBase2());
        }

        [Fact]
        public void CalendarFindsTheMostSpecificDatePattern()
        {
            Calendar calendar = new Calendar();
            CalendarEvent everyDay = new CalendarEvent(), firstMonday = new CalendarEvent(), christmas = new CalendarEvent();
            calendar.Events[DateEvaluator.Parse("*")] = everyDay;
            calendar.Events[DateEvaluator.Parse(";0/1")] = firstMonday;
            calendar.Events[DateEvaluator.Parse("*/11/24")] = christmas;

            // The fixed month and day outranks both the every-day and the weekday pattern.
            Assert.Same(christmas, calendar.Find(2024, 11, 24));
            Assert.Same(firstMonday, calendar.Find(2024, 0, 0));    // Monday 1 January 2024
            Assert.Same(everyDay, calendar.Find(2024, 0, 7));       // a Monday in the second week
        }

        [Fact]
        public void CalendarIsWrittenBackWithItsTemplatesRepeatedParts()
        {
            // MoveToContent skips the XML declaration that XmlWriter writes by default, so
            // Calendar.Parse starts on the calendar element.
            Func<string, Calendar> read = xml =>
            {
                XmlReader reader = XmlReader.Create(new StringReader(xml));
                reader.MoveToContent();
                return Calendar.Parse(reader);
            };
            Calendar calendar = read("<calendar year=\"2027\" month=\"0\"><template id=\"year\"><repeater count=\"12\"><templateRef id=\"month\"/></repeater></template></calendar>");
            // As a calendar document is saved.
            StringBuilder saved = new StringBuilder();
            // Disposing the writer flushes it, so saved is complete before it is read.
            using (XmlWriter writer = XmlWriter.Create(saved))
                calendar.ToXml(writer);

            // Assert.Single fails if the 12 months were written out one by one instead of as one
            // repeater.
            Repeater repeater = Assert.IsType<Repeater>(Assert.Single(read(saved.ToString()).Template.Data));
            Assert.Equal(12, repeater.Count);
            Assert.Equal("month", Assert.IsType<TemplateRef>(Assert.Single(repeater.Data)).ID);
        }

        [Theory]
        [InlineData("2024/1/28", "2024/1/28")]
        [InlineData("*/11/24;0/1", "-1/11/24;0/1")]
        [InlineData("x/12/31;5/7", "")]
        public void DateEvaluatorParsesWildcardsAndRanges(string pattern, string written)
        {
            DateEvaluator evaluator = DateEvaluator.Parse(pattern);
            Assert.Equal(written, evaluator.ToString());
            // The third row's unreadable pattern writes as an empty string and equals an evaluator
            // with -1 in all three parts; the ?? covers Parse giving null for that empty text.
            Assert.Equal(evaluator, DateEvaluator.Parse(written) ?? new DateEvaluator(-1, -1, -1));
        }

        [Fact]
        public void DateEvaluatorRejectsImpossibleDates()
        {
            Assert.True(DateEvaluator.Parse("*/1/28").Evaluate(2024, 1, 28));   // 29 February 2024
            Assert.False(DateEvaluator.Parse("*").Evaluate(2023, 1, 28));       // no 29 February 2023
        }

        [Theory]
        [InlineData(" 12 CM", 12f, Length.Units.Centimeters, 340.15747f)]
        [InlineData("1in", 1f, Length.Units.Inches, 72f)]
        [InlineData("2pc", 2f, Length.Units.Picas, 24f)]
        [InlineData("7.5", 7.5f, Length.Units.Points, 7.5f)]
        public void LengthParsesUnitsAndConvertsToPoints(string text, float value, Length.Units unit, float points)
        {
            // Parsing trims spaces and ignores the unit's case; 12 cm is 12 / 2.54 * 72 ≈ 340.157
            // points, a pica 12 points.
            Length length = Length.Parse(text);
            Assert.Equal(new Length(value, unit), length);
            Assert.Equal(points, length.ValueInPoints, 3);
            // ToString(false) must parse back to an equal Length.
            Assert.Equal(length, Length.Parse(length.ToString(false)));
        }

        [Fact]
        public void LengthConvertsBetweenUnits()
        {
            Assert.Equal(2.54f, Length.Convert(1, Length.Units.Inches, Length.Units.Centimeters), 4);
            Assert.Equal(10f, Length.Convert(1, Length.Units.Centimeters, Length.Units.Millimeters), 4);
        }

        [Fact]
        public void ChecksumsMatchKnownVectors()
        {
            // Digests are written as lowercase hex, the CRC32 as a decimal number.
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Checksum.Sha1.Compute("abc"));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Checksum.Md5.Compute("abc"));

            string path = Path.GetTempFileName();
            try
            {
                // ASCII writes no byte order mark, so exactly the nine characters are hashed.
                File.WriteAllText(path, "123456789", Encoding.ASCII);
                Assert.Equal("3421780262", Checksum.Crc32.Compute(new FileInfo(path)));
                Assert.Equal("25f9e794323b453885f5181f1b624d0b", Checksum.Md5.Compute(new FileInfo(path)));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Crc32StopsAfterTheReadThatPassesTheLimit()
        {
            string whole = Path.GetTempFileName(), head = Path.GetTempFileName();
            try
            {
                byte[] data = new byte[3000];
                // The i * 7 pattern is cut to a byte, so bytes past 1024 differ from the head.
                for (int i = 0; i < data.Length; i++) data[i] = (byte)(i * 7);
                File.WriteAllBytes(whole, data);
                byte[] first = new byte[1024];
                System.Array.Copy(data, first, first.Length);
                File.WriteAllBytes(head, first);

                // Resource checksums use the limit: one 1024-byte read passes 1000 and ends it.
                Assert.Equal(Checksum.Crc32.Compute(new FileInfo(head)), Checksum.Crc32.Compute(new FileInfo(whole), 1000));
                // Hashing the whole file differs from the head, showing the limited run really
                // stopped early.
                Assert.NotEqual(Checksum.Crc32.Compute(new FileInfo(head)), Checksum.Crc32.Compute(new FileInfo(whole)));
            }
            finally { File.Delete(whole); File.Delete(head); }
        }

        [Fact]
        public void MoveToTrashPutsThePhotoIntoTheDesktopTrash()
        {
            WithNewDataFolder(data =>
            {
                // The space checks that Path in the trashinfo file is percent-encoded as %20.
                string photo = Path.Combine(data, "my photo.jpg");
                File.WriteAllText(photo, "photo");
                Assert.True(Win32.External.MoveToTrash(photo));
                Assert.False(File.Exists(photo));
                // The file keeps its name under Trash/files, and its record goes to Trash/info as
                // name.trashinfo, the freedesktop.org trash layout.
                Assert.Equal("photo", File.ReadAllText(Path.Combine(data, "Trash", "files", "my photo.jpg")));
                string info = File.ReadAllText(Path.Combine(data, "Trash", "info", "my photo.jpg.trashinfo"));
                // Only the date is compared, since the time in the record will differ.
                Assert.StartsWith("[Trash Info]\nPath=" + photo.Replace(" ", "%20") + "\nDeletionDate=" + DateTime.Now.ToString("yyyy-MM-dd"), info);
            });
        }

        [Fact]
        public void PreferencesAreKeptAcrossARestart()
        {
            WithNewDataFolder(data =>
            {
                Preferences preferences = new Preferences();
                preferences.GridColor = Color.Navy;
                preferences.GridSize = 12.5f;
                preferences.AutoUpdateFrequency = AutoUpdateFrequency.Never;
                // Recent documents are kept while their files exist.
                string recent = Path.Combine(data, "summer.ord");
                // A recent document is kept only while its file exists, so an empty file is
                // written first.
                File.WriteAllText(recent, "");
                preferences.AddToRecents(recent);
                // As the main window saves them on closing, then the next start reads them.
                preferences.Save();

                Preferences restarted = new Preferences();
                // Compared by ARGB because Color equality also compares the name, and a color read
                // back is not the known color Navy.
                Assert.Equal(Color.Navy.ToArgb(), restarted.GridColor.ToArgb());
                Assert.Equal(12.5f, restarted.GridSize);
                Assert.Equal(AutoUpdateFrequency.Never, restarted.AutoUpdateFrequency);
                Assert.Equal(new[] { recent }, restarted.Recents);
            });
        }

        [Fact]
        public void LogExportZipsTheLog()
        {
            WithNewDataFolder(data =>
            {
                // The log as Main starts it, in the data folder.
                ILogger handler = Log.Handler;
                Log.Handler = new L4NLogger();
                try
                {
                    Log.Info("Exported line {0}", 42);
                    string zip = Path.Combine(data, "Export.zip");
                    using (LogExport dialog = new LogExport())
                        dialog.Export(zip);

                    // The zip must hold a Log.txt entry containing the formatted line.
                    using (ZipFile file = new ZipFile(zip))
                    {
                        ZipEntry entry = file.GetEntry("Log.txt");
                        Assert.NotNull(entry);
                        using (StreamReader reader = new StreamReader(file.GetInputStream(entry)))
                            Assert.Contains("Exported line 42", reader.ReadToEnd());
                    }
                }
                finally
                {
                    Log.Handler = handler;
                }
            });
        }
    }
}
