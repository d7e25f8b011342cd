/*
 * Adds item actions to the item manager: saving specification descriptions, moving a record to a
 * sales-order stage through the integrator, rendering an item's print template as HTML, offering
 * supplier autocomplete options and joining an item's specifications into one HTML string. Each
 * method works on its own, getting collaborators from DependencyConfig or the inherited data
 * helpers. The only state they share is the inherited _dbContext and connection lookup. Filters
 * are built as Exp trees and written back onto the request before the inherited list query runs.
 */
using Galmelio.Transact.Inventory.Infos;
using Item = Galmelio.Transact.Inventory.Infos.Item;
using Unibase.Platform.DataSources.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Dynamic;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Galmelio.Transact.PriceLists.Requests;
using Galmelio.Transact.PriceLists.Managers;
using Unibase.Data;
using Galmelio.Transact.Inventory.Requests;
using System.Data;
using Galmelio.Transact.PriceLists.Infos;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Managers;
using System.Web;
using Unibase.Platform.Templates.Helpers;
using Unibase.Core.Helpers;
using Galmelio.Transact.Inventory.Items.Infos;
using Galmelio.Transact.Inventory.Items.Managers;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Managers;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Core;
using Unibase.Data.Enums;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Integrations.Managers;
using Unibase.Platform.Integrations.Requests;

namespace Galmelio.Transact.Inventory.Managers
{
  internal partial class ItemManager : BaseManager, IItemManager
  {
    /// <summary>
    /// Reads a JSON array from the "Items" entry of the posted object and updates each
    /// specification's description. It reports success whether or not any row changed.
    /// </summary>
    [ActionMethod(ApiName = "Save Item Specification Description", AppName = "transact",
     Description = "Save Item Specification Description",
      UniqueName = "galmelio_transact_items_saveitemspecificationdescription", MethodName = "saveitemspecificationdescription", ModuleName = "items", PackageName = "galmelio")]
    public async Task<ActionResponse<Specifications>> SaveItemSpecificationDescriptionAsync(ActionRequest request, ExpandoObject obj) 
    {
      SelectRequest srequest = SelectRequest.FromRequest(request);
      IDictionary<string, object> dictObj = obj;

      List<Parameter> parameters = new List<Parameter>();
      // The indexer throws KeyNotFoundException when the object has no "Items" key.
      dynamic data = Convert.ToString(dictObj["Items"]);
      List<Specifications> specificationObj = new List<Specifications>();
      specificationObj = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<Specifications>>(data);
      string Descriptionupdate = "";

      // A null or empty list skips all updates but still falls through to the success response.
      if (specificationObj !=null && specificationObj.Count>0 )
      {
        foreach (var item in specificationObj)
        {
          
          long specificationId = item.SpecificationId;
          string description = item.Description;

          ConnectionInfo connection = GetConnectionAsync(srequest);
          // The one parameter list is reused for every item, so it is cleared before each update
          // gets its own two values.
          parameters.Clear();
          parameters.Add(new Parameter("@specificationid", specificationId));
          // A null description is stored as an empty string rather than as NULL.
          parameters.Add(new Parameter("@description", description ?? string.Empty));

          // The update matches on specificationid alone, so every row carrying that id gets the
          // same description.
          Descriptionupdate = "update galmeliotransact_specificationitems set description=@description where specificationid=@specificationid";

          // The affected-row count is ignored, so an id with no matching row still counts as
          // success.
          int sqlvoucher = await _dbContext.ExecuteAsync(connection, Descriptionupdate, InstructionType.Text, parameters);

        }
      }
      
      return ActionResponse<Specifications>.CreateSuccessResponse("Description Added Successfully", null);
      
    }


    /// <summary>
    /// Moves the listed record to the POS_SALE stage of the installed app whose unique name is
    /// "salesorder", using the integrator's stage-move service.
    /// </summary>
    [ActionMethod(ApiName = "changeitemsstage", AppName = "transact", Description = "itemsstagechange", UniqueName = "galmelio_transact_dcs_itemsstagechange", MethodName = "itemsstage", ModuleName = "items", PackageName = "galmelio")]
    public async Task<ActionResponse> ChangeItemsStage(ActionRequest request)
    {
      IAppManager _appManager = Unibase.Dependency.DependencyConfig.Resolve<IAppManager>();
      SelectRequest srequest = SelectRequest.FromRequest(request);

      SelectResponse<InstalledApp> app = await _appManager.GetInstalledAppByFieldAsync(srequest, "uniquename", "salesorder");

      IStageManager _stageManager = Unibase.Dependency.DependencyConfig.Resolve<IStageManager>();

      // The stage is looked up within the app found above, so both must exist for the Result
      // properties read below to be set.
      SelectResponse<Unibase.Platform.Apps.Infos.Stage> stage = await _stageManager.GetStageByFieldAsync(srequest, "appid=@appid and uniquename=@uniquename",
       new List<Parameter> { new Parameter("appid", app.Result.AppId), new Parameter("uniquename", "POS_SALE") });

      ExecuteService eservice = new ExecuteService();

      eservice.AppId = app.Result.AppId;
      eservice.MoveToStageId = stage.Result.StageId;
      // The move covers only the single record id in this list.
      eservice.RecordIds = new List<long>() { 822 };

      Unibase.Platform.Integrations.Managers.IIntegratorManager _integratorManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Integrations.Managers.IIntegratorManager>();

      var response = await _integratorManager.ProcessAsync(request, eservice);


      // On failure the integrator's error code and message are passed back unchanged.
      if (response.Status == Unibase.Core.Enums.Status.Success)
        return ActionResponse.CreateSuccessResponse();
      else
        return ActionResponse.CreateErrorResponse(response.ErrorCode, response.Message);
    }

