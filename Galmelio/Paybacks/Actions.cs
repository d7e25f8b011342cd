/*
 * Defines the action identifiers of the Paybacks module as static UniqueKey fields. Every key here
 * shares the same four leading parts from KeyParameters: company, module type, module and
 * KeyParameters.App. Each also uses UniqueType.Action, so only the final string tells two actions
 * apart. The static field initializers build each key once, reading KeyParameters as it stands at
 * that moment. A new action therefore needs a final string not already used below.
 */
using Unibase.Platform.Keys;

namespace  Galmelio.Paybacks;
public static class Actions
{
    public static UniqueKey PayBacks = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "PayBacks");
    public static UniqueKey Scheme = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "Scheme");
    /// <summary>
    /// The key string is "CouponSubmissionPre", without the "Action" suffix the field name carries,
    /// so anything matching by string must use the shorter form.
    /// </summary>
    public static UniqueKey CouponSubmissionPreAction = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "CouponSubmissionPre");
    /// <summary>
    /// Unlike the field above, this one keeps "Action" in its key string: "CouponPreAction".
    /// </summary>
    public static UniqueKey CouponPreAction = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "CouponPreAction");
    public static UniqueKey CouponPostAction = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "CouponPostAction");
    public static UniqueKey ActiveCouponPostActionProvider = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "ActiveCouponPostActionProvider");
    public static UniqueKey CouponRequest = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "CouponRequest");
    public static UniqueKey CouponGeneration = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "CouponGeneration");
    public static UniqueKey CouponIncentive = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "CouponIncentive");
    /// <summary>
    /// Shares the string "CouponPackage" with AppKey.CouponPackage, but the two keys differ in app
    /// segment and in UniqueType: Action here, App there.
    /// </summary>
    public static UniqueKey CouponPackage = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "CouponPackage");
    public static UniqueKey CouponSubmission = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "CouponSubmission");
    public static UniqueKey Submission= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "Submission");
    public static UniqueKey CouponGenerationWithoutGRNPostActionProvider= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "CouponGenerationWithoutGRNPostActionProvider");
    public static UniqueKey CouponRequestPreAction= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "CouponRequestPreAction");
    public static UniqueKey CouponScrappedPreAction= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "CouponScrappedPreAction");
    public static UniqueKey CouponScrappedPostAction= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "CouponScrappedPostAction");
    public static UniqueKey CouponGenerationStageChangeActionProvider= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "CouponGenerationStageChangeActionProvider");
    /// <summary>
    /// The field name drops the underscore that the key string "SPRL_LoyaltyPoints" keeps.
    /// </summary>
    public static UniqueKey SPRLLoyaltyPoints = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "SPRL_LoyaltyPoints");
    public static UniqueKey LoyalityAuditsPortableControl = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "LoyalityAuditsPortableControl");

}
