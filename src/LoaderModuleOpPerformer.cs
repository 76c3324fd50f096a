/*
 * Wraps a phase hook and its cleanup hook in one step-wise operation for LoaderModuleBehaviour.
 * The constructor only builds the RunLogic iterator and stores it in curOp, so neither hook is
 * called until stepping begins. RunLogic steps the hook's enumerator, then on failure steps the
 * cleanup enumerator, and finally rethrows the original exception.
 */
using System;
using System.Collections;

using UnityEngine;

using eldalio.Operations;

namespace eldalio.Modules
{
    public class LoaderModuleOpPerformer : SimpleOperation<LoaderModuleOpPerformer>
    {
        public LoaderModuleOpPerformer(string                       name,
                                       LoaderModuleLoadOpDelegate   logicRunner,
                                       LoaderModuleCleanupDelegate  cleanupRunner)
        {
            curOp = RunLogic(name, logicRunner, cleanupRunner);
        }

        private IEnumerator     RunLogic(string                     name,
                                         LoaderModuleLoadOpDelegate logicRunner,
                                         LoaderModuleCleanupDelegate cleanupRunner)
        {
            Exception   caughtEx    = null;
            SimpleOperation op      = null;

            if (logicRunner != null)
            {
                try
                {
                    // An exception thrown by the hook call itself, before any enumerator exists,
                    // is caught here and treated like a failure during its steps.
                    IEnumerator rawOp = logicRunner((p) => { curProgress = p; });
                    if (rawOp != null)
                        op = new SimpleOperation(rawOp);
                } catch (Exception ex) {
                    caughtEx = ex;
                    op  = null;
                }

                if (op != null)
                {
                    while (op.MoveNext())
                    {
                        yield return false;
                    }

                    // A failure during stepping is read back from the wrapper instead of caught,
                    // since C# forbids yield return inside a try block that has a catch clause.
                    caughtEx = op.Exception;
                    op  = null;
                }
            }

            if (caughtEx != null && cleanupRunner != null)
            {
                string      cleanupErr = null;

                try
                {
                    IEnumerator rawOp = cleanupRunner();
                    if (rawOp != null)
                        op = new SimpleOperation(rawOp);
                } catch (Exception ex) {
                    cleanupErr  = ex.Message;
                    op      = null;
                }

                if (op != null)
                {
                    while (op.MoveNext())
                    {
                        yield return false;
                    }

                    // Cleanup failures are only logged and never replace caughtEx.
                    cleanupErr  = op.Error;
                    op      = null;
                }

                if (!string.IsNullOrEmpty(cleanupErr))
                {
                    Debug.LogWarning("Something has gone wrong performing " +
                                     "clean up for " + name + ":\n" + cleanupErr);
                }
            }

            if (caughtEx != null) {
                // Rethrowing here makes the failure surface from this iterator's final step, after
                // cleanup has fully run.
                throw caughtEx;
            }
        }
    }
}
