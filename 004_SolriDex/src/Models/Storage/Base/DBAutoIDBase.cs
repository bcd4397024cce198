/*
 * Base classes for SQLite rows: DBAutoIDBase creates a GUID string key the first time StoredId is
 * read while null or empty, DBSubItemBase adds an indexed ParentId for child rows, and
 * DBAutoIDSubItemBase combines both.
 */
using System;
using SQLite;

namespace SolriDex.Models.Storage.Base
{
    public class DBAutoIDBase : IGetPrimaryKey
    {
        string _StoredId = null;
        [Indexed][PrimaryKey]
        public String StoredId { get { if (_StoredId.IsNullOrEmpty())
                                        _StoredId = Guid.NewGuid().ToString();
                                    return _StoredId;
                            }
                            set { _StoredId = value; }
        }

        public virtual string GetPrimaryKey()
        {
            return StoredId;
        }
    }

    public class DBSubItemBase : IHasParentId
    {
        [Indexed]
        public string ParentId { get; set; }
    }

    public class DBAutoIDSubItemBase : DBAutoIDBase, IGetPrimaryKey
    {
        [Indexed]
        public string ParentId { get; set; }
    }
}
