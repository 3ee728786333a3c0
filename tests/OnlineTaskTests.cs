/*
 * Checks how an online task moves through its statuses, when it delivers its result, and how it is
 * cancelled. StepLauncher keeps the enumerator returned by the task's Run without advancing it, so
 * a test steps the async path by hand with MoveNext. Watch returns a list that records, in order,
 * every status raised through StateChanged.
 */
using System.Collections;
using System.Collections.Generic;
using Carbon.Online;
using Systems.Online.Common.Tasks;
using Xunit;

namespace Systems.Online.Tests
{
    public class OnlineTaskTests
    {
        private class StepLauncher : IAsyncTaskLauncher
        {
            public IEnumerator Steps;

            /// <summary>
            /// Reports a successful launch but runs nothing; the work happens only when the test
            /// calls MoveNext on Steps.
            /// </summary>
            public bool Activate(IAsyncTask task)
            {
                Steps = task.Run();
                return true;
            }
        }

        private static List<RequestStatus> Watch(IRequest request)
        {
            var changes = new List<RequestStatus>();
            request.StateChanged += (sender, status) => changes.Add(status);
            return changes;
        }

        [Fact]
        public void InlineExecuteCompletesWithResultOnce()
        {
            // With no AsyncLauncher set, Execute runs ExecuteFunc inline and completes at once.
            var task = new OnlineTask<int> { ExecuteFunc = t => 5 };
            var changes = Watch(task);

            Assert.True(task.Execute());
            Assert.Equal(RequestStatus.Completed, task.Status);
            Assert.Equal(5, task.Result);
            // A second Execute on a completed task returns false and raises no new status, since
            // changes holds just two entries.
            Assert.False(task.Execute());
            Assert.Equal(new[] { RequestStatus.Started, RequestStatus.Completed }, changes);
        }

        [Fact]
        public void AsyncLaunchGivesResultOneStepLater()
        {
            var launcher = new StepLauncher();
            var task = new OnlineTask<string> { AsyncLauncher = launcher, ExecuteFunc = t => "done" };

            Assert.True(task.Execute());
            // The first step yields before the work, so the status is still Started and Result is
            // still null.
            Assert.True(launcher.Steps.MoveNext());
            Assert.Equal(RequestStatus.Started, task.Status);
            Assert.Null(task.Result);

            // The second step runs ExecuteFunc and ends the enumerator.
            Assert.False(launcher.Steps.MoveNext());
            Assert.Equal(RequestStatus.Completed, task.Status);
            Assert.Equal("done", task.Result);
        }

        [Fact]
        public void TerminateBeforeTheAsyncStepSkipsTheWork()
        {
            var launcher = new StepLauncher();
            var ran = false;
            var task = new OnlineTask<int> { AsyncLauncher = launcher, ExecuteFunc = t => { ran = true; return 1; } };

            Assert.True(task.Execute());
            // Terminate lands between launch and the first step, so draining the enumerator never
            // calls ExecuteFunc.
            task.Terminate();
            while (launcher.Steps.MoveNext())
            {
            }

            Assert.False(ran);
            Assert.Equal(RequestStatus.Cancelled, task.Status);
        }

        [Fact]
        public void TerminateCancelsAndRaisesOnlyOnChange()
        {
            var task = new OnlineTask<int>();
            var changes = Watch(task);

            Assert.True(task.Terminate());
            // A repeated Terminate still returns true, but StateChanged fires only on the first
            // one.
            Assert.True(task.Terminate());

            Assert.Equal(RequestStatus.Cancelled, task.Status);
            Assert.Equal(ErrorReason.Cancelled, task.Error.Reason);
            Assert.Equal(new[] { RequestStatus.Cancelled }, changes);
            // A cancelled task cannot be started afterwards.
            Assert.False(task.Execute());
        }
    }
}
