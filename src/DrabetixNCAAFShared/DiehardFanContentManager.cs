/*
 * Specializes the base content manager for this app. The constructor hands the base a league, a
 * packs directory, the product manager, a factory that builds DiehardFanAppStringsModel, and the
 * Packs purchase level. AppStrings re-exposes the base strings typed as that model. Three getters
 * ask the base for a link of a fixed kind for the current team and its conference.
 */
using System.Threading.Tasks;
using Serilog;
using SelreBex.ValdaLio;
using SelreBex.ValdaLio.Content;
using SelreBex.MiscUtilsXamarin;
using SelreBex.ProductManagerXamarin;
using static SelreBex.DrabetixNCAAFShared.DrabetixNCAAFSharedConstants;

namespace SelreBex.DrabetixNCAAFShared
{
	public class DiehardFanContentManager : ContentManager 
	{
		public DiehardFanAppStringsModel AppStrings {
			get {
				// The as cast yields null instead of throwing when the base holds another model
				// type.
				return base.AppStrings as DiehardFanAppStringsModel;
			}
		}

		public DiehardFanContentManager (IProductManager productManager) : base(Constants.WebServiceLeague, Constants.PacksDir, productManager, new DiehardFanAppStringsModelFactory(), ContentManager.PurchaseLevel.Packs)
		{
		}

		/// <summary>
		/// The 1000 defaults lie outside the valid longitude and latitude ranges. CurrentTeam and
		/// its conference must be set before any of these getters is called.
		/// </summary>
		public Task<string> GetPrivacyPolicyUrlWithLocation(double longitude=1000,double latitude=1000) {
			return GetLinkWithLocation(CurrentTeam.conference.code,CurrentTeam.code,"pp",longitude,latitude);
		}

		public Task<string> GetShareSuccessUrlWithLocation(double longitude=1000,double latitude=1000) {
			return GetLinkWithLocation(CurrentTeam.conference.code,CurrentTeam.code,"ss",longitude,latitude);
		}

		public Task<string> GetVisitUsUrlWithLocation(double longitude=1000,double latitude=1000) {
			return GetLinkWithLocation(CurrentTeam.conference.code,CurrentTeam.code,"vu",longitude,latitude);
		}

		public class DiehardFanAppStringsModelFactory : IAppStringsModelFactory 
		{
			public AppStringsModel CreateAppStringsModel() {
				return new DiehardFanAppStringsModel ();
			}
		}
	}
}
