// Stand-in for Google's mobile ads (not Google's code): no ad is fetched or drawn; the banner only
// says whether it shows.
namespace GoogleMobileAds.Api
{
	public enum AdPosition { Top, Bottom }

	public sealed class AdSize
	{
		public static readonly AdSize Banner = new AdSize(320, 50);
		public readonly int Width, Height;
		public AdSize(int width, int height) { Width = width; Height = height; }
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
		public readonly string AdUnitId;
		public readonly AdSize Size;
		public readonly AdPosition Position;
		public bool Loaded { get; private set; }

		public BannerView(string adUnitId, AdSize size, AdPosition position) { AdUnitId = adUnitId; Size = size; Position = position; }
		public void LoadAd(AdRequest request) { Loaded = true; }
		public void Show() { Showing = true; }
		public void Hide() { Showing = false; }
	}
}
