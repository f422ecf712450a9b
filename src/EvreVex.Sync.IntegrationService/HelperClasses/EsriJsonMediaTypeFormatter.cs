using System;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace EvreVex.Sync.IntegrationService.HelperClasses
{
    public class EsriJsonMediaTypeFormatter : JsonMediaTypeFormatter
    {
        private readonly MediaTypeWithQualityHeaderValue _mediaType;

        public EsriJsonMediaTypeFormatter(MediaTypeWithQualityHeaderValue jsonMediaType, JsonSerializerSettings jsonSettings = null)
        {
            _mediaType = jsonMediaType;

            // Clearing first makes the given media type the only one this formatter is offered for
            // during negotiation.
            SupportedMediaTypes.Clear();
            SupportedMediaTypes.Add(jsonMediaType);

            if (jsonSettings != null)
            {
                SerializerSettings = jsonSettings;
            }
        }

        public override void SetDefaultContentHeaders(Type type, System.Net.Http.Headers.HttpContentHeaders headers, MediaTypeHeaderValue mediaType)
        {
            base.SetDefaultContentHeaders(type, headers, mediaType);
            // Replaces whatever the base set, so the response carries exactly the configured
            // header, parameters included.
            headers.ContentType = _mediaType;
        }
    }
}
