/*
 * InternalService for services made with a context of type T (an IContext); it holds the context
 * as the base class does and adds nothing else.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service
{
	[Preserve]
	internal abstract class InternalService<T> : InternalService where T : IContext
	{
		[Preserve]
		protected InternalService(string name, Context context) : base(name, context)
		{
		}
	}
}
