/*
 * Runs before a guest form is saved. It sets an isupdateimage flag on the submitted data to say
 * whether the photo must be written, and it returns an error when an OTP was entered but not
 * verified. For an existing guest with a photourl value, it reads the stored photo path and parses
 * the submitted photourl as a JSON file description. When that description carries new file data,
 * it deletes the stored file. New guests, with guestid 0, always get the flag set to true.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Galmelio.Communications.Resources;
using Unibase.Platform.Files.Requests;
using File = Unibase.Platform.Files.Requests.File;
using Unibase.Core.Helpers;
using Unibase.Dependency;
namespace Galmelio.Communication.Objects.Providers.ActionProviders
{

    internal class GuestsPreActionProvider : BaseManager, IFormActionProvider
    {
        public string ControllerClass { get { return this.GetType().AssemblyQualifiedName; } }
		public string FormActionName => "Guests Pre";
		public string Description =>"Guests PreActionProvider";
		public int ActionType => 1;
		public UniqueKey UniqueId => Actions.GuestPre;
		public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.GuestPre };

			public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
			{
				var idValue = providerObject.IdValue;
				var inputExpando = providerObject.RequestObject;
				var docparameterlist = providerObject.DocParametersList;
				var defaultPKValue = providerObject.DefaultPKValue;
				var selectrequest = SelectRequest.FromRequest((Request)request);
				IDictionary<string, dynamic> maindata = inputExpando;
				var currentguestdocparameter = docparameterlist.Find(x => x.DocType == "galmeliocommunications_guests");
				// The indexer throws when guestid is missing, and Convert.ToInt64 throws on
				// non-numeric text.
				var guestid = Convert.ToInt64(maindata["guestid"].ToString());
				var fileManager = DependencyConfig.Resolve<IFileHelper>();
				// Defaults to false, so an existing guest whose photo is unchanged keeps the flag
				// off. Add throws if the submitted data already has this key.
				maindata.Add("isupdateimage", false);
				if(guestid != 0)
				{
					var path = maindata["photourl"].ToString();
					if(!string.IsNullOrEmpty(path))
					{
						// Fetches at most this guest's stored photourl. An empty result leaves
						// pathValue empty, so nothing is deleted below.
						var currentguestsdata = await GetDataTableAsync(selectrequest, new Select("galmeliocommunications_guests").Columns(new string[] { "photourl" }).Where(Exp.Eq("guestid", guestid)).OrderBy("guestid", false).Top(1), 
						new List<Parameter>() { new Parameter("guestid", guestid)});
						var pathValue = "";
						var olddMSUrl = "";
						if (currentguestsdata.Rows.Count > 0)
						{
							pathValue = currentguestsdata.Rows[0][0].ToString();
							pathValue = pathValue.Replace("_", "/wwwroot/_");
							if (pathValue.Contains("~")) pathValue = pathValue.Replace("_", "/wwwroot/_");

							olddMSUrl = olddMSUrl.Replace("_", "/wwwroot/_");
							if (olddMSUrl.Contains("~")) olddMSUrl = olddMSUrl.Replace("_", "/wwwroot/_");
                        }

                        File jsonFile = Unibase.Core.Helpers.JsonHelper.DeserializeJson<File>(path);
                        // Non-empty FileData is treated as a newly uploaded image that replaces
                        // the stored one.
                        if (!string.IsNullOrEmpty(jsonFile.FileData))
						{
							if (currentguestsdata.Rows.Count > 0 && !string.IsNullOrEmpty(pathValue))
							{
								// The ~ is mapped to /wwwroot before the existence check. The old
								// file is deleted only when it is found, so a missing file does
								// not block the save.
								pathValue = pathValue.Replace("~", "/wwwroot");
                                var isFileExists = await fileManager.IsFileExistsAsync(pathValue);
								if (isFileExists)
                                {
                                    await fileManager.DeleteFileAsync(pathValue);
                                }
							}
							maindata["isupdateimage"] = true;
						}
						else
                        {
							// Without new file data, the flag becomes true only when a stored path
							// exists and the submitted description has no FilePath.
							if (!string.IsNullOrEmpty(pathValue))
							{
								if(!string.IsNullOrEmpty(jsonFile.FilePath))
                                {
									var check = jsonFile.FilePath.Replace("\\","/");
									if (check == pathValue)
                                    {
										maindata["isupdateimage"] = false;
                                    }
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(jsonFile.FilePath))
                                    {
                                        maindata["isupdateimage"] = true;
                                    }
                                }
                            }
                        }
					}
				}
				else
                {
					maindata["isupdateimage"] = true;
				}

                // Returns an error only when both the otp and isverified keys exist, otp is
                // non-empty and isverified parses to false. Convert.ToBoolean throws on any other
                // text.
                if (maindata.ContainsKey("otp") && maindata.ContainsKey("isverified") && !string.IsNullOrEmpty(maindata["otp"].ToString()) && Convert.ToBoolean(maindata["isverified"].ToString()) != true)

                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Otp Not Verified ");
					
                }


                // The submitted data, now carrying isupdateimage, is returned with the default
                // primary key.
                var responseObject = new FormActionResponse {
					Obj = maindata as ExpandoObject,
					PkValue = defaultPKValue
				};
				return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", responseObject);

			}
    }
}
