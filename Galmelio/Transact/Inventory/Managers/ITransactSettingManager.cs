/*
 * Declares one asynchronous read that returns the BranchSetting tied to an installed app id,
 * wrapped in a SelectResponse.
 */
using System.Threading.Tasks;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Galmelio.Transact.Orders.Infos;

namespace Galmelio.Transact.Inventory.Managers
{
	public interface ITransactSettingManager : IManager
	{	
		Task<SelectResponse<BranchSetting>> GetBranchSettingByInstalledAppAsync(SelectRequest srequest, long InstalledAppId);
	}
}
