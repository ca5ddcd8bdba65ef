using System;
using System.Linq;
using System.Threading.Tasks;
using Briteria.Common;
using Briteria.Storage;
using Briteria.Storage.Entities;
using Plugin.Settings;

namespace Briteria.UserInterface.Datastore
{
    public enum TagTypes
    {
        QRCODE,
        NFC
    }

    // The NFC/QR codes linked to assets (rides, categories, spare parts), kept in the user's EntityFilterCode table.
    public class EntityFilterCodeData
    {
        const string DefaultTagTypeKey = "entity_filter_default_tag_type";

        public static EntityFilterCodeData Instance { get; } = new EntityFilterCodeData();

        public Task<TagTypes> GetDefaultTagType()
        {
            // The type is stored as its int value and defaults to QRCODE when nothing is saved, so
            // renumbering TagTypes changes what saved settings mean.
            return Task.FromResult((TagTypes)CrossSettings.Current.GetValueOrDefault(DefaultTagTypeKey, (int)TagTypes.QRCODE));
        }

        public void SetDefaultTagType(TagTypes tagType)
        {
            CrossSettings.Current.AddOrUpdateValue(DefaultTagTypeKey, (int)tagType);
        }

        public DB_EntityFilterCode GetAsset(int assetId)
        {
            using (var db = App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId))
                return db.Table<DB_EntityFilterCode>().FirstOrDefault(e => e.EntityId == assetId);
        }

        /// <summary>
        /// This is the only path that passes a type, so it is the only one that can create a row
        /// for an asset.
        /// </summary>
        public void AddOrUpdateAsset(int assetId, QrCodeEntityType entityType, string description)
        {
            Update(assetId, e => { e.EntityType = entityType; e.Description = description; }, entityType);
        }

        public void UpdateNFC(int assetId, string nfc)
        {
            Update(assetId, e => e.NFC = nfc);
        }

        public void UpdateQRCODE(int assetId, string qrCode)
        {
            Update(assetId, e => e.QRCODE = qrCode);
        }

        /// <summary>
        /// When several rows share the same tag id, the first one read wins.
        /// </summary>
        public void GetAssetIdFromNFCTagId(string nfc, out int? assetId, out QrCodeEntityType entityType, out string description)
        {
            Find(e => e.NFC == nfc, out assetId, out entityType, out description);
        }

        public void GetAssetIdFromQRCODEId(string qrCode, out int? assetId, out QrCodeEntityType entityType, out string description)
        {
            Find(e => e.QRCODE == qrCode, out assetId, out entityType, out description);
        }

        private void Find(Func<DB_EntityFilterCode, bool> match, out int? assetId, out QrCodeEntityType entityType, out string description)
        {
            using (var db = App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId))
            {
                // The match is a delegate, not an expression, so the whole table is loaded into
                // memory before it is filtered.
                var found = db.Table<DB_EntityFilterCode>().ToList().FirstOrDefault(match);
                assetId = found?.EntityId;
                // With no match the id and description are null and the type is None.
                entityType = found?.EntityType ?? QrCodeEntityType.None;
                description = found?.Description;
            }
        }

        private void Update(int assetId, Action<DB_EntityFilterCode> change, QrCodeEntityType? newType = null)
        {
            using (var db = App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId))
            {
                var entity = db.Table<DB_EntityFilterCode>().FirstOrDefault(e => e.EntityId == assetId);
                // NFC or QR updates for an asset without a row are dropped silently. A row is
                // created only when a type is given.
                if (entity == null && newType == null)
                    return;
                var isNew = entity == null;
                entity = entity ?? new DB_EntityFilterCode { EntityId = assetId };
                change(entity);
                // Every change, insert or update, sets Dirty and refreshes LastModify in UTC.
                entity.Dirty = true;
                entity.LastModify = DateTime.UtcNow;
                if (isNew) db.Insert(entity); else db.Update(entity);
            }
        }
    }
}
