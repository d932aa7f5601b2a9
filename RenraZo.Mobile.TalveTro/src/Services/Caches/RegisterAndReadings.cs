/*
 * Pairs meter metadata with per-account meter readings as two plain collections that raise no
 * change notifications.
 */
using System.Collections.Generic;
using RenraZo.Customer.Info.Nswag.Client.V4;

namespace RenraZo.Mobile.TalveTro.Services.Caches
{
    public class RegisterAndReadings
    {
        public ICollection<MeterMetaData> MeterMetaData { get; set; }
        public ICollection<AccountMeters> MeterReadings { get; set; }
    }
}
