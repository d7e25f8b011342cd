/*
 * Holds the provider keys that name the support module's actions, one public static UniqueKey per
 * action. Each field is built from the same KeyParameters values and UniqueType.Provider, and
 * passes its own name through nameof. The field initializers run in declaration order when the
 * class is first used, so every key is assigned before code elsewhere can read it. None of them
 * reads another field, so adding or reordering fields changes no existing key.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Support
{
    /// <summary>
    /// Every action key has the same company, module type, module and app, and UniqueType.Provider.
    /// Keys differ only by the name that nameof takes from the field. Renaming a field therefore
    /// changes its key, and anything stored under the old name will no longer match.
    /// </summary>
    public static class Actions
    {
        /// <summary>
        /// TaskActionProvider lists this key under AppliedApps.
        /// </summary>
        public static UniqueKey TicketGroup = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(TicketGroup));
        /// <summary>
        /// nameof(AddIssue) yields only the plain word "AddIssue", with no class or namespace
        /// prefix. That word is the part of this key that sets it apart from the others.
        /// </summary>
        public static UniqueKey AddIssue = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(AddIssue));
        public static UniqueKey UpdateContact = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(UpdateContact));
        public static UniqueKey UpdateContactMailAndPhoneNo = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(UpdateContactMailAndPhoneNo));
        /// <summary>
        /// LevelMember, LevelMemberPost, RoleLevelMemberPre and TagLevelMemberPost share a stem,
        /// but nameof passes each full field name. Their name strings are therefore all different:
        /// "LevelMember" is not shortened or merged with "LevelMemberPost".
        /// </summary>
        public static UniqueKey LevelMember = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(LevelMember));
        public static UniqueKey TicketStageChange = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(TicketStageChange));
        public static UniqueKey EnableLevels = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(EnableLevels));
        /// <summary>
        /// The Post or Pre ending belongs to the field name, so it is carried into the key's name
        /// too. This key's name is "LevelMemberPost", not "LevelMember".
        /// </summary>
        public static UniqueKey LevelMemberPost = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(LevelMemberPost));
        public static UniqueKey TicketFollowerPost = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(TicketFollowerPost));
        public static UniqueKey TicketGroupTagItemPre = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(TicketGroupTagItemPre));
        public static UniqueKey ServiceCallStageChange = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(ServiceCallStageChange));
        public static UniqueKey AssignServiceCallPost = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(AssignServiceCallPost));
        public static UniqueKey AssignServiceCallPre = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(AssignServiceCallPre));
        public static UniqueKey SupportSettingTagPre = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(SupportSettingTagPre));
        public static UniqueKey RoleLevelMemberPre = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(RoleLevelMemberPre));
        public static UniqueKey TagLevelMemberPost = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(TagLevelMemberPost));
        public static UniqueKey ContactStageChange = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(ContactStageChange));
        public static UniqueKey Help = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(Help));
        public static UniqueKey AutoAllocateFollowerPost = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(AutoAllocateFollowerPost));
        /// <summary>
        /// nameof is evaluated at compile time, so each key name is a constant string. No
        /// reflection runs when these fields are set.
        /// </summary>
        public static UniqueKey SupportUserLoginPost = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(SupportUserLoginPost));
        public static UniqueKey UpdateEmailPhonePost = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(UpdateEmailPhonePost));
		/// <summary>
		/// TaskActionProvider publishes this key as its UniqueId.
		/// </summary>
		public static UniqueKey AssignTaskPreActionProvider = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(AssignTaskPreActionProvider));
		public static UniqueKey KnowledgePreAction = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(KnowledgePreAction));
        /// <summary>
        /// This name and the one on the next line differ only in their middle word. A typo in
        /// either field name would still compile, but it would yield a different key name.
        /// </summary>
        public static UniqueKey TicketGroupIssueGroupPostAction = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(TicketGroupIssueGroupPostAction));
        public static UniqueKey TicketGroupLevelGroupPostAction = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(TicketGroupLevelGroupPostAction));
		/// <summary>
		/// nameof keeps the field's exact letter case, so this key's name carries "SLA" in
		/// capitals.
		/// </summary>
		public static UniqueKey TicketGroupSLAPostAction = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(TicketGroupSLAPostAction));
        public static UniqueKey SupportEmployeeStage = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(SupportEmployeeStage));
        /// <summary>
        /// As the last field, this one is assigned last during class initialization. A new field
        /// that read an earlier key would see it already set, while one that read a later key would
        /// still see null.
        /// </summary>
        public static UniqueKey UpdateSupportUser = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, nameof(UpdateSupportUser));
	}
}
