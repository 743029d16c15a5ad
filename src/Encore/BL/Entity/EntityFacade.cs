using System;
using System.Collections.Generic;
using Encore.DAL.Interface.EDIBulkExport;
using Encore.DI;
using Encore.EDI.DataContainers;

namespace Encore.BL.Entity
{
    /// <summary>The business object of the entity lists EDI clients read.</summary>
    public class EntityFacade
    {
        /// <summary>
        /// The data access is resolved once for each facade instance.
        /// </summary>
        private readonly IEDIBulkExportDataAccess _dataAccess = (IEDIBulkExportDataAccess)DIContext.GetObject("EDIBulkExportDataAccess");

        /// <summary>
        /// Each call returns a new instance, so callers share no state.
        /// </summary>
        public static EntityFacade Factory()
        {
            return new EntityFacade();
        }

        /// <summary>Adds the company's active entities of the type to the collection, in the version asked.</summary>
        public void GetEntityList<T>(int companyId, EntityType entityType, List<T> collection, EncoreListItemSerializationVersion serializationVersion)
            where T : EntityListItem
        {
            // A null office list means entities of every office.
            GetEntityList(companyId, entityType, null, collection, serializationVersion);
        }

        /// <summary>Adds the company's active entities of the type in the offices (by GUID; null for all) to the collection.</summary>
        public void GetEntityList<T>(int companyId, EntityType entityType, List<Guid> officeGuids, List<T> collection,
            EncoreListItemSerializationVersion serializationVersion) where T : EntityListItem
        {
            // The last argument, true, limits the list to active entities.
            Fill(collection, _dataAccess.GetEntities<T>(entityType, companyId, null, officeGuids, true), serializationVersion);
        }

        /// <summary>Adds the company's entities of the type, inactive ones too, to the collection.</summary>
        public void GetEntityList2<T>(int companyId, EntityType entityType, List<T> collection, EncoreListItemSerializationVersion serializationVersion)
            where T : EntityListItem
        {
            // With false, inactive entities are listed too, and there is no office filter.
            Fill(collection, _dataAccess.GetEntities<T>(entityType, companyId, null, null, false), serializationVersion);
        }

        private static void Fill<T>(List<T> collection, IList<T> items, EncoreListItemSerializationVersion serializationVersion) where T : EntityListItem
        {
            foreach (T item in items)
            {
                // Every item is stamped with the version asked for, so it serializes in the form
                // that client reads.
                item.SerializationVersion = serializationVersion;
                if (serializationVersion == EncoreListItemSerializationVersion.Version1)
                {
                    // Version1 clients get no GUIDs; each one is blanked to Guid.Empty.
                    item.Guid = Guid.Empty;
                }
                // Items are appended, so entries already in the collection are kept.
                collection.Add(item);
            }
        }
    }
}
