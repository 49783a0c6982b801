/*
 * Builds a Google Analytics tracking-pixel URL for a page view or an event, then fires it with a
 * WWW request whose response is never read. Settings stores the host domain and account id in
 * static fields, and LogEvent does nothing until a non-empty domain has been set. LogPage is
 * LogEvent with empty event fields, so it sends only a page view. Each call clears and refills one
 * static parameter table and joins it into the query string.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Globalization;

public sealed class GoogleAnalyticsHelper : MonoBehaviour
{
	static string domain = string.Empty;
	static string accountid;
	/// <summary>
	/// Shared by all calls and cleared at the start of each LogEvent; the query string lists keys
	/// in Hashtable enumeration order, not in insertion order.
	/// </summary>
	static Hashtable requestParams = new Hashtable();
	public static GoogleAnalyticsHelper instance;

	public void Awake ()
	{
		// The most recently awakened component becomes the static instance.
		instance = this;
	}

	public static GoogleAnalyticsHelper Instance
	{
		get { return instance; }
	}

	public static void Settings (string p_accountid, string p_domain)
	{
		domain = p_domain;
		accountid = p_accountid;
	}

	public static void LogPage (string page)
	{
		LogEvent (page, string.Empty, string.Empty, string.Empty,
		          0);
	}

	public static void LogEvent (string page, string category,
	                             string action, string opt_label,
	                             int opt_value)
	{
		// Until Settings supplies a non-empty domain, every log call returns here.
		if (domain.Length == 0) {
			return;
		}
		// Random.Range's int overload excludes its maximum, so rand always has eight digits and
		// random_id ten.
		Int64 rand = UnityEngine.Random.Range (10000000, 99999999);
		Int64 random_id = UnityEngine.Random.Range (1000000000, 2000000000);
		Int64 epoch_time = GetEpochTime ();
		string eq = "%3D";
		string sc = "%7C";
		string utmcpram1 = "__utma" + eq +
			rand + "." + random_id + "." +
				epoch_time + "." + epoch_time + "." +
				epoch_time + ".2" + WWW.EscapeURL(";") + WWW.EscapeURL("+");
		string utmcpram2 = "utmcsr" + eq + "(direct)" +
			sc + "utmccn" + eq + "(direct)" +
				sc + "utmcmd" + eq + "(none)" +
				WWW.EscapeURL(";");
		string utmcpram3 = rand + "." + epoch_time + ".2.2." +
				utmcpram2;
		// An empty page name falls back to the loaded scene's name.
		if (page.Length == 0) {
			page = Application.loadedLevelName;
		}
		requestParams.Clear ();
		requestParams.Add ("utmwv", "4.6.5");
		requestParams.Add ("utmn", random_id.ToString ());
		requestParams.Add ("utmhn",
		                   WWW.EscapeURL (domain));
		requestParams.Add ("utmcs", "ISO-8859-1");
		requestParams.Add ("utmsr",
		                   Screen.currentResolution.width.ToString () + "x" +
			Screen.currentResolution.height.ToString ());
		requestParams.Add ("utmsc", "24-bit");
		requestParams.Add ("utmul", "nl");
		requestParams.Add ("utmje", "0");
		requestParams.Add ("utmfl", "-");
		requestParams.Add ("utmdt", WWW.EscapeURL (page));
		requestParams.Add ("utmhid", random_id.ToString ());
		requestParams.Add ("utmr", "-");
		requestParams.Add ("utmp", page);
		requestParams.Add ("utmac", accountid);
		requestParams.Add ("utmcc",
		                   utmcpram1 + "__utmz" + eq + utmcpram3);
		//5(*category*action*opt_label)(opt_value)
		if (category.Length > 0 &&
		                action.Length > 0) {
			// Event data is sent only when category and action are both non-empty; e.g.
			// ("Race","Start","Lap",3) gives 5(Race*Start*Lap)(3), while an empty label also drops
			// the value, giving 5(Race*Start).
			string utme = "5(" + category + "*" + action;
			if (opt_label.Length > 0) {
				utme = utme + "*" + opt_label + ")(" +
					opt_value.ToString () + ")";
			} else {
				utme = utme + ")";
			}
			requestParams.Add ("utme",
			                   utme);
			requestParams.Add ("utmt", "event");
		}
		ArrayList parms = new ArrayList ();
		foreach (string key in requestParams.Keys) {
			parms.Add (key + "=" +
			           requestParams [key]);
		}
		string v_url =
		"http://www.google-analytics.com/__utm.gif?" +
			string.Join ("&", (string[]) parms.ToArray (typeof(string)));
		new WWW (v_url);
	}

	/// <summary>
	/// Counts whole seconds from the Unix epoch to DateTime.Now in local time; e.g. a span of 1 day
	/// 2 h 3 min 4 s gives ((24+2)*60+3)*60+4 = 93784.
	/// </summary>
	static long GetEpochTime ()
	{
		TimeSpan v_timespan = DateTime.Now.Subtract (
			      Convert.ToDateTime ("1/1/1970 0:00:00 AM", CultureInfo.InvariantCulture));
		long v_epocseconds = (((v_timespan.Days * 24) +
			      v_timespan.Hours) *
			      60 + v_timespan.Minutes) * 60 +
			      v_timespan.Seconds;
		return v_epocseconds;
	}
}
