using System;
using System.Collections.Generic;

namespace Briteria.Storage
{
    // The code read from a QR code or NFC tag ("[Park]-{(int)QrCodeEntityType}-{EntityId}") that filters the lists.
    public class QrCodeEntity
    {
        public string ReadText { get; set; }
        public QrCodeEntityType EntityCodeType { get; set; }
        public int EntityId { get; set; }
        public string EntityDescription { get; set; }
        public QrCodeFilter Filter { get; set; } = new QrCodeFilter();

        /// <summary>
        /// Text shown to the user: everything after the first ']', with leading dashes removed. For
        /// example, "[X]-2-15" gives "2-15". Null stays null, and text without ']' is returned
        /// unchanged.
        /// </summary>
        public string ReadTextToGui
        {
            get
            {
                int i = ReadText == null ? -1 : ReadText.IndexOf(']');
                return i < 0 ? ReadText : ReadText.Substring(i + 1).TrimStart('-');
            }
        }
    }

    // Rides and categories under the code's entity.
    public class QrCodeFilter
    {
        public string JoinRideIds { get; set; } = "";
        public string JoinCategoryIds { get; set; } = "";
        public List<string> RideDescriptions { get; set; } = new List<string>();

        public static QrCodeFilter Build(List<int> rideIds, List<string> rideDescriptions, List<int> categoryIds)
        {
            return new QrCodeFilter
            {
                JoinRideIds = string.Join(",", rideIds),
                JoinCategoryIds = string.Join(",", categoryIds),
                RideDescriptions = rideDescriptions
            };
        }
    }

    /// <summary>
    /// CurrentQrCode is a single static value shared by every caller. It is never null, because
    /// each reset assigns a new empty entity.
    /// </summary>
    public static class QrCodeHelper
    {
        public static QrCodeEntity CurrentQrCode { get; private set; } = new QrCodeEntity();

        public static void InitQrCode()
        {
            CurrentQrCode = new QrCodeEntity();
        }

        public static void ClearCurrentQrCode()
        {
            InitQrCode();
        }

        /// <summary>
        /// Only text after the first ']' that splits into exactly two numbers, with the first a
        /// defined QrCodeEntityType, sets the type and id. Otherwise both keep their defaults, but
        /// the text and description are still stored. No minus sign survives the split, so EntityId
        /// is never negative.
        /// </summary>
        public static void SetCurrentQrCode(string readText, string description)
        {
            var qrCode = new QrCodeEntity { ReadText = readText, EntityDescription = description };
            int i = readText == null ? -1 : readText.IndexOf(']');
            string[] parts = i < 0 ? new string[0] : readText.Substring(i + 1).Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2 && int.TryParse(parts[0], out int type) && int.TryParse(parts[1], out int id)
                && Enum.IsDefined(typeof(QrCodeEntityType), type))
            {
                qrCode.EntityCodeType = (QrCodeEntityType)type;
                qrCode.EntityId = id;
            }
            CurrentQrCode = qrCode;
        }
    }
}
