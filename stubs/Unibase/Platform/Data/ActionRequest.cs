namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the request of an action (a save, a command).</summary>
    public class ActionRequest : Request
    {
        /// <summary>Whether the action runs on the platform's common (cross-tenant) tables.</summary>
        public bool IsCommonRequest { get; set; }

        /// <summary>Set by code whose saves should write no event log entries; the stand-in writes none.</summary>
        public bool DisableEventLog { get; set; }

        /// <summary>Set by code whose saves should fire no rule actions; the stand-in runs none.</summary>
        public bool DisableRuleAction { get; set; }


        /// <summary>How the automations run for what this action saves (null until a caller sets it).</summary>
        public AutomationSettings AutomationSettings { get; set; }

        /// <summary>The values of the record an update writes (BaseManager.UpdateAsync), by column name;
        /// "__tablename"/"__pkcolumn" name the table and its key (else the columns do), keys beginning "__" are no column.</summary>
        public System.Collections.Generic.Dictionary<string, object> Data { get; set; } =
            new System.Collections.Generic.Dictionary<string, object>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>The parameters the caller gives the action, read by name (the form route gives the
        /// posted parameters, else the posted form's values).</summary>
        public dynamic Parameters { get; set; }

        /// <summary>The key of who acts (UniqueKeys.Unknown until it is known).</summary>
        public Unibase.Platform.Keys.UniqueKey ActorKey { get; set; } = Unibase.Platform.Core.Constants.UniqueKeys.Unknown;

        /// <summary>The key of the record the action is about (the row BaseManager.UpdateAsync updates).</summary>
        public string Parameter { get; set; }

        /// <summary>The Info or entity handed to the save that follows (BaseManager.SaveAsync).</summary>
        public object Entity { get; set; }

        /// <summary>Attaches the record to save to this request.</summary>
        public ActionRequest AddEntity<T>(T entity)
        {
            Entity = entity;
            return this;
        }

        public ActionRequest() { }

        /// <summary>A new action request with the identity of the given request, on a session of its own.</summary>
        public ActionRequest(Request request)
        {
            Identity = request.Identity;
        }

        /// <summary>The request's values (Data) as a dynamic object, for a response to carry back.</summary>
        public System.Dynamic.ExpandoObject Get
        {
            get
            {
                var obj = new System.Dynamic.ExpandoObject();
                var dict = (System.Collections.Generic.IDictionary<string, object>)obj;
                foreach (var kv in Data) dict[kv.Key] = kv.Value;
                return obj;
            }
        }

        public static ActionRequest FromRequest(BaseRequest request) =>
            new ActionRequest { Identity = request.Identity, Session = request.Session };
    }
}
