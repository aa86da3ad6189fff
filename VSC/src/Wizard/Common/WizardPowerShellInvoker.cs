/*
 * Runs a PowerShell pipeline and packs its output and its errors into one result object that
 * wizard code inspects afterwards. Invoke turns both a thrown exception and the error-stream
 * records into WizardPowerShellError entries. Callers then test HadErrors, may drop expected
 * errors by message text with IgnoreError, and read a numeric code from Data["code"] or a message
 * for display. Because IgnoreError removes entries, calling it first changes what HadErrors,
 * GetErrorCode and GetErrorMessage report.
 */
using System;
using System.Management.Automation;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VSC.Wizard.Common
{
    class WizardPowerShellInvoker
    {
        public class WizardPowerShellResult
        {
            public Collection<PSObject> Output { get; set; }
            public List<WizardPowerShellError> Errors { get; set; }

            internal WizardPowerShellResult()
            {
                // Output stays null until Invoke sets it, and HadErrors treats null output as a
                // failure.
                this.Output = null;
                this.Errors = new List<WizardPowerShellError>();
            }

            public bool HadErrors()
            {
                return (Errors.Count > 0 || Output == null);
            }

            /// <summary>
            /// Removes every error whose message contains the text, ignoring case, and returns how
            /// many were removed, e.g. "exists" drops an error reading "SR already Exists".
            /// </summary>
            public int IgnoreError(string containsMsg)
            {
                containsMsg = containsMsg.ToLower();
                return Errors.RemoveAll(x => x.Message.ToLower().Contains(containsMsg.ToLower()));
            }

            /// <summary>
            /// Walks each error's exception chain from outermost to inner and returns the first
            /// Data["code"] found, or null; the stored value must be a boxed int or the cast
            /// throws.
            /// </summary>
            internal int? GetErrorCode()
            {
                if (Errors.Count > 0)
                {
                    foreach (WizardPowerShellError err in Errors)
                    {
                        Exception exception = err.Exception;
                        while (exception != null)
                        {
                            if (exception.Data.Contains("code"))
                            {
                                return (int)exception.Data["code"];
                            }
                            exception = exception.InnerException;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Looks only at the first error: when its inner exception is a RuntimeException, the
            /// message of that record's exception is returned, otherwise the outer exception's
            /// message; null when there are no errors.
            /// </summary>
            internal string GetErrorMessage()
            {
                if (Errors.Count > 0)
                {
                    foreach (WizardPowerShellError err in Errors)
                    {
                        Exception exception = err.Exception;

                        if (exception.InnerException is RuntimeException)
                        {
                            RuntimeException exc = (RuntimeException)exception.InnerException;
                            Exception er = exc.ErrorRecord.Exception;
                            return er.Message;
                        }
                        else
                        {
                            return exception.Message;
                        }
                    }
                }
                return null;
            }
        }

        public class WizardPowerShellError
        {
            public string Message { get; set; }
            public Exception Exception { get; set; }
            public Exception InnerException { get; set; }

            internal WizardPowerShellError()
            {
                this.Message = String.Empty;
                this.Exception = null;
                this.InnerException = null;
            }
        }
        public WizardPowerShellInvoker() { }

        /// <summary>
        /// Runs the pipeline (on the runspace the caller set) and gathers its output and errors. Each
        /// error record the cmdlets wrote keeps its exception, with the exception's Data["code"]. An
        /// exception thrown by the pipeline, such as a RuntimeException, becomes an error too, and the
        /// output is then empty.
        /// </summary>
        public static WizardPowerShellResult Invoke(PowerShell ps)
        {
            WizardPowerShellResult result = new WizardPowerShellResult();
            try
            {
                result.Output = ps.Invoke();
            }
            catch (Exception e)
            {
                // An empty collection replaces the missing output, so HadErrors reports the
                // failure through the added error.
                result.Output = new Collection<PSObject>();
                result.Errors.Add(new WizardPowerShellError { Message = e.Message, Exception = e, InnerException = e.InnerException });
            }
            // Stream errors are read even after a throw and are appended after the caught
            // exception, so that exception stays first for GetErrorMessage.
            foreach (ErrorRecord record in ps.Streams.Error)
            {
                result.Errors.Add(new WizardPowerShellError
                {
                    Message = record.Exception.Message,
                    Exception = record.Exception,
                    InnerException = record.Exception.InnerException
                });
            }
            return result;
        }
    }
}
