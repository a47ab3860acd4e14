/*
 * Keeps a route as a list of integer points in ten-thousandths of a minute and draws it onto a
 * supplied Graphics, clipped to one rectangle. Each incoming NMEA line is shown in a strip at the
 * top of that rectangle, and a $GPRMC line that carries latitude and longitude adds a point. A
 * point's screen position is its offset from the first point, divided by the scale and added to a
 * movable center, with latitude on X and longitude on Y. Drawing is incremental: m_drawn marks the
 * first segment not yet drawn, and clearAndDraw repaints everything.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GpsTracer
{
    class Mapper
    {
        static Pen m_bgPen = new Pen(Color.LightBlue);
        static Pen m_gridPen=new Pen(Color.LightGray);
        /// <summary>
        /// Static fields initialize in text order, so m_bgPen already exists when this reads its
        /// color.
        /// </summary>
        static Brush m_bgBrush = new SolidBrush(m_bgPen.Color);
        static Pen m_linePen = new Pen(Color.MediumBlue); 
        static Pen m_pointPen = new Pen(Color.Blue);
        static Pen m_lastPointPen = new Pen(Color.Red);
        static Font m_font = new Font("Tahoma", 8f, FontStyle.Regular);
        static Brush m_fontBrush = new SolidBrush(Color.Blue);

        /// <summary>
        /// Fixes in the order received; index 0 is the anchor that is always drawn at m_center.
        /// </summary>
        List<Point> m_points;
        /// <summary>
        /// Screen position of the first point; moveCenter and centerInTheMiddle shift the whole
        /// route by changing it.
        /// </summary>
        Point m_center;
        private Graphics m_g;
        Rectangle m_clip;
        /// <summary>
        /// Index of the first point whose segment to the previous point is not yet on screen; it is
        /// never below 1, because point 0 has no predecessor.
        /// </summary>
        private int m_drawn=1;
        /// <summary>
        /// Route units per pixel; larger values shrink the route.
        /// </summary>
        private float m_scale=10;

        public Mapper(Graphics g,int x,int y,int width,int height)
        {
            m_points = new List<Point>();
            m_center = new Point(x + width/2, y + height/2);
            m_g = g;
            m_clip = new Rectangle(x,y,width,height);
            // Limits all later drawing through this Graphics to the map rectangle.
            m_g.Clip = new Region(m_clip);
            clearAndDraw();
        }
        public void parseAndDraw(string s)
        {
            string[] t = s.Split(',');
            m_g.FillRectangle(m_bgBrush,new Rectangle(m_clip.X,m_clip.Y+5,m_clip.Width,15));
            m_g.DrawString(s,m_font,m_fontBrush,new RectangleF(m_clip.X,m_clip.Y+5,m_clip.Width,15));
            // $GPGSV, $GPGSA and any other sentence only update the text strip.
            switch (t[0])
            {
                case "$GPRMC":
                    // In $GPRMC the fields at 3 and 5 are latitude and longitude, and the
                    // hemisphere letters at 4 and 6 are not read. A line with fewer than six
                    // fields throws here.
                    if (t[3].Length > 0 && t[5].Length > 0)
                        drawLatLong(t[3], t[5]);
                    break;
                case "$GPGSV":
                    break;
                case "$GPGSA":
                    break;
            }
        }
        public void drawLatLong(String latitude,String longitude)
        {
            Point p=new Point();
            // Needs at least 9 characters. The unit is a ten-thousandth of a minute, so for
            // "4340.1234": 1234 + 40*10000 + 43*600000 = 26201234.
            // Longitude is built the same way from its last 9 characters.
            p.X = Convert.ToInt32(latitude.Substring(latitude.Length - 4, 4));
            // Only the last two digits of the degrees are used, so "01112.5678" gives 5678 +
            // 12*10000 + 11*600000 = 6725678. Non-digits make Convert.ToInt32 throw a
            // FormatException.
            p.Y = Convert.ToInt32(longitude.Substring(longitude.Length - 4, 4));
            p.X += Convert.ToInt32(latitude.Substring(latitude.Length - 7, 2)) * 10000;
            p.Y += Convert.ToInt32(longitude.Substring(longitude.Length - 7, 2)) * 10000;
            p.X += Convert.ToInt32(latitude.Substring(latitude.Length - 9, 2)) * 600000;
            p.Y += Convert.ToInt32(longitude.Substring(longitude.Length - 9, 2)) * 600000;
            m_points.Add(p);
            draw();
        }
        public void draw()
        {
            float x = 0, x2 = 0, y = 0, y2 = 0;
            // The newest point is marked even when no new segment is drawn.
            if (m_points.Count > 0)
            {
                x = (m_points[m_points.Count - 1].X - m_points[0].X)/m_scale + m_center.X;
                y = (m_points[m_points.Count - 1].Y - m_points[0].Y)/m_scale + m_center.Y;
            }
            // Starts at m_drawn so segments already on screen are not drawn again. Each pass draws
            // the segment from point i-1 to i and a blue circle at i-1, which covers the red
            // marker drawn there earlier.
            for (int i = m_drawn; i < m_points.Count; i++)
            {
                
                x = (m_points[i].X - m_points[0].X)/m_scale + m_center.X;
                x2 =  (m_points[i - 1].X - m_points[0].X)/m_scale + m_center.X;
                y = (m_points[i].Y - m_points[0].Y)/m_scale + m_center.Y;
                y2 =(m_points[i - 1].Y - m_points[0].Y)/m_scale + m_center.Y;
                m_g.DrawLine(m_linePen, (int)x, (int)y, (int)x2, (int)y2);
                m_g.DrawEllipse(m_pointPen, new Rectangle((int)x2-2,(int)y2-2,4,4));
            }
            // The newest point is marked in red.
            m_g.DrawEllipse(m_lastPointPen, new Rectangle((int)x-2, (int)y-2, 4, 4));
            // Every segment up to the newest point is drawn now; the next one starts at the count.
            m_drawn = Math.Max(1, m_points.Count);
        }
        public float Scale
        {
            get { return m_scale; }
            set { m_scale = value; }
        }
        public void clearAndDraw()
        {
            // Resetting m_drawn to 1 makes draw repaint every segment onto the cleared background.
            m_g.FillRectangle(m_bgBrush, m_clip);m_drawn = 1;draw();
        }
        public void moveCenter(int x,int y)
        {
            // Callers pass the old pointer position minus the new one, so subtracting moves the
            // center with the pointer.
            m_center.X -= x;m_center.Y -= y;
        }
        public void centerInTheMiddle()
        {
            int i = m_points.Count;
            if (i == 0)
                return;
            // Places the newest point at the middle of the clip: with a clip of (0,30,240,300), a
            // newest point 500 units from the first and a scale of 10, center.X = 120 - 50 = 70,
            // and draw puts that point at 50 + 70 = 120.
            m_center.X = m_clip.X + m_clip.Width / 2 - (int)((m_points[i - 1].X - m_points[0].X) / m_scale);
            m_center.Y = m_clip.Y + m_clip.Height / 2 - (int)((m_points[i - 1].Y - m_points[0].Y) / m_scale);
            clearAndDraw();
        }
        public void loadPath(String filename)
        {
            using (System.IO.StreamReader sr = new System.IO.StreamReader(filename))
            {
                // The list is cleared before reading, so a bad number that makes Convert.ToInt32
                // throw leaves a partial route. A missing final Y line reads as null, which
                // Convert.ToInt32 turns into 0.
                m_points.Clear();
                Point p = new Point();
                while (!sr.EndOfStream)
                {
                    p.X = Convert.ToInt32(sr.ReadLine());
                    p.Y  = Convert.ToInt32(sr.ReadLine());
                    m_points.Add(p);
                }
                m_drawn = 1;
            }
            clearAndDraw();
        }
        public void savePath(String filename)
        {
            // Overwrites any existing file, writing X then Y on separate lines for each point, the
            // layout loadPath reads back.
            System.IO.StreamWriter sr = new System.IO.StreamWriter(filename);
            foreach (Point p in m_points)
            {
                sr.WriteLine(Convert.ToString(p.X));
                sr.WriteLine(Convert.ToString(p.Y));
            }
            sr.Flush();
            sr.Close();
        }
    }
}
