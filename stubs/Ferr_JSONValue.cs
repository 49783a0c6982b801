// Stand-in for the missing half of the third-party Ferr JSON helper (not its code). System.Text.Json
// reads the text, and malformed text throws.
using System.Collections.Generic;
using System.Text.Json;

public class Ferr_JSONValue
{
	public enum Kind { Null, Bool, Number, String, Array, Object }

	public Kind type = Kind.Null;
	public bool boolValue;
	public double numberValue;
	public string stringValue;
	public List<Ferr_JSONValue> arrayValue;
	public Dictionary<string, Ferr_JSONValue> objectValue;

	public Ferr_JSONValue() { }

	public void FromString(string aText)
	{
		using (JsonDocument doc = JsonDocument.Parse(aText))
			Read(doc.RootElement);
	}

	void Read(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.True:
			case JsonValueKind.False:
				type = Kind.Bool;
				boolValue = e.GetBoolean();
				break;
			case JsonValueKind.Number:
				type = Kind.Number;
				numberValue = e.GetDouble();
				break;
			case JsonValueKind.String:
				type = Kind.String;
				stringValue = e.GetString();
				break;
			case JsonValueKind.Array:
				type = Kind.Array;
				arrayValue = new List<Ferr_JSONValue>();
				foreach (JsonElement item in e.EnumerateArray())
					arrayValue.Add(Of(item));
				break;
			case JsonValueKind.Object:
				type = Kind.Object;
				objectValue = new Dictionary<string, Ferr_JSONValue>();
				foreach (JsonProperty p in e.EnumerateObject())
					objectValue[p.Name] = Of(p.Value);
				break;
			default:
				type = Kind.Null;
				break;
		}
	}

	static Ferr_JSONValue Of(JsonElement e)
	{
		Ferr_JSONValue v = new Ferr_JSONValue();
		v.Read(e);
		return v;
	}
}
