/*
 * Runs asynchronous operations as transactions and shares cached ones between callers. Each
 * request builds a candidate transaction. If an equal cached one exists, the caller joins it while
 * it runs or receives its stored result once it has ended. Otherwise the action starts, and the
 * transaction enters the cache and the observable Transactions list. A lock on each transaction
 * decides the order between its Completed handler and the manager recording it, so a transaction
 * that raises Completed during the action call is never cached or listed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.FileSystem {
    public class TransactionManager {
        /// <summary>
        /// Transactions that later requests can join or replay. A successful cached one stays here
        /// after it completes, until RemoveTransaction drops it.
        /// </summary>
        private List<Transaction> _cachedTransactions = new List<Transaction>();

        public TransactionManager() {
            Transactions = new ObservableCollection<Transaction>();
        }

        /// <summary>
        /// Holds transactions recorded as begun; each is removed when it finishes or when its
        /// action throws.
        /// </summary>
        public ObservableCollection<Transaction> Transactions { get; private set; }

        /// <summary>
        /// Only a cached request joins or replays an equal cached transaction; a request with
        /// cache false (an upload, a delete, a rename) always runs on its own.
        /// </summary>
        private Transaction FindCached(Transaction candidate) {
            if (!candidate.Cached)
                return null;

            // The first cached match wins. If the match is of another generic shape, the caller's
            // as-cast yields null and a new transaction is made.
            return _cachedTransactions.FirstOrDefault(t => t.Cached && candidate.Equals(t));
        }

        /// <summary>
        /// A candidate is built even when an equal one is cached, because FindCached needs it to
        /// compare against. Only a new candidate is subscribed to Completed, so a joined
        /// transaction keeps a single handler.
        /// </summary>
        private Transaction<R> GetOrCreateTransaction<R>(Action<Transaction<R>> action, bool cache, out bool isNew) {
            Transaction<R> transaction = new Transaction<R>(action, cache);
            Transaction<R> existingTransaction = FindCached(transaction) as Transaction<R>;

            if (existingTransaction == null) {
                transaction.Completed += this.OnTransactionCompleted;
                isNew = true;

                return transaction;
            }

            isNew = false;

            return existingTransaction;
        }

        /// <summary>
        /// Same as the overload without a parameter; the parameter is passed into the candidate
        /// that FindCached compares.
        /// </summary>
        private Transaction<T, R> GetOrCreateTransaction<T, R>(Action<T, Transaction<R>> action, T parameter, bool cache, out bool isNew) {
            Transaction<T, R> transaction = new Transaction<T, R>(action, parameter, cache);
            Transaction<T, R> existingTransaction = FindCached(transaction) as Transaction<T, R>;

            if (existingTransaction == null) {
                transaction.Completed += this.OnTransactionCompleted;
                isNew = true;

                return transaction;
            }

            isNew = false;

            return existingTransaction;
        }

        private Transaction<T1, T2, R> GetOrCreateTransaction<T1, T2, R>(Action<T1, T2, Transaction<R>> action, T1 parameter1, T2 parameter2, bool cache, out bool isNew) {
            Transaction<T1, T2, R> transaction = new Transaction<T1, T2, R>(action, parameter1, parameter2, cache);
            Transaction<T1, T2, R> existingTransaction = FindCached(transaction) as Transaction<T1, T2, R>;

            if (existingTransaction == null) {
                transaction.Completed += this.OnTransactionCompleted;
                isNew = true;

                return transaction;
            }

            isNew = false;

            return existingTransaction;
        }

        private Transaction<T1, T2, T3, R> GetOrCreateTransaction<T1, T2, T3, R>(Action<T1, T2, T3, Transaction<R>> action, T1 parameter1, T2 parameter2, T3 parameter3, bool cache, out bool isNew) {
            Transaction<T1, T2, T3, R> transaction = new Transaction<T1, T2, T3, R>(action, parameter1, parameter2, parameter3, cache);
            Transaction<T1, T2, T3, R> existingTransaction = FindCached(transaction) as Transaction<T1, T2, T3, R>;

            if (existingTransaction == null) {
                transaction.Completed += this.OnTransactionCompleted;
                isNew = true;

                return transaction;
            }

            isNew = false;

            return existingTransaction;
        }

        /// <summary>
        /// Both callbacks are registered before the action runs, so they are in place even if the
        /// action completes during the call. Joining a running transaction adds the callbacks
        /// without starting its action again.
        /// </summary>
        public void ExecuteTransaction<R>(Action<Transaction<R>> action, Action<double> onProgressChanged, Action<AsyncResult<R>> onCompleted, bool cache = true) {
            bool isNew;
            Transaction<R> transaction = GetOrCreateTransaction(action, cache, out isNew);

            // A found transaction that has ended replays its stored Result at once, with no
            // progress report, no registration and no new run.
            if (transaction.EndTime.HasValue) {
                onCompleted(transaction.Result);
                return;
            }

            transaction.RegisterProgress(onProgressChanged);
            transaction.RegisterCompleted(onCompleted);

            // Only the caller who created the transaction runs the action; callers who join only
            // wait on its callbacks.
            if (isNew) {
                try {
                    action(transaction);
                } catch {
                    this.OnTransactionFinished(transaction);
                    throw;
                }

                // Runs after the action returns, so a transaction that completed during the call
                // is already marked Ended and is skipped.
                AfterTransactionBegan(transaction);
            }
        }

        /// <summary>
        /// Same flow as the progress overload, but with only a completion callback.
        /// </summary>
        public void ExecuteTransaction<R>(Action<Transaction<R>> action, Action<AsyncResult<R>> onCompleted, bool cache = true) {
            bool isNew;
            Transaction<R> transaction = GetOrCreateTransaction(action, cache, out isNew);

            if (transaction.EndTime.HasValue) {
                onCompleted(transaction.Result);
                return;
            }

            transaction.RegisterCompleted(onCompleted);

            if (isNew) {
                try {
                    action(transaction);
                } catch {
                    this.OnTransactionFinished(transaction);
                    throw;
                }

                AfterTransactionBegan(transaction);
            }
        }

        /// <summary>
        /// Same flow with one parameter, which goes both into the candidate compared for caching
        /// and into the action.
        /// </summary>
        public void ExecuteTransaction<T, R>(Action<T, Transaction<R>> action, T parameter, Action<AsyncResult<R>> onCompleted, bool cache = true) {
            bool isNew;
            Transaction<T, R> transaction = GetOrCreateTransaction(action, parameter, cache, out isNew);

            if (transaction.EndTime.HasValue) {
                onCompleted(transaction.Result);
                return;
            }

            transaction.RegisterCompleted(onCompleted);

            if (isNew) {
                try {
                    action(parameter, transaction);
                } catch {
                    this.OnTransactionFinished(transaction);
                    throw;
                }

                AfterTransactionBegan(transaction);
            }
        }

        public void ExecuteTransaction<T, R>(Action<T, Transaction<R>> action, T parameter, Action<double> onProgressChanged, Action<AsyncResult<R>> onCompleted, bool cache = true) {
            bool isNew;
            Transaction<T, R> transaction = GetOrCreateTransaction(action, parameter, cache, out isNew);

            if (transaction.EndTime.HasValue) {
                onCompleted(transaction.Result);
                return;
            }

            transaction.RegisterProgress(onProgressChanged);
            transaction.RegisterCompleted(onCompleted);

            if (isNew) {
                try {
                    action(parameter, transaction);
                } catch {
                    this.OnTransactionFinished(transaction);
                    throw;
                }

                AfterTransactionBegan(transaction);
            }
        }

        /// <summary>
        /// Two parameters, both passed to the candidate and then to the action in the same order.
        /// </summary>
        public void ExecuteTransaction<T1, T2, R>(Action<T1, T2, Transaction<R>> action, T1 parameter1, T2 parameter2, Action<AsyncResult<R>> onCompleted, bool cache = true) {
            bool isNew;
            Transaction<T1, T2, R> transaction = GetOrCreateTransaction(action, parameter1, parameter2, cache, out isNew);

            if (transaction.EndTime.HasValue) {
                onCompleted(transaction.Result);
                return;
            }

            transaction.RegisterCompleted(onCompleted);

            if (isNew) {
                try {
                    action(parameter1, parameter2, transaction);
                } catch {
                    this.OnTransactionFinished(transaction);
                    throw;
                }

                AfterTransactionBegan(transaction);
            }
        }

        public void ExecuteTransaction<T1, T2, R>(Action<T1, T2, Transaction<R>> action, T1 parameter1, T2 parameter2, Action<double> onProgressChanged, Action<AsyncResult<R>> onCompleted, bool cache = true) {
            bool isNew;
            Transaction<T1, T2, R> transaction = GetOrCreateTransaction(action, parameter1, parameter2, cache, out isNew);

            if (transaction.EndTime.HasValue) {
                onCompleted(transaction.Result);
                return;
            }

            transaction.RegisterCompleted(onCompleted);
            transaction.RegisterProgress(onProgressChanged);

            if (isNew) {
                try {
                    action(parameter1, parameter2, transaction);
                } catch {
                    this.OnTransactionFinished(transaction);
                    throw;
                }

                AfterTransactionBegan(transaction);
            }
        }

        /// <summary>
        /// The three-parameter form of the same flow.
        /// </summary>
        public void ExecuteTransaction<T1, T2, T3, R>(Action<T1, T2, T3, Transaction<R>> action, T1 parameter1, T2 parameter2, T3 parameter3, Action<AsyncResult<R>> onCompleted, bool cache = true) {
            bool isNew;
            Transaction<T1, T2, T3, R> transaction = GetOrCreateTransaction(action, parameter1, parameter2, parameter3, cache, out isNew);

            if (transaction.EndTime.HasValue) {
                onCompleted(transaction.Result);
                return;
            }

            transaction.RegisterCompleted(onCompleted);

            if (isNew) {
                try {
                    action(parameter1, parameter2, parameter3, transaction);
                } catch {
                    this.OnTransactionFinished(transaction);
                    throw;
                }

                AfterTransactionBegan(transaction);
            }
        }

        public void ExecuteTransaction<T1, T2, T3, R>(Action<T1, T2, T3, Transaction<R>> action, T1 parameter1, T2 parameter2, T3 parameter3, Action<double> onProgressChanged, Action<AsyncResult<R>> onCompleted, bool cache = true) {
            bool isNew;
            Transaction<T1, T2, T3, R> transaction = GetOrCreateTransaction(action, parameter1, parameter2, parameter3, cache, out isNew);

            if (transaction.EndTime.HasValue) {
                onCompleted(transaction.Result);
                return;
            }

            transaction.RegisterCompleted(onCompleted);
            transaction.RegisterProgress(onProgressChanged);

            if (isNew) {
                try {
                    action(parameter1, parameter2, parameter3, transaction);
                } catch {
                    this.OnTransactionFinished(transaction);
                    throw;
                }

                AfterTransactionBegan(transaction);
            }
        }

        /// <summary>
        /// Under the transaction's lock, a still-running transaction is marked Created, cached and
        /// listed. If the completion handler has already run, Ended is set and the transaction is
        /// left out of both.
        /// </summary>
        private void AfterTransactionBegan(Transaction transaction) {
            lock (transaction) {
                if (!transaction.Ended) {
                    transaction.Created = true;

                    if (transaction != null) {
                        _cachedTransactions.Add(transaction);
                        OnTransactionCreated(transaction);
                    }
                }
            }
        }

        /// <summary>
        /// Handles Completed under the same lock as AfterTransactionBegan. For a recorded
        /// transaction, an error or a non-cached request removes it from the cache, while a
        /// successful cached one stays for later callers to replay. The handler then unsubscribes,
        /// and the transaction leaves Transactions. Before the transaction is recorded, the handler
        /// only sets Ended so that AfterTransactionBegan skips it.
        /// </summary>
        private void OnTransactionCompleted(object sender, EventArgs e) {
            Transaction transaction = sender as Transaction;

            lock (transaction) {
                if (transaction.Created) {
                    if (transaction.Result.Error != null || !transaction.Cached) {
                        try {
                            _cachedTransactions.Remove(transaction);
                        } catch { }
                    }

                    transaction.Completed -= this.OnTransactionCompleted;
                    this.OnTransactionFinished(transaction);
                } else {
                    transaction.Ended = true;
                }
            }
        }

        /// <summary>
        /// Errors from the observable list or its change listeners are swallowed, so they cannot
        /// disturb the start of a transaction.
        /// </summary>
        private void OnTransactionCreated(Transaction transaction) {
            try {
                Transactions.Add(transaction);
            } catch { }
        }

        /// <summary>
        /// Also reached from the throw path for transactions that were never added; removing an
        /// absent item leaves the list unchanged, and errors are swallowed.
        /// </summary>
        private void OnTransactionFinished(Transaction transaction) {
            try {
                Transactions.Remove(transaction);
            } catch { }
        }

        /// <summary>
        /// Evicts every cached transaction created from this delegate, matched by delegate
        /// equality, so the next identical request runs the action again. A running transaction
        /// still completes normally and stays in Transactions until then.
        /// </summary>
        public void RemoveTransaction<R>(Action<Transaction<R>> action) {
            // Iterates over a copy, because removing from the list being enumerated would throw.
            foreach (Transaction transaction in new List<Transaction>(_cachedTransactions))
                if (transaction is Transaction<R> && ((Transaction<R>)transaction).Action == action)
                    _cachedTransactions.Remove(transaction);
        }

        /// <summary>
        /// Drops cached transactions of this delegate whose parameter matches the predicate.
        /// </summary>
        public void RemoveTransaction<T, R>(Action<T, Transaction<R>> action, Predicate<T> predicate) {
            foreach (Transaction transaction in new List<Transaction>(_cachedTransactions)) {
                var t = transaction as Transaction<T, R>;
                if (t != null && t.Action == action && predicate(t.Parameter))
                    _cachedTransactions.Remove(transaction);
            }
        }

        /// <summary>
        /// Example: predicate1 p =&gt; p == "docs" with predicate2 null drops each cached call of
        /// this delegate whose first parameter is "docs", whatever its second parameter is.
        /// </summary>
        public void RemoveTransaction<T1, T2, R>(Action<T1, T2, Transaction<R>> action, Predicate<T1> predicate1, Predicate<T2> predicate2) {
            foreach (Transaction transaction in new List<Transaction>(_cachedTransactions)) {
                var t = transaction as Transaction<T1, T2, R>;
                if (t != null && t.Action == action && Matches(predicate1, t.Parameter1) && Matches(predicate2, t.Parameter2))
                    _cachedTransactions.Remove(transaction);
            }
        }

        /// <summary>
        /// Three-parameter form; a transaction is dropped only when all three of its parameters
        /// pass.
        /// </summary>
        public void RemoveTransaction<T1, T2, T3, R>(Action<T1, T2, T3, Transaction<R>> action, Predicate<T1> predicate1, Predicate<T2> predicate2, Predicate<T3> predicate3) {
            foreach (Transaction transaction in new List<Transaction>(_cachedTransactions)) {
                var t = transaction as Transaction<T1, T2, T3, R>;
                if (t != null && t.Action == action && Matches(predicate1, t.Parameter1) && Matches(predicate2, t.Parameter2) && Matches(predicate3, t.Parameter3))
                    _cachedTransactions.Remove(transaction);
            }
        }

        /// <summary>
        /// A parameter with no predicate matches any value.
        /// </summary>
        private static bool Matches<T>(Predicate<T> predicate, T value) {
            return predicate == null || predicate(value);
        }
    }
}
