/*
 * Content types for web requests; Undefined has value zero, so it is the default.
 */
namespace PRILALIO.SDK.Network.Enums
{
	public enum ContentType
	{
		Undefined,
		Text,
		HTML,
		JPEG,
		PNG,
		MPEG,
		OGG,
		Audio,
		MP4,
		Application,
		JSON,
		Javascript,
		ECMAScript,
		OctetStream,
		Zip
	}
}
