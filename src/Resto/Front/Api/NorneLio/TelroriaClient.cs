/*
 * Links the plug-in to a remote server over HTTP and a WebSocket. Authorize signs in with a
 * password grant and then trades the refresh token at once, storing the pair in static fields. The
 * upload methods read bearerToken, so Authorize must run before them and before StartSocket. The
 * menu, employee and table uploads each POST JSON with that token. StartSocket opens a socket that
 * receives order lists, creates each order not yet seen and replies with a confirmation per order,
 * and after an unclean close it signs in and opens a fresh socket.
 */
using IdentityModel.Client;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.NorneLio.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WebSocketSharp;

namespace Resto.Front.Api.NorneLio
{
    public static class TelroriaClient
    {
        /// <summary>
        /// Orders already turned into local orders by the socket handler, matched by id to skip
        /// repeats; this class only adds to it.
        /// </summary>
        public static List<IikoOrderModel> IikoOrders = new List<IikoOrderModel>();

        /// <summary>
        /// Access token attached to every upload and to the socket address; it is set only by
        /// Authorize.
        /// </summary>
        public static string bearerToken;
        /// <summary>
        /// Set only by Authorize; the refresh request uses it and replaces it with the token it
        /// returns.
        /// </summary>
        static string refreshToken;

        /// <summary>
        /// The socket opened last, by the start or by a reconnect; the plug-in closes it when unloaded.
        /// </summary>
        public static WebSocket Socket;

        public static IOperationService Operations { get; set; }

        /// <summary>
        /// Any failure is logged and swallowed, so the tokens keep whatever was assigned before the
        /// failing step, possibly values from an earlier sign-in.
        /// </summary>
        public static void Authorize()
        {
            try
            {
                var endpoint = Settings.Default.auth;
                var user = Settings.Default.user;
                var pass = Settings.Default.password;
                // Blocks on the request; the endpoint, user and password come from the plug-in
                // settings.
                var tokenResponseString = RequestTokenFromAuthorizationServer(new Uri(endpoint), user, pass).Result;
                PluginContext.Log.Info("Getting the access token");
                // A reply without access_token makes the indexer return null and ToString throw,
                // which lands in the catch below.
                bearerToken = JObject.Parse(tokenResponseString)["access_token"].ToString();
                PluginContext.Log.Info("access token received");
                PluginContext.Log.Info("Getting the refresh token");
                refreshToken = JObject.Parse(tokenResponseString)["refresh_token"].ToString();
                PluginContext.Log.Info("refresh token received");
                // The new pair from the refresh grant replaces the pair just received, so later
                // calls use the refreshed tokens.
                var refreshResultString = RequestRefreshTokenFromAuthorizationServer(new Uri(endpoint), refreshToken).Result;
                bearerToken = JObject.Parse(refreshResultString)["access_token"].ToString();
                refreshToken = JObject.Parse(refreshResultString)["refresh_token"].ToString();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.ToString());
            }
        }

