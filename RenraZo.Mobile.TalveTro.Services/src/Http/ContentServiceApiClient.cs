/*
 * API client for the content service that swaps the base JSON settings for lenient ones.
 */
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RenraZo.Mobile.TalveTro.Services.Http
{
	public class ContentServiceApiClient : BaseApiClient, IContentServiceApiClient
	{
		public ContentServiceApiClient(IContentServiceHttpFactory httpClientFactory) : base(httpClientFactory)
		{
			// Unlike the base settings, unknown properties are ignored instead of raising errors,
			// and metadata properties such as $type get no special handling.
			Settings = new JsonSerializerSettings
			{
				MissingMemberHandling = MissingMemberHandling.Ignore,
				MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
				DateParseHandling = DateParseHandling.DateTime,
				NullValueHandling = NullValueHandling.Ignore,
				Converters = { new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal } }
			};
		}
	}
}
