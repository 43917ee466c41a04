using System;
using DirectShowLib;

namespace QuareNia
{
   /// <summary>
   /// Filter graph with its control and event interfaces: builds, runs, handles events and closes
   /// </summary>
   public class QuareNiaBaseGraph
   {
      protected IMediaControl m_mediaControl = null;     // Runs and stops the graph
      protected IMediaEventEx m_mediaEventEx = null;     // The graph's event queue
      protected bool m_GraphCanRun = false;              // Whether the last Run succeeded

      public bool GetStandardDirectShowInterfaces()
      {
         FilterGraph Graph = new FilterGraph();
         m_mediaControl = Graph as IMediaControl;
         m_mediaEventEx = Graph as IMediaEventEx;
         return m_mediaControl != null && m_mediaEventEx != null;
      }

      /// <summary>
      /// Runs the graph from its start
      /// </summary>
      public void RunGraph()
      {
         // A restart posted just before a close can still arrive
         if (m_mediaControl == null)
         {
            return;
         }
         m_mediaControl.Stop();
         m_GraphCanRun = m_mediaControl.Run() >= 0;
      }

      /// <summary>
      /// Takes every waiting event; returns true when the stream ended and the graph is to restart
      /// </summary>
      public bool HandleGraphEvent()
      {
         bool Restart = false;
         EventCode Code;
         IntPtr Param1, Param2;

         // A failure code means the queue is empty
         while (m_mediaEventEx.GetEvent(out Code, out Param1, out Param2, 0) >= 0)
         {
            if (Code == EventCode.Complete)
            {
               Restart = true;
            }
            m_mediaEventEx.FreeEventParams(Code, Param1, Param2);
         }
         return Restart;
      }

      public void CloseInterfaces()
      {
         if (m_mediaControl != null)
         {
            m_mediaControl.Stop();
         }
         m_GraphCanRun = false;
         m_mediaControl = null;
         m_mediaEventEx = null;
      }
   }
}
