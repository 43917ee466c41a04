using System;
using System.Windows.Forms;

namespace QuareNia
{
   static class Program
   {
      /// <summary>
      /// Shows the window and runs the graph on its thread until the window closes
      /// </summary>
      [STAThread]
      static void Main()
      {
         QuareNiaGraph_WithEventsThread Graph = new QuareNiaGraph_WithEventsThread();
         Form MainForm = new Form();
         MainForm.Text = "QuareNia";

         // Load runs on the window's thread, whose context the event thread posts restarts to
         MainForm.Load += delegate
         {
            if (Graph.GetStandardDirectShowInterfaces())
            {
               Graph.RunGraph();
            }
         };
         MainForm.FormClosed += delegate
         {
            Graph.CloseInterfaces();
         };
         Application.Run(MainForm);
      }
   }
}
