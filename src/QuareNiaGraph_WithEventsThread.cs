using System;
using DirectShowLib;
using Microsoft.Win32.SafeHandles;
using System.Threading;

namespace QuareNia
{
   /// <summary>
   /// Event notification with thread that waits for an event and generates event to render thread
   /// </summary>
   public class QuareNiaGraph_WithEventsThread : QuareNiaBaseGraph
   {
      AutoResetEvent m_WaitEventCompleted;       // Thread end event
      AutoResetEvent m_WaitThread;               // Wait for the event thread to
                                          // register itself with the class
      Thread m_EventThread = null;             // Thread object

      //  This is the value of the handle that will be waited
      //  on: the handle of the event posted by DirectShow.  Note that
      //  this handle could be opened in-process on some other thread, and the
      //  same behavior would occur.
      SafeWaitHandle m_NotificationHandle;

      #region Public overloaded functions
      public new bool GetStandardDirectShowInterfaces()
      {
         bool BuildSuccess = base.GetStandardDirectShowInterfaces();

         if (BuildSuccess)
         {
            // This is the event handle we will register with the
            // thread to have windows notify the thread when an event is ready
            IntPtr NotificationRawHandle;
            m_mediaEventEx.GetEventHandle(out NotificationRawHandle);

            // ownsHandle is false because the handle belongs to the graph's event interface, so
            // disposing this wrapper never closes it; it stays valid only while that interface
            // lives.
            m_NotificationHandle = new SafeWaitHandle(NotificationRawHandle, false);


            // Create and start the thread that will wait for Windows notification
            m_EventThread = new Thread(new ParameterizedThreadStart(WaitForEvent));
            m_WaitEventCompleted = new AutoResetEvent(false);
            m_WaitThread = new AutoResetEvent(false);
            // The caller's SynchronizationContext is captured here, on the calling thread, so
            // restarts can later be posted back to it; if it has none they go to the thread pool.
            m_EventThread.Start(SynchronizationContext.Current ?? new SynchronizationContext());

            // Wait until the thread WaitForEvent is running and alertable
            m_WaitThread.WaitOne();
         }

         return BuildSuccess;
      }

      public new void CloseInterfaces()
      {
         // The thread exists only when interface setup succeeded, so this check decides whether
         // there is a thread to stop.
         if (m_mediaEventEx != null)
         {
            // Tell the event thread to end
            m_WaitEventCompleted.Set();
            // Thread will now signal us when it is complete so we wait
            m_WaitThread.WaitOne();
         }
         base.CloseInterfaces();
      }

      public void WaitForEvent(object context)
      {
         // Signal that the thread is in working order
         m_WaitThread.Set();

         SynchronizationContext CurrentContext = (SynchronizationContext)context;
         // The handle is replaced on the next line, so the initial state of this event only
         // matters through the handle that replaces it.
         AutoResetEvent GraphEvent = new AutoResetEvent(true);
         GraphEvent.SafeWaitHandle = m_NotificationHandle;

         // Define an array of events, namely the two that we want windows
         // to notify us about
         WaitHandle[] events = new WaitHandle[] { GraphEvent, m_WaitEventCompleted };

         // Controlling loop
         bool quit = false;
         int Signalled;
         while (!quit)
         {
            //  Wait for an object to become signalled
            Signalled = WaitHandle.WaitAny(events, Timeout.Infinite, false);
            // Index 0 is the graph handle; any other result, here only the end event at index 1,
            // ends the loop.
            switch (Signalled)
            {
               case 0:
                  //  Call to DirectShow event code
                  HandleGraphEventFromThread(CurrentContext);
                  break;
               default:
                  //  For thread end
                  quit = true;
                  break;
            }
         }

         // Signal thread clean exit.  This release the CloseInterfaces
         // which waits for clean exit of the thread
         m_WaitThread.Set();
      }
      #endregion

      /// <summary>
      /// Runs on the event thread, so anything touching the graph's running state is posted rather
      /// than called directly.
      /// </summary>
      private void HandleGraphEventFromThread(SynchronizationContext Context)
      {
         //  Method that processes one event from the queue and
         // invokes the chosen function on the main thread if needed
         bool Restart = HandleGraphEvent();

         // OK, just need to marshal back and restart the graph
         if (Restart && m_GraphCanRun)
         {
            // Post returns without waiting, so the event thread keeps waiting while the restart
            // runs later on the captured thread.
            Context.Post(delegate
            {
               // This restarts the graph on the original thread
               RunGraph();
            }, null);
         }
      }
   }
}
