/*
 * Wraps a result-producing delegate as a request with a status life cycle. Execute acts only on an
 * Unstarted task. Without a launcher it calls ExecuteFunc inline and marks the task Completed.
 * With a launcher it hands itself over, and the launcher drives the coroutine returned by Run.
 * Status raises StateChanged only when the value actually differs, and Terminate sets a cancel
 * error and the Cancelled status.
 */
using System.Collections;
using Carbon.Core;

namespace Systems.Online.Common.Tasks
{
    public class OnlineTask<TResult> : Carbon.Online.IRequest<TResult>,
        IAsyncTask
    {
        protected TResult mTaskResult;
        protected Carbon.Online.RequestStatus mTaskState;
        protected Carbon.Online.IRequestError mTaskError;

        public IAsyncTaskLauncher AsyncLauncher;
        public System.Func<OnlineTask<TResult>, TResult> ExecuteFunc;

        public TResult Result
        {
            get
            {
                return mTaskResult;
            }
        }

        public Carbon.Online.IRequestError Error
        {
            get
            {
                return mTaskError;
            }
        }

        public Carbon.Online.RequestStatus Status
        {
            get
            {
                return mTaskState;
            }
            protected set
            {
                if (mTaskState != value)
                {
                    mTaskState = value;

                    if (mStateChanged != null)
                    {
                        mStateChanged(this, mTaskState);
                    }
                }
            }
        }

        protected event Carbon.Online.RequestStatusChanged mStateChanged;

        /// <summary>
        /// The event is an explicit interface implementation, so subscribers must go through an
        /// IRequest reference. The protected mStateChanged is what the Status setter invokes.
        /// </summary>
        event Carbon.Online.RequestStatusChanged Carbon.Online.IRequest.StateChanged
        {
            add { mStateChanged += value; }
            remove { mStateChanged -= value; }
        }

        public OnlineTask()
        {
            mTaskResult = default(TResult);
            mTaskState = Carbon.Online.RequestStatus.Unstarted;
        }

        /// <summary>
        /// No current status is checked, so this runs in any state and always reports true.
        /// </summary>
        public virtual bool Terminate()
        {
            mTaskError = OnlineError.CancelledErr;
            Status = Carbon.Online.RequestStatus.Cancelled;

            return true;
        }

        public virtual bool Execute()
        {
            if (mTaskState != Carbon.Online.RequestStatus.Unstarted)
            {
                return false;
            }

            Status = Carbon.Online.RequestStatus.Started;

            // Execute returns whatever the launcher returns. The status stays Started until
            // AsyncFunc finishes later.
            if(AsyncLauncher != null)
            {
                return AsyncLauncher.Activate(this);
            }
            else
            {
                if(ExecuteFunc != null)
                {
                    // With no ExecuteFunc the result stays default(TResult), but the task is still
                    // marked Completed.
                    mTaskResult = ExecuteFunc(this);
                }

                Status = Carbon.Online.RequestStatus.Completed;

                return true;
            }
        }

        IEnumerator IAsyncTask.Run()
        {
            return AsyncFunc();
        }

        protected virtual IEnumerator AsyncFunc()
        {
            // This yields one step before running, so the work never starts in the same tick it
            // was launched, and a task terminated in the meantime stays cancelled.
            yield return null;
            if (mTaskState == Carbon.Online.RequestStatus.Cancelled)
            {
                yield break;
            }
            if (ExecuteFunc != null)
            {
                mTaskResult = ExecuteFunc(this);
            }

            Status = Carbon.Online.RequestStatus.Completed;
        }
    }
}
