-- Communications (016): SmsDataListProvider's given SQL names the SMS table galmeliocommunication_sms; the one table is galmeliocommuncations_sms.
CREATE OR REPLACE VIEW galmeliocommunication_sms AS SELECT * FROM galmeliocommuncations_sms;
