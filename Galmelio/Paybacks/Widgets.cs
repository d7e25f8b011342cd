/*
 * Holds the coupon redemption widget key, built on KeyParameters.App with UniqueType.Widget.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Paybacks;
public class Widgets
{
    public static UniqueKey CouponRedemption= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Widget, "CouponRedemption");
}