        /// <summary>
        /// Uses the password grant with the offline_access scope, which is what makes the server
        /// issue the refresh token read in Authorize. The token endpoint is looked up from the
        /// discovery document at the given address.
        /// </summary>
        public static async Task<string> RequestTokenFromAuthorizationServer(Uri uriAuthorizationServerUri, string username, string password)
        {

            HttpResponseMessage response = new HttpResponseMessage();

            // A new client per call, disposed when the block ends.
            using (var client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromMinutes(3);
                client.BaseAddress = uriAuthorizationServerUri;
                // The token endpoint is not configured; it is read from the discovery document
                // served at the authorization address.
                DiscoveryDocumentResponse disco = client.GetDiscoveryDocumentAsync(uriAuthorizationServerUri.ToString()).Result;

                HttpRequestMessage tokenRequest = new HttpRequestMessage(HttpMethod.Post, disco.TokenEndpoint);

                HttpContent requestContent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("grant_type", "password"),

                    new KeyValuePair<string, string>("client_id", "YOUR_CLIENT_ID"),

                    new KeyValuePair<string, string>("scope", "openid iiko offline_access"),

                    new KeyValuePair<string, string>("username", username),

                    new KeyValuePair<string, string>("password", password)
                });
                tokenRequest.Content = requestContent;
                response = client.SendAsync(tokenRequest).Result;
            }
            // Returns the raw body whatever the status code; Authorize parses it as JSON.
            return response.Content.ReadAsStringAsync().Result;
        }
        /// <summary>
        /// Same discovery lookup as the password request, but with the refresh_token grant and no
        /// timeout, so the HttpClient default of 100 seconds applies.
        /// </summary>
        public static async Task<string> RequestRefreshTokenFromAuthorizationServer(Uri uriAuthorizationServerUri, string refreshToken)
        {
            HttpResponseMessage response = new HttpResponseMessage();
            using (var client = new HttpClient())
            {
                client.BaseAddress = uriAuthorizationServerUri;
                DiscoveryDocumentResponse disco = client.GetDiscoveryDocumentAsync(uriAuthorizationServerUri.ToString()).Result;

                HttpRequestMessage tokenRequest = new HttpRequestMessage(HttpMethod.Post, disco.TokenEndpoint);

                HttpContent requestContent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("grant_type", "refresh_token"),

                    new KeyValuePair<string, string>("client_id", "YOUR_CLIENT_ID"),

                    new KeyValuePair<string, string>("refresh_token", refreshToken)
                });
                tokenRequest.Content = requestContent;
                response = client.SendAsync(tokenRequest).Result;
            }
            // As above, the body comes back unchecked for the caller to parse.
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Replaces each group in the request with a copy holding only id, parentId, name and code,
        /// so the caller's object is changed and nested data is left out of the upload. Returns
        /// null when sending throws; otherwise it parses the reply body whatever the status.
        /// </summary>
        public static List<IntegrationResponse> SendGroupRequestMessageToWebhook(MenuGroup menuGroup, string token)
        {

            string uriString = Settings.Default.server + "/api/Request/menugroup";
            menuGroup.Groups = menuGroup.Groups.Select(a=>new MenuGroupWriteModel() { 
                id=a.id,
                parentId=a.parentId,
                name=a.name,
                code=a.code
            }).ToList();
            HttpResponseMessage response = null;
            using (var client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromMinutes(30);
                // Logs the payload with default settings, so nulls appear here although the sent
                // body omits them.
                PluginContext.Log.Info(JsonConvert.SerializeObject(menuGroup));
                var request = new HttpRequestMessage(HttpMethod.Post, uriString)
                {
                    Content = new StringContent(
                 JsonConvert.SerializeObject(menuGroup, new JsonSerializerSettings
                 {
                     NullValueHandling = NullValueHandling.Ignore
                 }),
                Encoding.UTF8,
                "application/json")
                };
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                try
                {
                    response = client.SendAsync(request).Result;
                    PluginContext.Log.Info(response.Content.ReadAsStringAsync().Result);
                }
                catch (Exception e)
                {
                    PluginContext.Log.Info(e.ToString());
                    return null;
                }
            }
            // A body that is not a JSON list of responses makes this throw to the caller, since it
            // is outside the try.
            return JsonConvert.DeserializeObject<List<IntegrationResponse>>(response.Content.ReadAsStringAsync().Result);
        }
        /// <summary>
        /// Same request pattern as the group upload, to the employee route, with the default client
        /// timeout and the token passed in by the caller.
        /// </summary>
        public static List<IntegrationResponse> SendEmployeesToWebhook(EmployeeRequest req, string token)
        {

            string uriString = Settings.Default.server + "/api/Request/employee";
            HttpResponseMessage response = null;
            using (var client = new HttpClient())
            {
                PluginContext.Log.Info(JsonConvert.SerializeObject(req));
                var request = new HttpRequestMessage(HttpMethod.Post, uriString)
                {
                    Content = new StringContent(
        JsonConvert.SerializeObject(req, new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        }),
Encoding.UTF8,
"application/json")
                };
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                try
                {
                    response = client.SendAsync(request).Result;
                    PluginContext.Log.Info(response.Content.ReadAsStringAsync().Result);
                }
                catch (Exception e)
                {
                    PluginContext.Log.Info(e.ToString());
                    return null;
                }
            }
            return JsonConvert.DeserializeObject<List<IntegrationResponse>>(response.Content.ReadAsStringAsync().Result);
        }
        /// <summary>
        /// Awaits the send, unlike the other uploads, so SendGroupAsync can post item batches one
        /// after another; it returns null when sending throws.
        /// </summary>
        public static async Task<List<IntegrationResponse>> SendItemRequestMessageToWebhookAsync(MenuItemRequest itemRequest, string token)
        {
            string uriString = Settings.Default.server + "/api/Request/menuitem";
            HttpResponseMessage response = null;
            using (var httpClient = new HttpClient())
            {
                httpClient.Timeout = TimeSpan.FromMinutes(30);
                PluginContext.Log.Info(JsonConvert.SerializeObject(itemRequest));
                var request = new HttpRequestMessage(HttpMethod.Post, uriString)
                {
                    Content = new StringContent(
JsonConvert.SerializeObject(itemRequest, new JsonSerializerSettings
{
    NullValueHandling = NullValueHandling.Ignore
}),
Encoding.UTF8,
"application/json")
                };
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                try
                {

                    response = await httpClient.SendAsync(request);
                    PluginContext.Log.Info(response.Content.ReadAsStringAsync().Result);
                }
                catch (Exception e)
                {
                    PluginContext.Log.Info(e.ToString());
                    return null;
                }
            }
            return JsonConvert.DeserializeObject<List<IntegrationResponse>>(response.Content.ReadAsStringAsync().Result);
        }

        public static WebSocket StartSocket()
        {
            try
            {
                // The token travels in the query string, so the socket carries whatever
                // bearerToken holds at this moment.
                WebSocket ws = new WebSocket(Settings.Default.socket + "/?access_token=" + bearerToken);
                // Stored before connecting, so Socket points at this instance even if the
                // connection never opens.
                Socket = ws;
                ws.WaitTime = TimeSpan.FromMinutes(20);
                // A value matching none of these cases leaves the library's default protocols in
                // place.
                switch (Settings.Default.security_protocol_type)
                {
                    case "Tls12":
                        {
                            ws.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
                            break;
                        }
                    case "Ssl3":
                        {
                            ws.SslConfiguration.EnabledSslProtocols = SslProtocols.Ssl3;
                            break;
                        }
                    case "Tls":
                        {
                            ws.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls;
                            break;
                        }
                    case "Tls11":
                        {
                            ws.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls11;
                            break;
                        }
                }




            // Captured by the message handler and overwritten by each message.
            List<IikoOrderModel> jsonObjects = new List<IikoOrderModel>();
                ws.OnError +=(sender, e) =>
                {
                    PluginContext.Log.Error(e.Message);
                    PluginContext.Log.Error(e.Exception.ToString());

                };
                // Each message is read as a list of orders. Any order whose id is not in
                // IikoOrders is created locally. Each order created this way gets a Received
                // confirmation that carries its new number.
                ws.OnMessage += (sender, e) =>
                {
                    PluginContext.Log.Info("OnMessage - " + e.Data);
                    try
                    {
                        jsonObjects = JsonConvert.DeserializeObject<List<IikoOrderModel>>(e.Data);
                        if (jsonObjects == null)
                        {
                            PluginContext.Log.Info("JsonObjects is null");
                        }
                        else
                        {
                            PluginContext.Log.Info(JsonConvert.SerializeObject(jsonObjects, Formatting.Indented));
                        }
                        List<ResponseType> result = new List<ResponseType>();
                        foreach (var jsonObject in jsonObjects)
                        {
                            PluginContext.Log.Info("Checking " + jsonObject.id);
                            // A repeated id is skipped silently and gets no new confirmation.
                            if (IikoOrders.FirstOrDefault(o => o.id == jsonObject.id) == null)
                            {
                                PluginContext.Log.Info("Creating order");
                                try
                                {
                                    var iOrder = NorneLio.CreateOrder(jsonObject);
                                    PluginContext.Log.Info("Order created " + iOrder.Number);
                                    PluginContext.Log.Info(JsonConvert.SerializeObject(iOrder));
                                    // Recorded only after creation succeeds, so an order that
                                    // failed to create is tried again if the same id arrives
                                    // later.
                                    IikoOrders.Add(jsonObject);

                                    var confirmation = new ResponseType
                                    {
                                        OrderId = jsonObject.id,
                                        Status = Status.Received,
                                        OrderNumber = iOrder.Number.ToString()
                                    };
                                    result.Add(confirmation);
                                }
                                catch (Exception ex)
                                {
                                    PluginContext.Log.Error(ex.ToString());
                                }
                            }
                        }
                        // Confirmations are sent only after the whole list has been processed.
                        if (result.Count() != 0)
                        {
                            foreach (var r in result)
                            {
                                // Each confirmation goes out as its own one-element list.
                                ws.Send(JsonConvert.SerializeObject(new List<ResponseType> { r }, Formatting.Indented));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        PluginContext.Log.Error(ex.ToString());
                    }
                };
                // Waits up to a minute for the open event; the close handler is attached only
                // after this returns, so a close during this wait starts no reconnect.
                TryToConnect(ws);

                ws.OnClose += (sender, e) =>
                {
                    PluginContext.Log.Info("OnClose - " + e.Reason + " " + e.Code);
                    PluginContext.Log.Error(e.ToString());
                    // Reconnects only after an unclean close: signs in again and opens a new socket
                    // with the new token, since the old one may have expired.
                    if (!e.WasClean)
                    {
                        Authorize();
                        // The new call creates and connects another socket and points Socket at
                        // it; the closed socket's handlers stay on the old instance.
                        StartSocket();
                    }

                };
                return ws;
            }
            catch (Exception e)
            {
                PluginContext.Log.Info("Cnnection error" + e.ToString());
                // On any setup failure the caller gets null, and Socket may still hold the
                // half-built socket.
                return null;
            }
        }
        /// <summary>
        /// Walks the category tree recursively and does nothing for an empty list. With Group, each
        /// level is posted as its own group request. With Item, the items of each group are sent
        /// four at a time, in order, and drained from the group as they go.
        /// </summary>
        internal static async Task SendGroupAsync(List<MenuGroupWriteModel> data, Synctype type)
        {
            // Ends the recursion at leaves whose category list is empty.
            if (data.Count == 0)
            {
                return;
            }
            if (type == Synctype.Group)
            {
                // Its result is ignored; each level is posted once before its children are
                // visited.
                TelroriaClient.SendGroupRequestMessageToWebhook(new MenuGroup()
                {
                    Language = "Ru",
                    Groups = data
                }, TelroriaClient.bearerToken);

            }
            foreach (var group in data)
            {
                if (type == Synctype.Item)
                {
                    if (group.items.Count > 0)
                    {
                        // Takes up to four items per batch and drops them from the group: 10 items
                        // are sent as 4, 4 and 2, leaving the list empty.
                        while (group.items.Count > 0)
                        {
                            var batch = new MenuItemRequest()
                            {
                                language = "Ru",
                                products = group.items.Take(group.items.Count > 4 ? 4 : group.items.Count).ToList()
                            };
                            group.items = group.items.Skip(group.items.Count > 4 ? 4 : group.items.Count).ToList();
                            await TelroriaClient.SendItemRequestMessageToWebhookAsync(batch, TelroriaClient.bearerToken);

                        }
                    }

                }
                // Recurses for both sync types, so children are handled depth first after their
                // parent.
                await SendGroupAsync(group.categories, type);
            }

        }
        /// <summary>
        /// Sends all users again until the first reply reports success, at most three times.
        /// </summary>
        internal static void SendUsers(IReadOnlyList<IUser> users)
        {
            var status = new IntegrationResponse();
            int attempts = 0;
            do
            {
                // Email is always sent empty, and the phone comes from the user's cell phone.
                status = SendEmployeesToWebhook(new EmployeeRequest()
                {
                    employees = users.Select(a => new Employee()
                    {
                        id = a.Id.ToString(),
                        email = "",
                        phone = a.CellPhone,
                        name = a.Name
                    }).ToList()
                }, TelroriaClient.bearerToken)?.FirstOrDefault();
            } while (status?.IsSuccessfull != true && ++attempts < 3);
        }
        /// <summary>
        /// Wraps the sections with the language tag and posts them using the stored bearerToken. It
        /// returns null when sending throws, and otherwise parses the reply body.
        /// </summary>
        internal static List<IntegrationResponse> SendTables(List<Section> list)
        {

            string uriString = Settings.Default.server + "/api/Request/tables";
            HttpResponseMessage response = null;
            using (var client = new HttpClient())
            {
                PluginContext.Log.Info(JsonConvert.SerializeObject(new { restaurantSections = list, language = "Ru" }));
                var request = new HttpRequestMessage(HttpMethod.Post, uriString)
                {
                    Content = new StringContent(
                    JsonConvert.SerializeObject(new { restaurantSections = list, language = "Ru" }, new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    })
,

                        Encoding.UTF8,
                        "application/json")
                };
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
                try
                {

                    response = client.SendAsync(request).Result;

                    PluginContext.Log.Info(response.Content.ReadAsStringAsync().Result);
                }
                catch (Exception e)
                {
                    PluginContext.Log.Info(e.ToString());
                    return null;
                }
            }
            return JsonConvert.DeserializeObject<List<IntegrationResponse>>(response.Content.ReadAsStringAsync().Result);

        }
        /// <summary>
        /// Returns true when the socket has not opened within a minute and false once the open
        /// event has fired.
        /// </summary>
        public static bool TryToConnect(WebSocket ws)
        {
            PluginContext.Log.Info("TryToConnect");
            bool notConnected = true;
            // Set on the socket's event thread and read by the polling loop below.
            ws.OnOpen += (sender, data) =>
            {
                PluginContext.Log.Info("Connection is established.\n" + data);
                notConnected = false;
            };
            ws.Connect();
            var sw = new Stopwatch();
            sw.Start();
            while (notConnected && sw.Elapsed < TimeSpan.FromMinutes(1)) Thread.Sleep(100);
            PluginContext.Log.Info("Connected " + ws.ReadyState);
            return notConnected;
        }

    }
}
