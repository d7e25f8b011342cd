/*
 * Checks a scanned serial number for an item and warehouse, and on success returns its stock
 * record as lowercase JSON. ExecuteAsync reads the serial, item and optional warehouse from the
 * scan parameters and looks the serial up through the resolved IDcManager. It then rejects the
 * serial with code 417 when its stock status is one of several blocking states. An Available
 * serial tied to a coupon generation is also rejected when a query shows that no coupons were
 * received for it.
 */
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Objects;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

using Unibase.Security;
using Newtonsoft.Json;
using System.Text.Json;
using Unibase.Data;
using Unibase.Platform.Forms.Managers;
using Galmelio.Transact.Inventory.Enums;

namespace Galmelio.Transact.Inventory.ActionProviders
{
    public class GenerateMasterCodeScanControlActionProvider : BaseScanActionProvider, IScanActionProvider
    {
        /// <summary>
        /// Comes from GetType(), so a derived class reports its own runtime type rather than this
        /// one.
        /// </summary>
        public string Assembly => this.GetType().AssemblyQualifiedName;

        public string ScanActionName => "GenerateMasterCodeScanControl"; 
        public string Description => "GenerateMasterCodeScanControl";

        /// <summary>
        /// Exposed as the integer value of the DataControlButton enum member.
        /// </summary>
        public int ActionType => (int)ActionTypes.DataControlButton;

        public UniqueKey UniqueId => Actions.GenerateMasterCodeScanControl;

        /// <summary>
        /// Every rejection returns code "417" with the serial number and a hyphen in front of the
        /// message, for example "SN1-Serial Number is Void ".
        /// </summary>
        public async Task<SelectResponse<ScanActionResult>> ExecuteAsync(SelectRequest srequest, ScanActionObject obj)
        {
            Dictionary<string, string> ParameterList = obj.ParameterList;
            SelectResponse<object> controlResult = new SelectResponse<object>();
            List<Stock> list = new List<Stock>();
            Dictionary<string, string> paramerter = ParameterList;


            IDcManager _dcManager;
            _dcManager = DependencyConfig.Resolve<IDcManager>();

            IItemManager _itemManager;
            _itemManager = DependencyConfig.Resolve<IItemManager>(); 

            long BranchId = 0;
            // The keys are looked up exactly as written, so "serialno" and "itemid" must be
            // present or the indexer throws; only "currentwarehouseid" is checked first.
            string SerialNo = paramerter["serialno"];
            string deserializeObj = "";
            // Without a warehouse parameter, BranchId stays 0 and that 0 is passed to the lookup.
            if (paramerter.ContainsKey("currentwarehouseid"))
            {
                BranchId = Convert.ToInt64(paramerter["currentwarehouseid"]);
            }
            long ItemId = Convert.ToInt64(paramerter["itemid"]);  
            SelectResponse<Stock> serialinfo = await _dcManager.GetSerialNobyItemIdandBranchIdAsync(srequest, Convert.ToInt64(ItemId), BranchId, SerialNo);
            List<Unibase.Data.Parameter> parameters = new List<Unibase.Data.Parameter>();
            // Any other status goes to the else branch, which passes on the manager's own message.
            if (serialinfo.Status == ResponseStatus.RecordOperationSuccess)
            {
                list.Add(serialinfo.Result);
                // The whole JSON string is lowercased, so property names and string values both
                // come out lowercase. The one record is wrapped in a list, so the result is a JSON
                // array.
                deserializeObj = System.Text.Json.JsonSerializer.Serialize(list).ToLower();
                // Available and any status not listed here fall through to the coupon check below.
                switch (serialinfo.Result.StockStatusId)
                {
                    //Imported
                    case (int)StockStatus.Imported:
                        return SelectResponse<ScanActionResult>.CreateErrorResponse("417", SerialNo + "-Please Validate First");
                    //Delivered
                    case (int)StockStatus.Delivered:
                        return SelectResponse<ScanActionResult>.CreateErrorResponse("417", SerialNo + "-Serial Number is  Delivered ");
                    //Damaged
                    case (int)StockStatus.Damaged:
                        return SelectResponse<ScanActionResult>.CreateErrorResponse("417", SerialNo + "-Serial Number is  Damaged ");
                    //Missing
                    case (int)StockStatus.Missing:
                        return SelectResponse<ScanActionResult>.CreateErrorResponse("417", SerialNo + "-Serial Number is Already Missing ");
                    //Distributed
                    case (int)StockStatus.Distributed:
                        return SelectResponse<ScanActionResult>.CreateErrorResponse("417", SerialNo + "-Secondary QR Code is Already Generated  with " + serialinfo.Result.CurrentParentName + " ");
                    case (int)StockStatus.Expired:
                        return SelectResponse<ScanActionResult>.CreateErrorResponse("417", SerialNo + "-Serial Number is  Expired ");
                    case (int)StockStatus.Void:
                        return SelectResponse<ScanActionResult>.CreateErrorResponse("417", SerialNo + "-Serial Number is Void ");
                    case (int)StockStatus.Transfer:
                        return SelectResponse<ScanActionResult>.CreateErrorResponse("417", SerialNo + "-Serial Number is Transfer ");
                    default:
                        break;
                }
                // The check runs only for Available stock with a nonzero RefId, and RefId is used
                // as the coupon generation id.
                if (serialinfo.Result.StockStatusId == (int)StockStatus.Available && serialinfo.Result.RefId != 0)
                {
                    string selectsql = "select QuantityReceived from vw_galmeliopaybacks_coupongenerationinfo where coupongenerationid=@coupongenerationid";
                    Unibase.Data.Sql.Select sql = new Unibase.Data.Sql.Select().FromQuery(selectsql).AllColumns();
                    parameters.Add(new Unibase.Data.Parameter("@coupongenerationid", serialinfo.Result.RefId));
                    IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
                    // The RefId is sent as a bound parameter, not joined into the SQL text. A null
                    // or empty table skips the check and lets the serial through.
                    DataTable infoList_TotalRecords1 = await _dbContext.GetTableAsync(GetConnectionAsync(srequest), sql.ToString(), Unibase.Data.Enums.InstructionType.Text, parameters);
                    if (infoList_TotalRecords1 != null && infoList_TotalRecords1.Rows.Count > 0)
                    {
                        // Only the first column of the first row is read, so a QuantityReceived of
                        // 0 on that row blocks the serial.
                        if (Convert.ToInt64(infoList_TotalRecords1.Rows[0][0]) == 0)
                        {
                            return SelectResponse<ScanActionResult>.CreateErrorResponse("417", SerialNo + "-Cannot use the coupon before receiving coupons");
                        }
                    }
                }
                var responseResult = new SelectResponse<object>
                {
                    Result = deserializeObj,
                    TotalRecords = serialinfo.TotalRecords
                };
                // On success, ScanResult carries the lowercase JSON and TotalRecords is copied
                // from the serial lookup.
                return SelectResponse<ScanActionResult>.CreateSuccessResponse("Sucess", new ScanActionResult { ScanResult = deserializeObj }, serialinfo.TotalRecords);
            }
            else
            {
                return SelectResponse<ScanActionResult>.CreateErrorResponse("417", SerialNo + "-" + serialinfo.Message.ToString());
            }
        }
    }
}
