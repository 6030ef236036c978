// Stand-in for the online translation service, which this machine cannot reach. A translation
// engine is not rebuilt here: each sentence of q comes back as "[tl] sentence", in the JSON
// layout of the real reply, so TranslateService's own request and reply handling runs for real.
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Web;

namespace wellevia.Stubs
{
    internal class TranslateServer : HttpMessageHandler
    {
        /// <summary>
        /// Every q received, in order, also while offline.
        /// </summary>
        internal List<string> Queries { get; } = [];

        /// <summary>
        /// While set, every request fails as a lost connection does.
        /// </summary>
        internal bool Offline { get; set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.Method != HttpMethod.Get || request.RequestUri!.AbsolutePath != "/translate_a/single")
            {
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound));
            }
            var query = HttpUtility.ParseQueryString(request.RequestUri.Query);
            var q = query["q"] ?? string.Empty;
            Queries.Add(q);
            if (Offline)
            {
                throw new HttpRequestException("No connection");
            }
            var sentences = Regex.Matches(q, @"[^.!?]+[.!?]*\s*").Select(x => x.Value);
            var segments = sentences.Select(x => $"{{\"trans\":{JsonSerializer.Serialize($"[{query["tl"]}] {x}")},\"orig\":{JsonSerializer.Serialize(x)},\"backend\":1}}");
            var json = $"{{\"sentences\":[{string.Join(",", segments)}],\"src\":{JsonSerializer.Serialize(query["sl"])}}}";
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json) });
        }
    }
}
