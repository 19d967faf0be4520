/*
 * Reads a backend response: the JSON body as T, success (2xx and, for a JSON body, result "OK"),
 * and a Result of any type that carries the request id and, on failure, the SDK error made from
 * the body. The StrictHttpCode parsers judge success by the HTTP status code alone, for replies
 * that carry no result field.
 */
using System;
using System.Text;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Network.Models;
using TinyJson;

namespace PRILALIO.SDK.Internal.Util
{
		/// <summary>
		/// Reads the body only as HTTPBodyBase, for calls that need just its result, requestId,
		/// message and error fields.
		/// </summary>
		internal class PRILALIOResponseParser : PRILALIOResponseParser<HTTPBodyBase>
		{
			public PRILALIOResponseParser(
				Context internalContext,
				Response response,
				bool hasJSONBody = true,
				FlowData flowData = null) : base(internalContext, response, hasJSONBody, flowData)
			{ }
		}

		/// <summary>
		/// The body is read only once, in the constructor. IsSuccess and GetResultObject then work
		/// from the stored responseBody and malformedJSON, and GetResultObject also reads
		/// httpResponse.Body again for the error text.
		/// </summary>
		internal class PRILALIOResponseParser<T> where T : HTTPBodyBase
		{
			/// <summary>
			/// Set only when FromJson throws one of the two caught exceptions. GetResultObject then
			/// fails whatever the status code, and since responseBody is null and the text is not
			/// empty, the error is MalformedJSON.
			/// </summary>
			protected bool malformedJSON;
			protected Response httpResponse;
			protected T responseBody;
			bool hasJSONBody = true;
			Context internalContext;
			FlowData flowData;

			public PRILALIOResponseParser(Context internalContext, Response response, bool hasJSONBody = true, FlowData fd = null)
			{
				this.internalContext = internalContext;
				this.flowData = fd;
				this.hasJSONBody = hasJSONBody;
				httpResponse = response;
				// With a null response nothing is parsed and IsSuccess returns false.
				if (httpResponse != null)
				{
					try
					{
						var bodyByteResponse = httpResponse.Body;
						// A missing or blank body leaves responseBody null without marking it
						// malformed. IsSuccess accepts that only for 204 or 205, or when
						// hasJSONBody is false.
						if (bodyByteResponse == null)
						{
							responseBody = null;
							return;
						}
						var bodyResponse = Encoding.UTF8.GetString(bodyByteResponse);

						if (string.IsNullOrWhiteSpace(bodyResponse))
						{
							responseBody = null;
							return;
						}
						// With hasJSONBody false the text is never parsed, so on failure
						// GetResultObject builds its Error from the raw text.
						if (hasJSONBody)
						{
							responseBody = bodyResponse.FromJson<T>();
						}
					}
					catch (NullReferenceException)
					{
						// Any other exception from FromJson is not caught here and leaves the
						// constructor.
						responseBody = null;
						malformedJSON = true;
						Log("Could not parse HTTP response to default Result", LogLevel.L3_Error);
					}
					catch (IndexOutOfRangeException)
					{
						responseBody = null;
						malformedJSON = true;
						Log("Possible malformed JSON", LogLevel.L3_Error);
					}
				}
			}
			private void Log(string msg, LogLevel logLevel = LogLevel.L1_Debug)
			{
				internalContext.Log(msg, logLevel, flowData);
			}

			/// <summary>
			/// Examples: 200 with {"result":"OK"} is true, 200 with {"result":"Error"} is false,
			/// 204 with no body is true, and 200 with no body is true only when hasJSONBody is
			/// false.
			/// </summary>
			public virtual bool IsSuccess()
			{
				if (httpResponse == null) return false;

				if (httpResponse.StatusCode < 200 || httpResponse.StatusCode > 299) return false;

				if (responseBody == null)
				{
					if (httpResponse.StatusCode == 204 || httpResponse.StatusCode == 205) return true;

					if (hasJSONBody) return false;
				}

				if (hasJSONBody)
				{
					// The comparison is case-sensitive, so "ok" counts as failure.
					if (responseBody.result == null || responseBody.result != "OK") return false;
				}

				return true;
			}

			public T GetResponse()
			{
				return responseBody;
			}

			public Result GetResultObject()
			{
				return GetResultObject<Result>();
			}

			public U GetResultObject<U>()
				where U: Result
			{
				// Activator.CreateInstance needs U to have a public parameterless constructor.
				var result = Activator.CreateInstance<U>();
				result.Success = !malformedJSON && IsSuccess();
				if (responseBody != null && responseBody.requestId != null)
				{
					result.RequestId = responseBody.requestId;
				}
				if (!result.Success)
				{
					Error error = null;
					string httpInfo = httpResponse == null || httpResponse.Body == null ? null : Encoding.UTF8.GetString(httpResponse.Body);

					// The legacy errorCode path or the structured error path is used only when the
					// body parsed and has no message field. A missing body or one with a message
					// goes to the branches below, which keep the raw text.
					bool newError = responseBody == null || responseBody.message != null;
					if (newError)
					{
						if (string.IsNullOrEmpty(httpInfo))
						{
							error = new Error(Contracts.Enums.Errors.InvalidNetworkResponse.NoResponseBody, "", httpInfo);
						}
						else if (malformedJSON)
						{
							error = new Error(Contracts.Enums.Errors.InvalidNetworkResponse.MalformedJSON, "", httpInfo);
						}
						else
						{
							error = new Error(httpInfo);
						}
					}
					else
					{
						if (responseBody.error == null) // if error code doesn't exist, use legacy error transform functions
						{
							error = new Error(
									OldErrorToNewErrorMapper.Map(responseBody.errorCode, responseBody.errorMessage),
									responseBody.details ?? responseBody.errorMessage,
									httpInfo
								);
						}
						else
						{
							// Hyphens are removed before the Error is built, so "Bad-User-Input"
							// becomes "BadUserInput".
							var category = responseBody.error.category.Replace("-", "");
							var sub = responseBody.error.subCategory.Replace("-", "");
							error = new Error(category, sub, responseBody.error.detail, httpInfo);
						}
					}
					result.Error = error;
				}
				return result;
			}
		}



		internal class StrictHttpCodePRILALIOResponseParser<T> : PRILALIOResponseParser<T> where T : HTTPBodyBase
		{
			public StrictHttpCodePRILALIOResponseParser(Context internalContext, Response response, bool hasJSONBody = true, FlowData fd = null)
				: base(internalContext, response, hasJSONBody, fd)
			{ }

			/// <summary>
			/// Judges by the status code alone, so 200 with {"result":"Error"} counts as success
			/// here, though a malformed body still fails in GetResultObject.
			/// </summary>
			public override bool IsSuccess()
			{
				return httpResponse != null && httpResponse.StatusCode >= 200 && httpResponse.StatusCode <= 299;
			}
		}

		internal class StrictHttpCodePRILALIOResponseParser : PRILALIOResponseParser
		{
			public StrictHttpCodePRILALIOResponseParser(Context internalContext, Response response, bool hasJSONBody = true, FlowData fd = null)
				: base(internalContext, response, hasJSONBody, fd)
			{ }

			/// <summary>
			/// The same override again, because this class derives from the non-generic parser and
			/// not from the generic strict one.
			/// </summary>
			public override bool IsSuccess()
			{
				return httpResponse != null && httpResponse.StatusCode >= 200 && httpResponse.StatusCode <= 299;
			}
		}
}
