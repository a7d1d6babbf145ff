using System.Runtime.InteropServices;

namespace Utils
{
	/// <summary>
	/// High Performance Timer based off of code found here:
	/// http://www.codeproject.com/dotnet/HighResTimer.asp
	/// </summary>
	public class HighPerfTimer
	{
		[DllImport("Kernel32.dll")] 
		private static extern bool QueryPerformanceCounter(out long lpPerformanceCount); 

		[DllImport("Kernel32.dll")] 
		private static extern bool QueryPerformanceFrequency(out long lpFrequency); 

		public HighPerfTimer()
		{
			m_started = false;
		}

		/// <summary>
		/// The frequency is read again on each Start, and restarting discards the earlier start
		/// count.
		/// </summary>
		public void Start()
		{
			m_started = true;

			//get the frequency of the counter
			QueryPerformanceFrequency(out m_freq);

			//get the start count
			QueryPerformanceCounter(out m_startCount);
		}

		public void Stop()
		{
			if(m_started)
			{
				long mStopCount = 0;
				//get the stop count
				QueryPerformanceCounter(out mStopCount); 

				//calculate the total amount of elapsed time in ms, us and s
				long mElapsedCount = mStopCount - m_startCount;
				// Integer maths: 25,000,000 counts at 10,000,000 per second gives 2500 ms.
				m_elapsedTime_ms=(1000 * mElapsedCount) / m_freq;
				m_elapsedTime_us=(1000000 * mElapsedCount) / m_freq;
				m_elapsedTime_s=(float)mElapsedCount / m_freq;

				m_started=false;
			}
		}
		/////////////////////////////////////////////////////////////////////////
		//returns the total number of elapsed seconds.
		///////////////////////////////////////
		public double ElapsedS 
		{
			get
			{
				return m_elapsedTime_s;
			}
		}
		/////////////////////////////////////////////////////////////////////////
		//returns the total number of elapsed milliseconds.  Almost certainly the
		//property you want to use.  Microseconds are just a little too accurate
		///////////////////////////////////////
		public long ElapsedMS 
		{
			get
			{
				// Updated only by Stop, so while the timer runs this still returns the previous
				// result.
				return m_elapsedTime_ms;
			}
		}
		//////////////////////////////////////////////////////////////////
		//returns the total number of elapsed microseconds
		////
		public long ElapsedUS
		{
			get
			{
				return m_elapsedTime_us;
			}
		}
		//////////////////////////////////////////////////////////////////
		//returns the total number of milliseconds the timer has had on the stop watch
		////
		public long GetTotal()
		{
			long mTotal;
			// Unlike the Elapsed properties, this gives a live reading while the timer is running.
			if(!m_started)
			{
				mTotal=m_elapsedTime_ms;
			}
			else
			{
				long mStopCount;
				QueryPerformanceCounter(out mStopCount);
				long mElapsedCount=mStopCount-m_startCount;
				mTotal=(1000*mElapsedCount) / m_freq;
			}
			return mTotal;
		}

		#region Class Members

		long 
			m_startCount;
		long
			m_elapsedTime_ms;
		long 
			m_elapsedTime_us;
		float 
			m_elapsedTime_s;

		long
			m_freq;

		bool
			m_started;

		#endregion
	}
}
