/*
 * Times intervals with the Windows high-resolution performance counter, keeping all state in
 * static fields shared by every caller. Start reads the counter frequency and a start tick, Stop
 * records an end tick, and Duration turns the tick difference into seconds.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;


namespace StopWatcher {
	public static class StopWatch
	{
		#region import
		
		[DllImport("kernel32.dll")]
		static private extern bool QueryPerformanceCounter(out long lpPerformanceCount);
		
		[DllImport("kernel32.dll")]
		static private extern bool QueryPerformanceFrequency(out long lpFrequency);
		
		#endregion
		
		#region externe Funktion mit privaten Daten
		
		static private long startTime = 0;
		
		static private long stopTime = 0;
		
		static private long freq;
		
		static public void Start()
		{
			startTime = 0;
			stopTime = 0;
			
			//Let Windows do its work...
			Thread.Sleep(0);
			
			// freq is set only here, so until Start runs it stays 0 and both duration properties
			// divide by zero, giving infinity or NaN rather than throwing.
			if (QueryPerformanceFrequency(out freq) == false)
				MessageBox.Show("StopWatch not supported!");
			
			QueryPerformanceCounter(out startTime);
		}
		
		static public void Stop()
		{
			QueryPerformanceCounter(out stopTime);
		}
		
		static public double Duration
		{
			// For example, 3,000,000 ticks at a frequency of 10,000,000 gives 0.3 seconds.
			get{ return (double)(stopTime - startTime) / (double)freq; }
		}
		
		static public void StopAndShow()
		{
			Stop();
			MessageBox.Show(Convert.ToString(Duration));
		}
		
		static public double ActualDuration
		{
			get
			{ 
				long CurrentTime = 0;
				// Reads the counter live and leaves stopTime untouched, so this works while timing
				// is still running.
				QueryPerformanceCounter(out CurrentTime);
				
				return (double)(CurrentTime - startTime) / (double)freq; 
			}
		}
		
		#endregion
	}
}
