/*
 * Like PsnAuthModel, but under a psnv2 field, with the code stored as authorization_code and the
 * same fixed redirect_uri.
 */
namespace PRILALIO.SDK.Internal.Credential.Models;

internal class PsnAuthV2Model
{
    public Psnv2DataModel psnv2;

    public PsnAuthV2Model(string code, int issuer)
    {
        psnv2 = new Psnv2DataModel
        {
            authorization_code = code,
            redirect_uri = "orbis://games",
            issuer = issuer.ToString()
        };
    }
}
