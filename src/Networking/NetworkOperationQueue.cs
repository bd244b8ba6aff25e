/*
 * A lock-guarded FIFO queue that releases one operation at a time. DequeueOperation hands out an
 * item and marks the queue InProgress. Further dequeues then return false until OperationExecuted
 * sets it back to Idle. Every enqueue notifies the listeners.
 */
using System;
using System.Collections.Generic;
using System;

namespace Networking
{
    public class NetworkOperationQueue<T>
    {   
        public delegate void DidEnqueueOperation(); 
        public event DidEnqueueOperation DidEnqueueOperationListeners;

        private Queue<T> _queue; 
        private readonly Object _syncLock = new Object();
        /// <summary>
        /// The enum's default value makes a new queue start Idle.
        /// </summary>
        private OperationState _state;
        private enum OperationState
        {
            Idle,
            InProgress
        }

        public NetworkOperationQueue(DidEnqueueOperation e)
        {
            _queue = new Queue<T>();
            DidEnqueueOperationListeners += e;    
        }

        public T EnqueueOperation(T item)
        {
            lock (_syncLock) {
                _queue.Enqueue(item);
                // Listeners run while the lock is held. A listener that dequeues on the same
                // thread re-enters the lock, which C# lock allows.
                if (DidEnqueueOperationListeners != null) {
                    DidEnqueueOperationListeners();
                }
                return item;
            }
        }

        /// <summary>
        /// Returns false with a default item when an operation is in progress or the queue is
        /// empty. In the busy case the items stay queued for a later call.
        /// </summary>
        public Boolean DequeueOperation(out T item)
        {
            lock (_syncLock) {
                var success = false;
                if (_state == OperationState.InProgress) {
                    item = default(T);
                    return success;
                }

                if (_queue.Count == 0) {
                    item = default(T);
                    return success;
                }

                item = _queue.Dequeue();
                success = true;
                _state = OperationState.InProgress;
                return success;
            }
        }

        public void OperationExecuted()
        {
            lock (_syncLock) {
                _state = OperationState.Idle;
            }
        }
    }
}
