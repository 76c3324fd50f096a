/*
 * Wraps an enumerator as an operation that is stepped by MoveNext and reports its finish through
 * an event that fires once. An exception from the wrapped enumerator ends the operation instead of
 * spreading to the caller. Dispose drops the enumerator, which also marks the operation done.
 */
using System;
using System.Collections;


namespace eldalio.Operations {

	public interface ISimpleOp : IEnumerator, IDisposable, ICompletionChecker {
	}

	/* An operation stepped by MoveNext: runs curOp, keeps its progress and the exception that ended it */
	public class SimpleOperation<T> : ISimpleOp<T> {

		protected IEnumerator curOp;
		protected float curProgress;
		private bool finished = false;
		private bool finishEventFired = false;

		public event ICompletionCheckerDelegate<T> OperationFinishedEvent;

		#region ICompletionChecker

		/// <summary>
		/// True before a subclass has set curOp and after Dispose, as well as after the last step.
		/// </summary>
		public bool IsDone { get { return this.curOp == null || this.finished; } }

		public float Progress { get { return this.curProgress; } }

		public string Error { get { return this.Exception == null ? null : this.Exception.Message; } }

		public Exception Exception { get; protected set; }

		#endregion

		#region IEnumerator

		public object Current { get { return this.curOp == null ? null : this.curOp.Current; } }

		public bool MoveNext() {
			if (this.IsDone) {
				this.FireFinished();
				return false;
			}
			bool more;
			try {
				// A throw is stored as Exception and treated as the end of the operation, so Error
				// becomes non-null.
				more = this.curOp.MoveNext();
			}
			catch (Exception e) {
				this.Exception = e;
				more = false;
			}
			if (!more) {
				this.finished = true;
				this.FireFinished();
			}
			return more;
		}

		public void Reset() {
			throw new NotSupportedException();
		}

		#endregion

		#region IDisposable

		public void Dispose() {
			this.Dispose(true);
		}

		/// <summary>
		/// Once curOp is cleared, IsDone is true and Current is null; the next MoveNext returns
		/// false and fires the finish event.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			this.curOp = null;
		}

		#endregion

		private void FireFinished() {
			if (this.finishEventFired) {
				return;
			}
			this.finishEventFired = true;
			// The event fires only when this instance is a T; for example, SimpleOperation derives
			// from SimpleOperation<SimpleOperation>.
			if (this.OperationFinishedEvent != null && this is T) {
				this.OperationFinishedEvent((T)(object)this);
			}
		}
	}

	public class SimpleOperation : SimpleOperation<SimpleOperation> {
		public SimpleOperation(IEnumerator op) {
			this.curOp = op;
		}
	}
}
