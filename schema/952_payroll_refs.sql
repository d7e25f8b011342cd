-- Payroll (020): the payslip takes a template's own image before the company's.
ALTER TABLE galmeliocommunications_templates ADD COLUMN IF NOT EXISTS templateimageurl varchar(500);
