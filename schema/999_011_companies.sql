-- 011 Companies: the views its Infos read.
-- A bank's branch with its bank's and city's names (the BankBranch info).
CREATE OR REPLACE VIEW vw_galmeliotransact_bankbranches AS
SELECT bb.*, b.bankname, c.cityname
FROM galmeliotransact_bankbranches bb
LEFT JOIN galmeliotransact_banks b ON b.bankid = bb.bankid
LEFT JOIN galmeliocrm_cities c ON c.cityid = bb.cityid;
-- The lines of business a contact is tagged to: the contact's tags (unibasecmn_groupwisetags.refid) in a line's tag group.
CREATE OR REPLACE VIEW vw_galmeliocrm_contacttags AS
SELECT g.groupwisetagid, g.refid AS contactid, l.lobid, g.taggroupid, g.tenantid
FROM unibasecmn_groupwisetags g
JOIN galmeliocmn_lobs l ON l.taggroupid = g.taggroupid;
-- The contact series settings under the name RoleSettingActionProvider spells them (galmeliocrm_contactseriessetting).
CREATE OR REPLACE VIEW galmeliocrm_contactseriessetting AS
SELECT * FROM galmeliocrm_contactseriessettings;
