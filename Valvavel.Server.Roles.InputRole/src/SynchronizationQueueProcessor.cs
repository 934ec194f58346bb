using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using log4net;

namespace Valvavel.Server.Roles.InputRole
{
    /// <summary>
    /// The class implies consequent processing of all actions requested by DataSource importers.
    /// All modules work independently from each other and so events are coming from different treads.
    /// To synchronize their work all delegates are added into the synchronization queue and processed sequentially in the same single thread.
    /// </summary>
    public class SynchronizationQueueProcessor
    {
        /// <summary>
        /// Runs queued actions one at a time on whichever thread calls Start, in the order they
        /// were enqueued.
        /// </summary>
        private readonly ILog _logger;
        private readonly Queue<Action> _delegatesQueue;

        private bool _isProcessing;

        public SynchronizationQueueProcessor(Queue<Action> delegatesQueue)
        {
            _delegatesQueue = delegatesQueue;
            _logger = LogManager.GetLogger(typeof(SynchronizationQueueProcessor));
        }

        /// <summary>
        /// Starts the processing loop of the sequential queue (no new thread is created).
        /// When new action request is added (from datasource importers), the loop executes next possible task.
        /// Methods Start and Stop should be called in the same main thread.
        /// </summary>
        public void Start()
        {
            _isProcessing = true; // stop processing flag
			while (_isProcessing)
            {
				// When idle the loop polls every 5 seconds, so a newly queued action can wait up
				// to 5 seconds, and Stop can take up to 5 seconds to end the loop.
				if (_delegatesQueue.Count == 0)
                {
                    Task.Delay(TimeSpan.FromSeconds(5)).Wait();
                }
                else
                {
                    // The action is peeked and only dequeued after it runs, so it stays at the
                    // head of the queue while it is executing. The queue is shared with the plugins'
                    // threads, so every access to it is under a lock on it.
                    Action actionDelegate;
                    lock (_delegatesQueue) actionDelegate = _delegatesQueue.Peek();
                    if (actionDelegate != null)
					{
                        try
                        {
                            actionDelegate.Invoke();
                        }
                        catch (Exception e)
                        {
                            _logger.Error(e);
                        }
                        finally
                        {
                            // Dequeued in finally so a throwing action is still removed and cannot
                            // block the queue forever.
                            lock (_delegatesQueue) _delegatesQueue.Dequeue();
                        }
					}
					else
					{
                        _logger.Warn($"The synchronization queue contain null reference to the action.");
                        lock (_delegatesQueue) _delegatesQueue.Dequeue();
					}
				}
            }
        }

        /// <summary>
        /// Stops the processing loop from the main thread.
        /// </summary>
        public void Stop()
        {
            // Only clears the flag; an action already running finishes and the loop exits on its
            // next check.
            _isProcessing = false;
        }
    }
}
