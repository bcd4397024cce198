/*
 * Stores price displays in SQLite by serializing each whole view model to JSON, with its part
 * number as the row key. Lookups deserialize that JSON back into a view model. Batch writes run in
 * a single transaction, so one failing item leaves none of the batch written.
 */
using ApiModels;
using Newtonsoft.Json;
using System.Collections.Generic;
using SolriDex.Helpers.Storage.Base;
using SolriDex.Models;
using SolriDex.Models.Storage;

namespace SolriDex.Helpers.Storage.Base
{
    /// <summary>
    /// Caches price displays by storing each one as JSON
    /// keyed by its part number.
    /// </summary>
    public abstract class PriceDisplayStorageHelperBase : StorageHelperBase<StoredPriceDisplayV2, PriceDisplay>
    {
        /// <summary>
        /// Both converters turn null into null. Only PartNumber gets its own column, so every other
        /// field lives solely in the JSON and is restored from it.
        /// </summary>
        public PriceDisplayStorageHelperBase() : base((dbt) => dbt == null ? null : JsonConvert.DeserializeObject<PriceDisplay>(dbt.PriceDisplayJSON)
            , vmt => vmt == null ? null : new StoredPriceDisplayV2() { PartNumber = vmt.PartNumber, PriceDisplayJSON = JsonConvert.SerializeObject(vmt) }) { }

        public override void EmptyTable()
        {
            base.EmptyTable();
        }

        /// <summary>
        /// Runs one Get per part number, and each Get opens its own connection. Part numbers with
        /// no row are skipped, so the result can be shorter than the input, and it is empty for
        /// empty input.
        /// </summary>
        public IEnumerable<PriceDisplay> GetPricesByPartNumbers(IEnumerable<string> partNos)
        {
            var list = new List<PriceDisplay>();
            foreach (var partNo in partNos)
            {
                var obj = Get(partNo);
                if (obj != null)
                {
                    list.Add(obj);
                }
            }
            return list;
        }

        /// <summary>
        /// The base UpsertAll throws when a row is not written, so RunInTransaction rolls back the
        /// whole batch. The error is then logged and false is returned.
        /// </summary>
        public bool UpsertAll(IEnumerable<PriceDisplay> obj)
        {
            try
            {
                using (var connection = Connection)
                {
                    lock (Locker)
                    {
                        connection.RunInTransaction(() => {
                            // Resolves to the view-model overload, which converts each price
                            // display to a row as the loop reaches it.
                            base.UpsertAll(connection, obj);
                        });
                        return true;
                    }
                }
            }
            catch (System.Exception e)
            {
                e.Log(nameof(PriceDisplayStorageHelperBase), nameof(UpsertAll));
            }
            return false;
        }

    }
}
