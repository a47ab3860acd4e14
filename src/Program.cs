/*
 * Starts the message loop with the main form; Application.Run returns when the form closes or
 * Application.Exit is called.
 */
using System;
using System.Windows.Forms;

namespace GpsTracer
{
    static class Program
    {
        /// <summary>
        /// Application's entry point 
        /// </summary>
        [MTAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
