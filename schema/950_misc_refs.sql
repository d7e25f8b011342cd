-- Columns the misc helper's providers name on tables created by earlier files.
-- The story a task belongs to (UserStoryTemplateActionProvider copies a template story's tasks).
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS userstoryid bigint;
