/*
 * Identifies one QR code target by type, identifier and display name.
 */
using System;

namespace ApiModels
{
    public class QRCodeObject
    {
        public QRCodeObjectType Type { get; set; }
        public string Identifier { get; set; }
        public string FriendlyName { get; set; }
    }
}
