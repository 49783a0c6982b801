// Stand-in for Google's mobile ads (not Google's code): no ad is fetched or drawn; the banner only
// says whether it shows.
namespace GoogleMobileAds.Api
{
	public enum AdPosition { Top, Bottom }

	public sealed class AdSize
	{
		public static readonly AdSize Banner = new AdSize();
	}

	public sealed class AdRequest
	{
		public sealed class Builder
		{
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public sealed class BannerView
	{
		/// <summary>Whether a banner shows now.</summary>
		public static bool Showing { get; private set; }
		public BannerView(string adUnitId, AdSize size, AdPosition position) { }
		public void LoadAd(AdRequest request) { }
		public void Show() { Showing = true; }
		public void Hide() { Showing = false; }
	}
}
