using System.Collections.Concurrent;
using System.Threading;
using Xunit;

namespace QuareNia.Tests
{
   /// <summary>
   /// A context that keeps what is posted to it, standing in for the window's thread
   /// </summary>
   class KeepingContext : SynchronizationContext
   {
      public BlockingCollection<SendOrPostCallback> m_Posted = new BlockingCollection<SendOrPostCallback>();

      public override void Post(SendOrPostCallback Callback, object State)
      {
         m_Posted.Add(Callback);
      }
   }

   public class GraphTests
   {
      static QuareNiaGraph_WithEventsThread OpenOn(SynchronizationContext Context)
      {
         QuareNiaGraph_WithEventsThread Graph = new QuareNiaGraph_WithEventsThread();
         SynchronizationContext Previous = SynchronizationContext.Current;
         SynchronizationContext.SetSynchronizationContext(Context);
         try
         {
            Assert.True(Graph.GetStandardDirectShowInterfaces());
         }
         finally
         {
            SynchronizationContext.SetSynchronizationContext(Previous);
         }
         return Graph;
      }

      /// <summary>
      /// Closes on a thread of its own, so that a hang fails the test rather than holding up the run
      /// </summary>
      static void CloseWithin(QuareNiaGraph_WithEventsThread Graph)
      {
         Thread Closer = new Thread(Graph.CloseInterfaces);
         Closer.IsBackground = true;
         Closer.Start();
         Assert.True(Closer.Join(5000));
      }

      [Fact]
      public void EndOfStreamPostsRestartThatRunsTheGraphAgain()
      {
         KeepingContext Context = new KeepingContext();
         QuareNiaGraph_WithEventsThread Graph = OpenOn(Context);
         SendOrPostCallback Restart;

         Graph.RunGraph();
         Assert.True(Context.m_Posted.TryTake(out Restart, 5000));
         // The restart runs the graph again, so its end posts again
         Restart(null);
         Assert.True(Context.m_Posted.TryTake(out Restart, 5000));
         CloseWithin(Graph);
         // Opened with no context, the end of stream is still handled and the thread lives on
         Graph = OpenOn(null);
         Graph.RunGraph();
         Thread.Sleep(1500);
         CloseWithin(Graph);
      }

      [Fact]
      public void CloseEndsTheEventThreadAndIsSafeWhenNeverOpened()
      {
         QuareNiaGraph_WithEventsThread Graph = OpenOn(new KeepingContext());

         CloseWithin(Graph);
         // A restart that arrives after the close does nothing
         Graph.RunGraph();
         new QuareNiaGraph_WithEventsThread().CloseInterfaces();
      }
   }
}
