/*
 * Defines four offer-provider keys as shared static fields, pairing sales or purchase with volume
 * or value. They use the same KeyParameters values and UniqueType.Sample as the journal-type and
 * payment-mode keys and differ only in their final name string.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Transact
{
    public class OfferProviders
    {
        public static UniqueKey SalesVolume = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "SalesVolume");
        public static UniqueKey SalesValue = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "SalesValue");
        public static UniqueKey PurchaseVolume = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "PurchaseVolume");
        public static UniqueKey PurchaseValue = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Sample, "PurchaseValue");
    }
}
