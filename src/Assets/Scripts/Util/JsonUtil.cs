using FullSerializer;

namespace RALRENOR
{
	/// <summary>
	///   Utility class for working with JSON strings.
	/// </summary>
	public static class JsonUtil
	{
		/// <summary>
		///   Converts a value to JSON in string form.
		///   Use 'pretty' to add line breaks and formatting if desired.
		/// </summary>
		/// <param name="toSerialize">Instance to serialize to JSON</param>
		/// <param name="pretty">Should line breaks and extra formatting applied to the output?</param>
		public static string Serialize<T>(T toSerialize, bool pretty = false)
		{
			// AssertSuccessWithoutWarnings makes a failed or warning-bearing serialization throw
			// instead of returning partial JSON.
			fsData data;
			_serializer.TrySerialize(toSerialize, out data).AssertSuccessWithoutWarnings();

			if (!pretty)
			{
				return fsJsonPrinter.CompressedJson(data);
			}

			return fsJsonPrinter.PrettyJson(data);
		}

		/// <summary>
		///   Initializes an object with the given JSON.
		/// </summary>
		/// <param name="json">JSON string to load the values from.</param>
		/// <param name="o">Instance to initialize fields with.</param>
		public static void Deserialize<T>(string json, ref T o)
		{
			var data = fsJsonParser.Parse(json);
			// The result is not checked. Fields the JSON does not supply keep the values o already
			// had.
			_serializer.TryDeserialize(data, ref o);
		}

		private static fsSerializer _serializer = new fsSerializer();
	}
}
