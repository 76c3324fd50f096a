/*
 * Declares completion state (a done flag, progress, error text and an exception) and a generic
 * simple op. That op is an enumerator, is disposable and raises a finished event typed by T.
 */
using System;
using System.Collections;


namespace eldalio.Operations {

	public delegate void ICompletionCheckerDelegate<T>(T completedOp);

	public interface ICompletionChecker {
		bool IsDone { get; }
		float Progress { get; }
		string Error { get; }
		Exception Exception { get; }
	}
	
	/// <summary>
	/// T is the type passed to OperationFinishedEvent, as in ISimpleOp&lt;IObjLoader&gt; and
	/// ISimpleOp&lt;IQnDTestOp&gt;.
	/// </summary>
	public interface ISimpleOp<T> : IEnumerator, IDisposable, ICompletionChecker, ISimpleOp {
		event ICompletionCheckerDelegate<T> OperationFinishedEvent;
	}
}
