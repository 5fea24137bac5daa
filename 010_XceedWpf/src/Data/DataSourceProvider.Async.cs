/*
 * Runs queued query actions one at a time, first in, first out, each keyed by an IAsyncResult id.
 * Only the entry at the head of the linked list is running. Enqueue starts a task when it is the
 * only entry, Dequeue of the head starts the next one, and Restart runs the head again. Cancel
 * only flags an entry: the runner then skips it when it reaches the head, and IsCanceled reports
 * it as canceled. Before starting a task the runner may wait on a DispatcherTimer, so that starts
 * are at least the throttler's QueryRequestInterval apart.
 */
namespace Xceed.Wpf.Data
{
  using System;
  using System.Collections.Generic;


  partial class DataSourceProvider
  {
    #region RetryAttempt Class

    /// <summary>
    /// Counts how many times one call has been retried. The count starts at 0 and stops at
    /// int.MaxValue instead of wrapping to a negative number.
    /// </summary>
    private class RetryAttempt
    {
      internal RetryAttempt()
      {
        this.Count = 0;
      }

      internal int Count
      {
        get;
        private set;
      }

      internal void Increment()
      {
        if( this.Count == int.MaxValue )
          return;

        this.Count++;
      }
    }

    #endregion

    #region ScheduleTask Class

    /// <summary>
    /// Pairs a task id with the action to run. Cancellation is one-way: nothing clears IsCanceled
    /// once Cancel has set it.
    /// </summary>
    private class ScheduleTask
    {
      internal ScheduleTask( IAsyncResult taskId, Action task )
      {
        if( taskId == null )
          throw new ArgumentNullException( "taskId" );

        if( task == null )
          throw new ArgumentNullException( "task" );

        this.Id = taskId;
        this.Task = task;
        this.IsCanceled = false;
      }

      internal IAsyncResult Id
      {
        get;
        private set;
      }

      internal Action Task
      {
        get;
        private set;
      }

      internal bool IsCanceled
      {
        get;
        private set;
      }

      internal void Cancel()
      {
        this.IsCanceled = true;
      }
    }

    #endregion

    #region TaskScheduler Class

    /// <summary>
    /// The throttler may be null, for example when the provider does not implement
    /// IAsyncDataSourceProvider. In that case InvokeTask never waits between tasks.
    /// </summary>
    private class TaskScheduler
    {
      internal TaskScheduler( IAsyncDataSourceProvider throttler )
      {
        m_throttler = throttler;
      }

      /// <summary>
      /// Reads the head entry without checking. Callers must first make sure the queue is not
      /// empty.
      /// </summary>
      private ScheduleTask CurrentTask
      {
        get
        {
          return m_queue.First.Value;
        }
      }

      private static bool IsSameTask( ScheduleTask scheduledTask, IAsyncResult taskId )
      {
        return ( ( scheduledTask != null ) && ( scheduledTask.Id == taskId ) );
      }

      private bool IsCurrentTask( IAsyncResult taskId )
      {
        if( m_queue.Count <= 0 )
          return false;

        return IsSameTask( this.CurrentTask, taskId );
      }

      private ScheduleTask Find( IAsyncResult taskId )
      {
        if( m_queue.Count <= 0 )
          return null;

        foreach( ScheduleTask item in m_queue )
        {
          if( IsSameTask( item, taskId ) )
            return item;
        }

        return null;
      }

      private bool Contains( IAsyncResult taskId )
      {
        return ( this.Find( taskId ) != null );
      }

      /// <summary>
      /// Removes every entry carrying the id, not only the first. The next node is read before
      /// Remove because a removed node no longer links into the list. Returns false when nothing
      /// matched.
      /// </summary>
      private bool RemoveTask( IAsyncResult taskId )
      {
        if( m_queue.Count <= 0 )
          return false;

        bool removed = false;

        var currentItemNode = m_queue.First;

        while( currentItemNode != null )
        {
          if( IsSameTask( currentItemNode.Value, taskId ) )
          {
            var nextItemNode = currentItemNode.Next;
            m_queue.Remove( currentItemNode );
            removed = true;
            currentItemNode = nextItemNode;
          }
          else
          {
            currentItemNode = currentItemNode.Next;
          }
        }

        return removed;
      }

