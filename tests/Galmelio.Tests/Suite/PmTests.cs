/*
 * Exercises the project-management routes of a running host and checks what they return and what
 * they write to the database. Each test inserts its own rows with the fixture's static SQL helpers
 * and calls /action, /select, /form, /forms or /field routes through the injected HostFixture. It
 * then asserts on the response message, or on values read back with SQL. Several columns are often
 * joined with '|' into one string, so that a single Assert.Equal checks them all. Stage, NewTask
 * and NewProjectTeam build the shared setup, and every row is written for tenant 1.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Suite
{
    /// <summary>Project management (006) jobs through the host, one a job (related ones together), on rows the tests insert.</summary>
    [Collection("host")]
    public class PmTests
    {
        /// <summary>
        /// One fixture instance is shared by every class in the "host" collection. HTTP calls go
        /// through this instance, while SQL goes through the statically imported helpers.
        /// </summary>
        private readonly HostFixture _host;

        /// <summary>
        /// xUnit creates a new PmTests for each test but passes in the same collection fixture
        /// every time.
        /// </summary>
        public PmTests(HostFixture host) { _host = host; }

        /// <summary>The app's stage of that name, of the given stage kind (made once).</summary>
        private static async Task<long> Stage(long app, string name, int refStatus)
        {
            // The lookup runs first, so repeated calls for the same app and name reuse one stage
            // row. They do not insert a second stage with that name.
            var id = await SqlAsync("select stageid from unibase_stages where installedappid = @a and stagename = @n", ("a", app), ("n", name));
            // The lookup ignores refStatus. A later call with the same name but a different kind
            // gets back the stage made by the first call, with that call's kind.
            if (id != null) return Convert.ToInt64(id);
            // The kind number and the name are turned into a stagestatusid before the new stage
            // row is written.
            var status = await StageStatusAsync(refStatus, name);
            return await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (@a, @n, @s, 1) returning stageid",
                ("a", app), ("n", name), ("s", status));
        }

        /// <summary>
        /// Most tests take their stages from this app, whose table is unibasecommunications_tasks.
        /// </summary>
        private static Task<long> TasksApp() => AppAsync("Galmelio_Extension_Communication_Tasks_App_Tasks", "unibasecommunications_tasks");

        /// <summary>A project task (its PM row too) created by user 7, at the stage, assigned to the contact.</summary>
        private static async Task<long> NewTask(long stage, long assignee = 7, long project = 0, long milestone = 0, long taskGroup = 0)
        {
            // Every task names user 7 as both fromuserid and createdby, so that user must exist.
            // "on conflict do nothing" lets every call run this insert again without failing.
            await SqlAsync("insert into unibasecmn_users (userid, username, tenantid) values (7, 'Asha', 1) on conflict do nothing");
            // The task id is chosen here rather than generated by the insert, so the same value
            // can also be used as pmtaskid for the PM row.
            var task = NewId();
            // The task starts at 09:00 and is due at 17:45, a span of 8h45m, which is 525 minutes.
            // The same 525 is written as duration and as '525 mins' for alerttime. Later tests
            // expect "08:45:00" as the total duration for this reason. A fresh versionguid is
            // written too, which the followers and stage-change tests read back to find the task.
            await SqlAsync("insert into unibasecommunications_tasks (taskid, subject, assignedto, fromuserid, stageid, startdate, duedate, alerttime, duration, createdby, tenantid, versionguid) " +
                "values (@t, 'Build login', @a, 7, @s, '2025-03-01 09:00', '2025-03-01 17:45', '525 mins', 525, 7, 1, @g)", ("t", task), ("a", assignee), ("s", stage), ("g", Guid.NewGuid().ToString()));
            // Project, milestone and task group default to 0 when not given. The 0 is stored as it
            // is, not as null.
            await SqlAsync("insert into galmeliopm_tasks (pmtaskid, projectid, milestoneid, taskgroupid, tenantid) values (@t, @p, @m, @g, 1)", ("t", task), ("p", project), ("m", milestone), ("g", taskGroup));
            return task;
        }

        /// <summary>
        /// "Open" has kind 3. This is the same refstatus value that the assignee lookup test later
        /// queries with.
        /// </summary>
        private static async Task<long> OpenStage() => await Stage(await TasksApp(), "Open", 3);

        /// <summary>
        /// List routes return their rows as a JSON string. The string sits either directly in
        /// Result or in Result.Data when Result is an object, and this parses whichever one is
        /// present into a JArray.
        /// </summary>
        private static JArray Rows(JToken response) => JArray.Parse((string)(response["Result"] is JObject o ? o["Data"] : response["Result"]));

        [Fact]
        public async Task TasksAndAStorysDocumentationAreReordered()
        {
            var stage = await OpenStage();
            var first = await NewTask(stage);
            var second = await NewTask(stage);
            // _ids is a string holding a JSON array, not an array. Its order is the new order:
            // second first, then first.
            var res = await _host.PostAsync("/action/galmelio/pm/UserStories/taskindexchanging", new { _ids = $"[{second},{first}]" });
            Assert.Equal("Index Changed", (string)res["Message"]);
            // Each task's new index is its 0-based position in _ids, so second gets 0 and first
            // gets 1. Ordering by "taskid = @s desc" puts second's index first in the aggregate,
            // giving "0|1".
            Assert.Equal("0|1", await SqlAsync("select string_agg(indexid::text, '|' order by taskid = @s desc) from unibasecommunications_tasks where taskid in (@f, @s)", ("f", first), ("s", second)));

            // The story id is never inserted as a user story. The documentation rows only carry it
            // as a reference.
            var story = NewId();
            // Intro starts at index 0 and Setup at 1. The call below swaps them.
            var intro = await IdAsync("insert into galmeliopm_documentation (userstoryid, heading, documentationindex, tenantid) values (@u, 'Intro', 0, 1) returning documentationid", ("u", story));
            var setup = await IdAsync("insert into galmeliopm_documentation (userstoryid, heading, documentationindex, tenantid) values (@u, 'Setup', 1, 1) returning documentationid", ("u", story));
            // The route's spelling is kept as the host registers it. Posting [setup, intro] gives
            // Setup index 0 and Intro index 1.
            await _host.PostAsync("/action/galmelio/pm/UserStories/updatdocumentationindex", new { _ids = $"[{setup},{intro}]" });
            // Ordering the headings by their new index gives "Setup|Intro", which shows the order
            // was reversed.
            Assert.Equal("Setup|Intro", await SqlAsync("select string_agg(heading, '|' order by documentationindex) from galmeliopm_documentation where userstoryid = @u", ("u", story)));
        }

        [Fact]
        public async Task AStoryIsMarkedTemplateAndMadeTheOneDefault()
        {
            var first = await IdAsync("insert into galmeliopm_userstories (code, tenantid) values ('US-A', 1) returning userstoryid");
            var second = await IdAsync("insert into galmeliopm_userstories (code, tenantid) values ('US-B', 1) returning userstoryid");
            // The route's spelling is kept as the host registers it. The flag is passed as a query
            // string value, not as a body.
            await _host.PostAsync($"/action/galmelio/pm/UserStories/updateIsTamplate?userstoryid={first}&istemplate=true");
            Assert.True((bool)await SqlAsync("select istemplate from galmeliopm_userstories where userstoryid = @u", ("u", first)));

            // The order matters. Making second the default after first is what must leave first
            // without the default flag.
            await _host.PostAsync($"/action/galmelio/pm/UserStories/updateIsDefualt?userstoryid={first}");
            await _host.PostAsync($"/action/galmelio/pm/UserStories/updateIsDefualt?userstoryid={second}");
            // The route's spelling is kept as the host registers it.
            var defaults = Rows(await _host.GetAsync("/select/galmelio/pm/UserStories/getIsdefault"));
            // Assert.Single fails when zero or several stories are defaults. Passing therefore
            // also shows that the first story lost the flag when the second one took it.
            Assert.Equal(second, (long)Assert.Single(defaults)["userstoryid"]);
            // Only the first story was marked as a template above, yet the test expects the
            // default row (the second story) to report istemplate true.
            Assert.True((bool)defaults[0]["istemplate"]);
        }

        [Fact]
        public async Task ApprovingABidRejectsTheOthersAndGivesTheTaskToTheBidder()
        {
            // Three stages of the bidding app are used: Submitted (kind 3), Approved (kind 4) and
            // Rejected (kind 6).
            var bidding = await AppAsync("Galmelio_Extension_PM_Bidding_App_Bidding", "galmeliopm_biddings");
            var submitted = await Stage(bidding, "Submitted", 3);
            var approved = await Stage(bidding, "Approved", 4);
            var rejected = await Stage(bidding, "Rejected", 6);
            var task = await NewTask(await OpenStage());
            // The losing bid is made by user 7, for 5 points, with no end date.
            var lost = await IdAsync("insert into galmeliopm_biddings (taskid, startdate, points, stageid, createdby, versionguid, tenantid) values (@t, '2025-04-01', 5, @s, 7, @g, 1) returning biddingid",
                ("t", task), ("s", submitted), ("g", Guid.NewGuid().ToString()));
            // The winning bid is made by user 8, for 8 points, and has both a start and an end
            // date. The test expects these values to be copied onto the task.
            var won = await IdAsync("insert into galmeliopm_biddings (taskid, startdate, enddate, points, stageid, createdby, versionguid, tenantid) values (@t, '2025-04-02', '2025-04-06', 8, @s, 8, @g, 1) returning biddingid",
                ("t", task), ("s", submitted), ("g", Guid.NewGuid().ToString()));
            // Only the winning bid is named. Approving it must move every other bid on the same
            // task to the Rejected stage.
            await _host.PostAsync($"/action/galmelio/pm/UserStories/updatetaskbiddingStage?biddingid={won}&taskid={task}");
            Assert.Equal(rejected, await IdAsync("select stageid from galmeliopm_biddings where biddingid = @b", ("b", lost)));
            Assert.Equal(approved, await IdAsync("select stageid from galmeliopm_biddings where biddingid = @b", ("b", won)));
            // The task's assignee becomes the bid's creator (8), its points become the bid's 8,
            // and its start and due dates become the bid's start and end dates. "::date" drops the
            // time part so only the day is compared.
            Assert.Equal("8|8|2025-04-02|2025-04-06", await SqlAsync("select assignedto || '|' || points || '|' || startdate::date || '|' || duedate::date from unibasecommunications_tasks where taskid = @t", ("t", task)));
        }

        [Fact]
        public async Task AChecklistIsListedAndAnItemTicked()
        {
            // No task row is written. The checklist rows only reference this id, which is enough
            // for the routes under test.
            var task = NewId();
            var item = await IdAsync("insert into galmeliocommunications_checklist (taskid, checklistname, tenantid) values (@t, 'Check cables', 1) returning checklistid", ("t", task));
            await SqlAsync("insert into galmeliocommunications_checklist (taskid, checklistname, tenantid) values (@t, 'Restart modem', 1)", ("t", task));
            // The list route is expected to return exactly the two items inserted for this task
            // id.
            Assert.Equal(2, Rows(await _host.GetAsync("/select/unibase/pm/tasks/getchecklists?taskid=" + task)).Count);
            // The item to change is sent in a JSON body, not in the query string.
            var res = await _host.PostAsync("/action/unibase/pm/tasks/updatecheckliststatus", new { CheckListId = item, TaskId = task, CheckListStatus = true });
            Assert.Equal("CheckList Status updated successfully.", (string)res["Message"]);
            Assert.True((bool)await SqlAsync("select checkliststatus from galmeliocommunications_checklist where checklistid = @i", ("i", item)));
        }

        [Fact]
        public async Task ADependentsStatusIsSetAndADependentDeleted()
        {
            var task = NewId();
            // The dependent task ids 1 and 2 only make the two rows distinct. The test never reads
            // them.
            var kept = await IdAsync("insert into galmeliocommunications_taskdependents (taskid, dependenttaskid, tenantid) values (@t, 1, 1) returning dependentid", ("t", task));
            var gone = await IdAsync("insert into galmeliocommunications_taskdependents (taskid, dependenttaskid, tenantid) values (@t, 2, 1) returning dependentid", ("t", task));
            // The status is set on one row and the other row is deleted, so exactly one row is
            // left to check.
            await _host.PostAsync("/action/galmelio/pm/tasks/updatedependentstatus", new { DependentId = kept, TaskId = task, DependentStatus = true });
            await _host.PostAsync("/action/galmelio/pm/tasks/deletedependent?dependentid=" + gone);
            // initcap turns Postgres's 'true' into 'True' so that it matches the expected text.
            // With one row left, string_agg adds no ',' separator.
            Assert.Equal($"{kept}|True", await SqlAsync("select string_agg(dependentid || '|' || initcap(dependentstatus::text), ',') from galmeliocommunications_taskdependents where taskid = @t", ("t", task)));
        }

        [Fact]
        public async Task TheTaskSummarySumsAnEmployeesTasksByStageKind()
        {
            var open = await OpenStage();
            var working = await Stage(await TasksApp(), "InProgress", 4);
            var employee = NewId();
            // The name holds the employee's own id. Because the summary is filtered by Title, only
            // this employee's tasks are counted.
            var name = "Emp" + employee;
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, tenantid) values (@e, @n, 1)", ("e", employee), ("n", name));
            await SqlAsync("insert into galmeliocrm_employees (employeeid, stageid, tenantid) values (@e, @s, 1)", ("e", employee), ("s", open));
            var project = await IdAsync("insert into galmeliopm_projects (projectname, tenantid) values ('Portal', 1) returning projectid");
            // There is one task at the kind-3 Open stage and one at the kind-4 InProgress stage.
            // Both belong to the same employee and project.
            await NewTask(open, employee, project);
            await NewTask(working, employee, project);
            // The date range covers the tasks' fixed dates, and WidgetId carries the project id.
            var res = await _host.PostAsync("/action/galmelio/pm/tasks/tasksummarydata", new { FromDate = "2025-01-01", ToDate = "2025-12-31", WidgetId = project, Title = name });
            var row = Assert.Single(Rows(res));
            // Each kind has a single task lasting 8h45m. So the upcoming (kind 3) and in-progress
            // (kind 4) columns each show "08:45:00" with a count of 1.
            Assert.Equal("08:45:00|1|08:45:00|1", $"{row["upcomingtasks"]}|{row["upcomingtaskcount"]}|{row["inprotasks"]}|{row["inprotaskcount"]}");
        }

        [Fact]
        public async Task AReopenedTaskGoesBackToTheActiveStage()
        {
            // This app differs from TasksApp, although its table is also
            // unibasecommunications_tasks.
            var app = await AppAsync("Galmelio_Extension_PM_Task_App_Task", "unibasecommunications_tasks");
            var closed = await Stage(app, "Closed", 6);
            var active = await Stage(app, "Active", 3);
            // NewTask writes to the tasks table whichever app the stage comes from. Here the task
            // starts at this app's Closed stage, of kind 6.
            var task = await NewTask(closed);
            var res = await _host.PostAsync("/action/galmelio/pm/tasks/updateisreopened?taskid=" + task);
            Assert.Equal("Task Reopened Successfully.", (string)res["Message"]);
            // After reopening, the test expects isreopened to be true and the stage to be this
            // app's kind-3 Active stage.
            Assert.Equal($"True|{active}", await SqlAsync("select initcap(isreopened::text) || '|' || stageid from unibasecommunications_tasks where taskid = @t", ("t", task)));
        }

        [Fact]
        public async Task MilestonesStartingFromTodayMoveToInProgressAndOneIsDeactivated()
        {
            var app = await AppAsync("Galmelio_Extension_PM_Milestones_App_Milestones", "galmeliopm_milestones");
            var inProgress = await Stage(app, "InProgress", 4);
            // This milestone starts two days from now and has no stage, so its stageid is null.
            var coming = await IdAsync("insert into galmeliopm_milestones (milestonename, startdate, enddate, tenantid) values ('GA', now() + interval '2 days', now() + interval '30 days', 1) returning milestoneid");
            // This milestone started two days ago, ends in thirty days, and has stage 0.
            var started = await IdAsync("insert into galmeliopm_milestones (milestonename, startdate, enddate, stageid, tenantid) values ('RC', now() - interval '2 days', now() + interval '30 days', 0, 1) returning milestoneid");
            // This milestone has fixed dates and stage 0. The test expects the update to leave it
            // unchanged.
            var past = await IdAsync("insert into galmeliopm_milestones (milestonename, startdate, enddate, stageid, tenantid) values ('Beta', '2025-01-01', '2025-02-01', 0, 1) returning milestoneid");
            // The route takes no parameters and runs over the milestones in the table.
            await _host.PostAsync("/action/galmelio/pm/tasks/updatemilestonestage");
            // Only the milestone whose start has passed while its end has not is expected to move
            // to the InProgress stage.
            Assert.Equal(inProgress, await IdAsync("select stageid from galmeliopm_milestones where milestoneid = @m", ("m", started)));
            // A null column comes back as DBNull.Value. This differs from the plain null the
            // helper returns when there is no row at all, which Stage relies on.
            Assert.Equal(DBNull.Value, await SqlAsync("select stageid from galmeliopm_milestones where milestoneid = @m", ("m", coming)));
            Assert.Equal(0L, await IdAsync("select stageid from galmeliopm_milestones where milestoneid = @m", ("m", past)));

            // statusid=2 is the value the test uses to deactivate a milestone, as the message
            // confirms.
            var res = await _host.PostAsync($"/action/unibase/pm/tasks/changemilestonestatus?milestoneid={coming}&statusid=2");
            Assert.Equal("Milestone De-Activated successfully", (string)res["Message"]);
            var details = Rows(await _host.GetAsync("/select/galmelio/pm/tasks/getMilestonedetails?mileStoneid=" + coming));
            // The details route reports the changed statusid next to the name.
            Assert.Equal("GA|2", $"{details[0]["milestonename"]}|{details[0]["statusid"]}");
        }

        [Fact]
        public async Task ATasksIssuesAreListedSetAndDeleted()
        {
            var task = NewId();
            var kept = await IdAsync("insert into galmeliopm_taskissues (taskid, issuename, tenantid) values (@t, 'Timeout', 1) returning issueid", ("t", task));
            var gone = await IdAsync("insert into galmeliopm_taskissues (taskid, issuename, tenantid) values (@t, 'Typo', 1) returning issueid", ("t", task));
            // Both issues are listed for the task id, even though no task row exists.
            Assert.Equal(2, Rows(await _host.GetAsync("/select/unibase/pm/tasks/getissuelists?taskid=" + task)).Count);
            // The body field is named IssuesListStatus, which matches the issuesliststatus column
            // checked below.
            var res = await _host.PostAsync("/action/unibase/pm/tasks/updateissuestatus", new { IssueId = kept, TaskId = task, IssuesListStatus = true });
            Assert.Equal("IssueList Status updated successfully.", (string)res["Message"]);
            await _host.PostAsync("/action/unibase/pm/tasks/deleteissue?issueid=" + gone);
            // The status is set on one issue and the other is deleted, so the aggregate holds one
            // "id|True" entry.
            Assert.Equal($"{kept}|True", await SqlAsync("select string_agg(issueid || '|' || initcap(issuesliststatus::text), ',') from galmeliopm_taskissues where taskid = @t", ("t", task)));
        }

        [Fact]
        public async Task WorkSessionsAreLoggedReadAndDeletedAndSetTheTasksDates()
        {
            var task = await NewTask(await OpenStage());
            // The first session runs from 10:00 to 11:00, which is 60 minutes.
            var started = await _host.PostAsync("/action/unibase/pm/tasks/savesessionlog", new { TaskId = task, StartDate = "2025-03-01T10:00:00", EndDate = "2025-03-01T11:00:00" });
            Assert.Equal("Task status changed & timer started successfully.", (string)started["Message"]);
            // Result in this response is a JSON string of rows. The first row's sessionid is kept
            // so the session can be read and deleted later.
            var first = (long)JArray.Parse((string)started["Result"])[0]["sessionid"];
            // StageStatusId 6 is passed with the second session, from 12:00 to 12:30.
            await _host.PostAsync("/action/unibase/pm/tasks/savesessionlog", new { TaskId = task, StartDate = "2025-03-01T12:00:00", EndDate = "2025-03-01T12:30:00", StageStatusId = 6 });
            // At a closed stage the task's actual dates are the first and last of its sessions.
            Assert.Equal("2025-03-01 10:00:00|2025-03-01 12:30:00|100", await SqlAsync("select actualstartdate || '|' || actualenddate || '|' || percentage from unibasecommunications_tasks where taskid = @t", ("t", task)));
            // The third session runs from 13:00 to 13:45 and stops the timer. Timer "02:15:00" is
            // sent as text.
            var stopped = await _host.PostAsync("/action/unibase/pm/tasks/savesessionlog", new { TaskId = task, StartDate = "2025-03-01T13:00:00", EndDate = "2025-03-01T13:45:00", IsSessionStop = true, Timer = "02:15:00" });
            Assert.Equal("Task status changed & timer ended successfully.", (string)stopped["Message"]);
            // The actual end moves to 13:45. The timer is stored as it was sent. actualduration is
            // 135 minutes, which equals both the session sum (60+30+45) and the 02:15:00 timer.
            Assert.Equal("2025-03-01 10:00:00|2025-03-01 13:45:00|02:15:00|135", await SqlAsync(
                "select actualstartdate || '|' || actualenddate || '|' || timer || '|' || actualduration::int from unibasecommunications_tasks where taskid = @t", ("t", task)));

            // All three read routes are queried with the first session's id. Each must report that
            // session's 60-minute duration.
            foreach (var read in new[] { "unibase/pm/tasks/getsession", "unibase/pm/tasks/getsessionlog", "unibase/pm/tasks/getsessionlogbysessionid" })
                Assert.Equal(60m, (decimal)Rows(await _host.GetAsync($"/select/{read}?sessionid={first}"))[0]["duration"]);
            // Both list routes take the task id and must return all three sessions.
            Assert.Equal(3, Rows(await _host.GetAsync("/select/unibase/platform/tasks/getsessionlogs?taskid=" + task)).Count);
            Assert.Equal(3, Rows(await _host.GetAsync("/select/unibase/pm/projects/getsessionlogdetails?taskid=" + task)).Count);

            // Deleting the first session moves the task's actual start to the next one.
            await _host.PostAsync("/action/unibase/pm/tasks/deletesession?sessionid=" + first);
            // One of the three sessions is gone.
            Assert.Equal(2L, await IdAsync("select count(*) from galmeliopm_tasksessionlog where taskid = @t", ("t", task)));
            Assert.Equal("2025-03-01 12:00:00", await SqlAsync("select actualstartdate::text from unibasecommunications_tasks where taskid = @t", ("t", task)));
            // The response is a flag and a number joined by '_'. After the delete the remaining
            // sessions are 30 and 45 minutes, which is 75 minutes or 4500 seconds.
            Assert.Equal("True_4500", (string)(await _host.GetAsync("/select/unibase/pm/tasks/getlatesttimerdetails?taskid=" + task))["Result"]);
        }

        [Fact]
        public async Task ATasksTimerAndActualDatesAreSetAndRead()
        {
            var task = await NewTask(await OpenStage());
            // A task with no actual start reports "NotStarted_" with nothing after the underscore.
            Assert.Equal("NotStarted_", (string)(await _host.GetAsync("/select/unibase/pm/tasks/getlatesttimerdetails?taskid=" + task))["Result"]);

            // A running task keeps the timer it is given.
            await SqlAsync("update unibasecommunications_tasks set actualstartdate = now() at time zone 'utc' - interval '1 hour' where taskid = @t", ("t", task));
            // While the task is running, the flag is "False". Only the prefix is checked, because
            // the number after it depends on the current time.
            Assert.StartsWith("False_", (string)(await _host.GetAsync("/select/unibase/pm/tasks/getlatesttimerdetails?taskid=" + task))["Result"]);
            await _host.PostAsync("/action/unibase/pm/tasks/updatetimer", new { TaskId = task, Timer = "3600" });
            Assert.Equal("3600", await SqlAsync("select timer from unibasecommunications_tasks where taskid = @t", ("t", task)));

            // A 120-minute session is written directly, and its times match the manual dates
            // posted below.
            await SqlAsync("insert into galmeliopm_tasksessionlog (taskid, startdate, enddate, duration, tenantid) values (@t, '2025-03-01 09:30', '2025-03-01 11:30', 120, 1)", ("t", task));
            // All values go in the query string. IsManual=true marks these as dates entered by
            // hand.
            var res = await _host.PostAsync($"/action/unibase/pm/tasks/updatetaskdate?TaskId={task}&ActualStartDate=2025-03-01T09:30:00&ActualEndDate=2025-03-01T11:30:00&Timer=7200&IsManual=true");
            Assert.Equal("Task Date updated successfully", (string)res["Message"]);
            // The manual update stores the given dates and the timer 7200, sets percentage to 100,
            // and gives actualduration 120. That equals both the session's minutes and 7200
            // seconds.
            Assert.Equal("2025-03-01 09:30:00|2025-03-01 11:30:00|7200|100|120", await SqlAsync(
                "select actualstartdate || '|' || actualenddate || '|' || timer || '|' || percentage || '|' || actualduration::int from unibasecommunications_tasks where taskid = @t", ("t", task)));
            // A stopped task keeps its timer.
            await _host.PostAsync("/action/unibase/pm/tasks/updatetimer", new { TaskId = task, Timer = "1" });
            // The "1" posted above was ignored, because the task now has an actual end date.
            Assert.Equal("7200", await SqlAsync("select timer from unibasecommunications_tasks where taskid = @t", ("t", task)));
        }

        [Fact]
        public async Task ATaskIsReadWithItsProjectFieldsFoundByAssigneeAndDeleted()
        {
            var project = await IdAsync("insert into galmeliopm_projects (projectname, tenantid) values ('Portal', 1) returning projectid");
            var milestone = await IdAsync("insert into galmeliopm_milestones (milestonename, tenantid) values ('Beta', 1) returning milestoneid");
            var group = await IdAsync("insert into galmeliopm_taskgroup (taskgroupname, tenantid) values ('Backend', 1) returning taskgroupid");
            var assignee = NewId();
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, tenantid) values (@c, 'Ravi', 1)", ("c", assignee));
            // The task carries the project, milestone and task group ids in its PM row, and is
            // assigned to the Ravi contact.
            var task = await NewTask(await OpenStage(), assignee, project, milestone, group);

            var read = await _host.GetAsync("/select/unibase/pm/tasks/gettask?taskid=" + task);
            // Here Result is a JSON object rather than a row string, so its fields are read
            // directly without Rows. AssignedUser is the contact's name, and TotalDuration is the
            // 8h45m span.
            Assert.Equal($"{task}|Ravi|{project}|{milestone}|{group}|08:45:00", $"{read["Result"]["TaskId"]}|{read["Result"]["AssignedUser"]}|{read["Result"]["ProjectId"]}|{read["Result"]["MileStoneId"]}|{read["Result"]["TaskGroupId"]}|{read["Result"]["TotalDuration"]}");
            // refstatus=3 matches the kind of the Open stage. Single() fails if the assignee has
            // any other task of that kind.
            var row = Rows(await _host.GetAsync($"/select/unibase/pm/tasks/gettaskbyassigntoandrefstatus?contactid={assignee}&refstatus=3")).Single();
            // This route joins in the names of the project, milestone and task group instead of
            // returning their ids.
            Assert.Equal($"{task}|Portal|Beta|Backend|08:45:00", $"{row["taskid"]}|{row["projectname"]}|{row["milestonename"]}|{row["taskgroupname"]}|{row["totalduration"]}");
            Assert.Equal(task, (long)Rows(await _host.GetAsync("/select/unibase/pm/tasks/getassigntotasks?memberid=" + assignee)).Single()["taskid"]);

            // The message is checked first, then a direct count shows the row itself is gone.
            Assert.Equal("Task deleted successfully", (string)(await _host.PostAsync("/action/unibase/pm/tasks/deletetask?taskid=" + task))["Message"]);
            Assert.Equal(0L, await IdAsync("select count(*) from unibasecommunications_tasks where taskid = @t", ("t", task)));
        }

        /// <summary>A project of a new group, managed by a new employee contact (with a designation), and its team of the two members.</summary>
        private static async Task<(long Project, long Team, long Manager, long Member)> NewProjectTeam(string taskGroupIds = null)
        {
            // The two contacts get consecutive ids. Each one is also given a userid equal to its
            // contact id.
            var manager = NewId();
            var member = manager + 1;
            // A new 'Developer' designation is created on every call and given to both employees.
            // The member search reads it back as DesignationName.
            var designation = await IdAsync("insert into galmeliocrm_designations (designationname, tenantid) values ('Developer', 1) returning designationid");
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, userid, tenantid) values (@m, 'Asha', @m, 1), (@n, 'Ravi', @n, 1)", ("m", manager), ("n", member));
            await SqlAsync("insert into galmeliocrm_employees (employeeid, designationid, tenantid) values (@m, @d, 1), (@n, @d, 1)", ("m", manager), ("n", member), ("d", designation));
            var group = await IdAsync("insert into galmeliopm_projectgroups (projectgroupname, tenantid) values ('Internal', 1) returning projectgroupid");
            var project = await IdAsync("insert into galmeliopm_projects (projectname, managerid, projectgroupid, startdate, enddate, statusid, tenantid) values ('Portal', @m, @g, '2025-01-01', '2025-12-31', 1, 1) returning projectid",
                ("m", manager), ("g", group));
            // The members are stored twice, in the same order: as ids joined by '|' in memberids,
            // and as names in memberids_text. The task group ids are stored as passed, so they are
            // null when not given.
            var team = await IdAsync("insert into galmeliopm_projectteams (projectid, teamname, taskgroupids, memberids, memberids_text, tenantid) values (@p, 'Core', @g, @ids, 'Asha|Ravi', 1) returning projectteamid",
                ("p", project), ("g", taskGroupIds), ("ids", manager + "|" + member));
            return (project, team, manager, member);
        }

        [Fact]
        public async Task ProjectsAreListedAndReadWithGroupAndManager()
        {
            var (project, _, manager, _) = await NewProjectTeam();
            var all = await _host.GetAsync("/select/unibase/pm/tasks/getprojects");
            // This route's Result is a JSON array, not a string, so Assert.Contains can iterate it
            // directly.
            Assert.Contains(all["Result"], p => (long)p["ProjectId"] == project);
            var one = await _host.GetAsync("/select/galmelio/pm/tasks/getproject?projectid=" + project);
            // ProjectGroupName comes from the group row and ManagerId from the project row.
            Assert.Equal($"{project}|Portal|Internal|{manager}", $"{one["Result"]["ProjectId"]}|{one["Result"]["ProjectName"]}|{one["Result"]["ProjectGroupName"]}|{one["Result"]["ManagerId"]}");
            // A manager with no designation (or no employee row) still has the project read.
            await SqlAsync("update galmeliocrm_employees set designationid = null where employeeid = @m", ("m", manager));
            // The same read must still return the project after the manager's designation is
            // cleared.
            Assert.Equal(project, (long)(await _host.GetAsync("/select/galmelio/pm/tasks/getproject?projectid=" + project))["Result"]["ProjectId"]);
        }

        [Fact]
        public async Task ATeamsMembersAreSavedListedAndOneDeleted()
        {
            var (_, team, manager, member) = await NewProjectTeam();
            // The document follows the form route's save envelope. It carries the table, the key
            // column and its type, and Parameters holding the row's values, including the
            // memberids list.
            var document = new { DocType = "galmeliopm_projectteams", PrimaryKeyColumn = "projectteamid", Pk_DatatypeUniqueKey = "System.Int64",
                Parameters = new { __Id = team, projectteamid = team.ToString(), memberids = manager + "|" + member } };
            var saved = await _host.PostAsync("/form/Galmelio.PM.Providers.ActionProviders.ProjectTeamActionProvider",
                new { defaultPKValue = 0, requestObject = new { RequestObj = new { }, DocParameters = new[] { document } } });
            // Saving the team writes one team-member row for each id in memberids.
            Assert.Equal("Success", (string)saved["Message"]);
            // search=Ravi narrows the list to the one member of that name.
            var members = await _host.GetAsync($"/select/unibase/pm/tasks/getprojectteammembers?projectteamid={team}&search=Ravi&pagesize=10&pageindex=0");
            var ravi = Assert.Single(members["Result"]);
            Assert.Equal($"{member}|Developer", $"{ravi["MemberId"]}|{ravi["DesignationName"]}");

            // TeamMemberId is the id of the team-member row, not the contact id.
            await _host.PostAsync("/action/unibase/pm/tasks/deleteteammember?teammemberid=" + (long)ravi["TeamMemberId"]);
            // Only the manager's team-member row is left.
            Assert.Equal($"{manager}", await SqlAsync("select string_agg(memberid::text, ',') from galmeliopm_teammembers where projectteamid = @t", ("t", team)));
            // Deleting the member also removes it from both lists on the team row, keeping ids and
            // names aligned: "manager|Asha".
            Assert.Equal($"{manager}|Asha", await SqlAsync("select memberids || '|' || memberids_text from galmeliopm_projectteams where projectteamid = @t", ("t", team)));
        }

        [Fact]
        public async Task ATeamSavedThroughItsFormNewAndAgainHasTheMembersLastGiven()
        {
            var (project, _, a, b) = await NewProjectTeam();
            const string form = "Galmelio_PM_ProjectTeams_Form";
            // The form and its save action are registered through the fixture before the /forms
            // route is called.
            await AddFormAsync(form, "galmeliopm_projectteams", "projectteamid");
            await AddFormActionAsync(form, "ProjectTeam", "Galmelio.PM.Providers.ActionProviders.ProjectTeamActionProvider");
            // projectteamid 0 asks for a new team. Result holds the new team's id.
            var saved = await _host.PostAsync($"/forms/{form}/save", new { projectteamid = 0, projectid = project, teamname = "Kiosk", memberids = $"{a}|{b}" });
            Assert.Equal("Saved", (string)saved["Message"]);
            // The member ids are ordered so that the expected text does not depend on the order of
            // the rows.
            const string members = "select string_agg(memberid::text, '|' order by memberid) from galmeliopm_teammembers where projectteamid = @t";
            Assert.Equal($"{a}|{b}", await SqlAsync(members, ("t", (long)saved["Result"])));
            // The second save names b and b+1. The test expects a to be dropped, b to be kept and
            // b+1 to be added.
            await _host.PostAsync($"/forms/{form}/save", new { projectteamid = (long)saved["Result"], memberids = $"{b}|{b + 1}" });
            Assert.Equal($"{b}|{b + 1}", await SqlAsync(members, ("t", (long)saved["Result"])));
            // Every member taken off: the team is saved with none.
            var emptied = await _host.PostAsync($"/forms/{form}/save", new { projectteamid = (long)saved["Result"], memberids = "" });
            Assert.Equal("Saved", (string)emptied["Message"]);
            // With no rows left, string_agg returns null, which comes back as DBNull.Value.
            Assert.Equal(DBNull.Value, await SqlAsync(members, ("t", (long)saved["Result"])));
        }

        [Fact]
        public async Task ATeamsTaskGroupsAreListedAndOneRemoved()
        {
            var backend = await IdAsync("insert into galmeliopm_taskgroup (taskgroupname, tenantid) values ('Backend', 1) returning taskgroupid");
            var frontend = await IdAsync("insert into galmeliopm_taskgroup (taskgroupname, tenantid) values ('Frontend', 1) returning taskgroupid");
            // A team's task group ids are stored with a '|' before and after every entry, as in
            // "|12|34|".
            var (_, team, _, _) = await NewProjectTeam($"|{backend}|{frontend}|");
            // "search=null" is sent as literal text.
            var groups = Rows(await _host.GetAsync($"/select/unibase/pm/tasks/gettaskgroups?projectteamid={team}&pageindex=0&pagesize=10&search=null"));
            // The test expects the group inserted later (frontend) to be listed first.
            Assert.Equal($"{frontend},{backend}", string.Join(",", groups.Select(g => (long)g["taskgroupid"])));
            var res = await _host.PostAsync($"/action/unibase/pm/tasks/removetaskgroup?projectteamid={team}&taskgroupid={backend}");
            Assert.Equal("TaskGroup removed successfully", (string)res["Message"]);
            // Removing backend leaves only "|frontend|", with the surrounding pipes intact.
            Assert.Equal($"|{frontend}|", await SqlAsync("select taskgroupids from galmeliopm_projectteams where projectteamid = @t", ("t", team)));
            // A group whose id ends another group's id: only its own entry goes.
            var (_, other, _, _) = await NewProjectTeam($"|1{backend}|{backend}|");
            await _host.PostAsync($"/action/unibase/pm/tasks/removetaskgroup?projectteamid={other}&taskgroupid={backend}");
            Assert.Equal($"|1{backend}|", await SqlAsync("select taskgroupids from galmeliopm_projectteams where projectteamid = @t", ("t", other)));
        }

        [Fact]
        public async Task ACameraEventBecomesATaskOfTheSitesPersonInCharge()
        {
            var app = await TasksApp();
            // The form row is inserted only when no row has that unique name, so the test can run
            // again against the same database.
            if (await SqlAsync("select 1 from unibase_forms where uniquename = 'Galmelio_Extension_Communication_Tasks_App_Tasks_CreateSurveillanceTask'") == null)
                await SqlAsync("insert into unibase_forms (uniquename, tablename, pkcolumn, forminstalledappid, tenantid) values ('Galmelio_Extension_Communication_Tasks_App_Tasks_CreateSurveillanceTask', 'unibasecommunications_tasks', 'taskid', @a, 1)", ("a", app));
            // The lake name includes a new id, so the lake is found by its name alone.
            var lake = "Lake" + NewId();
            var incharge = NewId();
            var lakeId = await IdAsync("insert into galmeliosm_lakes (lakename, tenantid) values (@n, 1) returning lakeid", ("n", lake));
            // This person is the lake's default in-charge, and the new task must be assigned to
            // them.
            await SqlAsync("insert into galmeliosm_lakeincharges (lakeid, inchargeid, isdefault, tenantid) values (@l, @i, true, 1)", ("l", lakeId), ("i", incharge));
            // The vehicle text includes a new id. The test later finds the created task by this
            // value alone.
            var vehicle = "KA01" + NewId();
            // The image file name holds the camera name and the vehicle text between underscores.
            // Content is a base64 image body.
            var payload = new JObject { ["EventType"] = "ANPR", ["Path"] = $"cams/Cam1_{vehicle}_1_0_0_1.jpg", ["Content"] = "aGVsbG8=" }.ToString();
            // The topic's second and third parts name the lake and the camera.
            var res = await _host.PostAsync("/action/unibase/pm/tasks/savesurveillancetask", new { Topic = $"cams/{lake}/Cam1", Payload = payload, Timestamp = "2025-03-05T10:00:00" });
            Assert.Equal("Surveillance Task Saved successfully.", (string)res["Message"]);
            // The subject names the lake and camera, assignedto is the in-charge, and refid is the
            // lake id. remarks holds the event type, refno3 holds the timestamp text, refno2 holds
            // the vehicle, and imagepath1 is a .jpg path.
            Assert.Equal($"Task for Lake '{lake}' and Camera 'Cam1'|{incharge}|{lakeId}|ANPR|2025-03-05T10:00:00|True", await SqlAsync(
                "select subject || '|' || assignedto || '|' || refid || '|' || remarks || '|' || refno3 || '|' || initcap((imagepath1 like '%.jpg')::text) from unibasecommunications_tasks where refno2 = @v", ("v", vehicle)));
        }

        [Fact]
        public async Task AProjectsEndDateCannotComeBeforeItsStart()
        {
            // ok: false is passed because a refusal is expected. isenddateundefined "false" makes
            // the end date count.
            var refused = await _host.PostAsync("/form/Galmelio.PM.Providers.ActionProviders.ProjectActionProvider",
                new { requestObject = new { startdate = "2025-06-30", enddate = "2025-01-01", isenddateundefined = "false" } }, ok: false);
            // The refusal shows up as Status "ERROR" together with the message.
            Assert.Equal("ERROR|End Date cannot be lesser than Start Date", $"{refused["Status"]}|{refused["Message"]}");
            var passed = await _host.PostAsync("/form/Galmelio.PM.Providers.ActionProviders.ProjectActionProvider",
                new { requestObject = new { startdate = "2025-01-01", enddate = "2025-06-30", isenddateundefined = "false" } });
            Assert.Equal("Success", (string)passed["Message"]);
        }

        [Fact]
        public async Task ABidIsPlacedOnceOnAnOpenTaskWithinItsDates()
        {
            // This open stage (kind 3) belongs to the user-story task app.
            var open = await Stage(await AppAsync("Galmelio_Extension_Communication_UserstoryTask_App_UserstoryTask", "unibasecommunications_tasks"), "Open", 3);
            var task = await NewTask(open);
            // Only the end date differs between bids. remoteid "7" is the bidder, and it matches
            // the createdby of the bid inserted below.
            object Bid(string end) => new { requestObject = new { startdate = "2025-04-01", enddate = end, biddingid = "0", taskid = task.ToString(), remoteid = "7" } };
            var placed = await _host.PostAsync("/form/Galmelio.PM.Providers.ActionProviders.TaskBiddingActionProvider", Bid("2025-04-03"));
            Assert.Equal("success", (string)placed["Message"]);
            // An end date before the start date is refused with its own message.
            Assert.Equal("End date is less than the Start date.", (string)(await _host.PostAsync("/form/Galmelio.PM.Providers.ActionProviders.TaskBiddingActionProvider", Bid("2025-03-01"), ok: false))["Message"]);
            // A bid created by user 7 already exists for this task, so the same request that
            // passed before is now refused as a repeat.
            await SqlAsync("insert into galmeliopm_biddings (taskid, createdby, tenantid) values (@t, 7, 1)", ("t", task));
            Assert.Equal("You have already placed a bid on this task.", (string)(await _host.PostAsync("/form/Galmelio.PM.Providers.ActionProviders.TaskBiddingActionProvider", Bid("2025-04-03"), ok: false))["Message"]);
        }

        [Fact]
        public async Task ATaskIsLinkedToATicketAndAStoryDuplicated()
        {
            var task = await NewTask(await OpenStage());
            var ticket = NewId();
            // The ticket id only needs to be stored on the task, so no ticket row is written.
            await _host.PostAsync("/form/Galmelio.PM.Providers.ActionProviders.TicketTaskActionProvider", new { requestObject = new { taskid = task.ToString(), ticketid = ticket.ToString() } });
            Assert.Equal(ticket, await IdAsync("select ticketid from unibasecommunications_tasks where taskid = @t", ("t", task)));

            // isduplicateuserstoryid "true" asks for a copy of story 12.
            var copy = await _host.PostAsync("/form/Galmelio.PM.Providers.ActionProviders.DuplicateUserStoryActionProvider",
                new { requestObject = new { userstoryid = "12", isduplicateuserstoryid = "true", stageid = "5", code = "US-12" } });
            var obj = copy["Result"]["Obj"];
            // The copy's id, stage and code are cleared, and parentuserstoryid holds the source
            // story's id.
            Assert.Equal("0|12|0|", $"{obj["userstoryid"]}|{obj["parentuserstoryid"]}|{obj["stageid"]}|{obj["code"]}");
        }

        [Fact]
        public async Task ATasksFormGetsItsDueDateAndDurationFromTheAlertTime()
        {
            var res = await _host.PostAsync("/form/Galmelio.PM.Providers.ActionProviders.TaskActionProvider", new
            {
                requestObject = new { taskid = "0", subject = "Build login", startdate = "2025-03-01 09:00:00", alerttime = "3 hrs", duedate = "", duration = "", percentage = "5" }
            });
            var obj = res["Result"]["Obj"];
            // "3 hrs" gives a duration of 180 minutes. The percentage of 5 is reset to 0 for this
            // new task.
            Assert.Equal("180|0", $"{obj["duration"]}|{obj["percentage"]}");
            // The due date is three hours after the start, which shows the alert time drives it.
            Assert.Equal(3, ((DateTime)obj["duedate"] - DateTime.Parse((string)obj["startdate"])).TotalHours);
        }

        [Fact]
        public async Task AnEditedTasksFollowersReplaceItsOldOnes()
        {
            var task = await NewTask(await OpenStage());
            var guid = (string)await SqlAsync("select versionguid from unibasecommunications_tasks where taskid = @t", ("t", task));
            // The existing follower (contact 3) is keyed by the task's versionguid, with followid
            // equal to the task id.
            await SqlAsync("insert into unibase_followers (followid, refguid, contactid, tenantid) values (@t, @g, 3, 1)", ("t", task), ("g", guid));
            var document = new { DocType = "unibasecommunications_tasks", PrimaryKeyColumn = "taskid", Pk_DatatypeUniqueKey = "System.Int64",
                Parameters = new { __Id = task, taskid = task.ToString(), followers = "7|8" } };
            var res = await _host.PostAsync("/form/Galmelio.PM.Providers.ActionProviders.TaskFollowersActionProvider",
                new { defaultPKValue = 0, requestObject = new { RequestObj = new { followers = "7|8" }, DocParameters = new[] { document } } });
            Assert.Equal("Success", (string)res["Message"]);
            // Only contacts 7 and 8 remain, so the old follower was replaced rather than kept.
            Assert.Equal("7,8", await SqlAsync("select string_agg(contactid::text, ',' order by contactid) from unibase_followers where refguid = @g and followid = @t", ("g", guid), ("t", task)));
        }

        [Fact]
        public async Task ADeploymentMovesTheMilestonesTasksOfItsStage()
        {
            var app = await TasksApp();
            // Testing (kind 5) is the stage tasks are moved from, and Deployed (kind 6) is the
            // stage they are moved to.
            var from = await Stage(app, "Testing", 5);
            var to = await Stage(app, "Deployed", 6);
            var milestone = await IdAsync("insert into galmeliopm_milestones (milestonename, tenantid) values ('RC', 1) returning milestoneid");
            // Only this task belongs to the milestone. The other task is at the same stage without
            // it.
            var moved = await NewTask(from, milestone: milestone);
            var other = await NewTask(from);
            // Both tasks get a stage-update date on the same day as the deployment date below, so
            // the date alone does not separate them.
            await SqlAsync("update unibasecommunications_tasks set stageupdateddate = '2025-03-01 10:00' where taskid in (@a, @b)", ("a", moved), ("b", other));
            var document = new { DocType = "unibasecommunications_deploymentlogs", Parameters = new { fromstageid = from.ToString(), tostageid = to.ToString(), milestoneid = milestone.ToString(), date = "2025-03-01" } };
            var res = await _host.PostAsync("/form/Galmelio.PM.Providers.ActionProviders.DeploymentStageChangeActionProvider",
                new { requestObject = new { RequestObj = new { }, DocParameters = new[] { document } } });
            Assert.Equal("success", (string)res["Message"]);
            // The milestone's task moves to Deployed, while the task outside the milestone stays
            // at Testing.
            Assert.Equal(to, await IdAsync("select stageid from unibasecommunications_tasks where taskid = @t", ("t", moved)));
            Assert.Equal(from, await IdAsync("select stageid from unibasecommunications_tasks where taskid = @t", ("t", other)));
        }

        [Fact]
        public async Task APostedStoryCopiesItsParentsDocumentationAndTasks()
        {
            var app = await TasksApp();
            // The Draft stage (kind 9) is created only so that it exists, and its id is not used.
            await Stage(app, "Draft", 9);
            var parent = NewId();
            var story = parent + 1;
            // The series gives copied tasks a 'T-' code prefix.
            var series = await IdAsync("insert into unibase_series (seriesname, prefix, installedappid, tenantid) values ('Task', 'T-', @a, 1) returning seriesid", ("a", app));
            var group = await IdAsync("insert into galmeliopm_taskgroup (taskgroupname, tenantid) values ('Backend', 1) returning taskgroupid");
            await SqlAsync("insert into galmeliopm_documentation (userstoryid, heading, summary, documentationindex, installedappid, tenantid) values (@p, 'Intro', 'Why', 0, @a, 1)", ("p", parent), ("a", app));
            var source = await NewTask(await OpenStage(), taskGroup: group);
            // The source task is tied to the parent story, the series and the app, so posting the
            // child copies it.
            await SqlAsync("update unibasecommunications_tasks set userstoryid = @p, seriesid = @s, installedappid = @a where taskid = @t", ("p", parent), ("s", series), ("a", app), ("t", source));
            var document = new { DocType = "galmeliopm_userstories", Parameters = new { userstoryid = story.ToString(), code = "US-2", parentuserstoryid = parent.ToString() } };
            var res = await _host.PostAsync("/form/Galmelio.PM.Providers.ActionProviders.UserStoryPostActionProvider",
                new { requestObject = new { RequestObj = new { }, DocParameters = new[] { document } } });
            Assert.Equal("success", (string)res["Message"]);
            // The parent's documentation heading and summary reappear under the new story.
            Assert.Equal("Intro|Why", await SqlAsync("select heading || '|' || summary from galmeliopm_documentation where userstoryid = @u", ("u", story)));
            // The copied task keeps its subject, takes code "T-0001" from the series prefix and a
            // four-digit number, and keeps its task group through a new PM row.
            Assert.Equal($"Build login|T-0001|{group}", await SqlAsync("select t.subject || '|' || t.code || '|' || pt.taskgroupid from unibasecommunications_tasks t join galmeliopm_tasks pt on pt.pmtaskid = t.taskid where t.userstoryid = @u", ("u", story)));
        }

        [Fact]
        public async Task ATasksStageChangeStampsItsStartAndEnd()
        {
            var app = await TasksApp();
            var planned = await Stage(app, "Planned", 2);
            var started = await Stage(app, "Started", 3);
            var done = await Stage(app, "Done", 5);
            var task = await NewTask(planned);
            // The stage-change route finds the task by this versionguid.
            var guid = (string)await SqlAsync("select versionguid from unibasecommunications_tasks where taskid = @t", ("t", task));
            // Moving from Planned (kind 2) to Started (kind 3) stamps the actual start and leaves
            // the actual end empty.
            await _host.PostAsync("/field/Galmelio.PM.Providers.ActionProviders.TaskStageChangeActionProvider", new { versionguid = guid, oldId = planned, newId = started });
            Assert.NotNull(await SqlAsync("select actualstartdate from unibasecommunications_tasks where taskid = @t and actualenddate is null", ("t", task)));
            // Moving on to Done (kind 5) stamps the actual end.
            await _host.PostAsync("/field/Galmelio.PM.Providers.ActionProviders.TaskStageChangeActionProvider", new { versionguid = guid, oldId = started, newId = done });
            // Its due date (2025) has passed: it is closed overdue.
            Assert.Equal("True|True", await SqlAsync("select initcap((actualenddate = closeddate)::text) || '|' || initcap(isoverdue::text) from unibasecommunications_tasks where taskid = @t", ("t", task)));
        }
    }
}
