/*
 * Keeps link rows that tie a parent id to part numbers, with one table per concrete helper for
 * wish list, favorite and order template links. Each row's primary key is the parent and part
 * number joined by a hyphen, so writing the same pair again updates its row instead of adding
 * another. Upsert writes through the caller's connection, and GetAllForParent returns the part
 * numbers linked to one parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SolriDex.Helpers.Storage.Base;
using SolriDex.Models;

namespace SolriDex.Helpers.Storage
{
    public abstract class SimpleSkuXrefStorageHelperBase<T> : StorageHelperBase<T> where T : SimpleSkuXref, new()
    {
        /// <summary>
        /// Builds the concrete row type for a parent and part number; each subclass supplies it.
        /// </summary>
        private readonly Func<string, string, T> BuildModel;
        /// <summary>
        /// Looked up once from GetTableName and then cached, because it is interpolated into raw
        /// SQL.
        /// </summary>
        private string TableName
        {
            get
            {
                if(_TableName.IsNullOrEmpty())
                {
                    _TableName = GetTableName();
                }
                return _TableName;
            }
        }
        private string _TableName { get; set; }

        public SimpleSkuXrefStorageHelperBase(Func<string, string, T> buildModelFunc) : base()
        {
            BuildModel = buildModelFunc;
        }

        /// <summary>
        /// The existence check counts rows with the composite key through a newly opened
        /// connection. The write itself goes through the passed connection. The return value is the
        /// row count from Update or Insert.
        /// </summary>
        public int Upsert(SQLiteConnection connection, string parent, string partNo)
        {
            var id = SimpleSkuXref.BuildComposite(parent, partNo);
            if (Connection.ExecuteScalar<int>($"SELECT COUNT(*) FROM {TableName} WHERE Composite = ?", id) > 0)
            {
                return connection.Update(BuildModel(parent, partNo));
            }
            else
            {
                return connection.Insert(BuildModel(parent, partNo));
            }
        }

        public IEnumerable<string> GetAllForParent(string parentId)
        {
            try
            {
                using (var db = Connection)
                {
                    lock (Locker)
                    {
                        // The parent id is passed as a parameter; only the table name is
                        // interpolated.
                        var items = db.Query<T>($"SELECT * FROM {TableName} WHERE ParentId = ?", parentId);
                        // Returns a lazy projection of the part numbers. On error, the exception
                        // is logged and null is returned.
                        return items?.Select(i => i.PartNumber);
                    }
                }
            } catch (Exception e)
            {
                e.Log(nameof(SimpleSkuXrefStorageHelperBase<T>), "GetAllForParent");
            }
            return null;
        }

    }

    public class SimpleSkuWishListXRefHelper : SimpleSkuXrefStorageHelperBase<SimpleSkuWishListXref>
    {
        public SimpleSkuWishListXRefHelper() : base((string parent, string partNo) => new SimpleSkuWishListXref(parent, partNo)) { }
    }

    public class SimpleSkuFavoritesXRefHelper : SimpleSkuXrefStorageHelperBase<SimpleSkuFavoriteXref>
    {
        public SimpleSkuFavoritesXRefHelper() : base((string parent, string partNo) => new SimpleSkuFavoriteXref(parent, partNo)) { }
    }

    public class SimpleSkuOrderTemplatesXRefHelper : SimpleSkuXrefStorageHelperBase<SimpleSkuOrderTemplateXref>
    {
        public SimpleSkuOrderTemplatesXRefHelper() : base((string parent, string partNo) => new SimpleSkuOrderTemplateXref(parent, partNo)) { }
    }

    public abstract class SimpleSkuXref : SolriDex.Models.Storage.Base.IGetPrimaryKey
    {
        /// <summary>
        /// This composite key is the ParentId and PartNumber joined with a hyphen, so the same
        /// part is not stored twice for one parent.
        /// </summary>
        [PrimaryKey]
        public string Composite { get; set; }
        public string ParentId { get; set; }
        public string PartNumber { get; set; }

        /// <summary>
        /// The parameterless constructor satisfies the new() constraint used when rows are read
        /// back.
        /// </summary>
        public SimpleSkuXref()
        {
        }

        public SimpleSkuXref(string parent, string partNo)
        {
            ParentId = parent;
            PartNumber = partNo;
            Composite = BuildComposite(parent, partNo);
        }

        /// <summary>
        /// For parent "W1" and part "P9" this yields "W1-P9". Upsert builds its lookup with the
        /// same function, so the lookup matches the stored key.
        /// </summary>
        public static string BuildComposite(string parent, string partNo) => $"{parent}-{partNo}";

        public string GetPrimaryKey()
        {
            return Composite;
        }
    }
}