      /// <summary>
      /// Drops canceled entries at the head and runs the first live task outside the lock,
      /// recording its start tick. The delay is QueryRequestInterval minus the time since the last
      /// start. For example, with a 500 ms interval and 120 ms elapsed, the timer waits 380 ms;
      /// with 600 ms elapsed, the result is -100 and the task starts at once. The first task ever
      /// run has no recorded tick and starts immediately.
      /// </summary>
      private void InvokeTask()
      {
        // Task to be run.
        Action startTask = delegate ()
        {
          // Find the next task to run.
          Action nextTaskToRun = null;

          // Only the queue scan is locked. The task itself runs after the lock is released, so it
          // can call Enqueue, Restart or Dequeue without the lock being held for its whole
          // duration.
          lock( m_lock )
          {
            while( m_queue.Count > 0 )
            {
              var task = this.CurrentTask;

              if( task.IsCanceled )
              {
                m_queue.RemoveFirst();
              }
              else
              {
                nextTaskToRun = task.Task;
                break;
              }
            }
          }

          if( nextTaskToRun != null )
          {
            // Update information about the last query.
            m_lastTickCount = Environment.TickCount;

            // Invoke the task.
            nextTaskToRun();
          }
        };

        // Milliseconds before the query should be sent to the server in ms.
        int intervalBeforeBeingSent = 0;

        // Get the tick count.
        if( ( m_throttler != null ) && m_lastTickCount.HasValue )
        {
          // Calculate the interval between the last query and the next query.
          int numberMilliseconds = Convert.ToInt32( m_throttler.QueryRequestInterval.TotalMilliseconds );
          int elapsed = Environment.TickCount - m_lastTickCount.Value;
          intervalBeforeBeingSent = numberMilliseconds - elapsed;
        }

        if( intervalBeforeBeingSent > 0 )
        {
          // Create the timer.
          var startTaskTimer = new System.Windows.Threading.DispatcherTimer
          {
            Interval = new TimeSpan( 0, 0, 0, 0, intervalBeforeBeingSent )
          };

          // One-shot timer: the handler stops the timer before starting the task, so the task runs
          // only once.
          startTaskTimer.Tick += delegate ( object sender, EventArgs e )
          {
            ( ( System.Windows.Threading.DispatcherTimer )sender ).Stop();
            startTask();
          };

          // Start the timer.
          startTaskTimer.Start();
        }
        else
        {
          // No need to wait before starting the query.
          startTask();
        }
      }

      /// <summary>
      /// Returns false, and queues nothing, when the id is already queued. The new task is started
      /// here only when it is the sole entry; otherwise it waits until the entries ahead of it are
      /// dequeued.
      /// </summary>
      internal bool Enqueue( IAsyncResult taskId, Action task )
      {
        if( taskId == null )
          throw new ArgumentNullException( "taskId" );

        if( task == null )
          throw new ArgumentNullException( "task" );

        bool invokeTask = false;

        lock( m_lock )
        {
          // Return false if a task with the same id already exists.
          if( this.Contains( taskId ) )
            return false;

          // Add the task to the end of the queue.
          var scheduleTask = new ScheduleTask( taskId, task );
          m_queue.AddLast( scheduleTask );

          // Execute the first task in the queue.
          invokeTask = ( m_queue.Count == 1 );
        }

        // Execute the task out the lock.
        if( invokeTask )
        {
          this.InvokeTask();
        }

        return true;
      }

      /// <summary>
      /// Runs the head task again, for example after an error the handler chose to retry. A null id
      /// or an empty queue returns false. A non-head id throws. The entry is put back at the front,
      /// and InvokeTask applies the usual throttle delay.
      /// </summary>
      internal bool Restart( IAsyncResult taskId )
      {
        lock( m_lock )
        {
          // Return false if the queue is empty.
          if( ( taskId == null ) || ( m_queue.Count <= 0 ) )
            return false;

          if( !this.IsCurrentTask( taskId ) )
            throw new InvalidOperationException( "An attempt was made to restart a task that has not been started yet." );

          // Grab the ScheduleTask and remove it from the queue.
          var currentTask = this.CurrentTask;

          this.RemoveTask( taskId );

          // Add the task to the top of the queue.
          m_queue.AddFirst( currentTask );
        }

        this.InvokeTask();

        return true;
      }

      /// <summary>
      /// The next task is started only when the removed entry was the head and entries remain.
      /// Removing a waiting entry starts nothing. Returns whether anything was removed.
      /// </summary>
      internal bool Dequeue( IAsyncResult taskId )
      {
        bool removed = false;
        bool invokeTask = false;

        lock( m_lock )
        {
          // Return false if the queue is empty.
          if( ( taskId == null ) || ( m_queue.Count <= 0 ) )
            return false;

          // Check if it is the current task.
          bool isCurrentTask = IsSameTask( this.CurrentTask, taskId );

          removed = this.RemoveTask( taskId );

          invokeTask = ( isCurrentTask && m_queue.Count > 0 );
        }

        // Execute the task out the lock.
        if( invokeTask )
        {
          this.InvokeTask();
        }

        return removed;
      }

      /// <summary>
      /// Reports true for a null id or an id no longer in the queue, so a finished and dequeued
      /// task also counts as canceled.
      /// </summary>
      internal bool IsCanceled( IAsyncResult taskId )
      {
        if( taskId == null )
          return true;

        lock( m_lock )
        {
          var scheduleTask = this.Find( taskId );

          return ( scheduleTask != null ) ? scheduleTask.IsCanceled : true;
        }
      }

      /// <summary>
      /// Only flags the entry. A task that is already running keeps running. Returns false when the
      /// id is not queued.
      /// </summary>
      internal bool Cancel( IAsyncResult taskId )
      {
        if( taskId == null )
          return false;

        lock( m_lock )
        {
          var scheduleTask = this.Find( taskId );

          if( scheduleTask != null )
          {
            scheduleTask.Cancel();
            return true;
          }

          return false;
        }
      }

      private IAsyncDataSourceProvider m_throttler;
      private LinkedList<ScheduleTask> m_queue = new LinkedList<ScheduleTask>();
      private object m_lock = new object();
      /// <summary>
      /// Environment.TickCount at the last task start; null until a task has run.
      /// </summary>
      private int? m_lastTickCount;
    }
    #endregion
  }
}
