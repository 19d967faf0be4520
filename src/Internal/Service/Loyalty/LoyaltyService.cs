/*
 * Lets the logged-in user register loyalty events, read point totals and read campaign status
 * through the loyalty REST endpoints. Each public method checks login, creates a FlowData to tie
 * its log lines together, and hands off to a private Perform method. That method builds an
 * authenticated request, sends it, and parses the response into a contract result. The two read
 * paths map the server's lower-case response models into contract models.
 */
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Loyalty;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Internal.Service.Loyalty.Request;

namespace PRILALIO.SDK.Internal.Service.Loyalty
{
#pragma warning disable 1998
    internal class LoyaltyService : InternalService, ILoyaltyService
    {
        internal LoyaltyService(Context context) : base("Loyalty", context)
        {
        }

        public async Task<Contracts.Result> RegisterEvent(string @event, string type)
        {
            // Logged-out callers get a NotLoggedIn result and no request is sent.
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn("register loyalty event");
            }

            var fd = new FlowData();
            Log("Loyalty.RegisterEvent", LogLevel.L1_Debug, fd);
            // The namespace comes from the context, so callers pass only the event and its type.
            var registerRequest = new RegisterLoyaltyEventRequest {
                @namespace = _context.Namespace,
                @event = @event,
                @type = type
            };
            return await PerformRegisterEvent(registerRequest, fd).ConfigureAwait(false);
        }

        public async Task<Contracts.Service.Loyalty.Result.UserPointsResult> GetPoints(string pointType = null)
        {
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<Contracts.Service.Loyalty.Result.UserPointsResult>("get loyalty user points");
            }

