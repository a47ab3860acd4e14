/*
 * Drives Form1 through its private menu items and mouse handlers via reflection, and checks Mapper
 * by drawing on an off-screen bitmap and reading back pixels, saved path files and the demo log.
 * Each form test first gets its own temporary working directory, so the relative files it reads or
 * creates (GpsTracer.Log, COM1) start fresh. Demo runs are timed with Thread.Sleep, and the log is
 * then reread to count the sentences the reader wrote.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The reader keeps its thread, port and run flag in static fields.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GpsTracer.Tests
{
    public class GpsTracerTests
    {
        /// <summary>
        /// Lets Field and the mouse-handler lookup reach private, protected and static members as
        /// well as public ones.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        static object Field(object o, string name)
        {
            // GetField returns null for an unknown name, so a misspelled field fails here with a
            // NullReferenceException rather than a clear message.
            return o.GetType().GetField(name, Any).GetValue(o);
        }

        /// <summary>
        /// PerformClick runs the item's Click handler synchronously, so any exception from the
        /// handler surfaces in the caller.
        /// </summary>
        static void Click(Form1 form, string item)
        {
            ((MenuItem)Field(form, item)).PerformClick();
        }

        /// <summary>Form1 as Program.Main makes it, in a new working directory for its GpsTracer.Log.</summary>
        static Form1 NewForm()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            // The working directory is process-wide, and it is set before the form is constructed
            // so that the form's relative paths resolve into the new directory.
            Directory.SetCurrentDirectory(dir);
            return new Form1();
        }

        static string[] LogLines()
        {
            // FileShare.ReadWrite permits reading while the form may still hold the log open for
            // writing. RemoveEmptyEntries keeps a trailing newline from counting as a line.
            using (var s = new FileStream("GpsTracer.Log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(s).ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>A Mapper drawing on a bitmap the size of the form's client area.</summary>
        static Mapper NewMapper(out Bitmap bitmap)
        {
            bitmap = new Bitmap(240, 320);
            // The tests expect the map center at (120,180), which is 0 + 240/2 by 30 + 300/2.
            return new Mapper(Graphics.FromImage(bitmap), 0, 30, 240, 300);
        }

        /// <summary>
        /// Counts pixels in the w-by-h box at (x,y). It compares ToArgb values because Color
        /// equality also compares whether a color is named, and GetPixel returns unnamed colors.
        /// </summary>
        static int Count(Bitmap b, Color c, int x, int y, int w, int h)
        {
            int n = 0;
            for (int i = x; i < x + w; i++)
                for (int j = y; j < y + h; j++)
                    if (b.GetPixel(i, j).ToArgb() == c.ToArgb())
                        n++;
            return n;
        }

        [Fact]
        public void DemoRunWritesGprmcToTheLogOnlyWhileLogIsOn()
        {
            Form1 form = NewForm();
            Click(form, "menuItemDemoMode");
            Click(form, "menuItemLog");
            Click(form, "menuItemRunStop");
            // Waits long enough for the demo reader to produce some sentences before stopping.
            Thread.Sleep(2600);
            Click(form, "menuItemRunStop");
            string[] logged = LogLines();
            Assert.NotEmpty(logged);
            Assert.All(logged, l => Assert.StartsWith("$GPRMC,", l));

            // The second click turns logging off, so the second run must leave the line count
            // unchanged.
            Click(form, "menuItemLog");
            Click(form, "menuItemRunStop");
            Thread.Sleep(2600);
            Click(form, "menuItemRunStop");
            Assert.Equal(logged.Length, LogLines().Length);
        }

        [Fact]
        public void SavedPathLoadsBackAsTheSameRoute()
        {
            Bitmap b;
            Mapper m = NewMapper(out b);
            m.drawLatLong("4340.1234", "01110.0050");
            m.drawLatLong("4341.0100", "01109.0000");
            string file = Path.GetTempFileName(), again = Path.GetTempFileName();
            // Each value is in ten-thousandths of a minute. For example, 4340.1234 gives
            // (43·60+40)·10000+1234 = 26201234, and 01110.0050 gives (11·60+10)·10000+50 =
            // 6700050.
            m.savePath(file);
            // The second fix is north of the first, across a whole minute.
            Assert.Equal(new[] { "26201234", "6700050", "26210100", "6690000" }, File.ReadAllLines(file));

            Mapper loaded = NewMapper(out b);
            loaded.loadPath(file);
            loaded.savePath(again);
            // Loading into a fresh mapper and saving again must reproduce the same file, so the
            // round trip keeps every point.
            Assert.Equal(File.ReadAllLines(file), File.ReadAllLines(again));

            // Cancelled dialogs that last held these files neither load nor save.
            Form1 form = NewForm();
            ((FileDialog)Field(form, "openFileDialog1")).FileName = file;
            ((FileDialog)Field(form, "saveFileDialog1")).FileName = again;
            var cancel = new System.Windows.Forms.Timer { Interval = 500 };
            // The timer ticks on the message loop, which keeps pumping while a menu handler waits
            // in a dialog. It closes each modal form it finds, so neither dialog ends with OK.
            cancel.Tick += (s, e) => { foreach (Form f in Application.OpenForms) if (f.Modal) f.Close(); };
            cancel.Start();
            Click(form, "menuItemLoadPath");
            Click(form, "menuItemSavePath");
            // With the load cancelled, the form's mapper still holds no points.
            Assert.Empty((System.Collections.IList)Field(Field(form, "m_mapper"), "m_points"));
            // With the save cancelled, the earlier four-line file is not overwritten.
            Assert.Equal(4, File.ReadAllLines(again).Length);
        }

        [Fact]
        public void ZoomRedrawsTheRouteAtTheNewScale()
        {
            Bitmap b;
            Mapper m = NewMapper(out b);
            m.drawLatLong("4340.1000", "01110.1000");
            m.drawLatLong("4340.1200", "01110.1000");
            // At scale 5 the 200-unit step becomes 40 px, so the newest point lands at (160,180).
            // The 7x7 box at (157,177) is centred there.
            m.Scale = 5;
            m.clearAndDraw();
            // The newest point is 200 east of the first: 40 px from the center (120,180) at scale 5.
            Assert.NotEqual(0, Count(b, Color.Red, 157, 177, 7, 7));
            // The box around (140,180), where the same step is drawn when no Scale is set, must
            // have no red left after the redraw.
            Assert.Equal(0, Count(b, Color.Red, 137, 177, 7, 7));
        }

        [Fact]
        public void ReceivedFixesAreJoinedAtOnce()
        {
            Bitmap b;
            Mapper m = NewMapper(out b);
            m.parseAndDraw("$GPRMC,170111,A,4340.1000,N,01110.1000,W,000.0,360.0,060199,017.5,W*73");
            m.parseAndDraw("$GPRMC,170111,A,4340.1200,N,01110.1000,W,000.0,360.0,060199,017.5,W*73");
            // The two points are at (120,180) and (140,180).
            Assert.Equal(Color.MediumBlue.ToArgb(), b.GetPixel(130, 180).ToArgb());
        }

        [Fact]
        public void CenterPutsTheNewestPointInTheMiddleOfTheMap()
        {
            Bitmap b;
            Mapper m = NewMapper(out b);
            m.drawLatLong("4340.1000", "01110.1000");
            m.drawLatLong("4340.1200", "01110.1300");
            m.drawLatLong("4340.1400", "01110.1100");
            m.centerInTheMiddle();
            // After centering, the newest point must be drawn red inside the 7x7 box around
            // (120,180).
            Assert.NotEqual(0, Count(b, Color.Red, 117, 177, 7, 7));
        }

        [Fact]
        public void OnlyADragWithTheLeftButtonMovesTheMap()
        {
            Form1 form = NewForm();
            object mapper = Field(form, "m_mapper");
            // Both handlers are protected on Control, so reflection lets the test raise mouse
            // events without a real mouse.
            MethodInfo move = typeof(Control).GetMethod("OnMouseMove", Any), down = typeof(Control).GetMethod("OnMouseDown", Any);
            Point center = (Point)Field(mapper, "m_center");
            move.Invoke(form, new object[] { new MouseEventArgs(MouseButtons.None, 0, 100, 100, 0) });
            move.Invoke(form, new object[] { new MouseEventArgs(MouseButtons.None, 0, 150, 100, 0) });
            Assert.Equal(center, (Point)Field(mapper, "m_center"));

            down.Invoke(form, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 150, 100, 0) });
            move.Invoke(form, new object[] { new MouseEventArgs(MouseButtons.Left, 0, 170, 90, 0) });
            // Pressing at (150,100) and dragging to (170,90) shifts the center by (+20,-10).
            Assert.Equal(new Point(center.X + 20, center.Y - 10), (Point)Field(mapper, "m_center"));
        }

        [Fact]
        public void ExitStopsAReadingAndNeedsNone()
        {
            // As at start: no port was created and no demo run has set the reader's mode.
            typeof(reader).GetField("m_demo", Any).SetValue(null, false);
            typeof(reader).GetField("m_serialPort1", Any).SetValue(null, null);
            // Stopping a reader that never started, and exiting a fresh form, must not throw.
            new reader("COM5").stop();
            Click(NewForm(), "menuItemExit");

            Form1 form = NewForm();
            Click(form, "menuItemDemoMode");
            Click(form, "menuItemLog");
            Click(form, "menuItemRunStop");
            Thread.Sleep(1600);
            Click(form, "menuItemExit");
            int logged = LogLines().Length;
            Thread.Sleep(2100);
            // No sentences may arrive during the 2100 ms after Exit, so Exit stopped the running
            // demo reader.
            Assert.Equal(logged, LogLines().Length);
        }

        [Fact]
        public void ChosenComPortIsTheOneTheReaderOpens()
        {
            Form1 form = NewForm();
            // Creates an empty file named COM1 in the test's working directory.
            File.WriteAllText("COM1", "");
            // With no COM5 here, Run fails in the menu's own call and leaves reading off.
            Assert.Contains("No such file", Assert.Throws<IOException>(() => Click(form, "menuItemRunStop")).Message);
            // The failed Run must leave the form marked as not running.
            Assert.False((bool)Field(form, "m_isRunning"));
            // COM1 is there but is no serial device: the reader opened the port chosen last.
            Click(form, "menuItemCom1");
            // The error moves from a missing file to an ioctl failure, so after choosing COM1 the
            // reader tried to open COM1.
            Assert.Contains("ioctl", Assert.Throws<IOException>(() => Click(form, "menuItemRunStop")).Message);
        }
    }
}
