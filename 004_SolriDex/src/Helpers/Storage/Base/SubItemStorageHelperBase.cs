using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SolriDex.Models.Storage.Base;

namespace SolriDex.Helpers.Storage.Base
{
    /// <summary>
    /// Base for tables whose rows belong to a parent record through ParentId; rows are written
    /// with the parent's id and read or deleted by it.
    /// </summary>
    public abstract class SubItemStorageHelperBase<DBT, VMT> : StorageHelperBase<DBT, VMT> where DBT : IHasParentId, IGetPrimaryKey, new() where VMT : new()
    {
        public virtual bool Insert(VMT obj, string parentId)
        {
            var row = ToDBT(obj);
            row.ParentId = parentId;
            return Insert(row);
        }

        /// <summary>
        /// Runs on the caller's connection and transaction, so a throw here rolls back the parent
        /// insert too. Rows that mapped to null are skipped.
        /// </summary>
        public void InsertAll(SQLiteConnection connection, IEnumerable<DBT> rows, string parentId)
        {
            var list = rows?.Where(r => r != null).ToList() ?? new List<DBT>();
            list.ForEach(r => r.ParentId = parentId);
            connection.InsertAll(list);
        }

        internal virtual bool InsertWithChildren(VMT obj, string parentId, Action<SQLiteConnection, IEnumerable<object>, string> insertAllChildren, IEnumerable<object> items)
        {
            return InsertWithChildren(obj, parentId, (insertAllChildren, items));
        }

        /// <summary>
        /// The row is tied to parentId before the base insert, which then stamps the children with
        /// the row's own primary key.
        /// </summary>
        internal virtual bool InsertWithChildren(VMT obj, string parentId, params (Action<SQLiteConnection, IEnumerable<object>, string>, IEnumerable<object>)[] inserts)
        {
            var row = ToDBT(obj);
            row.ParentId = parentId;
            return InsertWithChildren(row, inserts);
        }

        /// <summary>
        /// Returns null, not an empty list, on failure.
        /// </summary>
        public virtual IEnumerable<VMT> GetByParentId(string parentId)
        {
            try
            {
                lock (Locker)
                {
                    using (var db = Connection)
                    {
                        return ToVMTMulti(db.Query<DBT>($"SELECT * FROM {GetTableName()} WHERE ParentId = ?", parentId));
                    }
                }
            }
            catch (Exception e)
            {
                e.Log(nameof(SubItemStorageHelperBase<DBT, VMT>), nameof(GetByParentId));
            }
            return null;
        }

        /// <summary>
        /// Uses the caller's connection, so it joins the caller's transaction.
        /// </summary>
        public void DeleteByParentId(SQLiteConnection connection, string parentId)
        {
            connection.Execute($"DELETE FROM {GetTableName()} WHERE ParentId = ?", parentId);
        }
    }
}
