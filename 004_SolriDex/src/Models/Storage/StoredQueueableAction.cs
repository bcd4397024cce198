/*
 * SQLite rows for queued actions and their items: an action keyed by a StorageId that callers set,
 * whose Items are loaded lazily from QueuedItemsStorageHelper by that key, and items that generate
 * their own GUID StorageId and point back through ParentId.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using SolriDex.Helpers;
using SolriDex.Helpers.Storage;
using SolriDex.Models.Storage.Base;

namespace SolriDex.Models.Storage
{
    public class StoredQueueableAction : IGetPrimaryKey
    {
        /// <summary>
        /// Unlike StoredQueueableItem, nothing generates this key, so it stays null until assigned.
        /// </summary>
        [PrimaryKey, Indexed]
        public String StorageId { get; set; }

        public QueueTypes Type { get; set; }

        public Int64 ID { get; set; }

        IEnumerable<QueueableItem> _Items = null;
        /// <summary>
        /// Not a column; loaded by GetByParentId on first read and cached, and a null result makes
        /// the next read query again. The setter does not persist anything.
        /// </summary>
        [Ignore]
        public IEnumerable<QueueableItem> Items {
            get
            {
                if(_Items == null)
                {
                    QueuedItemsStorageHelper _items = new QueuedItemsStorageHelper();
                    _Items = _items.GetByParentId(GetPrimaryKey());

                }
                return _Items;
            }
            set
            {
                _Items = value;
            }
        }

        public string User { get; set; }

        public String Name { get; set; }

        public string GetPrimaryKey()
        {
            return StorageId;
        }
    }

    public class StoredQueueableItem : DBSubItemBase, IGetPrimaryKey
    {
        String _StorageId = null;

        [PrimaryKey, Indexed]
        public String StorageId
        {
            get
            {
                if (_StorageId.IsNullOrEmpty())
                {
                    _StorageId = Guid.NewGuid().ToString();
                }
                return _StorageId;
            }
            set
            {
                _StorageId = value;
            }
        }
        public String PartNo { get; set; }

        public Int32 Quantity { get; set; }

        public String UOM { get; set; }

        public String PriceDisplay { get; set; }

        public String Description { get; set; }

        public string GetPrimaryKey()
        {
            return StorageId;
        }
    }
}
