// Stand-in for DirectShow and its DirectShowLib interop, which exist only on Windows: a graph
// with no filters whose stream lasts one second.  On Windows the real ones take its place.
using System;
using System.Collections.Generic;
using System.Threading;

namespace DirectShowLib
{
   public enum EventCode
   {
      Complete = 0x01
   }

   public interface IMediaControl
   {
      int Run();
      int Stop();
   }

   public interface IMediaEventEx
   {
      int GetEventHandle(out IntPtr hEvent);
      int GetEvent(out EventCode lEventCode, out IntPtr lParam1, out IntPtr lParam2, int msTimeout);
      int FreeEventParams(EventCode lEvCode, IntPtr lParam1, IntPtr lParam2);
   }

   public class FilterGraph : IMediaControl, IMediaEventEx
   {
      const int E_ABORT = unchecked((int)0x80004004);
      Queue<EventCode> m_Events = new Queue<EventCode>();                // Waiting events
      ManualResetEvent m_EventsWaiting = new ManualResetEvent(false);    // Set while events wait
      Timer m_StreamEnd = null;                                          // Pending end of stream

      public int Run()
      {
         Console.WriteLine("FilterGraph stand-in: Run on thread " + Thread.CurrentThread.ManagedThreadId);
         lock (m_Events)
         {
            // This timer is handed itself as its state
            m_StreamEnd = new Timer(EndStream);
            m_StreamEnd.Change(1000, Timeout.Infinite);
         }
         return 0;
      }

      public int Stop()
      {
         lock (m_Events)
         {
            if (m_StreamEnd != null)
            {
               m_StreamEnd.Dispose();
               m_StreamEnd = null;
            }
         }
         return 0;
      }

      void EndStream(object Fired)
      {
         lock (m_Events)
         {
            // A timer that was stopped or replaced may still fire once
            if (Fired != m_StreamEnd)
            {
               return;
            }
            m_StreamEnd = null;
            m_Events.Enqueue(EventCode.Complete);
            m_EventsWaiting.Set();
         }
      }

      public int GetEventHandle(out IntPtr hEvent)
      {
         hEvent = m_EventsWaiting.SafeWaitHandle.DangerousGetHandle();
         return 0;
      }

      public int GetEvent(out EventCode lEventCode, out IntPtr lParam1, out IntPtr lParam2, int msTimeout)
      {
         lParam1 = IntPtr.Zero;
         lParam2 = IntPtr.Zero;
         lock (m_Events)
         {
            if (m_Events.Count == 0)
            {
               lEventCode = 0;
               m_EventsWaiting.Reset();
               return E_ABORT;
            }
            lEventCode = m_Events.Dequeue();
            return 0;
         }
      }

      public int FreeEventParams(EventCode lEvCode, IntPtr lParam1, IntPtr lParam2)
      {
         return 0;
      }
   }
}
