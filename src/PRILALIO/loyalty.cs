/*
 * Reads a logged-in user's loyalty points and campaign status, and registers loyalty events.
 * Loyalty forwards each call to InternalLoyalty. Each public InternalLoyalty method first returns
 * a NotLoggedIn result when no user is logged in; otherwise it creates a FlowData, logs, and hands
 * off to a Perform method that sends the authenticated request. The Perform methods parse the body
 * into private _Response shapes and copy them into Loyalty.Result types, turning reward type
 * strings into RewardType values along the way.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using PRILALIO.Network.HTTP;

namespace PRILALIO
{
	public static partial class SDK
	{
		public class Loyalty : Service
		{
			private InternalLoyalty InternalLoyalty;

			internal Loyalty(object context)
			{
				InternalLoyalty = new InternalLoyalty(context);
			}

			/// <summary>
			/// Only UserPoints and Status carry Success and Error; the other classes are nested
			/// data inside a Status.
			/// </summary>
			public static class Result
			{
			}

			#region Points
			/// <summary>
			/// A null pointType asks for every point type; otherwise only that one is requested.
			/// </summary>
			public async Task<Result.UserPoints> GetPoints(string pointType = null)
			{
				return await InternalLoyalty.GetUserPoints(pointType);
			}
			#endregion

			#region Status
			/// <summary>
			/// event and type are optional filters sent as request parameters.
			/// </summary>
			public async Task<Result.Status> GetStatus(string @event = null, string type = null)
			{
				return await InternalLoyalty.GetStatus(@event, type);
			}
			#endregion

			#region Register
			public async Task<SDK.Result> RegisterEvent(string @event, string type)
			{
				return await InternalLoyalty.RegisterEvent(@event, type);
			}
			#endregion
		}

		private partial class InternalLoyalty : InternalService
		{
			#region Points
			#region Get User Points
			public async Task<Loyalty.Result.UserPoints> GetUserPoints(string pointType = null)
			{
				if (!InternalContext.LoggedIn)
					return NotLoggedIn<Loyalty.Result.UserPoints>("get loyalty user points");

				FlowData flowData = new FlowData();
				Log("Loyalty.GetUserPoints", LogLevel.L1_Debug, flowData);

				return await PerformGetUserPoints(pointType, flowData);

			}
			#endregion
			#endregion

			#region Status
			#region Get User Status
			public async Task<Loyalty.Result.Status> GetStatus(string @event, string type)
			{
				if (!InternalContext.LoggedIn)
					return NotLoggedIn<Loyalty.Result.Status>("get loyalty user status");

				FlowData flowData = new FlowData();
				Log("Loyalty.GetUserStatus", LogLevel.L1_Debug, flowData);

				return await PerformGetStatus(@event, type, flowData);
			}
			#endregion
			#endregion

			#region Register
			public async Task<Result> RegisterEvent(string @event, string type)
			{
				if (!InternalContext.LoggedIn)
					return NotLoggedIn("register loyalty event");

				FlowData flowData = new FlowData();
				Log("Loyalty.RegisterEvent", LogLevel.L1_Debug, flowData);

				// The body always carries the service's own namespace rather than one supplied by
				// the caller.
				InternalLoyalty._Request._Register registerRequest = new InternalLoyalty._Request._Register()
				{
					@namespace = InternalContext.Namespace,
					@event = @event,
					@type = type
				};

				return await PerformRegisterEvent(registerRequest, flowData);
			}
			#endregion

			#region Perform Request wrappers
			private async Task<Loyalty.Result.UserPoints> PerformGetUserPoints(string pointType = null, FlowData flowData = null)
			{
				// The path is loyalty/points/v2, then the namespace, then pointType; the response
				// shape depends on whether a pointType was given.
				Network.HTTP.Response response = await Request(flowData)
					.SetRestMethod(RESTMethod.GET)
					.SetPath("loyalty/points/v2")
					.SetAuthHeader()
					.AddNamespaceToPath()
					.AddToPath(pointType)
					.Send();

				// Without a point type, the body holds a list; for example, points [{pointType
				// "gold", sum 5}] becomes Points["gold"] = 5. Dictionary.Add throws
				// ArgumentException if the list repeats a point type.
				if (pointType == null)
				{
					_PRILALIOResponseParser<_Response._UserPoints> parser = Parse<_Response._UserPoints>(response, flowData);
					_Response._UserPoints internalResult = parser.ParseResponse();
					Loyalty.Result.UserPoints result = parser.GetResultObject<Loyalty.Result.UserPoints>();

					result.Points = new Dictionary<string, int>();

					if (!result.Success)
						return result;

					foreach(_Response._Point point in internalResult.points)
					{
						result.Points.Add(point.pointType, point.sum);
					}

					return result;
				}

				// With a point type, the body holds a single pointType and sum, which are copied
				// into a one-entry dictionary.
				_PRILALIOResponseParser<_Response._UserPoint> parser2 = Parse<_Response._UserPoint>(response, flowData);
				_Response._UserPoint internalResult2 = parser2.ParseResponse();
				Loyalty.Result.UserPoints result2 = parser2.GetResultObject<Loyalty.Result.UserPoints>();

				result2.Points = new Dictionary<string, int>();

				if (!result2.Success)
					return result2;

				result2.Points.Add(internalResult2.pointType, internalResult2.sum);

				return result2;
			}

			private async Task<Loyalty.Result.Status> PerformGetStatus(string @event, string type, FlowData flowData = null)
			{
				// Sends a GET to loyalty/user with namespace, event and type as parameters.
				Network.HTTP.Response response = await Request(flowData)
					.SetRestMethod(RESTMethod.GET)
					.SetPath("loyalty/user")
					.SetAuthHeader()
					.AddParameterToPath("namespace", InternalContext.Namespace)
					.AddParameterToPath("event", @event)
					.AddParameterToPath("type", type)
					.Send();

				_PRILALIOResponseParser<_Response._UserStatus> parser = Parse<_Response._UserStatus>(response, flowData);
				_Response._UserStatus internalResult = parser.ParseResponse();
				Loyalty.Result.Status result = parser.GetResultObject<Loyalty.Result.Status>();

				// Both lists are created before the success check, so a failed call still returns
				// empty lists rather than null.
				result.Campaigns = new List<Loyalty.Result.Campaign>();
				result.ThresholdsReached = new List<Loyalty.Result.ThresholdReached>();

				if (!result.Success)
					return result;

				foreach (_Response._Campaign internalCampaign in internalResult.campaigns)
				{
					Loyalty.Result.Campaign campaign = new Loyalty.Result.Campaign()
					{
						Name = internalCampaign.name,
						Description = internalCampaign.description,
						Start = ParseDateTime(internalCampaign.startDate, "Loyalty.UserStatus", "campaign.start", flowData),
						End = ParseDateTime(internalCampaign.endDate, "Loyalty.UserStatus", "campaign.end", flowData),
						Rules = new List<Loyalty.Result.Rule>()
					};

					foreach (_Response._Rule internalRule in internalCampaign.rules)
					{
						Loyalty.Result.Rule rule = new Loyalty.Result.Rule()
						{
							Description = internalRule.description,
							Event = internalRule.@event,
							Type = internalRule.type,
							Metadata = internalRule.metadata,
							Rewards = new List<Loyalty.Result.Reward>()
						};

						foreach (_Response._Reward internalReward in internalRule.rewards)
						{
							// Matching ignores case, so "sku" and "SKU" both give SKU. An unknown
							// string leaves rewardType at its default, Point, and the reward is
							// still added.
							Enum.TryParse(internalReward.type, true, out Loyalty.Result.RewardType rewardType);
							
							rule.Rewards.Add(new Loyalty.Result.Reward()
							{
								Received = internalReward.received,
								Type = rewardType
							});
						}

						campaign.Rules.Add(rule);
					}

					result.Campaigns.Add(campaign);
				}

				// Reached thresholds may be missing from the response; when the list is null,
				// ThresholdsReached stays empty.
				if(internalResult.userThresholdsReached != default)
				{

					foreach (_Response._ThreasholdReached thresholdReached in internalResult.userThresholdsReached)
					{
						Loyalty.Result.ThresholdReached threshold = new Loyalty.Result.ThresholdReached()
						{
							PointType = thresholdReached.pointType,
							Thresholds = new List<Loyalty.Result.Threshold>()
						};

						foreach (_Response._Threshold internalThreshold in thresholdReached.thresholds)
						{
							Loyalty.Result.Threshold thres = new Loyalty.Result.Threshold()
							{
								Limit = internalThreshold.limit,
								Rewards = new List<Loyalty.Result.Reward>()
							};

							foreach (_Response._Reward internalReward in internalThreshold.rewards)
							{
								Enum.TryParse(internalReward.type, true, out Loyalty.Result.RewardType rewardType);

								thres.Rewards.Add(new Loyalty.Result.Reward()
								{
									Received = internalReward.received,
									Type = rewardType
								});
							}

							threshold.Thresholds.Add(thres);
						}

						result.ThresholdsReached.Add(threshold);
					}
				}

				return result;
			}

			/// <summary>
			/// Reuses the caller's FlowData when one is given, so RegisterEvent's log entry and
			/// this request share it.
			/// </summary>
			private async Task<Result> PerformRegisterEvent(_Request._Register registerRequest, FlowData fd = null)
			{
				FlowData flowData = fd ?? new FlowData();

				Network.HTTP.Response response = await Request(flowData)
					.SetRestMethod(RESTMethod.PUT)
					.SetPath("loyalty/event")
					.SetAuthHeader()
					.SetBody(registerRequest)
					.SetContentType(ContentType.JSON)
					.Send();

				return Parse(response, flowData).GetResultObject();
			}
			#endregion

			/// <summary>
			/// Stores this instance on the context as InternalLoyalty when a context is present.
			/// </summary>
			public InternalLoyalty(object internalContext) : base("Loyalty", internalContext)
			{
				if (InternalContext != null)
					InternalContext.InternalLoyalty = this;
			}

		}
		
		private partial class InternalLoyalty
		{
			/// <summary>
			/// Response body shapes filled by the parser; the id fields are read but not copied
			/// into the public results.
			/// </summary>
			private static class _Response
			{
				public class _UserPoint : _defaultHTTPBody
				{
					public string accountId { get; set; }
					public string @namespace { get; set; }
					public string pointType { get; set; }
					public int sum { get; set; }
				}
				public class _Point
				{
					public string pointType { get; set; }
					public int sum { get; set; }
				}
				public class _UserPoints : _defaultHTTPBody
				{
					public string accountId { get; set; }
					public string @namespace { get; set; }
					public List<_Point> points { get; set; }
				}
				#region Status
				public class _Campaign
				{
					public int id { get; set; }
					public string name { get; set; }
					public string startDate { get; set; }
					public string endDate { get; set; }
					public string description { get; set; }
					public List<_Rule> rules { get; set; }
				}
				public class _Rule
				{
					public int id { get; set; }
					public string @event { get; set; }
					public string type { get; set; }
					public string metadata { get; set; }
					public string description { get; set; }
					public List<_Reward> rewards { get; set; }
				}
				public class _ThreasholdReached
				{
					public string pointType { get; set; }
					public List<_Threshold> thresholds { get; set; }
				}
				public class _Threshold
				{
					public int id { get; set; }
					public int limit { get; set; }
					public List<_Reward> rewards { get; set; }
				}
				public class _Reward
				{
					public int id { get; set; }
					public string type { get; set; }
					public int received { get; set; }
				}
				public class _UserStatus : _defaultHTTPBody
				{
					public List<_Campaign> campaigns { get; set; }
					public List<_ThreasholdReached> userThresholdsReached { get; set; }
				}
				#endregion
			}
			/// <summary>
			/// Body of the register request, sent as JSON by PerformRegisterEvent.
			/// </summary>
			private static class _Request
			{
				public class _Register
				{
					public string @namespace;
					public string @event;
					public string type;
				}
			}
		}
	}
}
