/*
 * Fields of the psn object: code, redirect_uri and issuer, all strings.
 */
namespace PRILALIO.SDK.Internal.Credential.Models;

public class PsnDataModel
{
    public string code;
    public string redirect_uri;
    public string issuer;
}
