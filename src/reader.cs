using System;
using System.IO.Ports;
using System.Threading;

namespace GpsTracer
{
    public class reader
    {
        /// <summary>
        /// These fields are static, so every reader instance shares one thread, port and run flag.
        /// </summary>
        static Thread m_th=null;
        static bool m_run=false;
        static SerialPort m_serialPort1;
        static public String m_readed="";
        static public String m_port;
        static bool m_demo;
        public delegate void DataReceivedEventHandler(String data);
        public event DataReceivedEventHandler dataReceived;
        public reader(String port)
        {
            m_port = port;
        }
        public void start(bool demo) 
        {
            m_demo = demo;
            if (m_th == null)
            {
                // The port is created at each start, with the name chosen last, and opened here, so
                // that a port that can't be opened fails in the caller and not in the thread.
                if (!demo)
                {
                    m_serialPort1 = new SerialPort(m_port);
                    m_serialPort1.Open();
                }
                m_th = new Thread(new ThreadStart(this.methodTh));
            }
            m_run = true;
            m_th.Start();
        }
        public void stop() 
        { 
            m_run = false;
            // Gives the loop time to see m_run cleared before the port is closed.
            Thread.Sleep(500);
            if(!m_demo && m_serialPort1 != null)
                m_serialPort1.Close();
            if (m_th != null)
            {
                m_th.Abort();
                m_th = null;
            }
        }
        private void methodTh()
        {
            while (m_run)
            {
                if (m_demo)
                {
                    // The demo sends one fix a second; a receiver is read as fast as it sends.
                    Thread.Sleep(1000);
                    dataReceived(randomString());
                }
                else
                {
                    // ReadLine blocks until a newline arrives from the port. When stop closes the
                    // port, a read still waiting fails, and that ends the loop.
                    try
                    {
                        m_readed = m_serialPort1.ReadLine();
                    }
                    catch (Exception)
                    {
                        if (m_run)
                            throw;
                        break;
                    }
                    if (m_readed.Length > 0)
                        dataReceived(m_readed);
                }
            }
        }
        private String randomString()
        {
            Random r = new Random();
            // Builds random digits so successive simulated positions differ slightly.
            String g = (int)(r.NextDouble() * 10.0 - 1) + "" + (int)(r.NextDouble() * 10.0 - 1) + "" + (int)(r.NextDouble() * 10.0 - 1) + "" + (int)(r.NextDouble() * 10.0 - 1), g2 = (int)(r.NextDouble() * 10.0 - 1) + "" + (int)(r.NextDouble() * 10.0 - 1) + "" + (int)(r.NextDouble() * 10.0 - 1) + "" + (int)(r.NextDouble() * 10.0 - 1), lat = (int)(r.NextDouble() * 1.0 - 1) + "", lon = (int)(r.NextDouble() * 1.0 - 1) + "";
            return "$GPRMC,170111,A,434" + lat + "." + g + ",N,0111" + lon + "." + g2 + ",W,000.0,360.0,060199,017.5,W*73";
        }
    }
}
