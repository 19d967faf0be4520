/*
 * Fields of the psnv2 object: authorization_code, redirect_uri and issuer, all strings.
 */
namespace PRILALIO.SDK.Internal.Credential.Models;

internal class Psnv2DataModel
{
    public string authorization_code;
    public string redirect_uri;
    public string issuer;
}
