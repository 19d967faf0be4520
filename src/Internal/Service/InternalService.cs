/*
 * Base for services, holding a service name and the shared Context and giving them common helpers.
 * These cover logging through the context, a failed result for calls made before login, date
 * parsing that reports under the service name through the context's logger, and factories for
 * request builders and response parsers. A derived service typically checks login, builds and
 * sends a request, then parses the response with one of these parsers.
 */
using System;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Network;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service
{
	[Preserve]
	internal abstract class InternalService
	{
		[Preserve]
		protected InternalService(string name, Context context)
		{
			ServiceName = name;
			this._context = context;
		}

		protected void Log(string msg, LogLevel logLevel = LogLevel.L1_Debug, FlowData flowData = null)
		{
			// When no context was given, the message is dropped rather than throwing.
			this._context?.Log(msg, logLevel, flowData);
		}

		protected Result NotLoggedIn(string action)
		{
			return NotLoggedIn<Result>(action);
		}

		protected T NotLoggedIn<T>(string action) where T : Result
		{
			// Builds a plain Result and converts it with CastTo, so every result type carries the
			// same NotLoggedIn error; action "link X" gives "In order to link X, you must first be
			// logged in".
			return new Result
			{
				Success = false,
				Error = new Error(Contracts.Enums.Errors.InvalidState.NotLoggedIn,
					string.Format(StandardConstantValues.Defaults.Culture, "In order to {0}, you must first be logged in",
						action))
			}.CastTo<T>();
		}

		protected DateTime? ParseDateTime(string input, string functionName, string timeDescriptor, FlowData fd = null)
		{
			return input.ParseDateTime(functionName, timeDescriptor, ServiceName, _context.Logger, fd);
		}

		protected PRILALIOResponseParser CreateResponseParser(Response response, FlowData flowData = null,
			bool validateContents = true, bool strictHttpCode = false)
		{
			// strictHttpCode picks the StrictHttpCode parser subclass; by default the plain parser
			// is used, and the generic overload below makes the same choice.
			return
				!strictHttpCode
					? new PRILALIOResponseParser(_context, response, validateContents, flowData)
					: new StrictHttpCodePRILALIOResponseParser(_context, response, validateContents, flowData);
		}
		
		protected PRILALIOResponseParser<T> CreateResponseParser<T>(Response response, FlowData flowData = null,
			bool validateContents = true, bool strictHttpCode = false)
			where T : HTTPBodyBase
		{
			return
				!strictHttpCode
					? new PRILALIOResponseParser<T>(_context, response, validateContents, flowData)
					: new StrictHttpCodePRILALIOResponseParser<T>(_context, response, validateContents, flowData);
		}

		protected RequestBuilder CreateRequestBuilder(FlowData fd)
		{
			return new RequestBuilder(_context, fd);
		}

		protected Context _context;
		protected string ServiceName;
	}
}
