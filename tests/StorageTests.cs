/*
 * Checks the storage and parsing helpers directly. Stored ints and floats read back. A value or
 * hash changed behind SecurePlayerPrefs falls back to the given default. Ferr_JSON's parse results
 * must agree with its static failed and error flags.
 */
using UnityEngine;
using Xunit;

/// <summary>SecurePlayerPrefs and Ferr_JSON, the helpers the saved game and data rest on.</summary>
public class StorageTests
{
	[Fact]
	public void SecurePlayerPrefsKeepsIntsAndFloatsAndRejectsEditedValues()
	{
		Game.Start();
		SecurePlayerPrefs.SetInt("TotalCoins", 1234);
		SecurePlayerPrefs.SetFloat("BestTime0", 33.25f);
		Assert.Equal(1234, SecurePlayerPrefs.GetInt("TotalCoins", 0));
		Assert.Equal(33.25f, SecurePlayerPrefs.GetFloat("BestTime0", 0));
		// A missing key returns the default.
		Assert.Equal(7, SecurePlayerPrefs.GetInt("Missing", 7));

		// A value edited outside the class, or its hash, no longer matches and reads as the default.
		PlayerPrefs.SetInt(SecurePlayerPrefs.CalculateMD5Hash("TotalCoins"), 999999);
		Assert.Equal(0, SecurePlayerPrefs.GetInt("TotalCoins", 0));
		PlayerPrefs.SetString(SecurePlayerPrefs.CalculateMD5Hash("BestTime0Hash"), "0");
		Assert.Equal(-1f, SecurePlayerPrefs.GetFloat("BestTime0", -1f));
	}

	[Fact]
	public void FerrJsonParsesNestedTextAndReportsMalformedText()
	{
		Ferr_JSONValue value = Ferr_JSON.Parse("{\"name\": \"Jeep\", \"wheels\": [1, 2.5, true, null], \"engine\": {\"level\": 3}}");
		Assert.False(Ferr_JSON.failed);
		Assert.Null(Ferr_JSON.error);
		Assert.Equal("Jeep", value.objectValue["name"].stringValue);
		Assert.Equal(2.5, value.objectValue["wheels"].arrayValue[1].numberValue);
		Assert.True(value.objectValue["wheels"].arrayValue[2].boolValue);
		Assert.Equal(Ferr_JSONValue.Kind.Null, value.objectValue["wheels"].arrayValue[3].type);
		Assert.Equal(3, value.objectValue["engine"].objectValue["level"].numberValue);

		// Malformed text still returns a value, so callers have to check failed and error.
		Assert.NotNull(Ferr_JSON.Parse("{\"name\": "));
		Assert.True(Ferr_JSON.failed);
		Assert.NotNull(Ferr_JSON.error);

		// Each parse starts clean.
		Ferr_JSON.Parse("[]");
		Assert.False(Ferr_JSON.failed);
	}

	[Fact]
	public void FerrJsonSplitKeepsQuotedAndBracketedParts()
	{
		// Commas inside quotes do not split, and with the third argument true neither do commas
		// inside brackets or braces. An empty part in the middle is kept, but a trailing one is
		// dropped: "a,,b," gives a, an empty part, then b.
		Assert.Equal(new[] { "\"a,b\"", "c" }, Ferr_JSON._Split("\"a,b\",c", ','));
		Assert.Equal(new[] { "[1,2]", "{\"x\":1,\"y\":2}", "3" }, Ferr_JSON._Split("[1,2],{\"x\":1,\"y\":2},3", ',', true));
		Assert.Equal(new[] { "a", "", "b" }, Ferr_JSON._Split("a,,b,", ','));
	}
}
