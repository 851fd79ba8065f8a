using LitJson;

public static class JSONParser
{
	/// <summary>
	/// Parses a JSON object or array. Text that does not parse (or is not an object or array)
	/// gives an empty object, so callers can test Count instead of catching.
	/// </summary>
	public static JsonData Read(string json)
	{
		JsonData data = null;
		try {
			if (!string.IsNullOrEmpty(json))
				data = JsonMapper.ToObject(json);
		} catch (System.Exception) {
			data = null;
		}

		if (data == null || !(data.IsObject || data.IsArray)) {
			data = new JsonData();
			data.SetJsonType(JsonType.Object);
		}
		return data;
	}
}
