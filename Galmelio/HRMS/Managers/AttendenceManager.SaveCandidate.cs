/*
 * Saves a job candidate in three stages: one candidate row, then one education row per entry in
 * the request's education list, then one work-experience row per entry in its work-experience
 * list. Each stage reads a JSON string from the incoming object and deserializes it into
 * dictionaries. The candidate row's generated primary key links every child row to that candidate.
 * Saves run one at a time, in order, and the method returns an error response at the first failed
 * save, so later saves are not attempted.
 */
using Unibase.Core.Helpers;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Galmelio.Transact;
using Galmelio.HRMS.Managers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Text.Json;
using DateTime = System.DateTime;
using Unibase.Platform.Forms.Managers;
using Unibase.Dependency;
using Unibase.Platform.GPS.Managers;
namespace Galmelio.HRMS.Managers
{
      internal partial class AttendenceManager : BaseManager, IAttendenceManager
      {
            #region Candidate Information
            [ActionMethod(ApiName = "savecandidate", AppName = "hrms", Description = "savecandidate", UniqueName = "galmelio_hrms_savecandidate", MethodName = "savecandidate", ModuleName = "candidate", PackageName = "galmelio")]
            public async Task<ActionResponse> SaveCandidate(ActionRequest request, ExpandoObject obj)
            {
                  var _gpsManager = DependencyConfig.Resolve<IGPSLocationManager>();
                  var _formManager = DependencyConfig.Resolve<IFormManager>();
                  SelectRequest sRequest = SelectRequest.FromRequest(request);
                  IDictionary<string, object> dictObj = obj;
                  // The candidate value is turned into a string first, and changing it to object
                  // keeps that string. It is then deserialized into a field dictionary. A missing
                  // "candidate" key throws KeyNotFoundException.
                  dynamic CandidateInfo = Convert.ChangeType(dictObj["candidate"].ToString(), typeof(object));
                  Dictionary<string, object> CandidateInfoReq = JsonHelper.DeserializeJson(CandidateInfo.ToString(), typeof(Dictionary<string, object>)) as Dictionary<string, object>;
                  dynamic candidateresponse = new ActionResponse();
                  // These options mark the save as an insert into a table with an identity key.
                  // The repository's response then carries the generated key as PkValue, and the
                  // child stages read it from there.
                  EntityOptions options = new EntityOptions
                  {
                        IsIdentity = true,
                        IsNewEntity = true,
                        TableName = "galmeliohrms_candidateinformation",
                        PkColumn = "candidateid",
                        IsExcludeFromAudit = false
                  };
                  // These values are converted to text so they can be parsed into numbers below. A
                  // non-numeric value, such as "abc", makes long.Parse or int.Parse throw
                  // FormatException before anything is saved. The text "42" becomes 42L.
                  dynamic Jobofferid = CandidateInfoReq["jobofferid"].ToString();
                  dynamic WorkStatus = CandidateInfoReq["workstatus"].ToString();
                  dynamic RelationType = CandidateInfoReq["relationtypeid"].ToString();
                  Dictionary<string, object> parameters = new Dictionary<string, object>();
                  parameters.Add("firstname", CandidateInfoReq["firstname"]);
                  parameters.Add("lastname", CandidateInfoReq["lastname"]);
                  parameters.Add("pincode", CandidateInfoReq["pincode"]);
                  parameters.Add("addressline1", CandidateInfoReq["addressline1"]);
                  parameters.Add("landmark", CandidateInfoReq["landmark"]);
                  parameters.Add("jobofferid", long.Parse(Jobofferid));
                  parameters.Add("email", CandidateInfoReq["email"]);
                  parameters.Add("contactnumber", CandidateInfoReq["contactnumber"]);
                  parameters.Add("workstatus", int.Parse(WorkStatus));
                  parameters.Add("familymembername", CandidateInfoReq["familymembername"]);
                  // The created date is taken from the server's local clock, not from the request.
                  parameters.Add("createddate", DateTime.Now);
                  // The status and role values are fixed at 1 for every new candidate, whatever
                  // the request contains.
                  parameters.Add("statusid", 1);
                  parameters.Add("roleid", 1);
                  // The save must finish before the child stages start, because they need the
                  // PkValue it returns.
                  candidateresponse = await _repository.SaveAsync(request, options, parameters);
                  if (candidateresponse.Status == ResponseStatus.Failed)
                  {
                        // The error code is always "0", and the repository's own message is passed
                        // back to the caller.
                        return ActionResponse.CreateErrorResponse("0", candidateresponse.Message);
                  }
                  #endregion
                  #region Candidate Education Info
                  // The education list is expected as a JSON array of objects. An empty array
                  // leaves the loop with nothing to do, and the method moves straight on to work
                  // experience.
                  dynamic candidateEducationInfo = Convert.ChangeType(dictObj["educationList"].ToString(), typeof(object));
                  List<Dictionary<string, object>> CandidateEducationReq = JsonHelper.DeserializeJson(candidateEducationInfo.ToString(), typeof(List<Dictionary<string, object>>)) as List<Dictionary<string, object>>;
                  dynamic candidateEduresponse = new ActionResponse();
                  // The generated key is stored as a string and reused for every child row. For
                  // example, a PkValue of 57 becomes "57" in each education and work-experience
                  // row.
                  dynamic candidateid = candidateresponse.PkValue.ToString();
                  EntityOptions Eduoptions = new EntityOptions
                  {
                        IsIdentity = true,
                        IsNewEntity = true,
                        TableName = "galmeliohrms_candidateeducationdetails",
                        PkColumn = "educationdetailsid",
                        IsExcludeFromAudit = false
                  };
                  for (int i = 0; i < CandidateEducationReq.Count; i++)
                  {
                        Dictionary<string, object> Eduparameters = new Dictionary<string, object>();
                        Eduparameters.Add("candidateid", candidateid);
                        Eduparameters.Add("grade", CandidateEducationReq[i]["grade"].ToString());
                        // Request keys differ from column names here: "institute" fills
                        // institution, "qualification" fills fieldofstudy and "year" fills
                        // yearofpassout. A missing key throws KeyNotFoundException.
                        Eduparameters.Add("institution", CandidateEducationReq[i]["institute"].ToString());
                        Eduparameters.Add("fieldofstudy", CandidateEducationReq[i]["qualification"].ToString());
                        Eduparameters.Add("degree", CandidateEducationReq[i]["degree"].ToString());
                        Eduparameters.Add("yearofpassout", CandidateEducationReq[i]["year"].ToString());
                        // Each entry is inserted as its own row. If a later entry fails, the rows
                        // already inserted are not removed by this method.
                        candidateEduresponse = await _repository.SaveAsync(request, Eduoptions, Eduparameters);
                        if (candidateEduresponse.Status == ResponseStatus.Failed)
                        {
                              return ActionResponse.CreateErrorResponse("0", candidateEduresponse.Message);
                        }
                  }
            #endregion
            #region Candidate Work Experience
            // The work-experience list is read in the same way as the education list, from the
            // "workExperienceList" key.
            dynamic CandidateWorkInfo = Convert.ChangeType(dictObj["workExperienceList"].ToString(), typeof(object));
            List<Dictionary<string, object>> CandidateWorkReq = JsonHelper.DeserializeJson(CandidateWorkInfo.ToString(), typeof(List<Dictionary<string, object>>)) as List<Dictionary<string, object>>;
            dynamic candidateWorkresponse = new ActionResponse();
            EntityOptions Workoptions = new EntityOptions
            {
                  IsIdentity = true,
                  IsNewEntity = true,
                  TableName = "galmeliohrms_candidateworkexperience",
                  PkColumn = "workexperienceid",
                  IsExcludeFromAudit = false
            };
            for (int i = 0; i < CandidateWorkReq.Count; i++)
            {
                  Dictionary<string, object> Workparameters = new Dictionary<string, object>();
                  Workparameters.Add("candidateid", candidateid);
                  // Dates are saved as the text the request sent and are not parsed here.
                  Workparameters.Add("todate", CandidateWorkReq[i]["todate"].ToString());
                  Workparameters.Add("fromdate", CandidateWorkReq[i]["fromdate"].ToString());
                  // The "designation" value from the request is written into the employmenttypeid
                  // column.
                  Workparameters.Add("employmenttypeid", CandidateWorkReq[i]["designation"].ToString());
                  Workparameters.Add("companyname", CandidateWorkReq[i]["company"].ToString());
                  candidateWorkresponse = await _repository.SaveAsync(request, Workoptions, Workparameters);
                  if (candidateWorkresponse.Status == ResponseStatus.Failed)
                  {
                        return ActionResponse.CreateErrorResponse("0", candidateWorkresponse.Message);
                  }
            }

            #endregion
            // The success response is reached only after the candidate row and every education and
            // work-experience row have saved without a failed status.
            return ActionResponse.CreateSuccessResponse("Candidate Saved Sucessfully");

      }
}
}
