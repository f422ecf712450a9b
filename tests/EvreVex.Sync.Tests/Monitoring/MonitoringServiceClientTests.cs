/*
 * Exercises the monitoring service client against an HttpClientHandler that records each request
 * and always answers with one set status and body. The tests cover posting and querying service
 * statuses with a bearer token, the URLs built from BaseUrl, how error statuses become
 * ServiceResponseException with or without retries, and the password sign-in. That sign-in is
 * served by an HttpListener on a random local port and must happen once across two calls.
 * RetryDelay is zero, so tests that retry do not wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Monitoring.Contracts.Resources;
using PelsaVik.Services.Monitoring.SDK.Authentication;
using PelsaVik.Services.Monitoring.SDK.Shared;
using PelsaVik.Services.Monitoring.SDK.Shared.Authentication;
using Xunit;

namespace EvreVex.Sync.Tests.Monitoring
{
    public class MonitoringServiceClientTests
    {
        // Answers every request with one status and body, and keeps what it was sent.
        internal class FakeHandler : HttpClientHandler
        {
            public HttpStatusCode Status = HttpStatusCode.OK;
            public string Answer = "{}";
            /// <summary>
            /// Bodies are read inside SendAsync, in send order; the entry is null when a request
            /// has no content.
            /// </summary>
            public readonly List<(HttpRequestMessage Request, string Body)> Sent = new List<(HttpRequestMessage, string)>();

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Sent.Add((request, request.Content == null ? null : await request.Content.ReadAsStringAsync()));
                // Each call gets a new response carrying Answer as JSON, whatever was asked.
                return new HttpResponseMessage(Status) { Content = new StringContent(Answer, Encoding.UTF8, "application/json") };
            }
        }

        /// <summary>
        /// xUnit builds a new class instance per test, so every test starts with an empty Sent list
        /// and an OK status.
        /// </summary>
        private readonly FakeHandler _handler = new FakeHandler();
        private readonly MonitoringServiceClient _client;

        public MonitoringServiceClientTests()
        {
            _client = new MonitoringServiceClient(_handler, new Config { BaseUrl = "http://monitoring.test/monitoring/", RetryDelay = TimeSpan.Zero });
            // This JWT is the bearer for every test except the password one, which replaces it.
            _client.UseJWT("the.jwt");
        }

        [Fact]
        public async Task UpdateAsync_posts_the_status_with_the_bearer_token()
        {
            // The answer carries updatedOn, which the input lacks, so reading it back shows the
            // result is parsed from the response.
            _handler.Answer = "{\"serviceName\":\"Sync\",\"serverName\":\"host\",\"tenantId\":\"evrevex\",\"version\":\"1.2.3.4\",\"updatedOn\":\"2026-01-02T03:04:05+00:00\"}";

            var stored = await _client.ServiceStatus.UpdateAsync(new ServiceStatusResource { ServiceName = "Sync", ServerName = "host", TenantId = "evrevex", Version = new Version(1, 2, 3, 4) });

            var (request, body) = _handler.Sent.Single();
            Assert.Equal(HttpMethod.Post, request.Method);
            Assert.Equal("http://monitoring.test/monitoring/api/v1/servicestatus", request.RequestUri.ToString());
            Assert.Equal("Bearer the.jwt", request.Headers.Authorization.ToString());
            // Version is serialized as a dotted string.
            Assert.Equal("1.2.3.4", (string)JObject.Parse(body)["version"]);
            Assert.Equal(new DateTimeOffset(2026, 1, 2, 3, 4, 5, TimeSpan.Zero), stored.UpdatedOn);
        }

        [Fact]
        public async Task QueryAsync_asks_with_the_filters_and_reads_the_values()
        {
            _handler.Answer = "{\"values\":[{\"serviceName\":\"Sync\",\"serverName\":\"host\",\"tenantId\":\"evrevex\",\"version\":\"1.0\"}]}";

            var found = await _client.ServiceStatus.QueryAsync("Sync", tenantId: "evrevex");

            // An unset serverName is still sent, empty, in serviceName, serverName, tenantId
            // order.
            Assert.Equal("http://monitoring.test/monitoring/api/v1/servicestatus?serviceName=Sync&serverName=&tenantId=evrevex", _handler.Sent.Single().Request.RequestUri.ToString());
            // The id joins the lower-cased service name, the server and the tenant with "|".
            Assert.Equal("sync|host|evrevex", found.Values.Single().Id);
        }

        [Fact]
        public async Task A_refusal_becomes_an_exception_with_its_status_and_body()
        {
            _handler.Status = HttpStatusCode.Unauthorized;
            _handler.Answer = "no token";

            var e = await Assert.ThrowsAsync<ServiceResponseException>(() => _client.ServiceStatus.QueryAsync());

            Assert.Equal(HttpStatusCode.Unauthorized, e.StatusCode);
            Assert.Equal("no token", e.Body);
            // A 401 is not retried: exactly one request is sent.
            Assert.Single(_handler.Sent);
        }

        [Fact]
        public async Task Server_errors_are_retried_before_they_fail()
        {
            _handler.Status = HttpStatusCode.ServiceUnavailable;

            var e = await Assert.ThrowsAsync<ServiceResponseException>(() => _client.ServiceStatus.QueryAsync());

            Assert.Equal(HttpStatusCode.ServiceUnavailable, e.StatusCode);
            // A 503 is sent four times in all, the first try plus three retries, before the status
            // is raised.
            Assert.Equal(4, _handler.Sent.Count);
        }

        [Fact]
        public async Task UseUsernamePassword_signs_in_with_the_password_grant_once_and_sends_the_id_token()
        {
            // Random.Next excludes its upper bound, so the port lies between 20000 and 59999.
            var port = new Random().Next(20000, 60000);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/auth0/");
            listener.Start();
            var forms = new List<string>();
            // Only the first request to the sign-in path is answered, recording its form body and
            // path. The single-entry check below therefore also shows the id token was reused for
            // the second query.
            var signIn = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                forms.Add(new System.IO.StreamReader(context.Request.InputStream).ReadToEnd() + " " + context.Request.Url.AbsolutePath);
                var answer = Encoding.UTF8.GetBytes("{\"id_token\":\"id.token\",\"access_token\":\"access\",\"expires_in\":3600}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            });
            _client.UseUsernamePassword("reporter@evrevex.example", "secret", "client-1", $"http://127.0.0.1:{port}/auth0/");

            await _client.ServiceStatus.QueryAsync();
            await _client.ServiceStatus.QueryAsync();
            // Awaited after both queries so the recorded form is complete before it is checked.
            await signIn;
            listener.Stop();

            // The form is URL-encoded ('@' becomes %40) and posted to oauth/token under the given
            // base path.
            Assert.Equal("grant_type=password&username=reporter%40evrevex.example&password=secret&client_id=client-1&scope=openid /auth0/oauth/token", forms.Single());
            // Both queries send the id_token, not the access_token.
            Assert.All(_handler.Sent, s => Assert.Equal("Bearer id.token", s.Request.Headers.Authorization.ToString()));
        }
    }
}
