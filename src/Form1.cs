/*
 * Hosts the tracker's single window: a menu, a zoom slider across the top, and a route that a
 * Mapper draws onto graphics taken from the form itself. The constructor ties a reader to a port
 * name and subscribes parse to its dataReceived event. Each line the reader delivers is appended
 * to a log file when logging is on, then handed to the Mapper to parse and draw. Menu handlers
 * toggle running, demo mode, logging and the port. Dragging pans the route and the slider sets its
 * scale, and both end in a redraw.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace GpsTracer
{
    public class Form1 : Form
    {
        private MainMenu mainMenu1;
        private MenuItem menuItemMainMenu;
        private MenuItem menuItemRunStop;
        private MenuItem menuItemExit;
        private MenuItem menuItemSettings;
        private TrackBar trackBar1;
        private MenuItem menuItemPath;
        private MenuItem menuItemSavePath;
        private MenuItem menuItemLoadPath;
        private MenuItem menuItemDemoMode;
        private MenuItem menuItemCom;
        private MenuItem menuItemCom1;
        private MenuItem menuItemCom2;
        private MenuItem menuItemCom3;
        private MenuItem menuItemCom4;
        private MenuItem menuItemCom5;
        private OpenFileDialog openFileDialog1;
        private SaveFileDialog saveFileDialog1;
        private MenuItem menuItemLog;
        private MenuItem menuItemCenter;
        private System.ComponentModel.IContainer components = null;
        
       
        reader m_rTh;
        bool m_isDemoMode = false;
        Mapper m_mapper;
        /// <summary>
        /// Starts as COM5 to match the Com5 item that InitializeComponent checks.
        /// </summary>
        string m_port = "COM5";
        /// <summary>
        /// Obtained once and shared with the Mapper, which draws straight onto the form whenever
        /// data arrives, not only inside Paint.
        /// </summary>
        Graphics m_graphics;
        bool m_isRunning = false;
        bool m_log = false;
        StreamWriter m_logSW;
        /// <summary>
        /// Dispose resourses.
        /// </summary> 
        protected override void Dispose(bool disposing)
        {
            // If disposing equals true, dispose all GUI resources
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
                m_graphics.Dispose();
            base.Dispose(disposing);
        }
        #region Windows Forms Designer generated code

        /// <summary>
        /// GUI initialization
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new MainMenu();
            this.menuItemMainMenu = new MenuItem();
            this.menuItemRunStop = new MenuItem();
            this.menuItemSettings = new MenuItem();
            this.menuItemDemoMode = new MenuItem();
            this.menuItemLog = new MenuItem();
            this.menuItemCom = new MenuItem();
            this.menuItemCom1 = new MenuItem();
            this.menuItemCom2 = new MenuItem();
            this.menuItemCom3 = new MenuItem();
            this.menuItemCom4 = new MenuItem();
            this.menuItemCom5 = new MenuItem();
            this.menuItemPath = new MenuItem();
            this.menuItemLoadPath = new MenuItem();
            this.menuItemSavePath = new MenuItem();
            this.menuItemExit = new MenuItem();
            this.trackBar1 = new TrackBar();
            this.openFileDialog1 = new OpenFileDialog();
            this.saveFileDialog1 = new SaveFileDialog();
            this.menuItemCenter = new MenuItem();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItemMainMenu);
            // 
            // menuItemMainMenu
            // 
            this.menuItemMainMenu.MenuItems.Add(this.menuItemRunStop);
            this.menuItemMainMenu.MenuItems.Add(this.menuItemCenter);
            this.menuItemMainMenu.MenuItems.Add(this.menuItemSettings);
            this.menuItemMainMenu.MenuItems.Add(this.menuItemPath);
            this.menuItemMainMenu.MenuItems.Add(this.menuItemExit);
            this.menuItemMainMenu.Text = "Menu";
            // 
            // menuItemRunStop
            // 
            this.menuItemRunStop.Text = "Run/Stop";
            this.menuItemRunStop.Click += new System.EventHandler(this.menuItemRunStop_Click);
            // 
            // menuItemSettings
            // 
            this.menuItemSettings.MenuItems.Add(this.menuItemDemoMode);
            this.menuItemSettings.MenuItems.Add(this.menuItemLog);
            this.menuItemSettings.MenuItems.Add(this.menuItemCom);
            this.menuItemSettings.Text = "Settings";
            // 
            // menuItemDemoMode
            // 
            this.menuItemDemoMode.Text = "DemoMode";
            this.menuItemDemoMode.Click+=new EventHandler(menuItemDemo_Click);
            // 
            // menuItemLog
            // 
            this.menuItemLog.Text = "Log";
            this.menuItemLog.Click+=new EventHandler(menuItemLog_Click);
            // 
            // menuItemCom
            // 
            this.menuItemCom.MenuItems.Add(this.menuItemCom1);
            this.menuItemCom.MenuItems.Add(this.menuItemCom2);
            this.menuItemCom.MenuItems.Add(this.menuItemCom3);
            this.menuItemCom.MenuItems.Add(this.menuItemCom4);
            this.menuItemCom.MenuItems.Add(this.menuItemCom5);
            this.menuItemCom.Text = "Com Port";
            // 
            // menuItemCom1
            // 
            this.menuItemCom1.Text = "Com1";
            this.menuItemCom1.Click += new EventHandler(menuItemCom1_Click);
            // 
            // menuItemCom2
            // 
            this.menuItemCom2.Text = "Com2";
            this.menuItemCom2.Click += new EventHandler(menuItemCom2_Click);
            // 
            // menuItemCom3
            // 
            this.menuItemCom3.Text = "Com3";
            this.menuItemCom3.Click += new EventHandler(menuItemCom3_Click);
            // 
            // menuItemCom4
            // 
            this.menuItemCom4.Text = "Com4";
            this.menuItemCom4.Click += new EventHandler(menuItemCom4_Click);
            // 
            // menuItemCom5
            // 
            this.menuItemCom5.Checked = true;
            this.menuItemCom5.Text = "Com5";
            this.menuItemCom5.Click += new EventHandler(menuItemCom5_Click);
            // 
            // menuItemPath
            // 
            this.menuItemPath.MenuItems.Add(this.menuItemLoadPath);
            this.menuItemPath.MenuItems.Add(this.menuItemSavePath);
            this.menuItemPath.Text = "Path";
            // 
            // menuItemLoadPath
            // 
            this.menuItemLoadPath.Text = "Load Path";
            this.menuItemLoadPath.Click += new System.EventHandler(this.menuItemLoadPath_Click);
            // 
            // menuItemSavePath
            // 
            this.menuItemSavePath.Text = "Save Path";
            this.menuItemSavePath.Click += new System.EventHandler(this.menuItemSavePath_Click);
            // 
            // menuItemExit
            // 
            this.menuItemExit.Text = "Exit";
            this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
            // 
            // trackBar1
            // 
            this.trackBar1.AutoSize = false;
            this.trackBar1.Location = new System.Drawing.Point(3, 3);
            this.trackBar1.Maximum = 250;
            this.trackBar1.Minimum = 1;
            this.trackBar1.Name = "trackBar1";
            this.trackBar1.Size = new System.Drawing.Size(237, 17);
            this.trackBar1.TabIndex = 26;
            this.trackBar1.Value = 10;
            this.trackBar1.ValueChanged += new System.EventHandler(this.trackBar1_ValueChanged);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "";
            this.openFileDialog1.Filter = "PathFiles|*.path";
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.Filter = "PathFiles|*.path";
            // 
            // menuItemCenter
            // 
            this.menuItemCenter.Text = "Center";
            this.menuItemCenter.Click+=new EventHandler(menuItemCenter_Click);
            // 
            // Form1
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.ControlBox = false;
            this.Controls.Add(this.trackBar1);
            this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Menu = this.mainMenu1;
            this.Name = "Form1";
            this.Text = "GpsTracer";
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseUp);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseMove);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseDown);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form1_Paint);
            this.ResumeLayout(false);
        }
        #endregion
            
        public Form1()
        {
            InitializeComponent();
            m_graphics = this.CreateGraphics();
            m_rTh=new reader(m_port);
            // The map area begins at y 30, below the slider (placed at y 3, 17 high), and fills
            // the rest of the 240 by 320 client area, so the initial center is (120, 180).
            m_mapper = new Mapper(m_graphics,0,30,240,300);
            m_rTh.dataReceived+=new reader.DataReceivedEventHandler(parse);
            // Created even when logging is off; File.CreateText replaces any earlier file of this
            // name in the working directory.
            m_logSW = File.CreateText("GpsTracer.Log");
            
        }
        private void timer1_Tick(object sender, EventArgs e)
        {
           
        }
        /// <summary>
        /// The reader calls this once for each received line, and in reader.cs that call is made
        /// from its background thread, so logging and drawing run there.
        /// </summary>
        public void parse(String readed)
        {
            if (m_log)
            {
                m_logSW.WriteLine(readed);
                // Flushing after each line puts it on disk at once rather than when the writer's
                // buffer fills.
                m_logSW.Flush();
            }
            m_mapper.parseAndDraw(readed);
        }

        private void menuItemRunStop_Click(object sender, EventArgs e)
        {
            if(m_isRunning)
                m_rTh.stop();
            else
                m_rTh.start(m_isDemoMode);
            // If start throws, for example because the port can't be opened, these toggles are
            // skipped, so the item stays unchecked and the state stays stopped.
            menuItemRunStop.Checked = !menuItemRunStop.Checked;
            m_isRunning =!m_isRunning;
        }

        private void menuItem3_Click(object sender, EventArgs e)
        {
            
        }

        private void menuItemExit_Click(object sender, EventArgs e)
        {
            if (m_isRunning)
            {
                m_rTh.stop();
                System.Threading.Thread.Sleep(1000);
            }
            Application.Exit();
        }

        private void trackBar1_ValueChanged(object sender, EventArgs e)
        {
            if (m_mapper != null)
            {
                // The slider's range of 1 to 250 is the Mapper's divisor: at 10, a point 100 units
                // from the first fix is drawn 10 pixels from the center. The setter doesn't
                // redraw, so a full clearAndDraw follows.
                m_mapper.Scale = trackBar1.Value;
                m_mapper.clearAndDraw();
            }
        }
        private void menuItemDemo_Click(object sender, EventArgs e)
        {
            // Read only by the next Run, which passes it to reader.start.
            m_isDemoMode =!m_isDemoMode;
            ((MenuItem)sender).Checked = !((MenuItem)sender).Checked;
        }
        private void menuItemLog_Click(object sender, EventArgs e)
        {
            m_log = !m_log;
            menuItemLog.Checked = !menuItemLog.Checked;
        }
        Point touch;
        private void Form1_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_mapper != null && e.Button == MouseButtons.Left)
            {
                // Dragging from (100,100) to (110,95) passes (-10,5), and moveCenter subtracts it,
                // so the center moves by (+10,-5) and the route follows the pointer. draw only
                // adds undrawn segments and the red marker, so the full repaint waits for MouseUp.
                m_mapper.moveCenter(touch.X - e.X, touch.Y - e.Y);
                m_mapper.draw();
            }
            // Updated on every move, so each drag step is measured from the previous event, not
            // from MouseDown.
            touch.X = e.X;
            touch.Y = e.Y;
        }

        private void Form1_MouseDown(object sender, MouseEventArgs e)
        {
            touch.X = e.X;
            touch.Y = e.Y;
        }

        private void Form1_MouseUp(object sender, MouseEventArgs e)
        {
            
            // Applies the last movement before the full redraw draws the route in its final place.
            Form1_MouseMove(sender, e);
            m_mapper.clearAndDraw();
        }

        private void menuItemLoadPath_Click(object sender, EventArgs e)
        {
            // Stopping goes through the Run/Stop handler so that m_isRunning and the checkmark
            // change along with the reader.
            if (m_isRunning)
                menuItemRunStop_Click(sender, e);
            // Cancel leaves the current route unchanged.
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
                m_mapper.loadPath(openFileDialog1.FileName);
        }

        private void menuItemSavePath_Click(object sender, EventArgs e)
        {
            if (m_isRunning)
                menuItemRunStop_Click(sender, e);
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                m_mapper.savePath(saveFileDialog1.FileName);
        }

        private void menuItemCom1_Click(object sender, EventArgs e)
        {
            // Also sets the reader's static port name, which start reads only when it creates a
            // new port, so the choice applies from the next Run.
            m_port = reader.m_port = "COM1";
            comMenuItemUnchecker();
            ((MenuItem)sender).Checked = true;
        }

        private void menuItemCom2_Click(object sender, EventArgs e)
        {
            m_port = reader.m_port = "COM2";
            comMenuItemUnchecker();
            ((MenuItem)sender).Checked = true;
        }

        private void menuItemCom3_Click(object sender, EventArgs e)
        {
            m_port = reader.m_port = "COM3";
            comMenuItemUnchecker();
            ((MenuItem)sender).Checked = true;
        }

        private void menuItemCom4_Click(object sender, EventArgs e)
        {
            m_port = reader.m_port = "COM4";
            comMenuItemUnchecker();
            ((MenuItem)sender).Checked = true;
        }

        private void menuItemCom5_Click(object sender, EventArgs e)
        {
            m_port = reader.m_port = "COM5";
            comMenuItemUnchecker();
            ((MenuItem)sender).Checked = true;
        }
        /// <summary>
        /// Clearing all five before the sender is checked leaves exactly one port checked.
        /// </summary>
        private void comMenuItemUnchecker()
        {
            menuItemCom1.Checked = false;
            menuItemCom2.Checked = false;
            menuItemCom3.Checked = false;
            menuItemCom4.Checked = false;
            menuItemCom5.Checked = false;
        }

        private void menuItemCenter_Click(object sender, EventArgs e)
        {
            m_mapper.centerInTheMiddle();
        }

        private void Form1_Paint(object sender, PaintEventArgs e)
        {
            // Repaints the background and the whole route, because anything drawn through
            // CreateGraphics is lost when the form is repainted.
            m_mapper.clearAndDraw();
        }
    }
}