            var fd = new FlowData();
            Log("Loyalty.GetUserPoints", LogLevel.L1_Debug, fd);
            // A null pointType asks for every point type; a value asks for just that one.
            return await PerformGetUserPoints(pointType, fd).ConfigureAwait(false);
        }

        public async Task<Contracts.Service.Loyalty.Result.LoyaltyStatusResult> GetStatus(string @event = null, string type = null)
        {
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<Contracts.Service.Loyalty.Result.LoyaltyStatusResult>("get loyalty user status");
            }

            var fd = new FlowData();
            Log("Loyalty.GetUserStatus", LogLevel.L1_Debug, fd);
            // Both filters are optional and are passed on unchanged.
            return await PerformGetStatus(@event, type, fd).ConfigureAwait(false);
        }

        private async Task<Contracts.Result> PerformRegisterEvent(RegisterLoyaltyEventRequest registerRequest,
            FlowData fd = null)
        {
            // Falls back to a fresh FlowData so the request and the parse share one.
            var flowData = fd == null ? new FlowData() : fd;
            // Sends the event as a JSON body by PUT to loyalty/event and returns the parsed
            // outcome as a plain Result.
            var response = await CreateRequestBuilder(flowData)
                .SetRestMethod(Network.Enums.RESTMethod.PUT)
                .SetPath("loyalty/event")
                .SetAuthHeader()
                .SetBody(registerRequest)
                .SetContentType(Network.Enums.ContentType.JSON)
                .Send()
                .ConfigureAwait(false);

            return CreateResponseParser(response, flowData).GetResultObject();
        }

        private async Task<Contracts.Service.Loyalty.Result.UserPointsResult> PerformGetUserPoints(
            string pointType = null, FlowData flowData = null)
        {
            // The namespace and then pointType are appended as path segments after
            // loyalty/points/v2.
            var response = await CreateRequestBuilder(flowData)
                .SetRestMethod(Network.Enums.RESTMethod.GET)
                .SetPath("loyalty/points/v2")
                .SetAuthHeader()
                .AddNamespaceToPath()
                .AddToPath(pointType)
                .Send()
                .ConfigureAwait(false);

            // The two request forms answer with different shapes: a list of point records when no
            // type is given, one record otherwise, so each branch uses its own response model.
            if (pointType == null)
            {
                var responseParser = this
                    .CreateResponseParser<Response.UserPointsResponse>(response, flowData);
                var userPointsResponse = responseParser.GetResponse();
                var result = responseParser.GetResultObject<Contracts.Service.Loyalty.Result.UserPointsResult>();
                // Points is set to an empty dictionary before the success check, so a failed
                // result from this branch carries an empty map, not null.
                result.Points = new System.Collections.Generic.Dictionary<string, int>();
                if (!result.Success)
                {
                    return result;
                }
                
                foreach (var userPoint in userPointsResponse.points)
                {
                    // Each record becomes one entry keyed by point type, e.g. [{coins, 5}, {gems,
                    // 2}] gives {coins: 5, gems: 2}.
                    result.Points.Add(userPoint.pointType, userPoint.sum);
                }
                return result;
            }
            else
            {
                var responseParser = this
                    .CreateResponseParser<Response.UserPointResponse>(response, flowData);
                var userPointResponse = responseParser.GetResponse();
                var result = responseParser.GetResultObject<Contracts.Service.Loyalty.Result.UserPointsResult>();
                result.Points = new System.Collections.Generic.Dictionary<string, int>();
                if (!result.Success)
                {
                    return result;
                }
                // The single record is wrapped in a one-entry dictionary, so callers read both
                // forms the same way.
                result.Points.Add(userPointResponse.pointType, userPointResponse.sum);
                
                return result;
            }
        }

        private async Task<Contracts.Service.Loyalty.Result.LoyaltyStatusResult> PerformGetStatus(
            string @event, string type, FlowData flowData = null)
        {
            var response = await CreateRequestBuilder(flowData)
                .SetRestMethod(Network.Enums.RESTMethod.GET)
                .SetPath("loyalty/user")
                .SetAuthHeader()
                .AddParameterToPath("namespace", _context.Namespace)
                .AddParameterToPath("event", @event)
                .AddParameterToPath("type", type)
                .Send()
                .ConfigureAwait(false);

            // The response is parsed into UserStatusResponse first, then the result object is
            // taken from the same parser.
            var responseParser = this
                .CreateResponseParser<Response.UserStatusResponse>(response, flowData);
            var userStatusResponse = responseParser.GetResponse();
            var result = responseParser.GetResultObject<Contracts.Service.Loyalty.Result.LoyaltyStatusResult>();
            // Both lists start empty before the success check, so failed results carry empty lists
            // rather than null.
            result.Campaigns = new System.Collections.Generic.List<Contracts.Service.Loyalty.Models.Campaign>();
            result.ThresholdsReached =
                new System.Collections.Generic.List<Contracts.Service.Loyalty.Models.ThresholdReached>();
            if (!result.Success)
            {
                return result;
            }
            
            // Builds each campaign with its rules, and each rule with its rewards, as contract
            // models. Start and end dates are parsed by ParseDateTime, which is given the
            // operation and field names.
            result.Campaigns = userStatusResponse.campaigns.Select(campaign => { return new Contracts.Service.Loyalty.Models.Campaign {
                Name = campaign.name,
                Description = campaign.description,
                Start = ParseDateTime(campaign.startDate, "Loyalty.UserStatus", "campaign.start", flowData),
                End = ParseDateTime(campaign.endDate, "Loyalty.UserStatus", "campaign.end", flowData),
                Rules = campaign.rules.Select(rule =>
                {
                    return new Contracts.Service.Loyalty.Models.Rule
                    {
                        Description = rule.description,
                        Event = rule.@event,
                        Type = rule.type,
                        Metadata = rule.metadata,
                        Rewards = rule.rewards.Select(reward =>
                        {
                            return new Contracts.Service.Loyalty.Models.Reward
                            {
                                Received = reward.received,
                                Type = Util.Enum<Contracts.Service.Loyalty.Enums.RewardType>
                                    .ParseOrDefault(reward.type, true)
                            };
                        }).ToList()
                    };
                }).ToList()
            }; }).ToList();

            // Thresholds are optional in the response; when missing, ThresholdsReached stays the
            // empty list set above.
            if (userStatusResponse.userThresholdsReached != null)
            {
                // Each point type's reached thresholds are mapped with their limit and rewards,
                // nesting the same way as campaigns.
                result.ThresholdsReached = userStatusResponse.userThresholdsReached.Select(thresholdReached =>
                {
                    return new Contracts.Service.Loyalty.Models.ThresholdReached
                    {
                        PointType = thresholdReached.pointType,
                        Thresholds = thresholdReached.thresholds.Select(threshold =>
                        {
                            return new Contracts.Service.Loyalty.Models.Threshold
                            {
                                Limit = threshold.limit,
                                Rewards = threshold.rewards.Select(reward =>
                                {
                                    return new Contracts.Service.Loyalty.Models.Reward
                                    {
                                        Received = reward.received,
                                        Type = Util.Enum<Contracts.Service.Loyalty.Enums.RewardType>
                                            .ParseOrDefault(reward.type, true)
                                    };
                                }).ToList()
                            };
                        }).ToList()
                    };
                }).ToList();
            }

            return result;
        }
    }
#pragma warning restore 1998
}
