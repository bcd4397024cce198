/*
 * Provides the shared SQLite storage layer: each operation opens a new connection to one database
 * file in the documents folder, takes the helper's lock, does its work and disposes the
 * connection. StorageHelperBase<DBT> works directly on table rows, while StorageHelperBase<DBT,
 * VMT> converts view models to rows and back and then calls the row methods. Methods that take a
 * SQLiteConnection neither open nor lock anything, so a caller can chain them inside its own
 * RunInTransaction. Most methods that open their own connection catch and log errors and return
 * false, null or the default instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using SolriDex.Models;
using SolriDex.Models.Storage.Base;

namespace SolriDex.Helpers.Storage.Base
{
    public abstract class StorageHelperBase<DBT> : IEmptyTable where DBT : IGetPrimaryKey, new()
    {
        /// <summary>
        /// Every helper uses this one file, so all tables live in the same database.
        /// </summary>
        protected string DBPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "wa-offline-database.db3");
        /// <summary>
        /// Each read of this property opens a new connection that the caller must dispose. Counter
        /// starts at 0 and the check is counter++ &lt; 20, so the loop makes up to 21 attempts,
        /// waiting 100 ms after each SQLiteException. Other exception types are not caught here.
        /// The calling thread blocks until a connection is returned or the final exception is
        /// thrown.
        /// </summary>
        protected SQLiteConnection Connection => Task.Run(async () => {
            var counter = 0;
            var maxTries = 20;
            SQLiteConnection connection = null;
            do
            {
                try
                {
                    connection = new SQLiteConnection(DBPath);
                }
                catch (SQLiteException e)
                {
                    await Task.Delay(100);
                }
                if (connection != null)
                    break;
            } while (counter++ < maxTries);

            if (connection == null)
                throw new Exception("Could not connect to SQLite db");
            return connection;
        }).GetAwaiter().GetResult();
        /// <summary>
        /// Set only after CreateTable succeeds, so a failed Init leaves it false.
        /// </summary>
        protected bool Initialized { get; set; }
        /// <summary>
        /// This is an instance field, so it serializes only calls made through the same helper
        /// object; other helper instances do not wait on it.
        /// </summary>
        protected object Locker = new object();

        /// <summary>
        /// Runs Init before any derived constructor body, so the table exists by the time a
        /// subclass sets up its fields.
        /// </summary>
        public StorageHelperBase()
        {
            Init();
        }

        protected void Init()
        {
            try
            {
                if (!Initialized)
                {
                    lock (Locker)
                    {
                        using (var db = Connection)
                        {
                            // Creates the table for DBT if it is missing. A failure here is logged
                            // and not rethrown.
                            db.CreateTable<DBT>();
                        }
                    }
                    Initialized = true;
                }
            }
            catch (Exception e)
            {
                e.Log(nameof(StorageHelperBase<DBT>), nameof(Init));
            }
        }

        /// <summary>
        /// Uses the caller's connection without locking or disposing it. A null row returns false.
        /// Any exception is logged and swallowed, so it does not abort the caller's transaction.
        /// </summary>
        public virtual bool Insert(SQLiteConnection connection, DBT obj)
        {
            try
            {
                if (obj != null)
                {
                    return connection.Insert(obj) > 0;
                }
            }
            catch (Exception e)
            {
                e.Log(nameof(StorageHelperBase<DBT>), nameof(Insert));
            }
            return false;
        }

        /// <summary>
        /// Opens its own connection under the lock. True means at least one row was inserted.
        /// </summary>
        public virtual bool Insert(DBT obj)
        {
            try
            {
                lock (Locker)
                {
                    using (var db = Connection)
                    {
                        if (obj != null)
                        {
                            return db.Insert(obj) > 0;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                e.Log(nameof(StorageHelperBase<DBT>), nameof(Insert));
            }
            return false;
        }

        /// <summary>
        /// Deletes every row of DBT in one transaction. Any error is ignored without being logged.
        /// </summary>
        public virtual void EmptyTable()
        {
            try
            {
                lock (Locker)
                {
                    using (var connection = Connection)
                    {
                        connection.RunInTransaction(() =>
                        {
                            connection.DeleteAll<DBT>();
                        });
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Wraps the single child set into the tuple form that the params overload below handles.
        /// </summary>
        internal virtual bool InsertWithChildren(DBT obj, Action<SQLiteConnection, IEnumerable<object>, string> insertAllChildren, IEnumerable<object> items)
        {
            return InsertWithChildren(obj, (insertAllChildren, items));
        }

        /// <summary>
        /// Inside one transaction, the parent row is inserted first. Then each child action runs
        /// with the same connection, its items, and the parent's primary key read after the insert.
        /// Any exception rolls back the parent and all children, is logged, and yields false. A
        /// null parent returns false without touching the database.
        /// </summary>
        internal virtual bool InsertWithChildren(DBT obj, params (Action<SQLiteConnection, IEnumerable<object>, string>, IEnumerable<object>)[] inserts)
        {
            try
            {
                if(obj != null)
                {
                    lock (Locker)
                    {
                        using (var connection = Connection)
                        {
                            connection.RunInTransaction(() =>
                            {
                                var objToSave = obj;
                                connection.Insert(objToSave);
                                foreach (var i in inserts)
                                {
                                    i.Item1(connection, i.Item2, objToSave.GetPrimaryKey());
                                }
                            });
                            return true;
                        }
                    }
                }
            }
            catch(Exception e)
            {
                e.Log(nameof(StorageHelperBase<DBT>), nameof(InsertWithChildren));
            }
            return false;
        }

        /// <summary>
        /// Deletes the parent row by id, then lets subItemDelete remove its children using the same
        /// id. Both steps share one transaction, so neither survives without the other. A null id
        /// returns false.
        /// </summary>
        internal bool DeleteWithChildren(string id, Action<SQLiteConnection, string> subItemDelete) {

            try
            {
                if (id != null)
                {
                    lock (Locker)
                    {
                        using (var connection = Connection)
                        {
                            connection.RunInTransaction(() =>
                            {
                                connection.Delete<DBT>(id);
                                subItemDelete(connection, id);
                            });
                            return true;
                        }
                    }
                }
            } catch(Exception e)
            {
                e.Log(nameof(StorageHelperBase<DBT>), nameof(Insert));
            }
            return false;
        }

        /// <summary>
        /// True when a row with the same primary key was changed. A null row, or a key with no row,
        /// gives false.
        /// </summary>
        public virtual bool Update(DBT obj)
        {
            try
            {
                if (obj != null)
                {
                    lock (Locker)
                    {
                        using (var db = Connection)
                        {
                            return db.Update(obj) > 0;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                e.Log(nameof(StorageHelperBase<DBT>), nameof(Update));
            }
            return false;
        }

        /// <summary>
        /// Works on the caller's connection with no lock, so it is meant to run inside a
        /// transaction.
        /// </summary>
        public virtual void UpsertAll(SQLiteConnection connection, IEnumerable<DBT> objs)
        {
            foreach(var obj in objs)
            {
                DBT existingObj = default(DBT);
                try
                {
                    // The library's Get throws when no row has this key. The empty catch leaves
                    // existingObj null, which leads to an insert.
                    existingObj = connection.Get<DBT>(obj.GetPrimaryKey());
                } catch(Exception e) { }

                int retVal = 0;
                // Equals is whatever DBT defines. Under default reference equality, a freshly read
                // row never equals obj, so an existing row is updated.
                if (existingObj == null)
                {
                    retVal = connection.Insert(obj);
                }
                else if(existingObj.Equals(obj))
                {
                    retVal = 1;
                }
                else
                {
                    retVal = connection.Update(obj);
                }
                // A zero count from Insert or Update throws, so the enclosing transaction rolls
                // back the whole batch.
                if (retVal < 1)
                    throw new Exception();
            }
        }

        /// <summary>
        /// Upserts each row exactly as UpsertAll does. Then, for each pair, it asks Item2 for that
        /// row's child model and, when that is not null, has Item1 write it with the parent's
        /// primary key.
        /// </summary>
        public virtual void UpsertAllWithChildren(SQLiteConnection connection, IEnumerable<DBT> objs, params (Action<SQLiteConnection, object, string>, Func<DBT, object>)[] upserts)
        {
            // this is unique since we only ever will do this on a top-level, so the sub-items
            // need to be searched through.
            foreach (var obj in objs)
            {
                DBT existingObj = default(DBT);
                try
                {
                    existingObj = connection.Get<DBT>(obj.GetPrimaryKey());
                }
                catch (Exception e) { }

                int retVal = 0;
                if (existingObj == null)
                {
                    retVal = connection.Insert(obj);
                }
                else if (existingObj.Equals(obj))
                {
                    retVal = 1;
                }
                else
                {
                    retVal = connection.Update(obj);
                }
                if (retVal < 1)
                    throw new Exception();

                foreach(var upsert in upserts)
                { 
                    var upsertAction = upsert.Item1;
                    var upsertModel = upsert.Item2.Invoke(obj);
                    if (upsertModel != null)
                        upsertAction.Invoke(connection, upsertModel, obj.GetPrimaryKey());
                }
            }
        }

        /// <summary>
        /// A null id returns default(DBT) directly. A missing row makes Get throw; that is logged
        /// and also ends in default(DBT).
        /// </summary>
        public virtual DBT GetDBT(string id)
        {
            try
            {
                if (id != null)
                {
                    lock (Locker)
                    {
                        using (var db = Connection)
                        {
                            return db.Get<DBT>(id);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                e.Log(nameof(StorageHelperBase<DBT>), nameof(GetDBT));
            }
            return default(DBT);
        }

        /// <summary>
        /// Reads the whole table into a list under the lock, so callers get a materialized copy.
        /// Errors give null rather than an empty list.
        /// </summary>
        public virtual IEnumerable<DBT> GetAllDBT()
        {
            try
            {
                lock (Locker)
                {
                    using (var db = Connection)
                    {
                        var res = db.Table<DBT>();
                        var ret = res?.ToList();
                        return ret;
                    }
                }
            }
            catch (Exception e)
            {
                e.Log(nameof(StorageHelperBase<DBT>), nameof(GetAllDBT));
            }
            return null;
        }

        /// <summary>
        /// True only when a row with this key was removed.
        /// </summary>
        public virtual bool Delete(string id)
        {
            try
            {
                if (id != null)
                {
                    lock (Locker)
                    {
                        using (var db = Connection)
                        {
                            return db.Delete<DBT>(id) > 0;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                e.Log(nameof(StorageHelperBase<DBT>), nameof(Delete));
            }
            return false;
        }

        /// <summary>
        /// Returns the Name of a Table attribute on DBT, searching inherited attributes, or else
        /// the class name. Subclasses use it to build raw SQL.
        /// </summary>
        protected string GetTableName()
        {
            var t = typeof(DBT);
            var att = t.GetCustomAttributes(typeof(TableAttribute), true).FirstOrDefault();
            if(att != null)
            {
                return ((TableAttribute)att).Name;
            }
            return t.Name;
        }
    }

    /// <summary>
    /// Adds view-model conversions, so callers pass and receive VMT while every database call still
    /// goes through the row methods above.
    /// </summary>
    public abstract class StorageHelperBase<DBT, VMT> : StorageHelperBase<DBT> where DBT : IGetPrimaryKey, new() where VMT : new()
    {
        /// <summary>
        /// Single-item converters, set once by the constructor.
        /// </summary>
        protected Func<DBT, VMT> ToVMT;
        protected Func<VMT, DBT> ToDBT;
        /// <summary>
        /// Batch converters built from the single ones with Select. Conversion is lazy: each item
        /// is converted only as the batch is enumerated.
        /// </summary>
        protected Func<IEnumerable<VMT>, IEnumerable<DBT>> ToDBTMulti;
        protected Func<IEnumerable<DBT>, IEnumerable<VMT>> ToVMTMulti;

        public StorageHelperBase(Func<DBT, VMT> toViewFunc = null, Func<VMT, DBT> toDBFunc = null) : base()
        {
            // When no converter is given, MapTo is used in that direction.
            ToVMT = toViewFunc ?? ((DBT t) => t.MapTo<VMT>());
            ToDBT = toDBFunc ?? ((VMT t) => t.MapTo<DBT>());

            ToDBTMulti = vmts => vmts.Select(v => ToDBT(v));
            ToVMTMulti = dbts => dbts.Select(d => ToVMT(d));
        }

        /// <summary>
        /// These are the methods that we're going to use in the derived storage helper classes
        /// so the consumers only ever get or use the view models. You insert a view model, get a view model. 
        /// You upsert a view model and pass in view models. 
        /// This layer of abstraction into the derived classes allows us to only touch the local database
        /// inserting, getting and updating, which the base storage helper class handles.
        /// </summary>
        /// <param name="obj"></param>
        public virtual bool Insert(VMT obj)
        {
            return Insert(ToDBT(obj));
        }

        /// <summary>
        /// Uses the connection passed in, so this joins the caller's transaction.
        /// </summary>
        public virtual bool Insert(SQLiteConnection connection, VMT obj)
        {
            return Insert(connection, ToDBT(obj));
        }

        internal virtual bool InsertWithChildren(VMT obj, Action<SQLiteConnection, IEnumerable<object>, string> insertAllChildren, IEnumerable<object> items)
        {
            return InsertWithChildren(ToDBT(obj), (insertAllChildren, items));
        }

        internal virtual bool InsertWithChildren(VMT obj, params (Action<SQLiteConnection, IEnumerable<object>, string>, IEnumerable<object>)[] inserts)
        {
            return InsertWithChildren(ToDBT(obj), inserts);
        }

        public virtual bool Update(VMT obj)
        {
            return Update(ToDBT(obj));
        }

        public virtual void UpsertAll(SQLiteConnection connection, IEnumerable<VMT> objs)
        {
            UpsertAll(connection, ToDBTMulti(objs));
        }

        public virtual void UpsertAllWithChildren(SQLiteConnection connection, IEnumerable<VMT> objs, params (Action<SQLiteConnection, object, string>, Func<DBT, object>)[] upserts)
        {
            UpsertAllWithChildren(connection, ToDBTMulti(objs), upserts);
        }

        /// <summary>
        /// A missing row reaches ToVMT as default(DBT), so the converter decides what a miss
        /// returns. The price display converter, for example, returns null.
        /// </summary>
        public virtual VMT Get(string id)
        {
            return ToVMT(GetDBT(id));
        }

        public virtual IEnumerable<VMT> GetAll()
        {
            var all = GetAllDBT();
            // A failed read stays null. The returned sequence converts rows lazily, again on every
            // enumeration.
            return all == null ? null : ToVMTMulti(all);
        }
    }
}