    /// <summary>
    /// Renders an item's print template with that item's print-query row and returns the HTML
    /// together with a file name taken from the SKU.
    /// </summary>
    [SelectMethod(ApiName = "getitemshtml", ParamName1 = "itemid", ParamName2 = "templateid", AppName = "transact",
    Description = "getitemshtml", UniqueName = "galmelio_transact_items_getitemshtml", MethodName = "getitemshtml", ModuleName = "items", PackageName = "galmelio")]
    public async Task<SelectResponse<PrintTemplate>> GetItemsHtmlAsync(SelectRequest srequest, long ItemId, long TemplateId)
    {
      PrintTemplate Printobj = new PrintTemplate();
      ITemplateManager TemplateManager = Unibase.Dependency.DependencyConfig.Resolve<ITemplateManager>();

      Unibase.Data.Expressions.Exp filter = Unibase.Data.Expressions.Exp.Eq("itemid", ItemId);

      Galmelio.Transact.Inventory.Infos.Item pInfoObj = new Galmelio.Transact.Inventory.Infos.Item();
      // The print query is restricted to this item, and the first row of its result supplies the
      // token values used below.
      Select sql = pInfoObj.PrintQuery(srequest).Where("item.itemid", ItemId);

      List<Parameter> parameters = new List<Parameter>();
      parameters.Add(new Parameter("item.itemid", ItemId));
      DataTable dt = await GetDataTableAsync(srequest, sql, parameters);

      SelectResponse<Item> iteminfo = await GetItemAsync(srequest, ItemId);

      // A missing item returns error code "1" before any template is loaded.
      if (iteminfo.Result == null)
      {
        return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "Item Not Found");
      }

      // A TemplateId of 0 means the item's own template is used.
      if (TemplateId == 0)
      {
        TemplateId = iteminfo.Result.TemplateId;
      }
      SelectResponse<Template> templateinfo = await TemplateManager.GetTemplateAsync(srequest, TemplateId);
      IDbContext _dbContext = Unibase.Dependency.DependencyConfig.Resolve<IDbContext>();
      Unibase.Platform.Templates.Helpers.TemplateHelper helper = new Unibase.Platform.Templates.Helpers.TemplateHelper(_dbContext);

      System.Collections.Generic.Dictionary<string, string> DefaultTokens = new System.Collections.Generic.Dictionary<string, string>();
      // Header, body and footer are joined first and then URL-decoded as one string before tokens
      // are replaced.
      string templateText = HttpUtility.UrlDecode(templateinfo.Result.templateheader + templateinfo.Result.TemplateText + templateinfo.Result.templatefooter);
      // No default tokens are given, so every value comes from the first data row.
      string template = await helper.GetTemplatedTextAsync(srequest, templateText, DefaultTokens, dt.Rows[0]);

