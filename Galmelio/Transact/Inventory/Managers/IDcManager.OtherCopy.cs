/*
 * Declares the `IDcManager` contract that `DcManager` implements. It adds no members beyond
 * `IManager`, so code that holds only this interface sees just what `IManager` declares.
 */
using Unibase.Helpers.ExcelHelper;
using Unibase.Helpers.JsonHelper;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Data.BulkProcessor;
using Unibase.Platform.Managers;
using Galmelio.Transact.Data;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Requests;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms;
using System.Net.Http;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Groups.Infos;
using Unibase.Platform.Apps.Requests;
using Unibase.Data;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Common;
using Unibase.Platform.Apps;
using Unibase.Data.Attributes;
using Unibase.Platform.Users.Managers;
using Galmelio.CRM.Managers;
using Unibase.Platform.DataSources.Actions;
using Unibase.Data.Sql;
using Unibase.Data.Enums;
using Unibase.Platform.Users;
using Unibase.Platform.Common.DataSources.Attributes.Actions;

namespace Galmelio.Transact.Inventory.Managers;
/// <summary>
/// A public method added to `DcManager` is reachable through this interface only once it is also
/// declared here.
/// </summary>
public interface IDcManager : IManager
{
}
