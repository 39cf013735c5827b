/*
 * Runs queued tasks on a background worker thread that starts on demand and stops itself once the
 * queue stays empty. Invalidate starts a worker when none is running and the queue holds tasks.
 * Run takes tasks from Queue, completes those whose Run returns true and hands the rest back for
 * retry. A per-worker State object, reached through the state field, tells the worker when to stop
 * and is the lock both sides use.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Fenrinix.Core.Utils {
    public class TaskScheduler {
        public static readonly TaskScheduler Default;

        static TaskScheduler() {
            Default = new TaskScheduler();
        }

        public readonly TaskList Queue;
        protected State state;

        public TaskScheduler() {
            Queue = new TaskList(this);
            // Starting with Abort set means no worker exists yet, so IsRunning is false until the
            // first Invalidate finds queued work.
            state = new State(true);
        }

        public bool IsRunning {
            get { return !state.Abort; }
        }

        public void Invalidate() {
            if (state.Abort && !Queue.IsEmpty) {
                Thread thread;

                // The check repeats under the lock because the worker sets Abort under the same
                // lock, so a worker that is sleeping but has not yet stopped keeps the work
                // instead of a second thread starting.
                lock (state) {
                    if (state.Abort) {
                        thread = new Thread(Run);
                        // Each worker gets its own State, so setting Abort on it stops only the
                        // thread that holds it.
                        state = new State();

                        thread.IsBackground = true;
                        thread.Start(state);
                    }
                }
            }
        }

        protected void Run(object obj) {
            State state = (State)obj;

            while (!state.Abort) {
                ITask task = Queue.Next;

                if (task == null) {
                    // On an empty queue the worker waits half a second and stops only if the queue
                    // is still empty, so tasks added in that window are picked up without a new
                    // thread.
                    Thread.Sleep(500);

                    lock (state) {
                        if (Queue.IsEmpty) {
                            state.Abort = true;
                        }
                    }
                }
                else if (task.Run() == true) {
                    IDocumentSynchronizationContext sync = Document.SynchronizationContext;
                    if (sync != null) {
                        if (sync.InvokeRequired) {
                            // The task is passed as the sender argument, which OnTaskCompleted
                            // reads back to complete it on the context's thread.
                            sync.BeginInvoke(new EventHandler(OnTaskCompleted), new object[] { task, null });
                        }
                        else {
                            task.Complete();
                        }
                    }
                    else {
                        task.Complete();
                    }
                }
                else {
                    // A task whose Run returns false goes back to the queue to be attempted again.
                    Queue.Retry(task);
                }
            }
        }

        protected void OnTaskCompleted(object sender, EventArgs e) {
            ITask task = sender as ITask;
            if (task != null) {
                task.Complete();
            }
        }

        protected class State {
            public bool Abort;

            public State()
                : this(false) {
            }

            public State(bool abort) {
                Abort = abort;
            }
        }
    }
}
