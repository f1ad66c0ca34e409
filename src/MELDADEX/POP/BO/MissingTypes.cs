/*
 * Base classes and event arguments for the module's helper objects (ho*) and jobs (jo*). Every one
 * of them keeps the BusinessRule it was built with and exposes it through BRule. A job reports to
 * the outside through two events: Progress carries a percentage and a text, and Error carries an
 * exception. DoError passes the exception to the Error subscribers when there are any. With none,
 * it throws the exception itself, so control leaves the job at that point. The remaining bo*
 * classes only accept a BusinessRule in their internal constructors and store nothing.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace MELDADEX.POP.BO {
    /// <summary>
    /// Base of the helper objects (ho*): each one belongs to a BusinessRule.
    /// </summary>
    public abstract class hoBase {
        private BusinessRule br;

        internal hoBase(BusinessRule br) {
            this.br = br;
        }

        public BusinessRule BRule {
            get { return this.br; }
        }
    }

    /// <summary>
    /// Base of the jobs (jo*): a BusinessRule, progress and error reports.
    /// </summary>
    public abstract class joBase {
        private BusinessRule br;

        /// <summary>
        /// Both events are raised synchronously on the job's own thread, so a handler's work delays
        /// the job until it returns.
        /// </summary>
        public event EventHandler<joProgressEventArgs> Progress;
        public event EventHandler<joErrorEventArgs> Error;

        internal joBase(BusinessRule br) {
            this.br = br;
        }

        public BusinessRule BRule {
            get { return this.br; }
        }

        /// <summary>
        /// Raises Progress only when a handler is attached. The percentage and text reach the
        /// handler as given, with no range check on percent.
        /// </summary>
        protected void DoProgress(int percent, string text) {
            if (Progress != null) Progress(this, new joProgressEventArgs(percent, text));
        }

        protected void DoProgress(int percent) {
            DoProgress(percent, string.Empty);
        }

        /// <summary>
        /// When a handler is attached, the error does not stop the job by itself: control comes
        /// back here, and the job decides whether to go on.
        /// </summary>
        protected void DoError(Exception err) {
            if (Error != null) Error(this, new joErrorEventArgs(err));
            else throw err;
        }
    }

    /// <summary>
    /// Base of the jobs that run one task: the task itself and its variants.
    /// </summary>
    public abstract class joBaseOne : joBase {
        internal joBaseOne(BusinessRule br) : base(br) {
        }

        /// <summary>
        /// All five entry points are abstract. What the returned int means is set by each concrete
        /// job.
        /// </summary>
        public abstract int Run();
        public abstract int MyRun();
        public abstract int RunReq();
        public abstract int MyRunReq();
        public abstract int MyRunReqTO();
    }

    public class joProgressEventArgs : EventArgs {
        public joProgressEventArgs(int percent, string text) {
            Percent = percent;
            Text = text;
        }

        public int Percent { get; private set; }
        public string Text { get; private set; }
    }

    public class joErrorEventArgs : EventArgs {
        public joErrorEventArgs(Exception error) {
            Error = error;
        }

        public Exception Error { get; private set; }
    }

    public delegate void ColumnChangeEventHandler(object sender, boColumnChangeEventArgs e);

    public class boColumnChangeEventArgs : EventArgs {
        public boColumnChangeEventArgs(string table, string column) {
            Table = table;
            Column = column;
        }

        public string Table { get; private set; }
        public string Column { get; private set; }
    }

    public class boTransactionOperations {
        internal boTransactionOperations(BusinessRule br) {
        }
    }

    public class boDeleteTransactions {
        internal boDeleteTransactions(BusinessRule br) {
        }
    }

    public class boDeleteAuditLogs {
        internal boDeleteAuditLogs(BusinessRule br) {
        }
    }

    public class boReindex {
        internal boReindex(BusinessRule br) {
        }
    }
}
