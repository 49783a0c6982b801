// Stand-in for the game's Android activity and its store billing (not the store's code), which the
// game reaches through AndroidJavaClass. Nothing is ever paid here: every purchase fails. Answers go
// back as Unity's Android side sends them, by SendMessage to the object that holds Shared.
using UnityEngine;

namespace com.MelreRen.HillRacing
{
	public class MainActivity
	{
		public static MainActivity mContext = new MainActivity();

		static readonly string[,] Catalogue = {
			{ "coins_200000_1", "$0.99" }, { "coins_500000_1", "$1.99" }, { "coins_750000_1", "$2.99" }, { "coins_1200000_1", "$3.99" },
		};

		static void Answer(string method, string value) { GameObject.Find("Shared").SendMessage(method, value); }

		/// <summary>Nothing was bought, so there is nothing to restore.</summary>
		public void init() { }

		public void getProducts()
		{
			for (int i = 0; i < Catalogue.GetLength(0); i++)
				Answer("SetCoinPrice", Catalogue[i, 0] + "\n" + Catalogue[i, 1]);
			Answer("CoinPricesLoaded", string.Empty);
		}

		public void purchase(string key) { Answer("PurchaseFailed", "Payment declined: there is no store here"); }
	}
}
