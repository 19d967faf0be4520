/*
 * Lists the HTTP verbs that a web request can be sent with.
 */
namespace PRILALIO.SDK.Network.Enums
{
	public enum RESTMethod
	{
		GET,
		PUT,
		POST,
		DELETE,
		PATCH
	}
}
