using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Reflection;

using System.IO;

using Obvovia.Phone.Common;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// Base class from which all Transaction-types inherit.
    /// </summary>
    public class Transaction : System.ComponentModel.INotifyPropertyChanged
    {
        internal Transaction(MethodInfo method, bool cached)
        {
            // The inherited Description attribute, when present, gives the display name. Otherwise
            // the method's own name is used.
            var attribute = method.GetCustomAttributes(typeof(DescriptionAttribute), true).FirstOrDefault() as DescriptionAttribute;
            if (attribute != null)
                this.Name = attribute.Description;
            else
                this.Name = method.Name;

            // Local time is used here and in End, so Duration is the difference between two
            // DateTime.Now readings.
            this.BeginTime = DateTime.Now;

            // Progress starts at 0 rather than null, so the cast in RaiseProgressChanged has a
            // value.
            this.Progress = 0;

            this.Cached = cached;
        }

        /// <summary>
        /// Gets a formatted name of the Action.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Points in time when the transaction was started.
        /// </summary>
        public DateTime BeginTime { get; private set; }

        DateTime? _endTime;

        /// <summary>
        /// Points in time when the transaction has ended.
        /// </summary>
        public DateTime? EndTime
        {
            get { return _endTime; }
            // Setting the end time also signals Duration and Result, because both are derived from
            // or set alongside it. End assigns Result just before this, so handlers reacting here
            // see the final Result.
            protected set
            {
                _endTime = value;
                RaisePropertyChanged("EndTime");
                RaisePropertyChanged("Duration");
                RaisePropertyChanged("Result");
            }
        }

        /// <summary>
        /// Amount of time it took to complete the transaction.
        /// </summary>
        public TimeSpan? Duration
        {
            get
            {
                // A running transaction has no duration.
                if (EndTime == null) return null;
                return EndTime.Value - BeginTime;
            }
        }

        /// <summary>
        /// The list of parameters supplied when the transaction has started.
        /// </summary>
        public string Parameters { get; protected set; }

        /// <summary>
        /// Determines wether this transaction reports progress.
        /// </summary>
        public virtual bool ReportsProgress { get; set; }

        /// <summary>
        /// Determines wether this transaction supports cancallation.
        /// </summary>
        public bool SupportsCancellation { get; set; }

        /// <summary>
        /// Amount of work done on the transaction in percentage.
        /// </summary>
        public double? Progress { get; private set; }

        /// <summary>
        /// The result of the transaction.
        /// </summary>
        public AsyncResult Result { get; protected set; }

        /// <summary>
        /// This method is to be used by sub-classes to update the progress of a running transaction.
        /// </summary>
        public void UpdateProgress(double percentage)
        {
            // Reporting any progress marks the transaction as progress-reporting, even if it was
            // created without that flag.
            this.ReportsProgress = true;
            this.Progress = percentage;
            RaisePropertyChanged("Progress");

            RaiseProgressChanged();
        }

        public event EventHandler<EventArgs> Completed;

        public event EventHandler<EventArgs> ProgressChanged;

        protected void RaiseCompleted()
        {
            if (Completed != null)
                Completed(this, new EventArgs());
        }

        protected void RaiseProgressChanged()
        {
            if (ProgressChanged != null)
                ProgressChanged(this, new EventArgs());

            // Progress listeners are called after the event handlers, with the value just set.
            foreach(var action in this._progressListeners)
                action((double)this.Progress);
        }

        bool _ended;

        internal bool Ended
        {
            get { return _ended; }
            set { _ended = value; }
        }



        bool _created;


        internal bool Created
        {
            get { return _created; }
            set { _created = value; }
        }

        bool _cached;

        internal bool Cached
        {
            get
            {
                return _cached;
            }
            set
            {
                _cached = value;
            }
        }


        List<Action<double>> _progressListeners = new List<Action<double>>();

        internal void RegisterProgress(Action<double> onProgressChanged)
        {
            _progressListeners.Add(onProgressChanged);
        }

        internal void ClearProgressListeners()
        {
            _progressListeners.Clear();
        }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }

    /// <summary>
    /// A transaction with a single method and a return type.
    /// </summary>
    /// <typeparam name="R"></typeparam>
    public class Transaction<R> : Transaction
    {
        /// <summary>
        /// A queue, so completion listeners run once each, in registration order, and are removed
        /// as they run.
        /// </summary>
        Queue<Action<AsyncResult<R>>> _completedListeners = new Queue<Action<AsyncResult<R>>>();

        internal Transaction(MethodInfo method, bool cached)
            : base(method, cached)
        {

        }

        internal Transaction(Action<Transaction<R>> action, bool cached)
            : base(action.Method, cached)
        {
            this.Action = action;
        }

        public Action<Transaction<R>> Action { get; private set; }

        public new AsyncResult<R> Result
        {
            // The cast assumes that only AsyncResult<R> values were assigned through this class.
            // Before End it returns null.
            get { return (AsyncResult<R>)base.Result; }
            internal set { base.Result = value; }
        }

        /// <summary>
        /// Ends the transaction with a result.
        /// </summary>
        /// <param name="result"></param>
        public void End(R result)
        {
            Result = new AsyncResult<R>(result);
            EndTime = DateTime.Now;

            OnCompleted();
        }

        /// <summary>
        /// Ends the transaction with a result.
        /// </summary>
        /// <param name="result"></param>
        public void End(Func<R> result)
        {
            Result = new AsyncResult<R>(result);
            EndTime = DateTime.Now;

            OnCompleted();
        }


        /// <summary>
        /// Ends the transaction with an error.
        /// </summary>
        /// <param name="error"></param>
        public void End(Exception error)
        {
            Result = new AsyncResult<R>(error);
            EndTime = DateTime.Now;

            OnCompleted();
        }

        /// <summary>
        /// Any exception from a handler or listener is swallowed; the remaining listeners still
        /// run and the progress listeners are still cleared.
        /// </summary>
        void OnCompleted()
        {
            try
            {
                RaiseCompleted();
            }
            catch (Exception)
            {
            }

            while (_completedListeners.Count > 0)
            {
                var listener = _completedListeners.Dequeue();
                try
                {
                    listener(this.Result);
                }
                catch (Exception)
                {
                }
            }

            // Progress listeners are dropped only after every completion listener has run.
            ClearProgressListeners();
        }

        internal void RegisterCompleted(Action<AsyncResult<R>> onCompleted)
        {
            _completedListeners.Enqueue(onCompleted);
        }

        public override bool Equals(object obj)
        {
            var t = obj as Transaction<R>;
            // Equality depends only on the Action property of this class, not on parameters or
            // name.
            return t != null && this.Action == t.Action;
        }

        public override int GetHashCode()
        {
            // Without a name, the hash code falls back to object identity.
            if (this.Name == null)
                return base.GetHashCode();

            return this.Name.GetHashCode();
        }
    }
    /// <summary>
    /// A Transaction with a single method, a single argument and a return value
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="R"></typeparam>
    public class Transaction<T, R> : Transaction<R>
    {
        internal Transaction(Action<T, Transaction<R>> action, T parameter, bool cached)
            : base(action.Method, cached)
        {
            this.Action = action;
            this.Parameter = parameter;
            // String parameters are shown by file name only, so a full path displays as its last
            // segment. A null parameter shows as an empty string.
            this.Parameters = parameter != null ? (parameter is string ? System.IO.Path.GetFileName(parameter.ToString()) : parameter.ToString()) : "";
        }

        public new Action<T, Transaction<R>> Action { get; private set; }

        public T Parameter { get; private set; }

        public override bool Equals(object obj)
        {
            var t = obj as Transaction<T, R>;
            return t != null && this.Action == t.Action && object.Equals(this.Parameter, t.Parameter);
        }

        public override int GetHashCode()
        {
            // The parameter's hash code is added to the name-based hash code. A null parameter
            // adds nothing.
            return base.GetHashCode() + (Parameter != null ? Parameter.GetHashCode() : 0);
        }
    }
    /// <summary>
    /// A Transaction with a single method, two arguments and a return value
    /// </summary>
    /// <typeparam name="T1"></typeparam>
    /// <typeparam name="T2"></typeparam>
    /// <typeparam name="R"></typeparam>
    public class Transaction<T1, T2, R> : Transaction<R>
    {
        internal Transaction(Action<T1, T2, Transaction<R>> action, T1 parameter1, T2 parameter2, bool cached)
            : base(action.Method, cached)
        {
            this.Action = action;
            this.Parameter1 = parameter1;
            this.Parameter2 = parameter2;
            // Only the first parameter is shown in Parameters, even though both take part in the
            // hash code.
            this.Parameters = parameter1 != null ? (parameter1 is string ? System.IO.Path.GetFileName(parameter1.ToString()) : parameter1.ToString()) : "";
        }

        public new Action<T1, T2, Transaction<R>> Action { get; private set; }

        public T1 Parameter1 { get; private set; }


        public T2 Parameter2 { get; private set; }


        public override bool Equals(object obj)
        {
            var t = obj as Transaction<T1, T2, R>;
            return t != null && this.Action == t.Action && object.Equals(this.Parameter1, t.Parameter1) && object.Equals(this.Parameter2, t.Parameter2);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() + (Parameter1 != null ? Parameter1.GetHashCode() : 0) + (Parameter2 != null ? Parameter2.GetHashCode() : 0);
        }
    }
    /// <summary>
    /// A Transaction with a single method, three arguments and a return value
    /// </summary>
    /// <typeparam name="T1"></typeparam>
    /// <typeparam name="T2"></typeparam>
    /// <typeparam name="T3"></typeparam>
    /// <typeparam name="R"></typeparam>
    public class Transaction<T1, T2, T3, R> : Transaction<R>
    {
        internal Transaction(Action<T1, T2, T3, Transaction<R>> action, T1 parameter1, T2 parameter2, T3 parameter3, bool cached)
            : base(action.Method, cached)
        {
            this.Action = action;
            this.Parameter1 = parameter1;
            this.Parameter2 = parameter2;
            this.Parameter3 = parameter3;
            // As with two parameters, only the first is displayed, but all three affect
            // GetHashCode.
            this.Parameters = parameter1 != null ? (parameter1 is string ? System.IO.Path.GetFileName(parameter1.ToString()) : parameter1.ToString()) : "";
        }

        public new Action<T1, T2, T3, Transaction<R>> Action { get; private set; }

        public T1 Parameter1 { get; private set; }


        public T2 Parameter2 { get; private set; }

        public T3 Parameter3 { get; private set; }

        public override bool Equals(object obj)
        {
            var t = obj as Transaction<T1, T2, T3, R>;
            return t != null && this.Action == t.Action && object.Equals(this.Parameter1, t.Parameter1) && object.Equals(this.Parameter2, t.Parameter2) && object.Equals(this.Parameter3, t.Parameter3);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() + (Parameter1 != null ? Parameter1.GetHashCode() : 0) + (Parameter2 != null ? Parameter2.GetHashCode() : 0) + (Parameter3 != null ? Parameter3.GetHashCode() : 0);
        }
    }
}
