/*
 * Groups MySQL commands from DbHelper into one transaction per connection string, scoped by nested
 * using blocks on one thread. Each scope pushes itself onto a thread-static stack. Scopes that
 * join an outer one share its root, which opens a connection and transaction the first time
 * GetConnection sees a connection string. Disposing a joined scope that was not completed marks
 * the root doomed. Disposing the root commits or rolls back each transaction and closes its
 * connections.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;

namespace CALMENO.Framework
{
    public enum TransScopeOption
    {
        /// <summary>加入外层事务，没有时新建</summary>
        Required,
        /// <summary>总是新建事务</summary>
        RequiredNew,
        /// <summary>不使用事务（语句立即生效）</summary>
        Suppress
    }

    /// <summary>
    /// 事务范围：范围内的语句在同一事务中执行，未 Complete 的事务在 Dispose 时回滚
    /// </summary>
    public class TransScope : IDisposable
    {
        [ThreadStatic]
        private static TransScope current;

        private readonly TransScope parent;
        private readonly TransScope root;
        private readonly Dictionary<string, MySqlTransaction> transactions;
        private bool completed;
        private bool doomed;

        public TransScope() : this(TransScopeOption.Required) { }

        public TransScope(TransScopeOption option)
        {
            // Scopes must be disposed in reverse order of creation, because Dispose restores
            // current to this parent.
            parent = current;
            if (option == TransScopeOption.Suppress)
            {
                // With no root, GetConnection returns null and each command runs on its own
                // connection.
                root = null;
            }
            else if (option == TransScopeOption.Required && parent != null && parent.root != null)
            {
                // Joins only a parent that has a transaction; under a Suppress parent, a Required
                // scope starts its own root.
                root = parent.root;
            }
            else
            {
                root = this;
                transactions = new Dictionary<string, MySqlTransaction>();
            }
            current = this;
        }

        public void Complete()
        {
            completed = true;
        }

        /// <summary>
        /// 当前事务中该连接串的连接（没有事务时为 null）
        /// </summary>
        internal static MySqlConnection GetConnection(string connectionString, out MySqlTransaction transaction)
        {
            transaction = null;
            if (current == null || current.root == null)
            {
                return null;
            }
            Dictionary<string, MySqlTransaction> trans = current.root.transactions;
            if (!trans.TryGetValue(connectionString, out transaction))
            {
                MySqlConnection conn = new MySqlConnection(connectionString);
                conn.Open();
                // Opened on first use per connection string; e.g. two databases used in one scope
                // give two transactions.
                transaction = conn.BeginTransaction();
                trans[connectionString] = transaction;
            }
            return transaction.Connection;
        }

        public void Dispose()
        {
            current = parent;
            if (root != this)
            {
                if (root != null && !completed)
                {
                    // One inner scope left without Complete makes the root roll back, even if the
                    // root itself completes.
                    root.doomed = true;
                }
                return;
            }
            //某个连接提交失败时，其余的回滚，全部连接都关闭，再抛出第一个异常
            Exception error = null;
            foreach (MySqlTransaction tran in transactions.Values)
            {
                MySqlConnection conn = tran.Connection;
                try
                {
                    // Example: with connections A then B, if A's commit throws, B is rolled back;
                    // if B's commit throws, A stays committed.
                    if (completed && !doomed && error == null)
                    {
                        tran.Commit();
                    }
                    else
                    {
                        tran.Rollback();
                    }
                }
                catch (Exception e)
                {
                    error = error ?? e;
                }
                conn.Dispose();
            }
            transactions.Clear();
            if (error != null)
            {
                // Rethrows while keeping the original stack trace.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
        }
    }
}