      if (!string.IsNullOrEmpty(template))
      {
        int trStartIndex = template.IndexOf("<tr id=\"item-row\"");
        // decimal.Parse throws FormatException if either column is empty or not numeric.
        decimal packcount = decimal.Parse(dt.Rows[0]["packcount"].ToString());
        decimal packsize = decimal.Parse(dt.Rows[0]["packsize"].ToString());
        if (trStartIndex != -1)
        {
          string itemRowTemplateText = "";
          if (template.IndexOf("<tr id=\"item-row\"") != -1)
            itemRowTemplateText = template.Substring(template.IndexOf("<tr id=\"item-row\""));

          string taxRowTemplateText = "";
          if (template.IndexOf("<tr id=\"tax-row\"") != -1)
            taxRowTemplateText = template.Substring(template.IndexOf("<tr id=\"tax-row\""));

          if (!string.IsNullOrEmpty(itemRowTemplateText))
          {
            int trEndIndex = itemRowTemplateText.IndexOf("</tr>");
            itemRowTemplateText = itemRowTemplateText.Substring(0, trEndIndex + 5); //5 is the length of </tr> html tag
          }
        }

        SelectResponse<List<CopyItem>> cpList = await TemplateManager.GetCopiesAsync(srequest, TemplateId);
        string multiTemplateText = "";
        string tempTemplateText = "";
        // Each copy item yields a full copy of the rendered template with {{copytitle}} set to the
        // copy's name, and page-break paragraphs go only between copies; three copies give three
        // renderings and two breaks.
        if (cpList.Result.Count > 0)
        {
          int cpcount = cpList.Result.Count;
          int curr_count = 0;
          foreach (CopyItem cp in cpList.Result)
          {
            curr_count += 1;
            tempTemplateText = template;
            multiTemplateText += tempTemplateText.Replace("{{copytitle}}", cp.CopyItemName);
            if (curr_count != cpcount)
              multiTemplateText += "<p class='appbreak'></p>";
          }
        }
        else
        {
          // With no copies the placeholder is removed and the single rendering is used.
          template = template.Replace("{{copytitle}}", "");
          multiTemplateText = template;
        }

        Printobj.FileName = iteminfo.Result.SKU;
        Printobj.PrintHTML = multiTemplateText;
        Printobj.PkId = ItemId;
        return SelectResponse<PrintTemplate>.CreateSuccessResponse("", Printobj, 1);
      }

      // An empty rendered template returns null instead of a response object.
      return null;
    }
    
    /// <summary>
    /// Builds supplier options for an item, narrowed by a name term and excluding vendors that are
    /// already selected.
    /// </summary>
    [SelectMethod(ApiName = "getitemsuppliers", AppName = "transact", Description = "getitemsuppliers", ParamName1 = "itemid", ParamName2 = "selectedvendorids", ParamName3 = "term", ParamName4 = "authtoken", UniqueName = "galmelio_transact_itemsuppliers_autocomplete", MethodName = "itemsuppliersautocomplete", ModuleName = "items", PackageName = "galmelio")]
    public async Task<SelectResponse<List<Option>>> ItemSuppliersAutoCompleteAsync(SelectRequest request, long ItemId, string SelectedVendorIds = null, string term = "", string authtoken = null)
    {
      // Starts from whatever filter the request already carries, so caller filters combine with
      // the item filter.
      Unibase.Data.Expressions.Exp exp = request.Filter();

      exp &= Unibase.Data.Expressions.Exp.Eq(ItemSupplier.Property.ItemId.ToString(), ItemId);

      // The literal text "undefined" is treated as no search term.
      if (!string.IsNullOrEmpty(term) && term != "undefined")
        exp &= Exp.Like(ItemSupplier.Property.ContactName.ToString(), term);

      if (!string.IsNullOrEmpty(SelectedVendorIds))
      {
        // Ids are pipe-separated and empty segments are dropped, so "12||15|" gives 12 and 15,
        // which the NOT IN clause then excludes.
        var selectedvendorIds = SelectedVendorIds.Split('|').Where(x => !string.IsNullOrEmpty(x)).ToArray();
        if (selectedvendorIds.Length > 0)
        {
          // long.Parse throws on any segment that is not numeric.
          long[] SelectedVendor_Ids = selectedvendorIds.Select(long.Parse).ToArray();
          exp &= !Exp.In(ItemSupplier.Property.ContactId.ToString(), SelectedVendor_Ids);
        }
      }

      // The combined filter is written back to the request object that the caller passed in.
      request.Filter(exp);

      SelectResponse<List<ItemSupplier>> list = await GetListAsync<ItemSupplier>(request);

      List<Option> options = new List<Option>();
      if (list.Result.Count() > 0)
        options = list.Result.Select(obj => new Option(obj.ContactName, obj.ContactName, obj.ContactId.ToString())).ToList();


      SelectResponse<List<Option>> responseResult = new SelectResponse<List<Option>>();
      responseResult.Result = options;
      // TotalRecords is the number of options returned on this call.
      responseResult.TotalRecords = options.Count;
      return responseResult;
    }

    /// <summary>
    /// Returns an item's specifications as one HTML string, or an empty string when it has none.
    /// </summary>
    public async Task<string> GetItemSpecifications(SelectRequest request, long ItemId)
    {
      Unibase.Data.Expressions.Exp exp = Exp.Eq(Specifications.Property.ItemId.ToString(), ItemId);

      // Any filter already on the request is ANDed with the item filter instead of replaced by it.
      exp = request.Filter() == null ? exp : request.Filter() & exp;

      request.Filter(exp);
      var Specification = await GetListAsync<Specifications>(request);
      var Response = Specification.Result;

      if (Response.Count() >0)
      {
        // Name and description pairs are joined with line breaks, so Color/Red and Size/L give
        // "Color: Red<br/>Size: L".
        string specificationItem = string.Join("<br/>", Response.Select(x => x.SpecificationName + ": " + x.Description));
        return specificationItem;
      }
      return string.Empty;

    }
  }
}
