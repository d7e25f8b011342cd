/*
 * Handles a form action that creates a series from a user-story template configuration sent in the
 * request payload. It first checks the payload, then copies the provider's document parameters and
 * fills in values from payload entries whose keys start with "Project_". Next it loads the source
 * stage record to find its parent series key and passes everything to CreateSeriesAsync. On
 * success it returns a redirect to the Task entity with a notification. If a check or a call
 * fails, it returns that failure's status code and detail and stops.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Galmelio.PM.Managers;
using static Galmelio.PM.Resources;
using Unibase.Data;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Common.Helpers;
using Unibase.Platform.Custom.Helpers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Objects;
using Unibase.Platform.Objects.Helpers;
using Unibase.Platform.Objects.Managers;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;

namespace Galmelio.PM.Providers.ActionProviders
{
    partial class UserStoryTemplateActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// ControllerClass uses the runtime type, so a subclass reports its own assembly-qualified
        /// name rather than this class's.
        /// </summary>
        public string ControllerClass => GetType().AssemblyQualifiedName;
        public string FormActionName => "UserStoryTemplateActionProvider";
        public string Description => "UserStory Template ActionProvider";
        public UniqueKey UniqueId => Actions.UserStoryTemplate;
        public int ActionType => (int)FormActionType.UserStoryTemplateCreation;
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // Both casts are direct, so a payload that is not an ExpandoObject, or options that
            // are not a List<DocParameter>, throw InvalidCastException instead of producing an
            // error response.
            var requestPayload = (ExpandoObject)request.Payload;
            var docParameterCollection = (List<DocParameter>)providerObject.ProviderOptions;

            // The SeriesKey and RecordKey parts of this key are used later to fetch the existing
            // stage record.
            var existingStageUniqueKey = requestPayload.GetValueByKey("SourceIdentifier").ToUniqueKey();
            // The start and end aggregators come from the source's parameters, not the payload,
            // and are only checked when sprint capacity is requested.
            var startDateAggregator = providerObject.Source.Parameters.GetValueByKey(nameof(UserStoryConfiguration.StartDateAggregator));
            var endDateAggregator = providerObject.Source.Parameters.GetValueByKey(nameof(UserStoryConfiguration.EndDateAggregator));
            // The remaining settings come from the payload, keyed by UserStoryConfiguration member
            // names; the SeriesStage value is kept as the sprint date aggregator.
            var destinationReccurenceType = requestPayload.GetValueByKey(nameof(UserStoryConfiguration.RecurrenceTimespan));
            var destinationReccuranceValue = requestPayload.GetValueByKey(nameof(UserStoryConfiguration.RecurrenceTimestep));
            var destinationStartDateAggregator = requestPayload.GetValueByKey(nameof(UserStoryConfiguration.StartDateAggregator));
            var destinationEndDateAggregator = requestPayload.GetValueByKey(nameof(UserStoryConfiguration.EndDateAggregator));
            var destinationSprintDateAggregator = requestPayload.GetValueByKey(nameof(UserStoryConfiguration.SeriesStage));
            var destinationDueDateAggregator = requestPayload.GetValueByKey(nameof(UserStoryConfiguration.DueDateAggregator));
            var option1 = requestPayload.GetValueByKey(nameof(UserStoryConfiguration.AddSprintCapacity));
            var option2 = requestPayload.GetValueByKey(nameof(UserStoryConfiguration.AllSelectedStories));
            var option3 = requestPayload.GetValueByKey(nameof(UserStoryConfiguration.ForAllCreatedSeries));
            var showAdvancedSettings = requestPayload.GetValueByKey(nameof(UserStoryConfiguration.DisplayAdvancedSettings));
            var dontIncludeToPreviousTaskList = requestPayload.GetValueByKey(nameof(UserStoryConfiguration.DontIncludeIntoPreviousSeries));
            var associationFieldOptions = requestPayload.GetValueByKey(nameof(UserStoryConfiguration.AssociatingEntityColumnList));
            // These flags stay false unless advanced settings are shown.
            var mergeAssignee = false;
            var createSubTask = false;
            var taskMerge = false;

            // When AddSprintCapacity is true, both source aggregators must be present; a missing
            // or unparsable option counts as false and skips this check.
            if (option1.ToBoolWithDefault(false))
            {
                if (startDateAggregator.IsEmpty() || endDateAggregator.IsEmpty())
                {
                    return new()
                    {
                        Status = false,
                        StatusCode = StatusCodes.InvalidAction,
                        StatusDetail = $"Series does not have {nameof(UserStoryConfiguration.StartDateAggregator)} or {nameof(UserStoryConfiguration.EndDateAggregator)}"
                    };
                }
            }
            // The due date aggregator is required whatever the other options are, and is checked
            // before any remote call.
            if (destinationDueDateAggregator.IsEmpty())
            {
                return new ActionResponse<FormActionResponse>
                {
                    Status = false,
                    StatusCode = StatusCodes.InvalidAction,
                    StatusDetail = $"{nameof(UserStoryConfiguration.DueDateAggregator)} cannot be empty"
                };
            }
            // The advanced flags are read only when DisplayAdvancedSettings is true; otherwise any
            // values sent for them are ignored.
            if (showAdvancedSettings.ToBoolWithDefault(false))
            {
                mergeAssignee = requestPayload.GetValueByKey("Stage_MergeAssignee").ToBoolWithDefault();
                createSubTask = requestPayload.GetValueByKey("CreateSubTask").ToBoolWithDefault();
                taskMerge = requestPayload.GetValueByKey("Stage_TaskMerge").ToBoolWithDefault();
            }

            var additionalUniqueParameters = new List<DocParameter>();
            DocParameter param;
            // Only parameters with a matching payload key are kept, each as its Clone() result;
            // for example, alias "Owner" is matched by the key "Project_Owner".
            foreach (var docParameter in docParameterCollection)
            {
                param = docParameter.Clone() as DocParameter;
                if (requestPayload.HasKey($"Project_{param.Alias}"))
                {
                    // A parameter with a non-empty default has its DefaultValue replaced by the
                    // payload value; otherwise the payload value goes into Value.
                    if (!param.DefaultValue.IsEmpty())
                    {
                        param.DefaultValue = requestPayload.GetValueByKey($"Project_{param.Alias}");
                    }
                    else param.Value = requestPayload.GetValueByKey($"Project_{param.Alias}");
                    additionalUniqueParameters.Add(param);
                }
            }
            // The stage record is loaded only to read its ParentSeriesKey; on failure its status
            // code and detail are passed back unchanged.
            var getStageResponse = await CoreApi.GetFormDataAsync(existingStageUniqueKey.SeriesKey, existingStageUniqueKey.RecordKey);
            if (!getStageResponse.IsSuccess)
                return new ActionResponse<FormActionResponse> { StatusCode = getStageResponse.StatusCode, StatusDetail = getStageResponse.StatusDetail };
            // The parent series key comes from the stored stage record rather than from the
            // request.
            var existingSeriesKey = getStageResponse.Result[nameof(UserStoryConfiguration.ParentSeriesKey)].ToNonEmptyString().ToUniqueKey();

            // The allocations dictionary starts empty and is handed to CreateSeriesAsync; it is
            // not read again in this method.
            var allocations = new Dictionary<string, int>();
            // Each raw value is converted with a default, so absent payload keys become false or
            // zero rather than causing an error.
            var createSeriesResponse = await CreateSeriesAsync(requestPayload, providerObject, request.AppUniqueKey
                , existingSeriesKey, existingStageUniqueKey, startDateAggregator.ToLongWithDefault(), endDateAggregator.ToLongWithDefault()
                , associationFieldOptions.ToStringWithDefault(), destinationReccurenceType.ToInt32WithDefault(), destinationReccuranceValue.ToInt32WithDefault(), destinationStartDateAggregator.ToLongWithDefault(), destinationEndDateAggregator.ToLongWithDefault(), destinationDueDateAggregator.ToLongWithDefault()
                , option1.ToBoolWithDefault(false), option2.ToBoolWithDefault(), option3.ToBoolWithDefault(), dontIncludeToPreviousTaskList.ToBoolWithDefault(), createSubTask, destinationSprintDateAggregator.ToLongWithDefault(), allocations, taskMerge, mergeAssignee, additionalUniqueParameters);
            if (!createSeriesResponse.IsSuccess)
                return new ActionResponse<FormActionResponse> { StatusCode = createSeriesResponse.StatusCode, StatusDetail = createSeriesResponse.StatusDetail };

            // On success the user is sent to the Task entity in open mode 2, with the core service
            // parameter set to the PM service name.
            return new ActionResponse<FormActionResponse>
            {
                Result = new FormActionResponse()
                {
                    UserRedirection = new FormActionRedirectOptions
                    {
                        EntityKey = nameof(Task),
                        OpenMode = 2,
                        GlobalParameters = new Dictionary<string, object>
                        {
                            { CommonParameters.CoreService, Constants.PMServiceName }
                        }
                    },
                    NotifyMessage = new UserNotifyMessage { ActionMode = 0, NotifyType = 0, Message = "Series Created Successfully" }
                }
            };
        }

        /// <summary>
        /// Each access returns a new empty list.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();
    }
}
